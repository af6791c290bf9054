// Stand-in for SharePoint (the host program): field controls that edit a list item's field
// through a rendering template from the hive's CONTROLTEMPLATES, and the button that saves them.
using System;
using System.ComponentModel;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint.WebControls
{
	public enum SPControlMode
	{
		Invalid,
		Display,
		Edit,
		New
	}

	/// <summary>
	/// A named template in a control template file.
	/// </summary>
	[ParseChildren(true)]
	public class RenderingTemplate : Control
	{
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[TemplateContainer(typeof(TemplateContainer))]
		public ITemplate Template { get; set; }

		/// <summary>
		/// The template with this ID in the .ascx files of the hive's CONTROLTEMPLATES folder
		/// (served as ~/_controltemplates/), or null.
		/// </summary>
		internal static ITemplate Find(Page page, string id)
		{
			string folder = SPUtility.GetGenericSetupPath(@"TEMPLATE\CONTROLTEMPLATES");
			if (!Directory.Exists(folder))
			{
				return null;
			}
			foreach (string file in Directory.GetFiles(folder, "*.ascx"))
			{
				Control templates = page.LoadControl("~/_controltemplates/" + Path.GetFileName(file));
				foreach (Control control in templates.Controls)
				{
					RenderingTemplate template = control as RenderingTemplate;
					if (template != null && template.ID == id)
					{
						return template.Template;
					}
				}
			}
			return null;
		}
	}

	public class TemplateContainer : Control
	{
	}

	/// <summary>
	/// SharePoint's plain template: a multi-line text box named TextField in a container.
	/// </summary>
	internal class PlainTemplate : ITemplate
	{
		public void InstantiateIn(Control container)
		{
			HtmlGenericControl span = new HtmlGenericControl("span");
			TextBox textField = new TextBox();
			textField.ID = "TextField";
			textField.TextMode = TextBoxMode.MultiLine;
			textField.Rows = 6;
			span.Controls.Add(textField);
			container.Controls.Add(span);
		}
	}

	/// <summary>
	/// Edits or shows one field of the request's list item. In edit and new mode the template
	/// is instantiated and its TextField holds the value; display mode renders the stored value.
	/// </summary>
	public abstract class BaseFieldControl : WebControl, INamingContainer, IValidator
	{
		private TemplateContainer _templateContainer;
		private string _templateName;
		private bool _isValid = true;

		protected BaseFieldControl()
		{
			ControlMode = SPControlMode.Edit;
		}

		public string FieldName { get; set; }
		public SPControlMode ControlMode { get; set; }
		public string ErrorMessage { get; set; }

		public bool IsValid
		{
			get { return _isValid; }
			set { _isValid = value; }
		}

		public SPList List
		{
			get { return SPContext.Current.List; }
		}

		public SPListItem ListItem
		{
			get { return SPContext.Current.ListItem; }
		}

		public SPField Field
		{
			get { return List.Fields.GetFieldByInternalName(FieldName); }
		}

		/// <summary>
		/// The value stored in the item; null for a new item.
		/// </summary>
		public object ItemFieldValue
		{
			get { return ListItem == null ? null : ListItem[FieldName]; }
		}

		public string TemplateName
		{
			get { return _templateName ?? DefaultTemplateName; }
			set { _templateName = value; }
		}

		protected virtual string DefaultTemplateName
		{
			get { return string.Empty; }
		}

		public TemplateContainer TemplateContainer
		{
			get
			{
				EnsureChildControls();
				return _templateContainer;
			}
		}

		protected TextBox TextField
		{
			get { return _templateContainer == null ? null : _templateContainer.FindControl("TextField") as TextBox; }
		}

		public virtual object Value
		{
			get { return TextField == null ? ItemFieldValue : TextField.Text; }
			set
			{
				if (TextField != null)
				{
					TextField.Text = Convert.ToString(value);
				}
			}
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			if (ControlMode != SPControlMode.Display)
			{
				Page.Validators.Add(this);
			}
		}

		protected override void CreateChildControls()
		{
			_templateContainer = new TemplateContainer();
			Controls.Add(_templateContainer);
			if (ControlMode != SPControlMode.Display)
			{
				ITemplate template = RenderingTemplate.Find(Page, TemplateName) ?? new PlainTemplate();
				template.InstantiateIn(_templateContainer);
			}
		}

		/// <summary>
		/// The first request of an edit form takes the value stored in the item.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			EnsureChildControls();
			if (!Page.IsPostBack && ControlMode == SPControlMode.Edit)
			{
				Value = ItemFieldValue;
			}
			base.OnLoad(e);
		}

		/// <summary>
		/// A required field must hold a value.
		/// </summary>
		public virtual void Validate()
		{
			IsValid = !(Field.Required && string.IsNullOrEmpty(Convert.ToString(Value)));
			ErrorMessage = IsValid ? string.Empty : "You must specify a value for this required field.";
		}

		public void UpdateFieldValueInItem()
		{
			ListItem[FieldName] = Value;
		}

		protected virtual void RenderFieldForDisplay(HtmlTextWriter output)
		{
			output.Write(Field.GetFieldValueAsHtml(ItemFieldValue));
		}

		protected override void Render(HtmlTextWriter output)
		{
			if (ControlMode == SPControlMode.Display)
			{
				RenderFieldForDisplay(output);
				return;
			}
			RenderChildren(output);
			if (!IsValid)
			{
				output.AddAttribute(HtmlTextWriterAttribute.Class, "ms-formvalidation");
				output.RenderBeginTag(HtmlTextWriterTag.Span);
				output.WriteEncodedText(ErrorMessage);
				output.RenderEndTag();
			}
		}
	}

	public class RichTextField : BaseFieldControl
	{
		private readonly HtmlInputHidden _hiddenInput = new HtmlInputHidden();

		public RichTextField()
		{
			DisplaySize = 40;
		}

		public int DisplaySize { get; set; }

		/// <summary>
		/// The field's value as the page holds it.
		/// </summary>
		public HtmlInputHidden HiddenInput
		{
			get { return _hiddenInput; }
		}

		public string Text
		{
			get
			{
				EnsureTemplate();
				return TextField == null ? _hiddenInput.Value : TextField.Text;
			}
			set
			{
				EnsureTemplate();
				_hiddenInput.Value = value;
				if (TextField != null)
				{
					TextField.Text = value;
				}
			}
		}

		protected override string DefaultTemplateName
		{
			get { return "RichTextField"; }
		}

		/// <summary>
		/// Once the control is on a page, its template holds the value.
		/// </summary>
		private void EnsureTemplate()
		{
			if (Page != null)
			{
				EnsureChildControls();
			}
		}

		public override object Value
		{
			get { return Text; }
			set { Text = Convert.ToString(value); }
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();
			_hiddenInput.ID = "HiddenInput";
			Controls.Add(_hiddenInput);
		}

		protected void RenderHtmlForDisplay(HtmlTextWriter output, string html)
		{
			output.AddAttribute(HtmlTextWriterAttribute.Class, "ms-rtestate-field");
			output.RenderBeginTag(HtmlTextWriterTag.Div);
			output.Write(html);
			output.RenderEndTag();
		}

		protected void RenderHtmlForInput(HtmlTextWriter output, string html)
		{
			output.Write(html);
		}
	}

	/// <summary>
	/// Saves the form: a rich text field's Text takes the value its control now holds, and when
	/// every field control is valid their values go into the item.
	/// </summary>
	public class SaveButton : Button
	{
		public SaveButton()
		{
			Text = "Save";
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			ForEachField(Page, delegate(BaseFieldControl field)
			{
				RichTextField richText = field as RichTextField;
				if (richText != null)
				{
					richText.Text = Convert.ToString(field.Value);
				}
			});
			Page.Validate();
			if (!Page.IsValid)
			{
				return;
			}
			ForEachField(Page, delegate(BaseFieldControl field) { field.UpdateFieldValueInItem(); });
			SPContext.Current.ListItem.Update();
		}

		private static void ForEachField(Control parent, Action<BaseFieldControl> action)
		{
			foreach (Control control in parent.Controls)
			{
				BaseFieldControl field = control as BaseFieldControl;
				if (field != null && field.ControlMode != SPControlMode.Display)
				{
					action(field);
				}
				ForEachField(control, action);
			}
		}
	}
}
