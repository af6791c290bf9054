using System;
using System.Text.RegularExpressions;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Web.UI;
using Telerik.Web.UI;
using System.IO;
using Microsoft.SharePoint.WebControls;
using System.Reflection;
using System.Resources;


namespace Telerik.SharePoint
{
    /// <summary>
    /// Editor tools provides some utitiliy functions.
    /// </summary>
    public class EditorTools
    {
        /// <summary>
        /// Contians the list of libraries which are used by SharePoint to store system files.
        /// </summary>
        static string[] systemFolders = new string[] { "my pages", "forms", "_t", "_w", "lt", "wt", "wp", "masterpage", 
            "_catalogs", "fpdatasources", "solutions", "theme", "wfpub" };
        /// <summary>
        /// Returns all document libraries which the user has access to.
        /// </summary>
        /// <param name="web">Current <see cref="SPWeb"/>.</param>
        /// <returns></returns>
        internal static SPListCollection RetrieveDocumentLibraries(SPWeb web)
        {
            SPListCollection docLibs = web.GetListsOfType(SPBaseType.DocumentLibrary);
            // The collection is limited to lists the current user can access, and each list's root
            // folder is included.
            docLibs.ListsForCurrentUser = true;
            docLibs.IncludeRootFolder = true;
            return docLibs;
        }

        /// <summary>
        /// Gets a value indicating whether the specified folder is not a system one.
        /// </summary>
        /// <param name="folder">The <see cref="SPFolder"/>.</param>
        /// <returns>True or False.</returns>
        internal static bool IsNotSystemFolder(SPFolder folder)
        {
            return IsNotSystemFolder(folder.Name);
        }

