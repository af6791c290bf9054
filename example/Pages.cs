// The host's part of the example: the pages SharePoint itself would provide.
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Example
{
	/// <summary>
	/// A form page in edit mode, or in display mode when the request's Mode value is Display:
	/// the page keeps its EditModePanel or its DisplayModePanel, as SharePoint's edit mode panels do.
	/// </summary>
	public class FormPage : Page
	{
		protected override void OnPreInit(EventArgs e)
		{
			bool display = Request["Mode"] == "Display";
			Control other = FindControl(display ? "EditModePanel" : "DisplayModePanel");
			if (other != null)
			{
				other.Parent.Controls.Remove(other);
			}
			base.OnPreInit(e);
		}
	}

	/// <summary>
	/// The farm's feature administration: installs, activates, deactivates and uninstalls the
	/// plug-in's features, at the scope each declares, for this page's site and web.
	/// </summary>
	public class FeaturesPage : Page
	{
		private string _message = string.Empty;

		private static SPFeatureCollection Features(SPFeatureScope scope)
		{
			switch (scope)
			{
				case SPFeatureScope.Farm: return SPWebService.ContentService.Features;
				case SPFeatureScope.WebApplication: return SPContext.Current.Site.WebApplication.Features;
				case SPFeatureScope.Site: return SPContext.Current.Site.Features;
				default: return SPContext.Current.Web.Features;
			}
		}

		private static XmlElement Manifest(string path)
		{
			XmlDocument manifest = new XmlDocument();
			manifest.Load(Path.Combine(SampleSite.SourceRoot, path));
			return manifest.DocumentElement;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (Request.HttpMethod != "POST")
			{
				return;
			}
			string path = Request.Form["manifest"];
			XmlElement manifest = Manifest(path);
			Guid id = new Guid(manifest.GetAttribute("Id"));
			SPFeatureCollection features = Features((SPFeatureScope)Enum.Parse(typeof(SPFeatureScope), manifest.GetAttribute("Scope")));
			try
			{
				switch (Request.Form["action"])
				{
					case "Install": SPFarm.Local.FeatureDefinitions.Add(Path.Combine(SampleSite.SourceRoot, path), Guid.Empty, true); break;
					case "Activate": features.Add(id); break;
					case "Deactivate": features.Remove(id); break;
					case "Uninstall": SPFarm.Local.FeatureDefinitions.Remove(id, true); break;
				}
				_message = Request.Form["action"] + ": " + manifest.GetAttribute("Title");
			}
			catch (SPException ex)
			{
				_message = ex.Message;
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<!DOCTYPE html><html><head><title>Features</title></head><body><h1>Features</h1><p class=\"message\">{0}</p><table>", HttpUtility.HtmlEncode(_message));
			foreach (string path in SampleSite.FeatureManifests)
			{
				XmlElement manifest = Manifest(path);
				Guid id = new Guid(manifest.GetAttribute("Id"));
				string scope = manifest.GetAttribute("Scope");
				string state = SPFarm.Local.FeatureDefinitions[id] == null ? "not installed"
					: Features((SPFeatureScope)Enum.Parse(typeof(SPFeatureScope), scope))[id] == null ? "installed" : "active";
				writer.Write("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td class=\"state\">{3}</td><td><form method=\"post\"><input type=\"hidden\" name=\"manifest\" value=\"{4}\" />",
					HttpUtility.HtmlEncode(manifest.GetAttribute("Title")), id, scope, state, path);
				foreach (string action in new string[] { "Install", "Activate", "Deactivate", "Uninstall" })
				{
					writer.Write("<input type=\"submit\" name=\"action\" value=\"{0}\" />", action);
				}
				writer.Write("</form></td></tr>");
			}
			writer.Write("</table><p><a href=\"Default.aspx\">Home</a></p></body></html>");
		}
	}
}
