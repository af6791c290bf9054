/*
 * Drives the example site end to end. Pages are fetched through Browser, forms are posted back
 * with one changed field and a submit button, and features are switched on and off, while
 * Site.Instance.Run reads files from inside the site's domain. Every assertion matches rendered
 * markup as plain text, so it depends on exact client IDs such as ContentPart_ctl00 and on
 * textarea content arriving HTML-encoded. Several tests change stored site state, and some of them
 * end by putting it back (the language reset to en-US, Install after Uninstall) so later requests
 * meet the same site.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Tests
{
	/// <summary>
	/// One test a job, started as its user starts it in the example site.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// The list feature is switched in two tests, and the handler feature is installed and
		/// uninstalled in one.
		/// </summary>
		private const string ListFeature = "src/RadEditorFeature/Feature.xml";
		private const string HandlerFeature = "src/Features/RadEditorHandler/Feature.xml";
		/// <summary>
		/// Opens the web part page in edit mode for the part whose client IDs start with
		/// ContentPart, so its tool panes and editor textarea are rendered.
		/// </summary>
		private const string EditPage = "/WebPart.aspx?SelectedWebPart=ContentPart";

		/// <summary>
		/// Captures the first href whose value contains DialogName=&lt;dialog&gt; and HTML-decodes
		/// it, so "?DialogName=ImageManager&amp;amp;dp=x" becomes
		/// "?DialogName=ImageManager&amp;dp=x" before it is requested. No match gives an empty
		/// string. The dialog name goes into the pattern unescaped.
		/// </summary>
		private static string Link(string page, string dialog)
		{
			return HttpUtility.HtmlDecode(Regex.Match(page, "href=\"([^\"]*DialogName=" + dialog + "[^\"]*)\"").Groups[1].Value);
		}

		/// <summary>
		/// The posted name of the editor whose client ID starts with <paramref name="prefix"/>.
		/// </summary>
		private static string EditorName(string page, string prefix)
		{
			// The \w* covers the generated rest of the client ID, for example "ctl02" after
			// "SummaryField_". The captured name attribute is the form key the editor posts under.
			// No match gives an empty string.
			return Regex.Match(page, "<textarea id=\"" + prefix + "\\w*_contentHiddenTextarea\" name=\"([^\"]+)\"").Groups[1].Value;
		}

		private static bool InHive(string file)
		{
			// The check runs in the site's domain, where Example.Host.ControlTemplates points at
			// the hive folder. Only strings cross back, so the bool comes back as "True" or
			// "False".
			return Site.Instance.Run(name => File.Exists(Path.Combine(Example.Host.ControlTemplates, name)).ToString(), file) == "True";
		}

		[Fact]
		public void WebPartShowsItsStoredHtml()
		{
			string page = Browser.Get("/sub/Default.aspx").Text;
			Assert.Contains("<div id=\"SubPart\" class=\"ms-WPBody\">", page);
			Assert.Contains("<p>The sub-web's web part.</p>", page);
		}

		[Fact]
		public void WebPartEditSavesTheEditorsHtml()
		{
			string page = Browser.Get(EditPage).Text;
			Assert.Contains("<textarea id=\"ContentPart_ctl00_contentHiddenTextarea\"", page);
			// The tool part field is posted percent-encoded, as the page sends it: "%3Cp%3EEdited
			// 100%25%3C/p%3E" decodes to "<p>Edited 100%</p>". The literal %25 checks that a real
			// percent sign survives.
			Example.Response ok = Browser.Post(EditPage, page, "ContentToolPane$ToolPart1", "%3Cp%3EEdited 100%25%3C/p%3E", "ToolPane$OK", "OK");
			// OK leaves edit mode with a redirect. The display page then shows the raw HTML, and
			// the edit page shows it entity-encoded inside the editor's textarea.
			Assert.Equal(302, ok.Status);
			Assert.Contains("<p>Edited 100%</p>", Browser.Get("/WebPart.aspx").Text);
			Assert.Contains("&lt;p&gt;Edited 100%&lt;/p&gt;</textarea>", Browser.Get(EditPage).Text);
		}

		[Fact]
		public void LanguageToolPartSetsTheEditorsLanguage()
		{
			string page = Browser.Get(EditPage).Text;
			Assert.Contains("<option value=\"de-DE\">", page);
			// Apply keeps the page in edit mode and returns it, so the language shows at once as a
			// lang attribute.
			string applied = Browser.Post(EditPage, page, "ToolPane$ToolPart2$ctl00", "de-DE", "ToolPane$Apply", "Apply").Text;
			Assert.Contains("lang=\"de-DE\"", applied);
			// Puts the language back to en-US so later requests do not render the editor in
			// German.
			Browser.Post(EditPage, applied, "ToolPane$ToolPart2$ctl00", "en-US", "ToolPane$Apply", "Apply");
		}

		[Fact]
		public void EditorTakesItsConfiguration()
		{
			string page = Browser.Get(EditPage).Text;
			// Each assertion checks one configured piece in the rendered page: the dialog handler
			// URL, the skin stylesheet, the extra tools script, the per-editor client parameters,
			// the content CSS file and the toolbar. The last one checks that the SPInsertWebPart
			// tool is absent from this scenario's toolbar.
			Assert.Contains("/wpresources/RadEditorSharePoint/Resources/Telerik.Web.UI.DialogHandler.aspx?DialogName=ImageManager", page);
			Assert.Contains("ToolImages/RadEditorStyles_Default.css\" rel=\"stylesheet\"", page);
			Assert.Contains("src='/wpresources/RadEditorSharePoint/Resources/SPEditorTools.js'", page);
			Assert.Contains("RadEditorClientDialogParameters['ContentPart_ctl00'].EditingScenario = \"WebPart\";", page);
			Assert.Contains("data-cssfiles=\"/_layouts/1033/styles/HtmlEditorStyles.css\"", page);
			Assert.Contains("title=\"BasicFormatting\"", page);
			Assert.DoesNotContain("SPInsertWebPart", page);
		}

		[Fact]
		public void SecondEditorSharesTheFirstsToolbar()
		{
			string page = Browser.Get("/sub/Default.aspx").Text;
			// The second editor names Editor1 as its tool provider. Editor1 renders the only
			// toolbar, and Editor2's markup starts straight with its textarea.
			Assert.Contains("\"toolProviderID\":\"Editor1\"", page);
			Assert.Matches("<div id=\"Editor1\"[^>]*>\\s*<div class=\"reToolbar\">", page);
			Assert.Matches("<div id=\"Editor2\"[^>]*>\\s*<textarea", page);
		}

		[Fact]
		public void AccessibilityFeatureSwitchesTheFiles()
		{
			// The toolbar from the accessibility files is expected only while the feature is on.
			// The assertion after the block relies on WithFeature leaving it off again.
			Browser.WithFeature("src/Features/RadEditorAccessible/Feature.xml", delegate
			{
				Assert.Contains("title=\"AccessibleTools\"", Browser.Get(EditPage).Text);
			});
			Assert.DoesNotContain("title=\"AccessibleTools\"", Browser.Get(EditPage).Text);
		}

		[Fact]
		public void FileBrowserListsAndUploads()
		{
			// The path parameter opens the Images folder of the image manager dialog.
			string images = Link(Browser.Get(EditPage).Text, "ImageManager") + "&path=/Images/";
			string dialog = Browser.Get(images).Text;
			Assert.Contains(">logo.png</a>", dialog);
			// A non-image file in the same folder must stay out of the image listing.
			Assert.DoesNotContain("notes.txt", dialog);
			// Uploads a three-byte file through the dialog's upload command. The returned listing
			// must already include it.
			string uploaded = Browser.PostFile(images, "upload.png", new byte[] { 1, 2, 3 }, "command", "upload").Text;
			Assert.Contains(">upload.png</a>", uploaded);
		}

		[Fact]
		public void PublishingFieldEditorReplacesTheBuiltInOne()
		{
			const string Feature = "src/Features/RadHtmlField/Feature.xml";
			// Without the feature, the built-in editor container is not hidden.
			Assert.DoesNotContain("display:none", Regex.Match(Browser.Get("/Pages/Default.aspx?ID=1").Text, "<div id=\"originalEditorContainer\"[^>]*>").Value);
			Browser.WithFeature(Feature, delegate
			{
				string page = Browser.Get("/Pages/Default.aspx?ID=1").Text;
				// With the feature on, the built-in editor is hidden, and the editor's textarea
				// carries the page content entity-encoded.
				Assert.Contains("<div id=\"originalEditorContainer\" style=\"display:none\">", page);
				Assert.Contains("Page &lt;i&gt;content&lt;/i&gt;.", Regex.Match(page, "<textarea id=\"PageContentEditor_contentHiddenTextarea\"[^>]*>[^<]*").Value);
				Assert.Contains("name=\"RichHtmlField$hiddenStorage\"", page);
				// The save is posted into the field's hiddenStorage input rather than under the
				// editor's own name. The display mode page must then show the new HTML.
				Browser.Post("/Pages/Default.aspx?ID=1", page, "RichHtmlField$hiddenStorage", "<p>Changed page</p>", "SaveButton", "Save");
				Assert.Contains("<p>Changed page</p>", Browser.Get("/Pages/Default.aspx?ID=1&Mode=Display").Text);
			});
		}

		[Fact]
		public void PublishingFieldControlEditsAndShowsTheField()
		{
			string page = Browser.Get("/Pages/Default.aspx?ID=1").Text;
			// The field control's toolbar leaves out table and font tools but keeps the link
			// manager.
			Assert.DoesNotContain("title=\"InsertTable\"", page);
			Assert.DoesNotContain("title=\"FontName\"", page);
			Assert.Contains("title=\"LinkManager\"", page);
			// Posts under the editor's generated name found in the page. The value then reappears
			// encoded in the edit form and raw inside the display mode's field div.
			Browser.Post("/Pages/Default.aspx?ID=1", page, EditorName(page, "SummaryField_"), "<p>New <u>summary</u></p>", "SaveButton", "Save");
			Assert.Contains("&lt;p&gt;New &lt;u&gt;summary&lt;/u&gt;&lt;/p&gt;</textarea>", Browser.Get("/Pages/Default.aspx?ID=1").Text);
			Assert.Matches("<div class=\"ms-rtestate-field\">\\s*<p>New <u>summary</u></p>", Browser.Get("/Pages/Default.aspx?ID=1&Mode=Display").Text);
		}

		[Fact]
		public void ListRichTextFieldUsesTheEditor()
		{
			// The list form shows no editor until the list feature is active.
			Assert.DoesNotContain("RadTextField", Browser.Get("/Notes/EditForm.aspx?ID=1").Text);
			Browser.WithFeature(ListFeature, delegate
			{
				string page = Browser.Get("/Notes/EditForm.aspx?ID=1").Text;
				// The built-in control is hidden and the editor takes a 140px by 700px box.
				Assert.Contains("<span id=\"BodyField_originalEditorContainer\" style=\"display:none;\">", page);
				Assert.Matches("<div id=\"BodyField_RadTextField\"[^>]*height:140px;width:700px;", page);
				Assert.Contains("&lt;b&gt;note&lt;/b&gt;", Regex.Match(page, "<textarea id=\"BodyField_RadTextField_contentHiddenTextarea\"[^>]*>[^<]*").Value);
				// The save is posted under the original field's name, BodyField$TextField. An
				// empty multi-line field in another list must still get an empty editor textarea.
				Browser.Post("/Notes/EditForm.aspx?ID=1", page, "BodyField$TextField", "<p>Edited note</p>", "SaveButton", "Save");
				Assert.Contains("<p>Edited note</p>", Browser.Get("/Notes/EditForm.aspx?ID=1&Mode=Display").Text);
				Assert.Matches("<textarea id=\"EntriesField_RadTextField_contentHiddenTextarea\"[^>]*></textarea>", Browser.Get("/Log/EditForm.aspx?ID=1").Text);
			});
		}

		[Fact]
		public void HandlerFeatureModifiesWebConfig()
		{
			// Reads web.config inside the site's domain, where HttpRuntime.AppDomainAppPath is the
			// site root.
			Func<string, string> webConfig = p => File.ReadAllText(Path.Combine(HttpRuntime.AppDomainAppPath, p));
			Assert.Contains("<add name=\"Telerik.Web.UI.WebResource.axd_*\"", Site.Instance.Run(webConfig, "web.config"));
			// Uninstall must remove the handler entry and Install must add it back, which also
			// leaves the site as it was found.
			Browser.Feature(HandlerFeature, "Uninstall");
			Assert.DoesNotContain("Telerik.Web.UI.WebResource.axd_*", Site.Instance.Run(webConfig, "web.config"));
			Browser.Feature(HandlerFeature, "Install");
			Assert.Contains("<add name=\"Telerik.Web.UI.WebResource.axd_*\"", Site.Instance.Run(webConfig, "web.config"));
		}

		[Fact]
		public void ListFeatureReceiverCopiesTheTemplate()
		{
			// The template copied into the hive survives Deactivate and goes away only on
			// Uninstall. The closing Install puts the feature back without checking the file.
			Assert.Contains("Activate: RadEditor for list rich text fields", Browser.Feature(ListFeature, "Activate"));
			Assert.True(InHive("RadEditorList.ascx"));
			Browser.Feature(ListFeature, "Deactivate");
			Assert.True(InHive("RadEditorList.ascx"));
			Browser.Feature(ListFeature, "Uninstall");
			Assert.False(InHive("RadEditorList.ascx"));
			Browser.Feature(ListFeature, "Install");
		}

		[Fact]
		public void ScriptManagerIsAddedOnlyWhenMissing()
		{
			// The web part page has no ScriptManager, so the part adds its own
			// TelerikScriptManager inside ContentPart. The sub-web page already has one named
			// ScriptManager, and no second one is added.
			Assert.Contains("_initialize('ContentPart$TelerikScriptManager'", Browser.Get("/WebPart.aspx").Text);
			string page = Browser.Get("/sub/Default.aspx").Text;
			Assert.Contains("_initialize('ScriptManager'", page);
			Assert.DoesNotContain("TelerikScriptManager", page);
		}
	}
}