        /// <summary>
        /// Gets a value indicating whether the folder named <paramref name="folder"/> is not a system one.
        /// </summary>
        /// <param name="folder">The name of the folder.</param>
        /// <returns>True or False.</returns>
        internal static bool IsNotSystemFolder(string folder)
        {
            // The match is exact and case-insensitive against the lowercase list. "Forms" is a
            // system folder, but "Forms2" is not. A null name throws.
            string folderName = folder.ToLower();
            return (Array.IndexOf(systemFolders, folderName) < 0);
        }
        /// <summary>
        /// Removes all instances of the specified <paramref name="toolName"/> from the Tools property.
        /// </summary>
        /// <param name="contentEditor">The <see cref="RadEditor"/>.</param>
        /// <param name="toolName">Tool to remove.</param>
        internal static void RemoveTool(RadEditor contentEditor, string toolName)
        {
            EditorTool tool;
            foreach (EditorToolGroup group in contentEditor.Tools)
            {
                tool = group.FindTool(toolName);
                // FindTool returns one match at a time, so the loop repeats until no duplicate is
                // left in the group.
                while (tool != null)
                {
                    // remove all instances of the specified toolname
                    group.Tools.Remove(tool);
                    tool = group.FindTool(toolName);
                }
            }
        }
        /// <summary>
        /// Declares the css file which will be used by the css editor dialog
        /// </summary>
        /// <param name="resourceFolder">The path to this plugin</param>
        internal static void CssEditorDeclaration(string resourceFolder)
        {
            try
            {

                // resourceFolder is joined to the file name directly, so it must end with a slash.
                string cssFile = resourceFolder + "CssEditor.css";
                // Registration happens only if the file exists on disk. Any error, such as there
                // being no HttpContext, is swallowed and the stylesheet is simply not registered.
                if (File.Exists(System.Web.HttpContext.Current.Server.MapPath(cssFile)))
                {
                    CssRegistration.Register(cssFile);
                }

            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// decodes a string in Base64 to plain text
        /// </summary>
        private static string DecodeString(string nodeContent)
        {
            try
            {
                byte[] content = Convert.FromBase64String(nodeContent);
                string decoded = Encoding.UTF8.GetString(content);
                return decoded;
            }
            catch (Exception)
            {
                // Text that is not valid Base64 is returned untouched, so an unrelated pre block
                // with this id survives the round trip.
                return nodeContent;
            }
        }
        /// <summary>
        /// Returns the specified <paramref name="html"/> with the content of every pre id="RadEditorEncodedTag" container decoded from Base64.
        /// </summary>
        /// <param name="html">The HTML to parse for matches.</param>
        /// <returns></returns>
        public static string UnEscapeSpecialTags(string html)
        {
            MatchEvaluator evaluator = new MatchEvaluator(DecodeMatch);
            // RegexOptions.ECMAScript may only be combined with IgnoreCase and Multiline; adding
            // any other option throws. Group 2 is the encoded text. Because it must be one or more
            // non-'<' characters, an empty pre block is left unchanged.
            string result = Regex.Replace(html, "<pre\\s+(style=\"display\\s*:none\"\\s*)?id=\"?RadEditorEncodedTag\"?[^>]*>([^<]+)</pre>", evaluator, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ECMAScript);
            return result;
        }
        /// <summary>
        /// Helper method used by the <see cref="UnEscapeSpecialTags"/> method which allows specifying a callback method to decode the content of a single match.
        /// </summary>
        /// <param name="m">The <see cref="Match"/> to parse.</param>
        /// <returns></returns>
        private static string DecodeMatch(Match m)
        {
            return DecodeString(m.Groups[2].Value);
        }
        /// <summary>
        /// Encodes the specified <paramref name="html"/> into Base64 for all object, script, embed, iframe elements cleaned by SharePoint and wraps the result into pre id="RadEditorEncodedTag" tags.
        /// </summary>
        /// <param name="html">The HTML to parse for matches.</param>
        /// <returns></returns>
        public static string EscapeSpecialTags(string html)
        {
            string patternTags = "object|script|embed|iframe";
            MatchEvaluator evaluator = new MatchEvaluator(EncodeMatch);
            // The first pass encodes whole elements from the opening tag to the first closing tag
            // of the same name, using the \1 backreference and a lazy body. The encoded text has
            // no '<', so the second pass cannot match these elements again.
            string result = Regex.Replace(html, string.Format("<({0})[^>]*>[\\s\\S]*?</\\1>", patternTags), evaluator, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ECMAScript);
            // The second pass catches self-closing or unpaired opening tags that are left over. It
            // must run after the first, or it would encode only the opening tags and leave the
            // bodies and closing tags as plain markup.
            result = Regex.Replace(result, string.Format("<({0})[^>]*\\/?>", patternTags), evaluator, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ECMAScript);
            return result;
        }
        /// <summary>
        /// encodes a string to Base64
        /// </summary>
        private static string EncodeString(string nodeContent)
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(nodeContent);
                string encoded = Convert.ToBase64String(bytes);
                return encoded;
            }
            catch (Exception)
            {
                return nodeContent;
            }
        }
        /// <summary>
        /// Encodes the contents of a single match into Base64 and wraps it into pre id="RadEditorEncodedTag" tags. Callback method used by the <see cref="EscapeSpecialTags"/> method.
        /// </summary>
        /// <param name="m">The <see cref="Match"/> to parse.</param>
        /// <returns></returns>
        private static string EncodeMatch(Match m)
        {
            // Group 0 is the whole element with its tags, so UnEscapeSpecialTags restores the
            // exact markup. The wrapper must keep the style-then-id order that its pattern
            // expects.
            return string.Format("<pre style=\"display:none\" id=\"RadEditorEncodedTag\">{0}</pre>", EncodeString(m.Groups[0].Value));
        }
        /// <summary>
        /// checks that a feature is activated
        /// </summary>
        internal static bool IsFeatureEnabled(string featureGUID)
        {
            SPFeature feature = GetFeature(featureGUID);
            // A feature found without a definition counts as not enabled.
            if (feature != null && feature.Definition != null)
            {
                return true;
            }
            return false ;
        }
        /// <summary>
        /// returns the feature whose GUID is passed as argument. Searches at Web, Site, WebApplication and Farm levels
        /// </summary>
        ///<param name="featureId">The GUID of the feature to be searched.</param>
        /// <returns>returns null if the feature is not found</returns>
        internal static SPFeature GetFeature(string featureId)
        {
            // An id that is not a valid GUID throws here, and nothing catches it.
            Guid guid = new Guid(featureId);
            SPFeature currentFeature = null;
            SPSite site = SPContext.Current.Site;
            SPWeb web = SPContext.Current.Web;
            // Scopes are searched from narrowest to widest, Web, Site, WebApplication and then
            // Farm. The first feature with a definition wins. This requires SPContext.Current, so
            // it works only inside a SharePoint request.
            currentFeature = web.Features[guid];
            if ((currentFeature == null) || (currentFeature.Definition == null))
            {
                currentFeature = site.Features[guid];
            }
            if ((currentFeature == null) || (currentFeature.Definition == null))
            {
                currentFeature = site.WebApplication.Features[guid];
            }
            if ((currentFeature == null) || (currentFeature.Definition == null))
            {
                currentFeature = SPWebService.ContentService.Features[guid];
            }
            return currentFeature;
        }
        /// <summary>
        /// Returns a string from the localization files of MOSS
        /// </summary>
        /// <param name="stringId">The name of the string inside resource file</param>
        /// <returns>A localized string in web application's language/culture</returns>
        internal static string GetSPLocalizedString(string stringId)
        {
            try
            {
                // If the assembly cannot be loaded, the id itself is returned. A key missing from
                // the resources still yields null from GetString.
                Assembly spPublishingAssembly = Assembly.Load("Microsoft.SharePoint.Publishing.intl, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c");
                ResourceManager rm = new ResourceManager("Microsoft.SharePoint.Publishing.Strings", spPublishingAssembly);
                return rm.GetString(stringId, System.Threading.Thread.CurrentThread.CurrentUICulture);
            }
            catch (Exception)
            {
                return stringId;
            }
        }

    }
}
