// Stand-in for the rich-text editor library's editor control: a plain editor that edits HTML as
// source in a text area. Written from the plug-in's calls only.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using Telerik.Web;
using Telerik.Web.UI.Editor.DialogControls;

[assembly: WebResource("Telerik.Web.UI.RadEditor.js", "text/javascript")]

namespace Telerik.Web.UI
{
	[ClientScriptResource("Telerik.Web.UI.RadEditor.js")]
	public class RadEditor : WebControl, IScriptControl, IPostBackDataHandler, INamingContainer
	{
		/// <summary>
		/// The dialogs that browse files, each with its settings.
		/// </summary>
		private static readonly string[] FileManagers = { "ImageManager", "DocumentManager", "FlashManager", "MediaManager", "TemplateManager", "SilverlightManager" };

		private readonly ImageManagerDialogConfiguration _imageManager = new ImageManagerDialogConfiguration();
		private readonly FileManagerDialogConfiguration _documentManager = new FileManagerDialogConfiguration();
		private readonly FileManagerDialogConfiguration _flashManager = new FileManagerDialogConfiguration();
		private readonly FileManagerDialogConfiguration _mediaManager = new FileManagerDialogConfiguration();
		private readonly FileManagerDialogConfiguration _templateManager = new FileManagerDialogConfiguration();
		private readonly FileManagerDialogConfiguration _silverlightManager = new FileManagerDialogConfiguration();
		private readonly SpellCheckSettings _spellCheckSettings = new SpellCheckSettings();
		private readonly TrackChangesSettings _trackChangesSettings = new TrackChangesSettings();
		private readonly List<EditorToolGroup> _tools = new List<EditorToolGroup>();
		private readonly List<string> _cssFiles = new List<string>();
		private readonly Dictionary<string, DialogDefinition> _dialogs = new Dictionary<string, DialogDefinition>();
		private readonly DialogOpener _dialogOpener = new DialogOpener();
		private string _toolsFile = string.Empty;
		private bool _hasDialogs;

		public RadEditor()
		{
			Content = string.Empty;
			Language = "en-US";
			Skin = "Default";
			ContentFilters = EditorFilters.DefaultFilters;
			EditModes = EditModes.All;
			Controls.Add(_dialogOpener);
		}

		public string Content { get; set; }
		public string Language { get; set; }
		public string Skin { get; set; }
		public string ToolProviderID { get; set; }
		public string DialogHandlerUrl { get; set; }
		public string OnClientLoad { get; set; }
		public bool IsInAccessibleMode { get; internal set; }
		public EditorFilters ContentFilters { get; set; }
		public EditModes EditModes { get; set; }
		public EditorToolbarMode ToolbarMode { get; set; }
		public EditorStripFormattingOptions StripFormattingOptions { get; set; }
		public EditorContentAreaMode ContentAreaMode { get; set; }
		public EditorNewLineModes NewLineMode { get; set; }

		public string RuntimeSkin
		{
			get { return Skin; }
		}

		public List<string> CssFiles
		{
			get { return _cssFiles; }
		}

		public ImageManagerDialogConfiguration ImageManager
		{
			get { return _imageManager; }
		}

		public FileManagerDialogConfiguration DocumentManager
		{
			get { return _documentManager; }
		}

		public FileManagerDialogConfiguration FlashManager
		{
			get { return _flashManager; }
		}

		public FileManagerDialogConfiguration MediaManager
		{
			get { return _mediaManager; }
		}

		public FileManagerDialogConfiguration TemplateManager
		{
			get { return _templateManager; }
		}

		public FileManagerDialogConfiguration SilverlightManager
		{
			get { return _silverlightManager; }
		}

		public SpellCheckSettings SpellCheckSettings
		{
			get { return _spellCheckSettings; }
		}

		public TrackChangesSettings TrackChangesSettings
		{
			get { return _trackChangesSettings; }
		}

		public List<EditorToolGroup> Tools
		{
			get { return _tools; }
		}

		public DialogOpener DialogOpener
		{
			get { return _dialogOpener; }
		}

