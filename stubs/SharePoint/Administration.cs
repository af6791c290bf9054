// Stand-in for SharePoint (the host program): the farm's content service, its one web
// application and the web.config modifications applied to that application's web.config.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Web;
using System.Xml;

namespace Microsoft.SharePoint.Administration
{
	public class SPWebConfigModification
	{
		public enum SPWebConfigModificationType
		{
			EnsureChildNode,
			EnsureAttribute,
			EnsureSection
		}

		public string Owner { get; set; }
		public string Path { get; set; }
		public string Name { get; set; }
		public string Value { get; set; }
		public uint Sequence { get; set; }
		public SPWebConfigModificationType Type { get; set; }
	}

	public class SPWebService
	{
		private static readonly SPWebService _contentService = new SPWebService();
		private readonly Collection<SPWebConfigModification> _modifications = new Collection<SPWebConfigModification>();
		private readonly List<SPWebConfigModification> _stored = new List<SPWebConfigModification>();
		private readonly List<SPWebConfigModification> _applied = new List<SPWebConfigModification>();
		private readonly SPFeatureCollection _features = new SPFeatureCollection();

		public static SPWebService ContentService
		{
			get { return _contentService; }
		}

		public Collection<SPWebConfigModification> WebConfigModifications
		{
			get { return _modifications; }
		}

		/// <summary>
		/// The farm's features.
		/// </summary>
		public SPFeatureCollection Features
		{
			get { return _features; }
		}

		/// <summary>
		/// Stores the modifications as they stand, for the next apply.
		/// </summary>
		public void Update()
		{
			_stored.Clear();
			_stored.AddRange(_modifications);
		}

		/// <summary>
		/// Brings the web application's web.config in line with the stored modifications: each
		/// child node is ensured at its path, and the nodes of modifications applied before and
		/// no longer stored are removed. The file is written only when it changes.
		/// </summary>
		public void ApplyWebConfigModifications()
		{
			string file = SPWebApplication.Current.WebConfigPath;
			XmlDocument config = new XmlDocument();
			config.PreserveWhitespace = true;
			config.Load(file);
			bool changed = false;
			foreach (SPWebConfigModification modification in _applied)
			{
				if (!_stored.Contains(modification))
				{
					XmlNode parent = config.SelectSingleNode(modification.Path);
					XmlNode node = parent == null ? null : parent.SelectSingleNode(modification.Name);
					if (node != null)
					{
						parent.RemoveChild(node);
						changed = true;
					}
				}
			}
			_applied.Clear();
			foreach (SPWebConfigModification modification in _stored)
			{
				if (modification.Type == SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode)
				{
					XmlNode parent = EnsurePath(config, modification.Path);
					if (parent.SelectSingleNode(modification.Name) == null)
					{
						XmlDocumentFragment fragment = config.CreateDocumentFragment();
						fragment.InnerXml = modification.Value;
						parent.AppendChild(fragment);
						changed = true;
					}
				}
				_applied.Add(modification);
			}
			if (changed)
			{
				config.Save(file);
			}
		}

		private static XmlNode EnsurePath(XmlDocument config, string path)
		{
			XmlNode node = config;
			foreach (string name in path.Split('/'))
			{
				XmlNode child = node.SelectSingleNode(name);
				if (child == null)
				{
					child = node.AppendChild(config.CreateElement(name));
				}
				node = child;
			}
			return node;
		}
	}

	/// <summary>
	/// The farm's web application: it serves every site collection, and its web.config is the
	/// one of the ASP.NET application being served.
	/// </summary>
	public class SPWebApplication
	{
		private static readonly SPWebApplication _current = new SPWebApplication();
		private readonly SPFeatureCollection _features = new SPFeatureCollection();
		private readonly SPSiteCollection _sites = new SPSiteCollection();

		internal static SPWebApplication Current
		{
			get { return _current; }
		}

		public static SPWebApplication Lookup(Uri requestUri)
		{
			return _current;
		}

		public SPFeatureCollection Features
		{
			get { return _features; }
		}

		public SPSiteCollection Sites
		{
			get { return _sites; }
		}

		internal string WebConfigPath
		{
			get { return System.IO.Path.Combine(HttpRuntime.AppDomainAppPath, "web.config"); }
		}

		/// <summary>
		/// The site collection with the longest URL that starts <paramref name="url"/>.
		/// </summary>
		internal SiteCollection FindSite(string url)
		{
			SiteCollection found = null;
			foreach (SiteCollection site in _sites.All)
			{
				if (Urls.IsUnder(url, site.ServerRelativeUrl) && (found == null || site.ServerRelativeUrl.Length > found.ServerRelativeUrl.Length))
				{
					found = site;
				}
			}
			return found;
		}
	}

	public class SPSiteCollection
	{
		internal readonly List<SiteCollection> All = new List<SiteCollection>();

		/// <summary>
		/// Creates a site collection and its root web at a server-relative URL.
		/// </summary>
		public SPSite Add(string siteUrl, string ownerLogin, string ownerEmail)
		{
			SiteCollection site = new SiteCollection();
			site.ServerRelativeUrl = Urls.Normalize(siteUrl);
			SPSite opened = new SPSite(site);
			site.RootWeb = new SPWeb(opened, null, site.ServerRelativeUrl);
			site.Webs.Add(site.RootWeb);
			All.Add(site);
			return opened;
		}
	}
}
