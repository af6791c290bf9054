// Stand-in for SharePoint (the host program): web parts whose stored properties persist per
// part, and the tool pane that edits the part chosen for editing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
	public enum Storage
	{
		None,
		Personal,
		Shared
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class WebPartStorageAttribute : Attribute
	{
		public WebPartStorageAttribute(Storage storage)
		{
			Storage = storage;
		}

		public Storage Storage { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class FriendlyNameAttribute : Attribute
	{
		public FriendlyNameAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	/// <summary>
	/// A web part: it renders through RenderWebPart, and its properties marked for storage are
	/// kept per page and part, and restored on the next request.
	/// </summary>
	public abstract class WebPart : System.Web.UI.WebControls.WebParts.WebPart
	{
		private static readonly Dictionary<string, Dictionary<string, object>> Store = new Dictionary<string, Dictionary<string, object>>();

		[WebPartStorage(Storage.Shared)]
		public override string Title
		{
			get { return base.Title; }
			set { base.Title = value; }
		}

		[WebPartStorage(Storage.Shared)]
		public new string Width { get; set; }

		[WebPartStorage(Storage.Shared)]
		public new string Height { get; set; }

		private string StorageKey
		{
			get { return Page.AppRelativeVirtualPath + "|" + ID; }
		}

		private IEnumerable<PropertyInfo> StoredProperties
		{
			get
			{
				foreach (PropertyInfo property in GetType().GetProperties())
				{
					WebPartStorageAttribute storage = (WebPartStorageAttribute)Attribute.GetCustomAttribute(property, typeof(WebPartStorageAttribute));
					if (storage != null && storage.Storage != Storage.None && property.CanWrite)
					{
						yield return property;
					}
				}
			}
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			lock (Store)
			{
				Dictionary<string, object> values;
				if (Store.TryGetValue(StorageKey, out values))
				{
					foreach (PropertyInfo property in StoredProperties)
					{
						if (values.ContainsKey(property.Name))
						{
							property.SetValue(this, values[property.Name], null);
						}
					}
				}
			}
		}

		/// <summary>
		/// Keeps the stored properties as they are now.
		/// </summary>
		internal void SaveProperties()
		{
			Dictionary<string, object> values = new Dictionary<string, object>();
			foreach (PropertyInfo property in StoredProperties)
			{
				values[property.Name] = property.GetValue(this, null);
			}
			lock (Store)
			{
				Store[StorageKey] = values;
			}
		}

		public virtual ToolPart[] GetToolParts()
		{
			return new ToolPart[] { new WebPartToolPart() };
		}

		protected virtual void RenderWebPart(HtmlTextWriter output)
		{
			RenderChildren(output);
		}

		/// <summary>
		/// Renders the part's own output in a plain frame, around the chrome of the framework's
		/// web parts.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			EnsureChildControls();
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-WPBody");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			RenderWebPart(writer);
			writer.RenderEndTag();
		}
	}

	/// <summary>
	/// A part of the tool pane: it renders through RenderToolPart and applies its changes to the
	/// part being edited.
	/// </summary>
	public abstract class ToolPart : System.Web.UI.WebControls.WebParts.WebPart
	{
		public bool UseDefaultStyles { get; set; }

		public ToolPane ParentToolPane { get; internal set; }

		public virtual void ApplyChanges()
		{
		}

		protected virtual void RenderToolPart(HtmlTextWriter output)
		{
			RenderChildren(output);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Class, UseDefaultStyles ? "ms-ToolPartSpacing ms-TPBody" : "ms-ToolPartSpacing");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			// A minimized part opens when its title is clicked.
			bool minimized = ChromeState == PartChromeState.Minimized;
			if (minimized)
			{
				writer.RenderBeginTag("details");
			}
			if (ChromeType != PartChromeType.None && !string.IsNullOrEmpty(Title))
			{
				writer.RenderBeginTag(minimized ? "summary" : "h3");
				writer.WriteEncodedText(Title);
				writer.RenderEndTag();
			}
			RenderToolPart(writer);
			if (minimized)
			{
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}
	}

	/// <summary>
	/// SharePoint's plain tool part: the part's title, width and height.
	/// </summary>
	public class WebPartToolPart : ToolPart
	{
		private readonly TextBox _title = new TextBox();
		private readonly TextBox _width = new TextBox();
		private readonly TextBox _height = new TextBox();

		public WebPartToolPart()
		{
			Title = "Appearance";
		}

		protected override void CreateChildControls()
		{
			_title.ID = "Title";
			_width.ID = "Width";
			_height.ID = "Height";
			foreach (TextBox box in new TextBox[] { _title, _width, _height })
			{
				Controls.Add(new LiteralControl("<label>" + box.ID + " "));
				Controls.Add(box);
				Controls.Add(new LiteralControl("</label><br/>"));
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			EnsureChildControls();
			WebPart part = ParentToolPane.SelectedWebPart;
			_title.Text = part.Title;
			_width.Text = part.Width;
			_height.Text = part.Height;
			base.OnPreRender(e);
		}

		public override void ApplyChanges()
		{
			EnsureChildControls();
			WebPart part = ParentToolPane.SelectedWebPart;
			part.Title = _title.Text;
			part.Width = _width.Text;
			part.Height = _height.Text;
		}
	}

	/// <summary>
	/// The tool pane of a web part page. The part whose ID the request's SelectedWebPart value
	/// names is edited: its tool parts are shown with OK and Apply, which apply every tool part
	/// and save the part; OK then returns the page to browse mode.
	/// </summary>
	public class ToolPane : WebControl, INamingContainer
	{
		private readonly Button _ok = new Button();
		private readonly Button _apply = new Button();
		private readonly List<ToolPart> _toolParts = new List<ToolPart>();
		private WebPart _selected;

		public WebPart SelectedWebPart
		{
			get { return _selected; }
		}

		public Button OK
		{
			get { return _ok; }
		}

		public Button Apply
		{
			get { return _apply; }
		}

		protected override void OnLoad(EventArgs e)
		{
			EnsureChildControls();
			base.OnLoad(e);
		}

		protected override void CreateChildControls()
		{
			string id = Page.Request["SelectedWebPart"];
			_selected = string.IsNullOrEmpty(id) ? null : Page.FindControl(id) as WebPart;
			if (_selected == null)
			{
				return;
			}
			foreach (ToolPart toolPart in _selected.GetToolParts())
			{
				toolPart.ParentToolPane = this;
				toolPart.ID = "ToolPart" + _toolParts.Count;
				_toolParts.Add(toolPart);
				Controls.Add(toolPart);
			}
			_ok.ID = "OK";
			_ok.Text = "OK";
			_ok.Click += delegate { Save(); Page.Response.Redirect(Page.Request.Path); };
			_apply.ID = "Apply";
			_apply.Text = "Apply";
			_apply.Click += delegate { Save(); };
			Controls.Add(_ok);
			Controls.Add(_apply);
		}

		private void Save()
		{
			foreach (ToolPart toolPart in _toolParts)
			{
				toolPart.ApplyChanges();
			}
			_selected.SaveProperties();
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (_selected == null)
			{
				return;
			}
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-ToolPaneOuter");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			RenderChildren(writer);
			writer.RenderEndTag();
		}
	}
}