		/// <summary>
		/// Setting a new file loads its tool groups at once; setting the file already loaded keeps
		/// the tools as they are, removals included.
		/// </summary>
		public string ToolsFile
		{
			get { return _toolsFile; }
			set
			{
				value = value ?? string.Empty;
				if (value != _toolsFile)
				{
					_toolsFile = value;
					LoadTools();
				}
			}
		}

		public ScriptManager ScriptManager
		{
			get { return Page == null ? null : ScriptManager.GetCurrent(Page); }
		}

		public void EnableFilter(EditorFilters filter)
		{
			ContentFilters |= filter;
		}

		public void DisableFilter(EditorFilters filter)
		{
			ContentFilters &= ~filter;
		}

		public bool ContainsTool(string name)
		{
			return _tools.Exists(delegate(EditorToolGroup group) { return group.FindTool(name) != null; });
		}

		public DialogDefinition GetDialogDefinition(string name)
		{
			DialogDefinition definition;
			if (!_dialogs.TryGetValue(name, out definition))
			{
				definition = new DialogDefinition();
				_dialogs[name] = definition;
			}
			return definition;
		}

		/// <summary>
		/// The settings of a file browsing dialog; the image editor works on the image manager's
		/// files.
		/// </summary>
		private FileManagerDialogConfiguration GetManager(string name)
		{
			switch (name)
			{
				case "ImageManager":
				case "ImageEditor":
					return ImageManager;
				case "DocumentManager":
					return DocumentManager;
				case "FlashManager":
					return FlashManager;
				case "MediaManager":
					return MediaManager;
				case "TemplateManager":
					return TemplateManager;
				default:
					return SilverlightManager;
			}
		}

		private void LoadTools()
		{
			_tools.Clear();
			if (_toolsFile.Length == 0)
			{
				return;
			}
			string file = _toolsFile.StartsWith("~") || _toolsFile.StartsWith("/") ? HttpContext.Current.Server.MapPath(_toolsFile) : _toolsFile;
			if (!File.Exists(file))
			{
				return;
			}
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.Load(file);
			foreach (XmlElement groupElement in document.DocumentElement.SelectNodes("tools"))
			{
				EditorToolGroup group = new EditorToolGroup();
				group.Name = groupElement.GetAttribute("name");
				foreach (XmlElement toolElement in groupElement.SelectNodes("tool"))
				{
					group.Tools.Add(new EditorTool(toolElement.GetAttribute("name")));
				}
				_tools.Add(group);
			}
		}

		protected virtual void ControlPreRender()
		{
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			ControlPreRender();
			// With no script manager on the page, this stub still renders and only skips its
			// client script, unlike the library's controls, which require a ScriptManager on the
			// page and throw without one.
			if (ScriptManager != null)
			{
				ScriptManager.RegisterScriptControl(this);
			}
		}

		/// <summary>
		/// The address that opens a dialog: its name and its parameters, with the paths, patterns
		/// and provider of the file manager it browses.
		/// </summary>
		private string GetDialogUrl(string name)
		{
			DialogParameters parameters = new DialogParameters();
			foreach (System.Collections.DictionaryEntry entry in GetDialogDefinition(name).Parameters.Values)
			{
				parameters[(string)entry.Key] = entry.Value;
			}
			GetManager(name).AddTo(parameters);
			return ResolveUrl(DialogHandlerUrl) + "?DialogName=" + name + "&dp=" + HttpUtility.UrlEncode(DialogHandlerNoSession.Serialize(parameters));
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (ScriptManager != null && !DesignMode)
			{
				ScriptManager.RegisterScriptDescriptors(this);
			}
			AddAttributesToRender(writer);
			writer.AddAttribute("lang", Language);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);

