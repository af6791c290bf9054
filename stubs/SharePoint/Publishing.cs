// Stand-in for SharePoint (the host program): the publishing HTML field, its built-in editor,
// the storage format of its HTML and the check of the tags it allows.
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Publishing.Internal.WebControls;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.Publishing
{
	/// <summary>
	/// Stored HTML may start with the ID section of the reusable fragments it holds; the view
	/// format has no such section.
	/// </summary>
	internal static class StorageFormat
	{
		internal static readonly Regex IdSection = new Regex("^<div id=\"__publishingReusableFragmentIdSection\">[\\s\\S]*?</div>");
	}
}

namespace Microsoft.SharePoint.Publishing.Fields
{
	public enum SPPreviewValueSize
	{
		Small,
		Large
	}

	public class HtmlField : SPFieldMultiLineText
	{
		public HtmlField(SPFieldCollection fields, string fieldName)
			: base(fields, fieldName)
		{
			RichText = true;
			RichTextMode = SPRichTextMode.FullHtml;
		}
	}
}

namespace Microsoft.SharePoint.Publishing.Internal.WebControls
{
	public static class HtmlEditorInternal
	{
		public static string ConvertStorageFormatToViewFormat(string storageHtml)
		{
			return StorageFormat.IdSection.Replace(storageHtml ?? string.Empty, string.Empty);
		}

		public static string ConvertStorageFormatToViewFormat(string storageHtml, out bool isHtml)
		{
			string view = ConvertStorageFormatToViewFormat(storageHtml);
			isHtml = view.IndexOf('<') >= 0;
			return view;
		}
	}

	/// <summary>
	/// Checks HTML against the tags a publishing field allows, removing the others.
	/// </summary>
	public class HtmlValidationContext
	{
		private static readonly Regex NotAllowed = new Regex(@"<(script|iframe|object|embed|form)\b[^>]*>([\s\S]*?</\1\s*>)?|</(script|iframe|object|embed|form)\s*>", RegexOptions.IgnoreCase);

		public string AllowedTagsSettingsMessage
		{
			get { return "This field does not allow script, iframe, object, embed or form tags. "; }
		}

		public string ValidateHtml(string html, out bool allowedTagsViolated, out bool viewStateTamperingDetected)
		{
			html = html ?? string.Empty;
			string valid = NotAllowed.Replace(html, string.Empty);
			allowedTagsViolated = valid != html;
			viewStateTamperingDetected = false;
			return valid;
		}
	}
}

namespace Microsoft.SharePoint.Publishing.WebControls
{
	/// <summary>
	/// The built-in editor of a publishing HTML field: it holds the field's stored HTML and takes
	/// it back from the posted &lt;UniqueID&gt;$hiddenStorage input (&lt;UniqueID&gt;$hiddenDisplay
	/// holds the view).
	/// </summary>
	public class HtmlEditor : WebControl, INamingContainer, IPostBackDataHandler
	{
		private readonly RichTextField _field = new RichTextField();

		public string FieldName
		{
			get { return _field.FieldName; }
			set { _field.FieldName = value; }
		}

		/// <summary>
		/// The field control whose value this editor edits.
		/// </summary>
		public RichTextField Field
		{
			get { return _field; }
		}

		public string Html
		{
			get { return _field.Text; }
			set { _field.Text = value; }
		}

		protected override void OnInit(EventArgs e)
		{
			_field.ID = "Field";
			_field.TemplateName = "RichHtmlField";
			Controls.Add(_field);
			base.OnInit(e);
			Page.RegisterRequiresPostBack(this);
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string storage = postCollection[UniqueID + "$hiddenStorage"];
			if (storage != null)
			{
				Html = storage;
			}
			return false;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
		}

		protected override void Render(HtmlTextWriter writer)
		{
			AddAttributesToRender(writer);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.Write("<input type=\"hidden\" name=\"{1}$hiddenStorage\" id=\"{0}_hiddenStorage\" value=\"{2}\" />", ClientID, UniqueID, System.Web.HttpUtility.HtmlAttributeEncode(Html));
			writer.Write("<input type=\"hidden\" name=\"{1}$hiddenDisplay\" id=\"{0}_hiddenDisplay\" />", ClientID, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_displayContent");
			writer.AddAttribute("contenteditable", "true");
			writer.AddAttribute("onblur", string.Format("document.getElementById('{0}_hiddenStorage').value = this.innerHTML", ClientID));
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.Write(HtmlEditorInternal.ConvertStorageFormatToViewFormat(Html));
			writer.RenderEndTag();
			writer.RenderEndTag();
		}
	}
}
