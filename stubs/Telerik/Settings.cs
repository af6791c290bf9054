// Stand-in for the rich-text editor library: the editor's settings types, written from the
// plug-in's calls only.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Telerik.Web.UI
{
	[Flags]
	public enum EditorFilters
	{
		None = 0,
		RemoveScripts = 1,
		ConvertFontToSpan = 2,
		FixUlBoldItalic = 4,
		DefaultFilters = RemoveScripts | ConvertFontToSpan | FixUlBoldItalic
	}

	[Flags]
	public enum EditModes
	{
		Design = 1,
		Html = 2,
		Preview = 4,
		All = Design | Html | Preview
	}

	public enum EditorToolbarMode { Default, Floating, PageTop, ShowOnFocus }

	[Flags]
	public enum EditorStripFormattingOptions { None = 0, MSWord = 1, Css = 2, Font = 4, Span = 8, All = 15 }

	public enum EditorContentAreaMode { Iframe, Div }

	public enum EditorNewLineModes { P, Br, Div }

	public enum ImageManagerViewMode { Default, Grid, Thumbnails }

	[Flags]
	public enum FragmentIgnoreOptions { None = 0, EmailAddresses = 1, Urls = 2, FileNames = 4, All = 7 }

	[Flags]
	public enum WordIgnoreOptions { None = 0, UPPERCASE = 1, WordsWithNumbers = 2, WordsWithCapitals = 4, RepeatedWords = 8 }

	public enum SpellCheckProvider { TelerikProvider, PhoneticProvider, EditDistanceProvider }

	public class SpellCheckSettings
	{
		public string DictionaryPath { get; set; }
		public string AjaxUrl { get; set; }
		public bool AllowAddCustom { get; set; }
		public string CustomDictionarySourceTypeName { get; set; }
		public string CustomDictionarySuffix { get; set; }
		public string DictionaryLanguage { get; set; }
		public int EditDistance { get; set; }
		public FragmentIgnoreOptions FragmentIgnoreOptions { get; set; }
		public SpellCheckProvider SpellCheckProvider { get; set; }
		public WordIgnoreOptions WordIgnoreOptions { get; set; }
	}

	public class TrackChangesSettings
	{
		public string Author { get; set; }
		public string UserCssId { get; set; }
		public bool CanAcceptTrackChanges { get; set; }
	}

	/// <summary>
	/// Settings of one file manager dialog: the paths it shows, uploads to and deletes from, the
	/// file patterns it lists and the content provider that serves it.
	/// </summary>
	public class FileManagerDialogConfiguration
	{
		private string[] _viewPaths = new string[0];
		private string[] _uploadPaths = new string[0];
		private string[] _deletePaths = new string[0];
		private string[] _searchPatterns = new string[] { "*.*" };

		public string[] ViewPaths
		{
			get { return _viewPaths; }
			set { _viewPaths = value ?? new string[0]; }
		}

		public string[] UploadPaths
		{
			get { return _uploadPaths; }
			set { _uploadPaths = value ?? new string[0]; }
		}

		public string[] DeletePaths
		{
			get { return _deletePaths; }
			set { _deletePaths = value ?? new string[0]; }
		}

		public string[] SearchPatterns
		{
			get { return _searchPatterns; }
			set { _searchPatterns = value ?? new string[0]; }
		}

		public string ContentProviderTypeName { get; set; }
		public bool EnableAsyncUpload { get; set; }
		public int MaxUploadFileSize { get; set; }

		/// <summary>
		/// The values the dialog page reads back to build its content provider.
		/// </summary>
		internal void AddTo(DialogParameters parameters)
		{
			parameters["ViewPaths"] = ViewPaths;
			parameters["UploadPaths"] = UploadPaths;
			parameters["DeletePaths"] = DeletePaths;
			parameters["SearchPatterns"] = SearchPatterns;
			parameters["FileBrowserContentProviderTypeName"] = ContentProviderTypeName ?? string.Empty;
			parameters["MaxUploadFileSize"] = MaxUploadFileSize;
		}
	}

	public class ImageManagerDialogConfiguration : FileManagerDialogConfiguration
	{
		public ImageManagerViewMode ViewMode { get; set; }
		public string ImageEditorHttpHandlerUrl { get; set; }
	}

	public class EditorTool
	{
		public EditorTool(string name)
		{
			Name = name;
		}

		public string Name { get; set; }
	}

	public class EditorToolGroup
	{
		private readonly List<EditorTool> _tools = new List<EditorTool>();

		public string Name { get; set; }

		public List<EditorTool> Tools
		{
			get { return _tools; }
		}

		public EditorTool FindTool(string name)
		{
			return _tools.Find(delegate(EditorTool tool) { return tool.Name == name; });
		}
	}

	public class DialogDefinition
	{
		private readonly DialogParameters _parameters = new DialogParameters();

		public DialogParameters Parameters
		{
			get { return _parameters; }
		}
	}

	/// <summary>
	/// Named values handed to a dialog page.
	/// </summary>
	[Serializable]
	public class DialogParameters
	{
		private readonly Hashtable _values = new Hashtable();

		public object this[string key]
		{
			get { return _values[key]; }
			set { _values[key] = value; }
		}

		public int Count
		{
			get { return _values.Count; }
		}

		public void Add(string key, object value)
		{
			_values[key] = value;
		}

		internal Hashtable Values
		{
			get { return _values; }
		}
	}
}