			// An editor that takes its tools from another one shows no toolbar of its own.
			if (string.IsNullOrEmpty(ToolProviderID) || ToolProviderID == ClientID)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "reToolbar");
				writer.RenderBeginTag(HtmlTextWriterTag.Div);
				foreach (EditorToolGroup group in _tools)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Class, "reToolGroup");
					writer.AddAttribute(HtmlTextWriterAttribute.Title, group.Name);
					writer.RenderBeginTag(HtmlTextWriterTag.Span);
					foreach (EditorTool tool in group.Tools)
					{
						RenderTool(writer, tool.Name);
					}
					writer.RenderEndTag();
				}
				writer.RenderEndTag();
			}

			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_contentHiddenTextarea");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute("data-cssfiles", string.Join(",", _cssFiles.ToArray()));
			writer.AddAttribute(HtmlTextWriterAttribute.Style, "width:100%;height:" + (Height.IsEmpty ? "200px" : Height.ToString()));
			writer.RenderBeginTag(HtmlTextWriterTag.Textarea);
			writer.WriteEncodedText(Content);
			writer.RenderEndTag();
			if (_hasDialogs)
			{
				_dialogOpener.RenderControl(writer);
			}
			writer.RenderEndTag();
		}

		private void RenderTool(HtmlTextWriter writer, string name)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "reTool");
			writer.AddAttribute(HtmlTextWriterAttribute.Title, name);
			bool isDialog = Array.IndexOf(FileManagers, name) >= 0 || name == "ImageEditor";
			if (isDialog && !string.IsNullOrEmpty(DialogHandlerUrl))
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Href, GetDialogUrl(name));
				writer.AddAttribute(HtmlTextWriterAttribute.Target, _dialogOpener.Window.ClientID);
				_hasDialogs = true;
				writer.RenderBeginTag(HtmlTextWriterTag.A);
			}
			else
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Span);
			}
			writer.WriteEncodedText(name);
			writer.RenderEndTag();
		}

		public IEnumerable<ScriptReference> GetScriptReferences()
		{
			return ScriptObjectBuilder.GetScriptReferences(GetType());
		}

		IEnumerable<ScriptDescriptor> IScriptControl.GetScriptDescriptors()
		{
			ScriptControlDescriptor descriptor = new ScriptControlDescriptor("Telerik.Web.UI.RadEditor", ClientID);
			descriptor.AddProperty("clientLoad", OnClientLoad);
			descriptor.AddProperty("editModes", (int)EditModes);
			descriptor.AddProperty("toolProviderID", ToolProviderID);
			return new ScriptDescriptor[] { descriptor };
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string content = postCollection[postDataKey];
			if (content == null)
			{
				return false;
			}
			if ((ContentFilters & EditorFilters.RemoveScripts) != 0)
			{
				content = Regex.Replace(content, @"<script[^>]*>[\s\S]*?</script>", string.Empty, RegexOptions.IgnoreCase);
			}
			Content = content;
			return false;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
		}
	}

	public static class CssRegistration
	{
		/// <summary>
		/// Links the stylesheet in the head of the page being served, once per page.
		/// </summary>
		public static void Register(string url)
		{
			Page page = HttpContext.Current.Handler as Page;
			if (page == null || page.Header == null || page.Items["CssRegistration:" + url] != null)
			{
				return;
			}
			page.Items["CssRegistration:" + url] = true;
			HtmlLink link = new HtmlLink();
			link.Href = url;
			link.Attributes["rel"] = "stylesheet";
			link.Attributes["type"] = "text/css";
			page.Header.Controls.Add(link);
		}
	}
}

namespace Telerik.Web.UI.Editor
{
	public static class AccessibleRadEditor
	{
		public static void MakeAccessible(RadEditor editor)
		{
			editor.IsInAccessibleMode = true;
		}
	}
}

namespace Telerik.Web.UI.Editor.DialogControls
{
	/// <summary>
	/// Opens the editor's dialogs: its window is the frame that the dialog links target.
	/// </summary>
	public class DialogOpener : Control
	{
		private readonly HtmlGenericControl _window = new HtmlGenericControl("iframe");

		public DialogOpener()
		{
			ID = "DialogOpener";
			_window.ID = "Window";
			_window.Attributes["style"] = "width:100%;height:320px;border:1px solid #ccc";
			Controls.Add(_window);
		}

		public Control Window
		{
			get { return _window; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			_window.Attributes["name"] = _window.ClientID;
			base.Render(writer);
		}
	}
}
