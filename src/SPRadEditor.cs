/*
 * SPRadEditor adapts the Telerik RadEditor to SharePoint pages. In OnInit it sets
 * SPContentProvider as the content provider of the file dialogs and applies an XML configuration
 * file through reflection and a name switch. In OnLoad it chooses the config and tools files,
 * allowing per-web, per-site-collection or per-list override files, and sets the handler URLs, the
 * SharePoint scripts and an optional shared toolbar. In ControlPreRender it fills the dialog paths
 * from the current web's document libraries, adds SharePoint parameters to the dialogs and emits
 * per-editor client script. Resource paths come from VirtualResourceFolder, and every SharePoint
 * lookup goes through SPContext.Current, so the control needs a live SharePoint request.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

using Telerik.Web.UI;
using Telerik.Web.UI.Editor;
using Telerik.Web.UI.Editor.DialogControls;
using Telerik.Web.UI.FileExplorer;

using Telerik.SharePoint.Editor;

namespace Telerik.SharePoint
{
    /// <summary>
    /// The main class - the wrapper around RadEditor.
    /// </summary>
    /// 
    public class SPRadEditor : RadEditor
    {
        /// <summary>
        /// Cache for VirtualResourceFolder; null means the folder has not been resolved yet, and
        /// once resolved it is kept for the life of the control instance.
        /// </summary>
        private string _virtualResourceFolder;

        /// <summary>
        /// Folder prefix, ending in a slash, that every resource path in this class is built on;
        /// callers append file names directly, for example "ToolsFile.xml" or "App_Data/RadSpell/",
        /// so the trailing slash is required.
        /// </summary>
        public string VirtualResourceFolder
        {
            get
            {
                if (_virtualResourceFolder == null)
                {
                    // Probing for ListToolsFile.xml decides the location: if it exists in the
                    // application-relative wpresources folder, the app-local tilde path is used.
                    // MapPath needs HttpContext.Current, so this getter cannot run outside a
                    // request.
                    if (File.Exists(HttpContext.Current.Server.MapPath("~/wpresources/RadEditorSharePoint/Resources/ListToolsFile.xml")))
                    {
                        _virtualResourceFolder = "~/wpresources/RadEditorSharePoint/Resources/";
                    }
                    else
                    {
                        // Otherwise a server-rooted /_wpresources path is used, with the text of a
                        // new ControlVersion inserted as the folder name segment.
                        _virtualResourceFolder = String.Format("/_wpresources/RadEditorSharePoint/{0}__1f131a624888eeed/Resources/", new ControlVersion().ToString());
                    }
                }
                return _virtualResourceFolder;
            }
        }

        /// <summary>
        /// Defaults to 1033 and is replaced in OnInit by the current thread culture's LCID; for
        /// example a culture with LCID 1031 gives the stylesheet path
        /// "/_layouts/1031/styles/HtmlEditorStyles.css" and makes RegisterOriginalAssetPickers also
        /// look in the 1031 layouts folder.
        /// </summary>
        private int LCID = 1033;

        /// <summary>
        /// Read only by GetClientParametersScript, which writes it to the client as a lowercase
        /// JavaScript literal, "true" or "false".
        /// </summary>
        private bool _allowExternalUrls = true;
        public bool AllowExternalUrls
        {
            get
            {
                return _allowExternalUrls;
            }
            set
            {
                _allowExternalUrls = value;
            }
        }

        /// <summary>
        /// Color.Empty means no background color; GetClientParametersScript emits the
        /// EditorBackgroundColor line only for a non-empty color.
        /// </summary>
        private Color _editorBackgroundColor = Color.Empty;

        public Color EditorBackgroundColor
        {
            get
            {
                return _editorBackgroundColor;
            }
            set
            {
                _editorBackgroundColor = value;
            }
        }
        /// <summary>
        /// Created lazily by the SPOptions getter; its three flags go into the dialog parameters
        /// and can be set from config entries whose names start with "SPOptions-".
        /// </summary>
        private SPContextOptions _SPOptions;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Category("Behavior")]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public SPContextOptions SPOptions
        {
            get
            {
                if (_SPOptions == null)
                {
                    _SPOptions = new SPContextOptions();

                    // An instance created after view-state tracking has begun is told to track as
                    // well, so changes made to it from then on are recorded like those of an
                    // instance that existed earlier.
                    if (this.IsTrackingViewState)
                    {
                        ((IStateManager)_SPOptions).TrackViewState();
                    }
                }
                return _SPOptions;
            }
        }

        //  Autoconfiguration

        //Global configuration file for RadEditors
        public string ConfigFile
        {
            get
            {
                // Unset reads as an empty string, never null, which is what the Length and
                // IsNullOrEmpty checks in SetConfigFile and ProcessConfigFile rely on.
                return (string)(ViewState["ConfigFile"] ?? string.Empty);
            }
            set
            {
                ViewState["ConfigFile"] = value;
                // Before OnInit, for example when set from markup, the value is only stored and
                // OnInit processes it; after OnInit every assignment re-reads the file at once.
                // SetConfigFile relies on this: its assignment in OnLoad applies the resolved file
                // a second time.
                if (_isControlInitialized)
                {
                    ProcessConfigFile();
                }
            }
        }

        /// <summary>
        /// Set to true in OnInit right after base.OnInit; it gates the immediate processing in the
        /// ConfigFile setter.
        /// </summary>
        bool _isControlInitialized = false;

        //Toolbar configuration defaults to False. 
        //The config-file setting will been read in OnLoad provided that the ConfigFile
        //property is set in the markup
        [DefaultValue(false)]
        public bool UseSharedToolbar
        {
            // An unset ViewState entry reads as false, matching the DefaultValue attribute.
            get
            {
                if (ViewState["UseSharedToolbar"] == null)
                {
                    return false;
                }
                else
                {
                    return ((bool)ViewState["UseSharedToolbar"]);
                }
            }
            set
            {
                ViewState["UseSharedToolbar"] = value;
            }
        }

        /// <summary>
        /// Used as the suffix of the shared-toolbar key in Context.Items, so only editors with the
        /// same scenario share a toolbar. The value "WebPart" also removes the SPInsertWebPart
        /// tool, and the value is passed to the client script.
        /// </summary>
        private string _editingScenario = "None";
        public string EditingScenario
        {
            get
            {
                return _editingScenario;
            }
            set
            {
                _editingScenario = value;
            }
        }

        string _editorSkinOverrideFilePath = string.Empty;
        protected string EditorSkinOverrideFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_editorSkinOverrideFilePath))
                {
                    // Built from the resource folder and the runtime skin; for example skin
                    // "Default" gives "<folder>ToolImages/RadEditorStyles_Default.css". The first
                    // value computed is cached, so a skin change after the first read does not
                    // alter it.
                    string editorOverrideCssPath = string.Format("{0}ToolImages/RadEditorStyles_{1}.css", VirtualResourceFolder, RuntimeSkin);

                    _editorSkinOverrideFilePath = editorOverrideCssPath;
                }
                return _editorSkinOverrideFilePath;
            }
        }

        string _editorToolsScriptFilePath = string.Empty;
        protected string EditorToolsScriptFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_editorToolsScriptFilePath))
                {
                    string editorToolsScriptPath = string.Format("{0}SPEditorTools.js", VirtualResourceFolder);
                    // The path goes straight into a script src attribute, where a browser cannot
                    // read "~". A tilde path is therefore resolved to a real URL first, while a
                    // server-rooted /_wpresources path is used unchanged.
                    if (editorToolsScriptPath.StartsWith("~"))
                    {
                        editorToolsScriptPath = Page.ResolveUrl(editorToolsScriptPath);
                    }

                    _editorToolsScriptFilePath = editorToolsScriptPath;
                }
                return _editorToolsScriptFilePath;
            }
        }

        #region Edit section

        protected override void OnInit(EventArgs e)
        {
            // base.OnInit runs first. The flag is then set, so any ConfigFile assignment made
            // during or after processing re-applies its file.
            base.OnInit(e);
            _isControlInitialized = true;

            // The default content provider is set before the config file is read, so a
            // FileBrowserContentProviderTypeName entry in that file replaces it.
            SetContentProvider();

            // Applies a config file given in markup. When none is given, SetConfigFile picks a
            // default in OnLoad and the setter processes it there.
            if (!string.IsNullOrEmpty(this.ConfigFile))
            {
                ProcessConfigFile();
            }

            LCID = System.Threading.Thread.CurrentThread.CurrentCulture.LCID;

            // With view state off, values held in ViewState such as ConfigFile and
            // UseSharedToolbar are not carried across postbacks; they come from markup and OnLoad
            // on each request.
            this.EnableViewState = false;
        }

        /// <summary>
        /// Overrides Prerendering to set document libraries paths
        /// </summary>
        protected override void ControlPreRender()
        {
            // Library paths are filled in before the base prerender runs, so the file dialogs are
            // configured by the time the base class does its work. The SharePoint-specific dialog
            // parameters and client script are added afterwards.
            SetContentPaths();

            base.ControlPreRender();

            SetSharePointDialogs();
            RegisterOnClientLoadHandler();
            RegisterCssOverrides();
            // The defaults below apply only when no content CSS files were configured. The
            // resource-folder CssEditor.css is added only if it exists on disk, and any failure
            // during that lookup is swallowed so it skips just that file. The layouts
            // HtmlEditorStyles.css for the current LCID is added in either case.
            if (CssFiles.Count == 0)
            {
                try
                {
                    string refisteredCssPath = VirtualResourceFolder + "CssEditor.css";
                    if (File.Exists(HttpContext.Current.Server.MapPath(refisteredCssPath)))
                    {
                        CssFiles.Add(refisteredCssPath);
                    }
                }
                catch (Exception)
                {
                }

                CssFiles.Add(String.Format("/_layouts/{0}/styles/HtmlEditorStyles.css", LCID));
            }
        }

        #endregion

        #region Load section

        /// <summary>
        /// Overrided Load function. Perform all necessary tasks to get configured state.
        /// </summary>
        /// <param name="e">A EventArgs that contains the event data.</param>
        protected override void OnLoad(System.EventArgs e)
        {
            // When the feature with this ID is enabled, the editor is made accessible before the
            // config and tools files are chosen, and those choices read IsInAccessibleMode.
            if (EditorTools.IsFeatureEnabled("3FAF6576-AC5C-11DF-A272-2C3ADFD72085"))
            {
                AccessibleRadEditor.MakeAccessible(this);
            }

            // The handlers are set before SetConfigFile. Re-processing the config file in
            // SetConfigFile therefore lets a SpellDictionaryPath from the file override the
            // default dictionary path set here.
            SetHandlers();
            SetConfigFile();
            SetToolsFile();
            RegisterOriginalAssetPickers();
            RegisterEditorCustomTools();

            if (UseSharedToolbar) // should be set before any other client-side logic on load
            {
                SetSharedToolbar();
            }

            // Any non-empty value of the RadEditorSaveGuids app setting turns on appending GUID
            // details to guids.config on every load.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["RadEditorSaveGuids"]))
            {
                CheckWebGUID();
            }

            // The base load runs last, after every setting above is in place.
            base.OnLoad(e);
        }

        private void SetSharedToolbar()
        {
            // Each request has its own HttpContext.Items. For every scenario, the first editor to
            // load in a request becomes the toolbar host. For example, with two "None" editors the
            // first stores its ClientID under "RadEditorSharedToolbarProviderNone", and the second
            // sets its ToolProviderID to that ClientID.
            string contextItemName = "RadEditorSharedToolbarProvider" + EditingScenario;
            if (Context.Items[contextItemName] == null) // set to actual toolbar provider
            {
                Context.Items[contextItemName] = this.ClientID; //this editor will host the shared toolbar on the client
            }
            else // this editor will pick up the toolbar of another one
            {
                this.ToolProviderID = (string)Context.Items[contextItemName];
            }
        }
        /// <summary>
        /// Sets paths for components that use handlers to files in the resource folder
        /// These paths are always local
        /// </summary>
        private void SetHandlers()
        {
            // These four URLs point into the resource folder and replace any values set earlier,
            // so handlers are served from the deployed resource files; for example
            // DialogHandlerUrl becomes "<folder>Telerik.Web.UI.DialogHandler.aspx".
            SpellCheckSettings.DictionaryPath = VirtualResourceFolder + "App_Data/RadSpell/";
            SpellCheckSettings.AjaxUrl = VirtualResourceFolder + "Telerik.Web.UI.SpellCheckHandler.ashx";
            ImageManager.ImageEditorHttpHandlerUrl = VirtualResourceFolder + "Telerik.Web.UI.WebResource.ashx";
            DialogHandlerUrl = VirtualResourceFolder + "Telerik.Web.UI.DialogHandler.aspx";
        }

        /// <summary>
        /// Override the CSS used in RadEditor's in the Page context
        /// </summary>
        /// 
        private void RegisterCssOverrides()
        {
            // Registration errors are swallowed, so a missing or failing skin override stylesheet
            // does not stop the editor from rendering.
            try
            {
                CssRegistration.Register(EditorSkinOverrideFilePath);
            }
            catch (Exception)
            { }
        }

        public void SetToolsFile()
        {
            // An empty ToolsFile picks the default file, accessible or standard, from the resource
            // folder. The result, whether explicit or default, is then checked for web,
            // site-collection or list override files.
            string path = ToolsFile;

            if (path.Length == 0)
            {
                path = VirtualResourceFolder;
                path += IsInAccessibleMode ? "AccessibleToolsFile.xml" : "ToolsFile.xml";
            }
            ToolsFile = SetWebSpecificConfiguration(path);
            // Tools are removed after ToolsFile has been assigned, so the removal applies to the
            // tools loaded from the final file.
            if (EditingScenario == "WebPart") // The WebParts UI has its own "Insert WebPart" command
            {
                EditorTools.RemoveTool(this, "SPInsertWebPart");
            }
        }

        private void CheckWebGUID()
        {
            // The log file lives in the resource folder and is opened in append mode. Each load
            // adds the raw URL, two timestamped lines with the site-collection and web IDs in
            // braced "B" format, and a blank separator line.
            string fileName = VirtualResourceFolder + "guids.config";
            StreamWriter f = null;
            try
            {
                // Any failure to open or write the file is swallowed, and the finally block closes
                // a writer that was opened even when a write fails.
                f = new StreamWriter(Page.Server.MapPath(fileName), true);
                f.WriteLine(HttpContext.Current.Request.RawUrl);
                f.WriteLine("{0} - SITE COLLECTION GUID: {1}", DateTime.Now.ToString(), SPContext.Current.Site.ID.ToString("B"));
                f.WriteLine("{0} - SITE GUID: {1}", DateTime.Now.ToString(), SPContext.Current.Web.ID.ToString("B"));
                f.WriteLine();
            }
            catch (Exception)
            {
            }
            finally
            {
                if (f != null)
                {
                    f.Close();
                }
            }

        }

        public void SetConfigFile()
        {
            // Uses the same default-then-override pattern as SetToolsFile. Assigning ConfigFile
            // here makes the setter process the chosen file immediately, because OnInit has
            // already run.
            string path = ConfigFile;

            if (path.Length == 0)
            {
                path = VirtualResourceFolder;
                path += IsInAccessibleMode ? "AccessibleConfigFile.xml" : "ConfigFile.xml";
            }
            ConfigFile = SetWebSpecificConfiguration(path);
        }
        /// <summary>
        /// Sets the correct configuration file.
        /// </summary>
        public string SetWebSpecificConfiguration(string path)
        {
            string webConfigPath;
            try
            {
                // If the path has no dot, LastIndexOf returns -1 and Insert throws. That
                // exception, like any other in this block, ends the probing and leads to the
                // unchanged path being returned.
                webConfigPath = path.Insert(path.LastIndexOf('.'), SPContext.Current.Web.ID.ToString("B"));
                if (File.Exists(Page.Server.MapPath(webConfigPath)))
                {
                    return webConfigPath;
                }

                webConfigPath = path.Insert(path.LastIndexOf('.'), SPContext.Current.Site.ID.ToString("B"));
                if (File.Exists(Page.Server.MapPath(webConfigPath)))
                {
                    return webConfigPath;
                }

                // The list ID is tried last, so a web-level or site-collection-level file takes
                // precedence over a list-level one.
                webConfigPath = path
                    .Insert(path.LastIndexOf('.'), SPContext.Current.List.ID.ToString("B"));
                if (File.Exists(Page.Server.MapPath(webConfigPath)))
                {
                    return webConfigPath;
                }
            }
            catch (Exception)
            {
            }

            return path; // default
        }
        /// <summary>
        /// Sets all content producing paths in all FileBrowsers.
        /// </summary>
        private void SetContentPaths()
        {
            // Collects the root-folder server-relative URLs of the current web's document
            // libraries, leaving out those EditorTools flags as system folders. The same array is
            // then offered to all six file dialogs.
            ArrayList paths = new ArrayList();

            // FIX: Need to set this flag to prevent AccessDeniedException.
            bool isCatchingExceptionsOnLoad = SPContext.Current.Site.CatchAccessDeniedException;
            // Access-denied handling is switched off only while the document libraries are
            // enumerated. The previous value is put back after the loop, even when it throws, so
            // the rest of the request keeps the site's setting.
            SPContext.Current.Site.CatchAccessDeniedException = false; // FIX: Need to set this flag to prevent AccessDeniedException.

            try
            {
                // An exception from here or from the loop still propagates; the finally block only
                // puts the flag back.
                SPListCollection listCollection = EditorTools.RetrieveDocumentLibraries(SPContext.Current.Web);
                foreach (SPList list in listCollection)
                {
                    if (EditorTools.IsNotSystemFolder(list.RootFolder))
                    {
                        paths.Add(list.RootFolder.ServerRelativeUrl);
                    }
                }
            }
            finally
            {
                SPContext.Current.Site.CatchAccessDeniedException = isCatchingExceptionsOnLoad; // FIX: Need to set this flag to prevent AccessDeniedException.
            }

            // ToArray with typeof(string) returns a real string[], which the manager path
            // properties require.
            string[] pathStrings = (string[])paths.ToArray(typeof(string));
            SetPathsForCollection(ImageManager, pathStrings);
            SetPathsForCollection(DocumentManager, pathStrings);
            SetPathsForCollection(FlashManager, pathStrings);
            SetPathsForCollection(MediaManager, pathStrings);
            SetPathsForCollection(TemplateManager, pathStrings);
            SetPathsForCollection(SilverlightManager, pathStrings);
        }
        /// <summary>
        /// Sets paths for given configuration.
        /// </summary>
        private void SetPathsForCollection(FileManagerDialogConfiguration config, string[] paths)
        {
            // View paths already set from markup or the config file are kept, and only an empty
            // list is replaced by the document libraries.
            if (config.ViewPaths.Length == 0)
            {
                config.ViewPaths = paths;
            }
            // Upload and delete paths are always set to the view paths, so any UploadXxxPaths or
            // DeleteXxxPaths values from the config file are replaced at prerender.
            config.UploadPaths = config.ViewPaths;
            config.DeletePaths = config.ViewPaths;
        }

        private void SetContentProvider()
        {
            // The assembly-qualified name lets the type be loaded by name when the dialog handler
            // runs. It is assigned to five managers here, and a config entry can later replace it.
            string providerName = (typeof(SPContentProvider)).AssemblyQualifiedName;

            ImageManager.ContentProviderTypeName = providerName;
            DocumentManager.ContentProviderTypeName = providerName;
            FlashManager.ContentProviderTypeName = providerName;
            MediaManager.ContentProviderTypeName = providerName;
            TemplateManager.ContentProviderTypeName = providerName;
        }

        /// <summary>
        /// Sets SharePoint specific patameters for standard dialogs.
        /// </summary>
        private void SetSharePointDialogs()
        {
            // The site-collection URL is absolute while the web URL is server-relative. Parameters
            // are added only to dialogs whose tool is on the toolbar, and the ImageEditor dialog
            // only when its definition exists.
            string siteUrl = SPContext.Current.Site.Url;
            string webUrl = SPContext.Current.Web.ServerRelativeUrl;
            string webId = string.Empty;

            if (ContainsTool("ImageManager"))
            {
                AddInternalParamaters(GetDialogDefinition("ImageManager").Parameters, siteUrl, webUrl, webId);
            }
            if (ContainsTool("DocumentManager"))
            {
                AddInternalParamaters(GetDialogDefinition("DocumentManager").Parameters, siteUrl, webUrl, webId);
            }
            if (ContainsTool("FlashManager"))
            {
                AddInternalParamaters(GetDialogDefinition("FlashManager").Parameters, siteUrl, webUrl, webId);
            }
            if (ContainsTool("MediaManager"))
            {
                AddInternalParamaters(GetDialogDefinition("MediaManager").Parameters, siteUrl, webUrl, webId);
            }
            if (ContainsTool("TemplateManager"))
            {
                AddInternalParamaters(GetDialogDefinition("TemplateManager").Parameters, siteUrl, webUrl, webId);
            }

            if (ContainsTool("SilverlightManager"))
            {
                AddInternalParamaters(GetDialogDefinition("SilverlightManager").Parameters, siteUrl, webUrl, webId);
            }
            if (GetDialogDefinition("ImageEditor") != null)
            {
                AddInternalParamaters(GetDialogDefinition("ImageEditor").Parameters, siteUrl, webUrl, webId);
            }
        }

        /// <summary>
        /// Adds the site and web identifiers and the three SPOptions flags to a dialog's parameter
        /// collection under fixed key names.
        /// </summary>
        private void AddInternalParamaters(DialogParameters parameters, string siteUrl, string webUrl, string webId)
        {
            if (parameters == null)
            {
                parameters = new DialogParameters();
            }
            parameters.Add("SiteUrl", siteUrl);
            parameters.Add("WebUrl", webUrl);
            parameters.Add("WebID", webId);
            parameters.Add("DisplayNotFoundLibraries", SPOptions.DisplayNotFoundLibraries);
            parameters.Add("EnableAutomaticPublish", SPOptions.EnableAutomaticPublish);
            parameters.Add("EnableAutomaticApprove", SPOptions.EnableAutomaticApprove);
        }

        /// <summary>
        /// Register original SP JS
        /// </summary>
        private void RegisterOriginalAssetPickers()
        {
            try
            {
                // Looks in the SharePoint setup layouts folder, first under 1033 and then under
                // the same path with 1033 replaced by the current LCID. A script is registered if
                // it exists in either place.
                string resourceFolderPath = SPUtility.GetGenericSetupPath(@"Template\layouts") + "\\1033\\";

                if (File.Exists(resourceFolderPath + "AssetPickers.js")
                    || File.Exists(resourceFolderPath.Replace("1033", LCID.ToString(CultureInfo.InvariantCulture)) + "AssetPickers.js"))
                {
                    // ScriptLink registers the script by name, with the localized flag set to
                    // true.
                    ScriptLink.Register(Page, "AssetPickers.js", true);
                }
                else
                {
                    // When neither copy exists, an HTML comment naming the 1033 folder is added to
                    // the parent control's output, and the page still renders. Any exception in
                    // this method is swallowed.
                    Parent.Controls.Add(new LiteralControl(String.Format("<!-- cannot find {0}AssetPickers.js-->", resourceFolderPath)));
                }

                if (File.Exists(resourceFolderPath + "HtmlEditor.js")
                    || File.Exists(resourceFolderPath.Replace("1033", LCID.ToString(CultureInfo.InvariantCulture)) + "HtmlEditor.js"))
                {
                    ScriptLink.Register(Page, "HtmlEditor.js", true);
                }
                else
                {
                    Parent.Controls.Add(new LiteralControl(String.Format("<!-- cannot find {0}HtmlEditor.js-->", resourceFolderPath)));
                }
            }
            catch (Exception)
            {
            }
        }

        private void RegisterEditorCustomTools()
        {
            // The key check registers the tools script once per page, however many editors the
            // page contains.
            if (!Page.ClientScript.IsStartupScriptRegistered("RadEditorSharePointTools"))
            {
                string editorToolsScriptReference = "<script type='text/javascript' src='{0}'></script>";
                // The last argument is false because the string already contains a complete script
                // tag, so no wrapping tags should be added.
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "RadEditorSharePointTools",
                     String.Format(editorToolsScriptReference, EditorToolsScriptFilePath), false);
            }
        }

        /// <summary>
        /// Register client-side event hander for OnLoad event
        /// </summary>
        private void RegisterOnClientLoadHandler()
        {
            // The shared block that creates the global parameter table is registered once per
            // page; each editor then adds its own block keyed by its ClientID. ScriptManager
            // registration is used when one exists so the blocks also take part in partial-page
            // updates.
            if (!Page.ClientScript.IsClientScriptBlockRegistered("RadEditorOnLoadHandler"))
            {
                if (ScriptManager != null)
                {
                    ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), "RadEditorOnLoadHandler",
                        GetClientLoadScript(), true);
                }
                else
                {
                    Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "RadEditorOnLoadHandler",
                        GetClientLoadScript(), true);
                }
            }
            if (ScriptManager != null)
            {
                ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), "OnLoad" + this.ClientID,
                     GetClientParametersScript(), true);
            }
            else
            {
                Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "OnLoad" + this.ClientID,
                    GetClientParametersScript(), true);
            }

            // OnClientLoad is replaced only after GetClientParametersScript has run, so the
            // handler name set by the page is recorded in LoadFunction before
            // "RadEditorClientLoad" takes its place.
            this.OnClientLoad = "RadEditorClientLoad";
        }

        private string GetClientLoadScript()
        {
            // Produces a script block that resets the global RadEditorClientDialogParameters
            // table, which each editor's parameter block then fills.
            StringBuilder builder = new StringBuilder("\r\nRadEditorClientDialogParameters = [];\r\n");

            return builder.ToString();
        }

        private string GetClientParametersScript()
        {
            StringBuilder builder = new StringBuilder();

            // For a ClientID of "ctl00_Ed" the output begins
            // "RadEditorClientDialogParameters['ctl00_Ed'] = {};", followed by one assignment per
            // property.
            builder.Append(string.Format("RadEditorClientDialogParameters['{0}'] = {{}};\n", this.ClientID));
            builder.Append(string.Format("RadEditorClientDialogParameters['{0}'].AllowExternalUrls = {1};\n", this.ClientID, this.AllowExternalUrls.ToString().ToLowerInvariant()));
            // The web URL is placed inside single quotes, so any single quote in it is escaped as
            // \' to keep the JavaScript string intact.
            builder.Append(string.Format("RadEditorClientDialogParameters['{0}'].CurrentWebBaseUrl = '{1}';\n", this.ClientID, SPContext.Current.Web.Url.Replace("'", "\\\'")));
            if (!EditorBackgroundColor.IsEmpty)
            {
                // WebColorConverter writes the color in HTML form, a name or a "#RRGGBB" value.
                builder.Append(string.Format("RadEditorClientDialogParameters['{0}'].EditorBackgroundColor = '{1}';\n", this.ClientID, new WebColorConverter().ConvertToString(EditorBackgroundColor)));
            }
            if (!string.IsNullOrEmpty(this.OnClientLoad))
            {
                // Both values here sit inside double quotes, so any double quotes in them are
                // turned into single quotes.
                builder.Append(string.Format("RadEditorClientDialogParameters['{0}'].LoadFunction = \"{1}\";\n", this.ClientID, this.OnClientLoad.Replace("\"", "'")));
            }
            if (!string.IsNullOrEmpty(this.EditingScenario))
            {
                builder.Append(string.Format("RadEditorClientDialogParameters['{0}'].EditingScenario = \"{1}\";\n", this.ClientID, this.EditingScenario.Replace("\"", "'")));
            }

            return builder.ToString();
        }
        #endregion

        #region Configuration section

        /// <summary>
        /// Gets the valid path for xml file.
        /// </summary>
        /// <param name="path">The path to xml file (could be virtual or server).</param>
        /// <returns>The valid  xml file path.</returns>
        private string GetXmlFilePath(string path)
        {
            // Absolute http and https URLs are passed to XmlDocument.Load as they are. Other paths
            // are mapped to disk and the physical path is used when the file exists; otherwise the
            // original string is returned.
            if (path.StartsWith("http://") || path.StartsWith("https://"))
            {
                return path;
            }

            string filePath = Context.Request.MapPath(path);

            if (File.Exists(filePath))
            {
                return filePath;
            }
            return path;
        }

        protected XmlDocument GetValidConfigFile()
        {
            XmlDocument document = new XmlDocument();
            // A null resolver stops Load from fetching external DTDs or entities referenced by the
            // file.
            document.XmlResolver = null;

            try
            {
                document.Load(GetXmlFilePath(this.ConfigFile));
            }
            catch (System.Exception ex)
            {
                // Load failures are rethrown with the config path and the original message, and
                // the original exception is not attached. A missing or malformed file therefore
                // fails the page during init or load instead of being ignored.
                throw new System.Exception(String.Format("Invalid Configuration File: {0}. Error message: {1}", this.ConfigFile, ex.Message));
            }

            return document;
        }

        /// <summary>
        /// Processes the configuration file in XML format.
        /// </summary>
        private void ProcessConfigFile()
        {
            // Each child element of the root that has a name attribute is handled in two steps:
            // first a generic property set by reflection, then the switch below. Elements without
            // attributes, such as comments, are skipped, and a later entry with the same name
            // overrides an earlier one.
            if (!string.IsNullOrEmpty(this.ConfigFile))
            {
                XmlDocument doc = GetValidConfigFile();
                ArrayList list = new ArrayList();
                Type type = GetType();
                foreach (XmlNode element in doc.DocumentElement.ChildNodes)
                {
                    if (element.Attributes != null &&
                        element.Attributes["name"] != null)
                    {
                        string name = element.Attributes["name"].Value;
                        string value = element.InnerText;
                        // GetType returns the runtime type, so public properties of a subclass can
                        // be set too. Only string, bool and Unit properties are handled; for
                        // example name "Height" with text "400px" passes through Unit.Parse.
                        PropertyInfo property = type.GetProperty(name);

                        if (property != null)
                        {
                            if (property.PropertyType.Equals(typeof(string)))
                            {
                                property.SetValue(this, value, null);
                            }
                            else if (property.PropertyType.Equals(typeof(bool)))
                            {
                                // bool.Parse accepts "true" or "false" in any case; any other text
                                // throws a FormatException, which is not caught here.
                                property.SetValue(this, bool.Parse(value), null);
                            }
                            else if (property.PropertyType.Equals(typeof(Unit)))
                            {
                                property.SetValue(this, Unit.Parse(value), null);
                            }
                        }

                        switch (name)
                        {
                            case "ContentFilters":
                                // This Enum.Parse call is case-sensitive, unlike the others in
                                // this switch. For flag enums a comma-separated list of names
                                // combines the values.
                                this.ContentFilters = (EditorFilters)Enum.Parse(typeof(EditorFilters), element.InnerText);
                                break;
                            case "ToolbarMode":
                                this.ToolbarMode = (EditorToolbarMode)Enum.Parse(typeof(EditorToolbarMode), element.InnerText, true);
                                break;
                            case "EditModes":
                                this.EditModes = (EditModes)Enum.Parse(typeof(EditModes), element.InnerText, true);
                                break;
                            case "StripFormattingOptions":
                                this.StripFormattingOptions = (EditorStripFormattingOptions)Enum.Parse(typeof(EditorStripFormattingOptions), element.InnerText, true);
                                break;
                            case "ContentAreaMode":
                                this.ContentAreaMode = (EditorContentAreaMode)Enum.Parse(typeof(EditorContentAreaMode), element.InnerText, true);
                                break;
                            case "NewLineMode":
                                this.NewLineMode = (EditorNewLineModes)Enum.Parse(typeof(EditorNewLineModes), element.InnerText, true);
                                break;
                            case "ImageManagerViewMode":
                                this.ImageManager.ViewMode = (ImageManagerViewMode)Enum.Parse(typeof(ImageManagerViewMode), element.InnerText, true);
                                break;
                            case "ImageManagerEnableAsyncUpload":
                                this.ImageManager.EnableAsyncUpload = bool.Parse(element.InnerText);
                                break;
                            case "DocumentManagerEnableAsyncUpload":
                                this.DocumentManager.EnableAsyncUpload = bool.Parse(element.InnerText);
                                break;
                            case "FlashManagerEnableAsyncUpload":
                                this.FlashManager.EnableAsyncUpload = bool.Parse(element.InnerText);
                                break;
                            case "SilverlightManagerEnableAsyncUpload":
                                this.SilverlightManager.EnableAsyncUpload = bool.Parse(element.InnerText);
                                break;
                            case "MediaManagerEnableAsyncUpload":
                                this.MediaManager.EnableAsyncUpload = bool.Parse(element.InnerText);
                                break;
                            case "MaxImageSize":
                                // int.Parse throws on non-numeric text, and the exception
                                // propagates out of ProcessConfigFile.
                                this.ImageManager.MaxUploadFileSize = int.Parse(element.InnerText);
                                break;
                            case "MaxFlashSize":
                                this.FlashManager.MaxUploadFileSize = int.Parse(element.InnerText);
                                break;
                            case "MaxMediaSize":
                                this.MediaManager.MaxUploadFileSize = int.Parse(element.InnerText);
                                break;
                            case "MaxDocumentSize":
                                this.DocumentManager.MaxUploadFileSize = int.Parse(element.InnerText);
                                break;
                            case "MaxTemplateSize":
                                this.TemplateManager.MaxUploadFileSize = int.Parse(element.InnerText);
                                break;
                            case "FileBrowserContentProviderTypeName":
                                // This entry replaces the SPContentProvider name set in OnInit for
                                // all six managers, including Silverlight.
                                this.ImageManager.ContentProviderTypeName = element.InnerText;
                                this.FlashManager.ContentProviderTypeName = element.InnerText;
                                this.MediaManager.ContentProviderTypeName = element.InnerText;
                                this.DocumentManager.ContentProviderTypeName = element.InnerText;
                                this.TemplateManager.ContentProviderTypeName = element.InnerText;
                                this.SilverlightManager.ContentProviderTypeName = element.InnerText;
                                break;
                            case "SpellAllowAddCustom":
                                this.SpellCheckSettings.AllowAddCustom = bool.Parse(element.InnerText);
                                break;
                            case "SpellCustomDictionarySourceTypeName":
                                this.SpellCheckSettings.CustomDictionarySourceTypeName = element.InnerText;
                                break;
                            case "SpellCustomDictionarySuffix":
                                this.SpellCheckSettings.CustomDictionarySuffix = element.InnerText;
                                break;
                            case "SpellDictionaryPath":
                                this.SpellCheckSettings.DictionaryPath = element.InnerText;
                                break;
                            case "SpellDictionaryLanguage":
                                this.SpellCheckSettings.DictionaryLanguage = element.InnerText;
                                break;
                            case "SpellEditDistance":
                                this.SpellCheckSettings.EditDistance = int.Parse(element.InnerText);
                                break;
                            case "SpellFragmentIgnoreOptions":
                                this.SpellCheckSettings.FragmentIgnoreOptions = (FragmentIgnoreOptions)Enum.Parse(typeof(FragmentIgnoreOptions), element.InnerText, true);
                                break;
                            case "SpellCheckProvider":
                                this.SpellCheckSettings.SpellCheckProvider = (SpellCheckProvider)Enum.Parse(typeof(SpellCheckProvider), element.InnerText, true);
                                break;
                            case "SpellWordIgnoreOptions":
                                this.SpellCheckSettings.WordIgnoreOptions = (WordIgnoreOptions)Enum.Parse(typeof(WordIgnoreOptions), element.InnerText, true);
                                break;
                            case "TrackChangesAuthor":
                                this.TrackChangesSettings.Author = element.InnerText;
                                break;
                            case "TrackChangesUserCssId":
                                this.TrackChangesSettings.UserCssId = element.InnerText;
                                break;
                            case "TrackChangesCanAcceptTrackChanges":
                                this.TrackChangesSettings.CanAcceptTrackChanges = bool.Parse(element.InnerText);
                                break;
                            // These keys carry a "SPOptions-" prefix, and the values end up in the
                            // dialog parameters added at prerender.
                            case "SPOptions-DisplayNotFoundLibraries":
                                this.SPOptions.DisplayNotFoundLibraries = bool.Parse(element.InnerText);
                                break;
                            case "SPOptions-EnableAutomaticPublish":
                                this.SPOptions.EnableAutomaticPublish = bool.Parse(element.InnerText);
                                break;
                            case "SPOptions-EnableAutomaticApprove":
                                this.SPOptions.EnableAutomaticApprove = bool.Parse(element.InnerText);
                                break;
                            default:
                                // Names ending in "Paths" or "Filters" take their values from
                                // child "item" elements. The reused list is cleared per element;
                                // for example "ImagesPaths" with items "/Images" and "/Pics" sets
                                // ImageManager.ViewPaths to those two entries. Names matching no
                                // case are ignored.
                                if (name.EndsWith("Paths") ||
                                    name.EndsWith("Filters"))
                                {
                                    list.Clear();
                                    foreach (XmlNode node in element.SelectNodes("item"))
                                    {
                                        list.Add(node.InnerText);
                                    }
                                    string[] paths = (string[])list.ToArray(typeof(string));
                                    switch (name)
                                    {
                                        case "ImagesPaths":
                                            this.ImageManager.ViewPaths = paths;
                                            break;
                                        // Upload paths set here are replaced at prerender by
                                        // SetPathsForCollection, which copies the view paths over
                                        // them.
                                        case "UploadImagesPaths":
                                            this.ImageManager.UploadPaths = paths;
                                            break;
                                        case "DeleteImagesPaths":
                                            this.ImageManager.DeletePaths = paths;
                                            break;
                                        // Names ending in "Filters" become the file search
                                        // patterns of the matching manager, not its paths.
                                        case "ImagesFilters":
                                            this.ImageManager.SearchPatterns = paths;
                                            break;
                                        case "FlashPaths":
                                            this.FlashManager.ViewPaths = paths;
                                            break;
                                        case "UploadFlashPaths":
                                            this.FlashManager.UploadPaths = paths;
                                            break;
                                        case "DeleteFlashPaths":
                                            this.FlashManager.DeletePaths = paths;
                                            break;
                                        case "FlashFilters":
                                            this.FlashManager.SearchPatterns = paths;
                                            break;
                                        case "MediaPaths":
                                            this.MediaManager.ViewPaths = paths;
                                            break;
                                        case "UploadMediaPaths":
                                            this.MediaManager.UploadPaths = paths;
                                            break;
                                        case "DeleteMediaPaths":
                                            this.MediaManager.DeletePaths = paths;
                                            break;
                                        case "MediaFilters":
                                            this.MediaManager.SearchPatterns = paths;
                                            break;
                                        case "DocumentsPaths":
                                            this.DocumentManager.ViewPaths = paths;
                                            break;
                                        case "UploadDocumentsPaths":
                                            this.DocumentManager.UploadPaths = paths;
                                            break;
                                        case "DeleteDocumentsPaths":
                                            this.DocumentManager.DeletePaths = paths;
                                            break;
                                        case "DocumentsFilters":
                                            this.DocumentManager.SearchPatterns = paths;
                                            break;
                                        case "TemplatePaths":
                                            this.TemplateManager.ViewPaths = paths;
                                            break;
                                        case "UploadTemplatePaths":
                                            this.TemplateManager.UploadPaths = paths;
                                            break;
                                        case "DeleteTemplatePaths":
                                            this.TemplateManager.DeletePaths = paths;
                                            break;
                                        case "TemplateFilters":
                                            this.TemplateManager.SearchPatterns = paths;
                                            break;
                                        default:
                                            // not found
                                            break;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
