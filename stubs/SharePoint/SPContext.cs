// Stand-in for SharePoint (the host program): the context of the request being served, and the
// few utilities the plug-in calls.
using System;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
	/// <summary>
	/// The site, web, list and item of the request: the web is the deepest one whose URL starts
	/// the request path (unless SPControl set another), the list is named by the request's List
	/// value or holds the request path, and the item is named by its ID value.
	/// </summary>
	public class SPContext
	{
		private readonly HttpContext _context;

		private SPContext(HttpContext context)
		{
			_context = context;
		}

		public static SPContext Current
		{
			get
			{
				HttpContext context = HttpContext.Current;
				if (context == null)
				{
					return null;
				}
				SPContext current = (SPContext)context.Items["SPContext"];
				if (current == null)
				{
					current = new SPContext(context);
					context.Items["SPContext"] = current;
				}
				return current;
			}
		}

		public SPSite Site
		{
			get { return SPControl.GetContextSite(_context); }
		}

		public SPWeb Web
		{
			get { return SPControl.GetContextWeb(_context); }
		}

		public SPList List
		{
			get
			{
				string listId = _context.Request["List"];
				return string.IsNullOrEmpty(listId) ? Web.Lists.FindByUrl(_context.Request.Path) : Web.Lists[new Guid(listId)];
			}
		}

		public SPListItem ListItem
		{
			get
			{
				string id = _context.Request["ID"];
				SPList list = List;
				return list == null || string.IsNullOrEmpty(id) ? null : list.GetItemById(int.Parse(id));
			}
		}
	}
}

namespace Microsoft.SharePoint.WebControls
{
	public class SPControl : Control
	{
		public static SPSite GetContextSite(HttpContext context)
		{
			SPSite site = (SPSite)context.Items["SPControl.Site"];
			if (site == null)
			{
				site = new SPSite(context.Request.Path);
				context.Items["SPControl.Site"] = site;
			}
			return site;
		}

		public static SPWeb GetContextWeb(HttpContext context)
		{
			SPWeb web = (SPWeb)context.Items["SPControl.Web"];
			if (web == null)
			{
				web = GetContextSite(context).OpenWeb();
				context.Items["SPControl.Web"] = web;
			}
			return web;
		}

		public static void SetContextSite(HttpContext context, SPSite site)
		{
			context.Items["SPControl.Site"] = site;
		}

		public static void SetContextWeb(HttpContext context, SPWeb web)
		{
			context.Items["SPControl.Web"] = web;
		}
	}

	public static class ScriptLink
	{
		/// <summary>
		/// Includes a script of the layouts folder in the page, once.
		/// </summary>
		public static void Register(Page page, string name, bool localizable)
		{
			string url = "/_layouts/" + (localizable ? System.Threading.Thread.CurrentThread.CurrentUICulture.LCID + "/" : string.Empty) + name;
			page.ClientScript.RegisterClientScriptInclude(typeof(ScriptLink), name, url);
		}
	}
}

namespace Microsoft.SharePoint.Utilities
{
	public static class SPEncode
	{
		public static string UrlDecodeAsUrl(string urlToDecode)
		{
			return urlToDecode == null ? null : HttpUtility.UrlDecode(urlToDecode);
		}
	}

	public static class SPUtility
	{
		/// <summary>
		/// A path in the setup hive, the folder the plug-in's receivers compute the same way.
		/// </summary>
		public static string GetGenericSetupPath(string strSubdir)
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Microsoft Shared\web server extensions\12\" + strSubdir;
		}
	}
}
