// The host's part of the example: what a SharePoint install with some content would have, set up
// in the SharePoint stand-in through SharePoint's own calls.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing.Fields;
using Microsoft.SharePoint.Utilities;

namespace Example
{
	public static class SampleSite
	{
		/// <summary>
		/// The plug-in's feature manifests, relative to the checkout.
		/// </summary>
		public static readonly string[] FeatureManifests =
		{
			"src/Features/RadEditorHandler/Feature.xml",
			"src/RadEditorFeature/Feature.xml",
			"src/Features/RadHtmlField/Feature.xml",
			"src/Features/RadEditorAccessible/Feature.xml"
		};

		/// <summary>
		/// Null until Create runs; FeaturesPage resolves manifest paths against it.
		/// </summary>
		public static string SourceRoot { get; private set; }

		public static void Create(string sourceRoot)
		{
			SourceRoot = sourceRoot;

			// A fresh hive: no control template is there until a feature puts it there.
			foreach (string template in Directory.GetFiles(Host.ControlTemplates, "*.ascx"))
			{
				File.Delete(template);
			}
			Directory.CreateDirectory(SPUtility.GetGenericSetupPath(@"TEMPLATE\LAYOUTS"));

			SPSite site = SPWebApplication.Lookup(new Uri("http://127.0.0.1/")).Sites.Add("/", "owner", "owner@example.com");
			SPWeb root = site.RootWeb;
			root.Title = "Home";
			SPWeb sub = root.Webs.Add("sub");
			sub.Title = "Sub-web";

			SPList documents = Library(root, "Documents");
			documents.RootFolder.Files.Add("Welcome.txt", Encoding.UTF8.GetBytes("Welcome to the documents library."));
			documents.RootFolder.Files.Add("Report.pdf", Encoding.UTF8.GetBytes("%PDF-1.4 report"));
			documents.RootFolder.SubFolders.Add("Archive").Files.Add("Old.txt", Encoding.UTF8.GetBytes("An old note."));
			SPList images = Library(root, "Images");
			images.RootFolder.Files.Add("logo.png", Picture(64, 48));
			images.RootFolder.Files.Add("notes.txt", Encoding.UTF8.GetBytes("Not an image."));
			// Drafts and Approvals hold no files: only their versioning or moderation setting
			// differs.
			Library(root, "Drafts").EnableMinorVersions = true;
			Library(root, "Approvals").EnableModeration = true;
			SPList readOnly = Library(root, "ReadOnly");
			readOnly.RootFolder.Files.Add("Policy.txt", Encoding.UTF8.GetBytes("Read, do not change."));
			// The file is added before permissions drop to viewing, so the library is not empty.
			readOnly.EffectiveBasePermissions = SPBasePermissions.ViewListItems;
			Library(sub, "Shared").RootFolder.Files.Add("Plan.txt", Encoding.UTF8.GetBytes("The sub-web's plan."));

			SPList notes = List(root, "Notes");
			SPFieldMultiLineText body = new SPFieldMultiLineText(notes.Fields, "Body");
			body.RichText = true;
			body.RichTextMode = SPRichTextMode.FullHtml;
			body.NumberOfLines = 10;
			notes.Fields.Add(body);
			Item(notes, "Body", "<p>The first <b>note</b>.</p>");

			SPList log = List(root, "Log");
			log.EnableVersioning = true;
			SPFieldMultiLineText entries = new SPFieldMultiLineText(log.Fields, "Entries");
			entries.RichText = true;
			entries.RichTextMode = SPRichTextMode.Compatible;
			entries.AppendOnly = true;
			log.Fields.Add(entries);
			Item(log, "Entries", "<p>Started.</p>");

			SPList pages = List(root, "Pages");
			pages.Fields.Add(new HtmlField(pages.Fields, "PublishingPageContent"));
			HtmlField summary = new HtmlField(pages.Fields, "Summary");
			summary.Required = true;
			pages.Fields.Add(summary);
			// The stored HTML starts with the reusable-fragment ID section, which
			// StorageFormat.IdSection strips from the view.
			SPListItem page = Item(pages, "PublishingPageContent", "<div id=\"__publishingReusableFragmentIdSection\"><a href=\"/ReusableContent/1_.000\">1</a></div><p>Page <i>content</i>.</p>");
			page["Summary"] = "<p>A summary.</p>";
			// Item has saved the item once already; this second Update stores the required Summary
			// too.
			page.Update();

			foreach (string manifest in FeatureManifests)
			{
				// Each manifest is installed with force but not activated; FeaturesPage activates
				// it.
				SPFarm.Local.FeatureDefinitions.Add(Path.Combine(sourceRoot, manifest), Guid.Empty, true);
			}

			// The sub-web's own editor configuration, beside the default one.
			File.Copy(Path.Combine(sourceRoot, "example", "SubWebConfigFile.xml"),
				Path.Combine(HttpRuntime.AppDomainAppPath, "wpresources", "RadEditorSharePoint", "Resources", "ConfigFile" + sub.ID.ToString("B") + ".xml"), true);
		}

		private static SPList Library(SPWeb web, string title)
		{
			// The value Add returns is the key that fetches the new list.
			return web.Lists[web.Lists.Add(title, string.Empty, SPListTemplateType.DocumentLibrary)];
		}

		private static SPList List(SPWeb web, string title)
		{
			return web.Lists[web.Lists.Add(title, string.Empty, SPListTemplateType.GenericList)];
		}

		private static SPListItem Item(SPList list, string field, string value)
		{
			// Saves the one field at once; callers may set more fields and call Update again.
			SPListItem item = list.Items.Add();
			item[field] = value;
			item.Update();
			return item;
		}

		/// <summary>
		/// A width by height PNG in one colour, such as the 64 by 48 logo.
		/// </summary>
		private static byte[] Picture(int width, int height)
		{
			using (Bitmap bitmap = new Bitmap(width, height))
			using (MemoryStream stream = new MemoryStream())
			{
				// The Graphics is disposed before Save, so the fill is done when the PNG is
				// written.
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.Clear(Color.SteelBlue);
				}
				bitmap.Save(stream, ImageFormat.Png);
				return stream.ToArray();
			}
		}
	}
}
