/*
 * Builds one SharePoint site-and-web context per HTTP request and caches it in HttpContext.Items
 * under "CurrentSharePointContext". Every Init overload funnels into InitContext, which may
 * replace SharePoint's context site and web from request values before constructing the instance.
 * The constructor then reads those context objects back, so the Set calls must come first. Current
 * creates the instance on first access from the request's SiteUrl, WebUrl and WebID parameters,
 * and disposing it releases the stored web and site.
 */
using System;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;

namespace Telerik.SharePoint
{
    /// <summary>
    /// This class hold all relevant structures and information about the
    /// current SharePoint context.
    /// </summary>
    public class SharePointContext : IDisposable
    {
        private SPWeb _contextWeb;
        private SPSite _contextSite;
        private HttpContext _context;
        private SPContextOptions _contextOptions;

        /// <summary>
        /// Reads the site and web after InitContext has set them, so it captures any cross-site or
        /// chosen web rather than the request's original ones.
        /// </summary>
        private SharePointContext(HttpContext context, SPContextOptions options)
        {
            this._context = context;
            this._contextWeb = SPControl.GetContextWeb(context);
            this._contextSite = SPControl.GetContextSite(context);
            this._contextOptions = options;
        }

        public static void Init(HttpContext context, string siteUrl, string webUrl, string webId, SPContextOptions options)
        {
            InitContext(context, siteUrl, webUrl, webId, options);
        }

        public static void Init(HttpContext context, string siteUrl, string webUrl, string webId)
        {
            Init(context, siteUrl, webUrl, webId, new SPContextOptions());
        }

        public static void Init(HttpContext context)
        {
            // Request.Params looks the names up across query string, form, cookies and server
            // variables.
            string siteUrl = SPEncode.UrlDecodeAsUrl(context.Request.Params.Get("SiteUrl"));
            string webUrl = SPEncode.UrlDecodeAsUrl(context.Request.Params.Get("WebUrl"));
            string webId = SPEncode.UrlDecodeAsUrl(context.Request.Params.Get("WebID"));

            Init(context, siteUrl, webUrl, webId);
        }

        public static void Init()
        {
            Init(HttpContext.Current);
        }

        private static void InitContext(HttpContext context, string siteUrl, string webUrl, string webId, SPContextOptions options)
        {
            SPSite site = SPControl.GetContextSite(context);
            // With no SiteUrl the site stays SharePoint's context site for this request.
            if (!String.IsNullOrEmpty(siteUrl))
            {
                // This is either a new or a cross site context.
                site = new SPSite(siteUrl);
                SPControl.SetContextSite(context, site);
            }

            if (webId != null || webUrl != null)
            {
                SPWeb web = null;
                // A GUID lookup wins, and the URL is tried only when no usable WebID was given.
                Guid guid = GetCurrentWebGuidById(webId);
                if (guid != Guid.Empty)
                {
                    web = site.OpenWeb(guid);
                }

                if (web == null && webUrl != null)
                {
                    web = site.OpenWeb(webUrl);
                }

                if (web != null)
                {
                    SPControl.SetContextWeb(context, web);
                }
            }

            // Items.Add throws on a duplicate key, so Init may run only once per request; Current
            // calls it only when the entry is missing.
            context.Items.Add("CurrentSharePointContext", new SharePointContext(context, options));
        }

        public SPContextOptions Options
        {
            get { return this._contextOptions; }
        }

        public SPWeb Web
        {
            get { return this._contextWeb; }
        }

        public SPSite Site
        {
            get { return this._contextSite; }
        }

        public static SharePointContext Current
        {
            get
            {
                if (Equals(HttpContext.Current.Items["CurrentSharePointContext"], null))
                {
                    Init();
                }

                return (SharePointContext)HttpContext.Current.Items["CurrentSharePointContext"];
            }
        }

        private static Guid GetCurrentWebGuidById(string id)
        {
            // Only the part before the first '|' is parsed: "X|Y" yields new Guid("X"), which
            // throws FormatException if X is not a GUID, while null or empty gives Guid.Empty.
            if ((id != null) && (id.Length > 0))
            {
                string[] idparts = id.Split('|');
                if ((idparts != null) && (idparts.Length > 0))
                {
                    return new Guid(idparts[0]);
                }
            }

            return Guid.Empty;
        }

        #region IDisposable Members

        /// <summary>
        /// This is an explicit implementation, so callers must dispose through an IDisposable
        /// reference or a using block.
        /// </summary>
        void IDisposable.Dispose()
        {
            DisposeSPObjects(true);
        }

        #endregion

        private void DisposeSPObjects(bool disposing)
        {
            // The site and web may be the ones SharePoint keeps for the request, so the finalizer
            // leaves them alone; only an explicit Dispose releases them.
            if (!disposing)
            {
                return;
            }

            if (_contextWeb != null)
            {
                _contextWeb.Dispose();
            }

            if (_contextSite != null)
            {
                _contextSite.Dispose();
            }
        }

        ~SharePointContext()
        {
            DisposeSPObjects(false);
        }
    }
}
