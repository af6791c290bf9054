// Stand-in for SharePoint (the host program): site collections and webs kept in memory for the
// life of the process. Only what the plug-in calls, and the creation calls its host needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
	internal static class Urls
	{
		/// <summary>
		/// A server-relative URL without its trailing slash; the root is "/".
		/// </summary>
		internal static string Normalize(string url)
		{
			return "/" + url.Trim('/');
		}

		internal static string Combine(string parent, string name)
		{
			return parent.TrimEnd('/') + "/" + name;
		}

		/// <summary>
		/// Whether <paramref name="url"/> is <paramref name="root"/> or lies below it.
		/// </summary>
		internal static bool IsUnder(string url, string root)
		{
			url = Normalize(url);
			root = Normalize(root);
			return root == "/" || string.Equals(url, root, StringComparison.OrdinalIgnoreCase)
				|| url.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>
	/// A site collection: its webs live in the farm's web application.
	/// </summary>
	internal class SiteCollection
	{
		internal Guid ID = Guid.NewGuid();
		internal string ServerRelativeUrl;
		internal SPWeb RootWeb;
		internal readonly SPFeatureCollection Features = new SPFeatureCollection();
		internal readonly List<SPWeb> Webs = new List<SPWeb>();
	}

	/// <summary>
	/// An open site collection. The content is shared by every SPSite opened on it.
	/// </summary>
	public class SPSite : IDisposable
	{
		private readonly SiteCollection _site;
		private readonly string _openedUrl;

		/// <summary>
		/// Opens the site collection that holds <paramref name="requestUrl"/>, an absolute or
		/// server-relative URL.
		/// </summary>
		public SPSite(string requestUrl)
		{
			Uri absolute;
			_openedUrl = Uri.TryCreate(requestUrl, UriKind.Absolute, out absolute) ? absolute.AbsolutePath : requestUrl;
			_site = SPWebApplication.Current.FindSite(_openedUrl);
			if (_site == null)
			{
				throw new FileNotFoundException("The site " + requestUrl + " could not be found.");
			}
		}

		internal SPSite(SiteCollection site)
		{
			_site = site;
			_openedUrl = site.ServerRelativeUrl;
		}

		public Guid ID
		{
			get { return _site.ID; }
		}

		public string ServerRelativeUrl
		{
			get { return _site.ServerRelativeUrl; }
		}

		/// <summary>
		/// The absolute URL, on the host and port of the request being served.
		/// </summary>
		public string Url
		{
			get { return Authority + (_site.ServerRelativeUrl == "/" ? string.Empty : _site.ServerRelativeUrl); }
		}

		internal static string Authority
		{
			get
			{
				HttpContext context = HttpContext.Current;
				return context == null ? "http://localhost" : context.Request.Url.GetLeftPart(UriPartial.Authority);
			}
		}

		public SPWeb RootWeb
		{
			get { return _site.RootWeb; }
		}

		public SPFeatureCollection Features
		{
			get { return _site.Features; }
		}

		public SPWebApplication WebApplication
		{
			get { return SPWebApplication.Current; }
		}

		public bool CatchAccessDeniedException { get; set; }

		/// <summary>
		/// The web at a server-relative URL (or one relative to the site); a web with Exists
		/// false when there is none.
		/// </summary>
		public SPWeb OpenWeb(string strUrl)
		{
			string url = strUrl.StartsWith("/") ? strUrl : Urls.Combine(_site.ServerRelativeUrl, strUrl);
			url = Urls.Normalize(url);
			SPWeb web = _site.Webs.Find(delegate(SPWeb w) { return string.Equals(w.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase); });
			return web ?? new SPWeb(this, url);
		}

		public SPWeb OpenWeb(Guid gWebId)
		{
			SPWeb web = _site.Webs.Find(delegate(SPWeb w) { return w.ID == gWebId; });
			return web ?? new SPWeb(this, string.Empty);
		}

		/// <summary>
		/// The deepest web whose URL starts the URL this site was opened with.
		/// </summary>
		public SPWeb OpenWeb()
		{
			SPWeb found = _site.RootWeb;
			foreach (SPWeb web in _site.Webs)
			{
				if (Urls.IsUnder(_openedUrl, web.ServerRelativeUrl) && web.ServerRelativeUrl.Length > found.ServerRelativeUrl.Length)
				{
					found = web;
				}
			}
			return found;
		}

		internal SiteCollection Data
		{
			get { return _site; }
		}

		/// <summary>
		/// The content lives in memory for the life of the process: closing a site releases
		/// nothing that another call still uses.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class SPWebCollection
	{
		private readonly SPWeb _parent;

		internal SPWebCollection(SPWeb parent)
		{
			_parent = parent;
		}

		/// <summary>
		/// Creates a sub-web at a URL relative to the parent web.
		/// </summary>
		public SPWeb Add(string strWebUrl)
		{
			SPWeb web = new SPWeb(_parent.Site, _parent, Urls.Combine(_parent.ServerRelativeUrl, strWebUrl));
			_parent.Site.Data.Webs.Add(web);
			return web;
		}
	}

	public class SPWeb : IDisposable
	{
		private readonly SPSite _site;
		private readonly SPWeb _parentWeb;
		private readonly string _serverRelativeUrl;
		private readonly bool _exists;
		private readonly SPListCollection _lists;
		private readonly SPFeatureCollection _features = new SPFeatureCollection();
		private readonly SPFolder _rootFolder;

		internal SPWeb(SPSite site, SPWeb parentWeb, string serverRelativeUrl)
		{
			_site = site;
			_parentWeb = parentWeb;
			_serverRelativeUrl = serverRelativeUrl;
			_exists = true;
			ID = Guid.NewGuid();
			_lists = new SPListCollection(this);
			_rootFolder = new SPFolder(this, null, null, string.Empty, true);
		}

		/// <summary>
		/// A web that is not there.
		/// </summary>
		internal SPWeb(SPSite site, string serverRelativeUrl)
		{
			_site = site;
			_serverRelativeUrl = serverRelativeUrl;
			_lists = new SPListCollection(this);
		}

		public Guid ID { get; private set; }
		public string Title { get; set; }
		public bool AllowUnsafeUpdates { get; set; }

		public bool Exists
		{
			get { return _exists; }
		}

		public string ServerRelativeUrl
		{
			get { return _serverRelativeUrl; }
		}

		public string Url
		{
			get { return SPSite.Authority + (_serverRelativeUrl == "/" ? string.Empty : _serverRelativeUrl); }
		}

		public SPSite Site
		{
			get { return _site; }
		}

		public SPWeb ParentWeb
		{
			get { return _parentWeb; }
		}

		public SPWebCollection Webs
		{
			get { return new SPWebCollection(this); }
		}

		public SPListCollection Lists
		{
			get { return _lists; }
		}

		public SPFeatureCollection Features
		{
			get { return _features; }
		}

		public SPFolder RootFolder
		{
			get { return _rootFolder; }
		}

		public SPListCollection GetListsOfType(SPBaseType baseType)
		{
			return new SPListCollection(this, baseType);
		}

		/// <summary>
		/// The folder at a URL relative to the web or server-relative; a folder with Exists false
		/// when there is none.
		/// </summary>
		public SPFolder GetFolder(string strUrl)
		{
			SPFolder folder = _rootFolder;
			foreach (string segment in RelativeSegments(strUrl))
			{
				folder = folder == null ? null : folder.SubFolders.Find(segment);
			}
			return folder ?? new SPFolder(this, null, null, strUrl, false);
		}

		/// <summary>
		/// The file at a URL relative to the web or server-relative, found in the sub-web that
		/// holds it; a file with Exists false when there is none. A server-relative URL outside
		/// this web throws ArgumentException.
		/// </summary>
		public SPFile GetFile(string strUrl)
		{
			if (strUrl.StartsWith("/"))
			{
				if (!Urls.IsUnder(strUrl, _serverRelativeUrl))
				{
					throw new ArgumentException("The URL " + strUrl + " is outside the web " + _serverRelativeUrl + ".");
				}
				SPWeb holder = new SPSite(strUrl).OpenWeb();
				if (holder != this && Urls.IsUnder(holder.ServerRelativeUrl, _serverRelativeUrl))
				{
					return holder.GetFile(strUrl);
				}
			}
			string[] segments = RelativeSegments(strUrl);
			string name = segments.Length == 0 ? string.Empty : segments[segments.Length - 1];
			SPFolder folder = GetFolder(string.Join("/", segments, 0, Math.Max(segments.Length - 1, 0)));
			SPFile file = folder.Exists ? folder.Files.Find(name) : null;
			return file ?? new SPFile(folder, name);
		}

		private string[] RelativeSegments(string url)
		{
			if (url.StartsWith("/") && Urls.IsUnder(url, _serverRelativeUrl))
			{
				url = Urls.Normalize(url).Substring(_serverRelativeUrl.TrimEnd('/').Length);
			}
			return url.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// The content lives in memory for the life of the process: closing a web releases
		/// nothing that another call still uses.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
