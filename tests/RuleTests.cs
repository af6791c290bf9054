/*
 * Checks, one rule at a time, the pieces the job tests rest on. TestEditor opens up the editor's
 * init and pre-render steps, so its configuration can be read back without a page request. Most
 * rules run through Run, which builds a string inside the site's domain, and compare that string
 * against an expected value. Within that code, Request has to come first, because it installs the
 * HttpContext that SPContext, SharePointContext and the editor read. Provider then initialises
 * SharePointContext from that context before it creates an SPContentProvider. The remaining rules
 * go through Browser posts, like the job tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Telerik.SharePoint;
using Telerik.SharePoint.Editor;
using Telerik.Web.UI.Widgets;
using Xunit;

namespace Tests
{
	/// <summary>
	/// An editor driven through its own lifecycle steps, outside a page request.
	/// </summary>
	public class TestEditor : SPRadEditor
	{
		public TestEditor()
		{
			// The editor gets a bare Page of its own, because it is never added to a real page's
			// control tree.
			Page = new Page();
		}

		public void RunInit()
		{
			OnInit(EventArgs.Empty);
		}

		public void RunPreRender()
		{
			// Calls the editor's ControlPreRender step directly; the configuration assertions read
			// values only after this step.
			ControlPreRender();
		}
	}

	/// <summary>
	/// The rules the jobs rest on. The code given to Run executes in the site's domain.
	/// </summary>
	public class RuleTests
	{
		private static string Run(Func<string, string> code, string argument = "")
		{
			// Only the string argument goes into the site's domain, and only the returned string
			// comes back.
			return Site.Instance.Run(code, argument);
		}

		/// <summary>
		/// Makes <paramref name="url"/> (server-relative, with its query) the request being served.
		/// </summary>
		private static HttpContext Request(string url)
		{
			// Splits at '?' into path and query. For "/Notes/EditForm.aspx?ID=1" this gives
			// "Notes/EditForm.aspx" and "ID=1", and a URL without '?' gets an empty query. Only
			// the first two parts are used.
			string[] parts = url.Split('?');
			HttpContext.Current = new HttpContext(new Example.WorkerRequest(parts[0].TrimStart('/'), parts.Length > 1 ? parts[1] : string.Empty, "GET", "127.0.0.1:8080", null, null));
			return HttpContext.Current;
		}

		private static SPContentProvider Provider(string url, bool displayNotFound, bool automatic, params string[] patterns)
		{
			// The request comes first, because the context web read here comes from it. One flag
			// sets both automatic approval and automatic publishing. The provider is built with
			// the given search patterns and empty view, upload and delete paths.
			HttpContext context = Request(url);
			SPContextOptions options = new SPContextOptions();
			options.DisplayNotFoundLibraries = displayNotFound;
			options.EnableAutomaticApprove = automatic;
			options.EnableAutomaticPublish = automatic;
			SharePointContext.Init(context, "http://127.0.0.1:8080", SPControl.GetContextWeb(context).ServerRelativeUrl, string.Empty, options);
			return new SPContentProvider(context, patterns, new string[0], new string[0], new string[0], string.Empty, string.Empty);
		}

		/// <summary>
		/// Produces "name:folders,files", with folders first and each marked by a trailing slash,
		/// for example "Documents:Archive/,Welcome.txt".
		/// </summary>
		private static string Names(DirectoryItem item)
		{
			List<string> names = new List<string>();
			foreach (DirectoryItem folder in item.Directories)
			{
				names.Add(folder.Name + "/");
			}
			foreach (FileItem file in item.Files)
			{
				names.Add(file.Name);
			}
			return item.Name + ":" + string.Join(",", names.ToArray());
		}

		private static SPFolder Folder(string url)
		{
			return new SPSite(url).OpenWeb().GetFolder(url);
		}

		private static byte[] Picture()
		{
			// Produces the bytes of a 2 by 2 PNG.
			MemoryStream stream = new MemoryStream();
			new Bitmap(2, 2).Save(stream, ImageFormat.Png);
			return stream.ToArray();
		}

		[Fact]
		public void ProviderResolvesFoldersAcrossWebsByPattern()
		{
			// The expected parts, in order, are the following. The *.txt provider on the sub-web
			// lists only text files, also in the root web's Documents. "*.*" adds Report.pdf, and
			// "/Documents" without a slash resolves like "/Documents/". Forms and Missing both
			// come back as empty NOT FOUND items. With DisplayNotFoundLibraries off, Missing gives
			// null. GetPath drops the last segment, so "/a/b/c.jpg" gives "/a/b/" and "/a/b/"
			// gives "/a/".
			Assert.Equal("Shared:Plan.txt|Documents:Archive/,Welcome.txt|Documents:Archive/,Welcome.txt,Report.pdf|NOT FOUND:|NOT FOUND:|null|/a/b/ /a/", Run(_ =>
			{
				// Creates the Forms folder when absent, so its NOT FOUND result does not depend on
				// the folder missing.
				if (Folder("/Documents/Forms").Exists == false)
				{
					Folder("/Documents").SubFolders.Add("Forms");
				}
				SPContentProvider sub = Provider("/sub/Default.aspx", true, true, "*.txt");
				SPContentProvider all = Provider("/sub/Default.aspx", true, true, "*.*");
				return Names(sub.ResolveDirectory("/sub/Shared/")) + "|" + Names(sub.ResolveDirectory("/Documents/")) + "|" + Names(all.ResolveDirectory("/Documents"))
					+ "|" + Names(sub.ResolveDirectory("/Documents/Forms/")) + "|" + Names(sub.ResolveDirectory("/Missing/"))
					+ "|" + (Provider("/Default.aspx", false, true).ResolveDirectory("/Missing/") == null ? "null" : "item")
					+ "|" + sub.GetPath("/a/b/c.jpg") + " " + sub.GetPath("/a/b/");
			}));
		}

		[Fact]
		public void ProviderTakesPermissionsFromTheList()
		{
			// The ReadOnly library grants only Read and Archive grants all three. The write check
			// on ReadOnly fails, the delete check on Documents passes, and the write check on a
			// missing folder comes back true.
			Assert.Equal("Read|Read, Upload, Delete|False True True", Run(_ =>
			{
				SPContentProvider provider = Provider("/Default.aspx", true, true, "*.*");
				return provider.ResolveDirectory("/ReadOnly/").Permissions + "|" + provider.ResolveDirectory("/Documents/Archive/").Permissions
					+ "|" + provider.CheckWritePermissions("/ReadOnly/") + " " + provider.CheckDeletePermissions("/Documents/") + " " + provider.CheckWritePermissions("/Missing/");
			}));
		}

		[Fact]
		public void ProviderStoresThroughCheckOutThenApprovesOrPublishes()
		{
			Assert.Equal("Published Draft Published Draft Published None 2", Run(_ =>
			{
				StringBuilder levels = new StringBuilder();
				// a.png goes in with automatic approve and publish and b.png without, in a drafts
				// library and in an approvals library. Each stored file's level is recorded in
				// order.
				foreach (string url in new string[] { "/Drafts/a.png", "/Drafts/b.png", "/Approvals/a.png", "/Approvals/b.png" })
				{
					Provider("/Default.aspx", true, url.EndsWith("a.png")).StoreBitmap(new Bitmap(1, 1), url, ImageFormat.Png);
					levels.Append(new SPSite(url).RootWeb.GetFile(url).Level).Append(' ');
				}
				// Overwrites an existing file. The final expected fields show it published again,
				// not left checked out, and holding the new 2 pixel wide image.
				Provider("/Default.aspx", true, true).StoreBitmap(new Bitmap(2, 2), "/Drafts/a.png", ImageFormat.Png);
				SPFile stored = new SPSite("/").RootWeb.GetFile("/Drafts/a.png");
				return levels.ToString() + stored.Level + " " + stored.CheckOutType + " " + Image.FromStream(new MemoryStream(stored.OpenBinary())).Width;
			}));
		}

		[Fact]
		public void ProviderReportsMovesItCannotMake()
		{
			Assert.Equal("NewFileAlreadyExists|FileNotFound|NewFolderAlreadyExists|FolderNotFound||True", Run(_ =>
			{
				SPFolder moves = Folder("/Drafts").SubFolders.Add("Moves");
				moves.Files.Add("one.txt", new byte[] { 1 });
				moves.Files.Add("two.txt", new byte[] { 2 });
				moves.SubFolders.Add("Other");
				moves.SubFolders.Add("Target");
				SPContentProvider provider = Provider("/Default.aspx", true, true, "*.*");
				// This rename runs first and is expected to return an empty string and leave
				// three.txt in Target. Every move in the return expression therefore runs after it
				// and finds three.txt already there.
				string renamed = provider.MoveFile("/Drafts/Moves/two.txt", "/Drafts/Moves/Target/three.txt");
				bool moved = moves.ParentWeb.GetFile("/Drafts/Moves/Target/three.txt").Exists;
				// Moving onto an existing file or folder, or from a missing one, returns the
				// matching error name: NewFileAlreadyExists, FileNotFound, NewFolderAlreadyExists,
				// FolderNotFound.
				return provider.MoveFile("/Drafts/Moves/one.txt", "/Drafts/Moves/Target/three.txt") + "|" + provider.MoveFile("/Drafts/Moves/none.txt", "/Drafts/Moves/x.txt")
					+ "|" + provider.MoveDirectory("/Drafts/Moves/Other/", "/Drafts/Moves/Target") + "|" + provider.MoveDirectory("/Drafts/Moves/None/", "/Drafts/Moves/x")
					+ "|" + renamed + "|" + moved;
			}));
		}

		[Fact]
		public void EditorReadsItsConfigFile()
		{
			// The expected values, in order, are the following. The Skin property appears as
			// RuntimeSkin. "floating" parses to Floating whatever its case. Comma lists parse into
			// flag values. MaxImageSize becomes the image manager's upload limit. The SPOptions-
			// prefix reaches SPOptions. ImagesPaths fills the image manager's view and upload
			// paths and also follows /Documents in the document manager's view paths, of which
			// only the first two are compared.
			Assert.Equal("Skin2 True 300px Floating RemoveScripts, FixUlBoldItalic Html, Preview 5 False|/Images|/Images|/Documents,/Images|Invalid Configuration File: ~/broken.xml", Run(_ =>
			{
				Request("/Default.aspx");
				File.WriteAllText(HttpContext.Current.Server.MapPath("~/rules.xml"), "<c><property name=\"Skin\">Skin2</property><property name=\"UseSharedToolbar\">true</property>"
					+ "<property name=\"Width\">300px</property><property name=\"ToolbarMode\">floating</property><property name=\"ContentFilters\">RemoveScripts, FixUlBoldItalic</property>"
					+ "<property name=\"EditModes\">Html, Preview</property><property name=\"MaxImageSize\">5</property><property name=\"SPOptions-DisplayNotFoundLibraries\">false</property>"
					+ "<property name=\"ImagesPaths\"><item>/Images</item></property></c>");
				File.WriteAllText(HttpContext.Current.Server.MapPath("~/broken.xml"), "<c><property");
				TestEditor editor = new TestEditor();
				// ConfigFile is set before init, so init reads it, and the values are read only
				// after pre-render.
				editor.ConfigFile = "~/rules.xml";
				editor.RunInit();
				editor.RunPreRender();
				string read = editor.RuntimeSkin + " " + editor.UseSharedToolbar + " " + editor.Width + " " + editor.ToolbarMode + " " + editor.ContentFilters + " " + editor.EditModes
					+ " " + editor.ImageManager.MaxUploadFileSize + " " + editor.SPOptions.DisplayNotFoundLibraries + "|" + string.Join(",", editor.ImageManager.ViewPaths)
					+ "|" + string.Join(",", editor.ImageManager.UploadPaths) + "|" + string.Join(",", editor.DocumentManager.ViewPaths, 0, 2);
				try
				{
					// The broken file is expected to throw as soon as ConfigFile is assigned. If
					// it does not throw, the result lacks the message part and the comparison
					// fails.
					editor.ConfigFile = "~/broken.xml";
					return read;
				}
				catch (Exception e)
				{
					// Keeps the message up to its first ". ", here "Invalid Configuration File:
					// ~/broken.xml".
					return read + "|" + e.Message.Substring(0, e.Message.IndexOf(". "));
				}
			}));
		}

		[Fact]
		public void EditorPrefersWebThenSiteThenListFiles()
		{
			Assert.Equal("plain list site web", Run(_ =>
			{
				HttpContext context = Request("/Notes/EditForm.aspx?ID=1");
				TestEditor editor = new TestEditor();
				StringBuilder found = new StringBuilder();
				// Each pass asks which file is chosen and then writes one more candidate file for
				// the next pass. With no file the plain name comes back. Then the list file
				// appears, then the site file, which wins over the list file, then the web file,
				// which wins over both. The file written on the last pass is never read.
				foreach (Guid id in new Guid[] { SPContext.Current.List.ID, SPContext.Current.Site.ID, SPContext.Current.Web.ID, Guid.Empty })
				{
					string chosen = editor.SetWebSpecificConfiguration("~/scope.xml");
					// The web ID is checked before the site ID; a name with neither counts as the
					// list's file.
					found.Append(chosen == "~/scope.xml" ? "plain" : chosen.Contains(SPContext.Current.Web.ID.ToString()) ? "web"
						: chosen.Contains(SPContext.Current.Site.ID.ToString()) ? "site" : "list").Append(' ');
					// The "B" format puts the Guid in braces, giving names like ~/scope{...}.xml
					// next to the plain file.
					File.WriteAllText(context.Server.MapPath("~/scope" + id.ToString("B") + ".xml"), "<c/>");
				}
				return found.ToString().Trim();
			}));
		}

		[Fact]
		public void EditorWritesDefaultsAndClientParameters()
		{
			string script = Run(_ =>
			{
				Request("/sub/Default.aspx");
				// German culture during init is expected to select the LCID 1031 folder for the
				// content CSS file. The culture is reset before anything else is read.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				TestEditor editor = new TestEditor();
				editor.ID = "Ed";
				editor.AllowExternalUrls = false;
				editor.EditorBackgroundColor = Color.Red;
				editor.OnClientLoad = "My\"Load";
				editor.RunInit();
				Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
				// The client parameters script is private, so it is taken by reflection, and
				// before pre-render.
				object parameters = typeof(SPRadEditor).GetMethod("GetClientParametersScript", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, null);
				editor.RunPreRender();
				// CssFiles comes first, so StartsWith can check its first entry.
				return string.Join(",", editor.CssFiles.ToArray()) + "\n" + parameters + editor.OnClientLoad;
			});
			Assert.StartsWith("/_layouts/1031/styles/HtmlEditorStyles.css\n", script);
			Assert.Contains("RadEditorClientDialogParameters['Ed'].AllowExternalUrls = false;", script);
			Assert.Contains("RadEditorClientDialogParameters['Ed'].CurrentWebBaseUrl = 'http://127.0.0.1:8080/sub';", script);
			Assert.Contains("RadEditorClientDialogParameters['Ed'].EditorBackgroundColor = 'Red';", script);
			// The double quote in OnClientLoad is expected to come out as a single quote inside
			// the double-quoted LoadFunction string. After pre-render, OnClientLoad itself reads
			// RadEditorClientLoad.
			Assert.Contains("RadEditorClientDialogParameters['Ed'].LoadFunction = \"My'Load\";", script);
			Assert.EndsWith("RadEditorClientLoad", script);
		}

		[Fact]
		public void SpecialTagsSurviveAsEncodedBlocks()
		{
			const string Html = "<p>a</p><script type=\"text/javascript\">go();</script><iframe src=\"x\"></iframe><embed src=\"y\" />";
			// Escaping hides script, iframe and embed tags in display:none pre blocks with the id
			// RadEditorEncodedTag, and unescaping gives back the exact input. Two tags separated
			// by other HTML get a pre block each.
			string escaped = EditorTools.EscapeSpecialTags(Html);
			Assert.DoesNotContain("<script", escaped);
			Assert.DoesNotContain("<embed", escaped);
			Assert.StartsWith("<p>a</p><pre style=\"display:none\" id=\"RadEditorEncodedTag\">", escaped);
			Assert.Equal(Html, EditorTools.UnEscapeSpecialTags(escaped));
			Assert.Contains("</pre><p>between</p><pre", EditorTools.EscapeSpecialTags("<script>a();</script><p>between</p><script>b();</script>"));
			// The Html constant goes in as Run's argument. With AllowSpecialTags on, the field's
			// Value returns the escaped blocks as stored. With it off, Value and Text both return
			// the unescaped HTML.
			Assert.Equal(escaped + "|" + Html + "|" + Html, Run(html =>
			{
				Request("/Pages/Default.aspx?ID=1");
				Telerik.SharePoint.FieldEditor.RadHtmlField field = new Telerik.SharePoint.FieldEditor.RadHtmlField();
				field.ControlMode = SPControlMode.Display;
				field.AllowSpecialTags = true;
				field.Value = EditorTools.EscapeSpecialTags(html);
				string special = (string)field.Value;
				field.AllowSpecialTags = false;
				return special + "|" + field.Value + "|" + field.Text;
			}, Html));
		}

		[Fact]
		public void PublishingFieldValidatesItsHtml()
		{
			const string Url = "/Pages/Default.aspx?ID=1";
			string page = Browser.Get(Url).Text;
			string editor = Regex.Match(page, "<textarea id=\"SummaryField_\\w*_contentHiddenTextarea\" name=\"([^\"]+)\"").Groups[1].Value;
			// A reusable fragment header as the publishing editor stores it, which the correction
			// must keep in front of the content.
			string header = "<div id=\"__publishingReusableFragmentIdSection\"><a href=\"/ReusableContent/2_.000\">2</a></div>";
			// An iframe fails validation. The auto-correct script receives the header and the
			// content with the iframe removed.
			string invalid = Browser.Post(Url, page, editor, header + "<p>ok</p><iframe src=\"x\"></iframe>", "SaveButton", "Save").Text;
			Assert.Contains("This field does not allow script, iframe, object, embed or form tags. FieldControlsValidationClickAutoCorrect", invalid);
			Assert.Contains("RadEditorCorrect(\"SummaryField_ctl02\",\"" + HttpUtility.JavaScriptStringEncode(header + "<p>ok</p>") + "\")", invalid);
			// When the forbidden tag comes before the header, the correction puts the header first
			// and keeps the now empty div.
			string before = Browser.Post(Url, page, editor, "<div><iframe src=\"x\"></iframe></div>" + header + "<p>ok</p>", "SaveButton", "Save").Text;
			Assert.Contains("RadEditorCorrect(\"SummaryField_ctl02\",\"" + HttpUtility.JavaScriptStringEncode(header + "<div></div><p>ok</p>") + "\")", before);
			// Empty content fails the required check and gets no auto-correct script. The display
			// page must never render the iframe.
			string empty = Browser.Post(Url, page, editor, string.Empty, "SaveButton", "Save").Text;
			Assert.Contains("<span class=\"ms-formvalidation\">FieldControlsValidationRequiredContent</span>", empty);
			Assert.DoesNotContain("RadEditorCorrect(\"", empty);
			Assert.DoesNotContain("<iframe src=\"x\">", Browser.Get(Url + "&Mode=Display").Text);
		}

		[Fact]
		public void ToolPartContentRoundTripsItsEncoding()
		{
			const string Url = "/WebPart.aspx?SelectedWebPart=ContentPart";
			const string Html = "<p>50% off, 100%3C and %25</p>";
			string page = Browser.Get(Url).Text;
			// Percent signs are encoded first, so the literal "%3C" in the text becomes "%253C"
			// and cannot be read as an encoded "<". Encoding "%" after "<" would instead turn the
			// "%3C" made for "<" into "%253C".
			string encoded = Html.Replace("%", "%25").Replace("<", "%3C").Replace(">", "%3E");
			string applied = Browser.Post(Url, page, "ContentToolPane$ToolPart1", encoded, "ToolPane$Apply", "Apply").Text;
			// Apply must return the tool part holding the same encoded string, and the display
			// page must show the original HTML.
			Assert.Contains(">" + encoded + "</textarea>", applied);
			Assert.Contains(Html, Browser.Get("/WebPart.aspx").Text);
		}

		[Fact]
		public void ListFieldEditorSizesAndTrimsByField()
		{
			const string Feature = "src/RadEditorFeature/Feature.xml";
			Browser.WithFeature(Feature, delegate
			{
				string log = Browser.Get("/Log/EditForm.aspx?ID=1").Text;
				// The log's field gets only a 700px width, the basic tool set and edit modes 5,
				// which is Design plus Preview without Html. Its submit hook names the original
				// EntriesField_TextField. The notes field gets the enhanced tools.
				Assert.Matches("<div id=\"EntriesField_RadTextField\" [^>]*style=\"display:inline-block;width:700px;\"", log);
				Assert.Contains("title=\"BasicTools\"", log);
				Assert.DoesNotContain("EnhancedTools", log);
				Assert.Contains("\"editModes\":5", log);
				Assert.Contains("Telerik_SP_RichTextSubmit(editor,'EntriesField_TextField')", log);
				Assert.Contains("title=\"EnhancedTools\"", Browser.Get("/Notes/EditForm.aspx?ID=1").Text);
			});
		}

		[Fact]
		public void ContextComesFromTheRequestValues()
		{
			Assert.Equal("/sub /sub / /", Run(_ =>
			{
				string subId = new SPSite("/").OpenWeb("/sub").ID.ToString();
				// The first URL has WebUrl=/sub and gives /sub. In the second, WebID holds the
				// sub-web's ID with a "|1" suffix and wins over WebUrl=/. In the third, WebUrl=/
				// wins over the /sub request path when WebID is empty. The last URL has no query
				// and falls back to its path, the root web.
				string[] urls =
				{
					"/Default.aspx?SiteUrl=http%3A%2F%2F127.0.0.1%3A8080&WebUrl=%2Fsub&WebID=",
					"/Default.aspx?SiteUrl=http%3A%2F%2F127.0.0.1%3A8080&WebUrl=%2F&WebID=" + subId + "%7C1",
					"/sub/Default.aspx?SiteUrl=http%3A%2F%2F127.0.0.1%3A8080&WebUrl=%2F&WebID=",
					"/Default.aspx"
				};
				List<string> webs = new List<string>();
				foreach (string url in urls)
				{
					Request(url);
					webs.Add(SharePointContext.Current.Web.ServerRelativeUrl);
				}
				return string.Join(" ", webs.ToArray());
			}));
		}

		[Fact]
		public void DialogHandlerTakesItsOptionsFromTheParameters()
		{
			// Builds a document manager URL whose dp parameter is the JSON of the values a
			// dialog's parameters carry. One flag sets both DisplayNotFoundLibraries and
			// EnableAutomaticPublish, and /Missing is one of the view paths.
			Func<bool, string> dialog = options => "/wpresources/RadEditorSharePoint/Resources/Telerik.Web.UI.DialogHandler.aspx?DialogName=DocumentManager&path=/Drafts/&dp=" + HttpUtility.UrlEncode(new JavaScriptSerializer().Serialize(new Dictionary<string, object>
			{
				{ "SiteUrl", "http://127.0.0.1:8080" }, { "WebUrl", "/" }, { "WebID", string.Empty },
				{ "DisplayNotFoundLibraries", options }, { "EnableAutomaticPublish", options },
				{ "FileBrowserContentProviderTypeName", typeof(SPContentProvider).AssemblyQualifiedName },
				{ "ViewPaths", new string[] { "/Missing", "/Drafts" } }, { "UploadPaths", new string[0] }, { "DeletePaths", new string[0] }, { "SearchPatterns", new string[] { "*.*" } }
			}));
			// With the flag on, the missing library is listed as NOT FOUND; with it off, it is
			// left out, and an upload stays a draft.
			Assert.Contains("<li>NOT FOUND<ul>", Browser.Get(dialog(true)).Text);
			Assert.DoesNotContain("NOT FOUND", Browser.PostFile(dialog(false), "draft.txt", new byte[] { 1 }, "command", "upload").Text);
			Browser.PostFile(dialog(true), "final.txt", new byte[] { 1 }, "command", "upload");
			Assert.Equal("Draft Published", Run(_ => new SPSite("/").RootWeb.GetFile("/Drafts/draft.txt").Level + " " + new SPSite("/").RootWeb.GetFile("/Drafts/final.txt").Level));
			// The checkHandler query is expected to answer with the plain text DialogHandler.
			Assert.Equal("DialogHandler", Browser.Get(dialog(true) + "&checkHandler=1").Text);
		}
	}
}
