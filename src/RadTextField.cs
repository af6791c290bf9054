/*
 * Replaces SharePoint's rich text box in list forms with a RadEditor when a site feature is
 * enabled, and otherwise hides itself. OnLoad picks the tools and config files and locates the
 * parent RichTextField and its hidden TextBox. It sizes the editor from the field's line count and
 * display size, chooses an editing scenario, and registers client scripts that pass that TextBox
 * to a submit handler. At PreRenderComplete the editor is filled from the TextBox. During partial
 * postbacks it saves its script references at PreRender, rewrites each reference the ScriptManager
 * resolves from those lists, and writes its skin stylesheet link inline after the editor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Telerik.Web;
using Telerik.Web.UI;

namespace Telerik.SharePoint
{
    public class RadTextField : SPRadEditor
    {
        #region Saved Items
        private List<ScriptReference> _savedReferencesEditor;
        private List<ScriptReference> _savedReferencesDO;
        private List<ScriptReference> _savedReferencesDOWin;

        /// <summary>
        /// True only for a visible editor on a page with a ScriptManager that is in a partial
        /// postback; this gates all the async-specific handling.
        /// </summary>
        private bool IsInAsyncPostBack
        {
            get
            {
                return Visible && ScriptManager != null && ScriptManager.IsInAsyncPostBack;
            }
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            if (IsInAsyncPostBack)
            {
                // The handler is attached and three reference lists are captured before
                // base.OnPreRender runs. One list is for this editor, one for its DialogOpener and
                // one for the opener's window. Each is copied into a new list, so later removals
                // do not touch the source.
                ScriptManager.ResolveScriptReference += ScriptManager_ResolveScriptReference;
                _savedReferencesEditor = new List<ScriptReference>(GetScriptReferences());
                _savedReferencesDO = new List<ScriptReference>(ScriptObjectBuilder.GetScriptReferences(DialogOpener.GetType()));
                _savedReferencesDOWin = new List<ScriptReference>(ScriptObjectBuilder.GetScriptReferences(DialogOpener.Window.GetType()));
            }

            base.OnPreRender(e);
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            base.RenderEndTag(writer);
            // In a partial postback, the skin override stylesheet is emitted as a link element
            // directly after the editor's end tag.
            if (IsInAsyncPostBack)
            {
                writer.AddAttribute("rel", "stylesheet");
                writer.AddAttribute("type", "text/css");
                writer.AddAttribute("href", EditorSkinOverrideFilePath);
                writer.AddAttribute("class", "Telerik_stylesheet");
                writer.RenderBeginTag(HtmlTextWriterTag.Link);
                writer.RenderEndTag();//link
            }
        }

        private void ScriptManager_ResolveScriptReference(object sender, ScriptReferenceEventArgs e)
        {
            // Reads the non-public _containingControl field of ScriptReferenceBase by reflection
            // to learn which control registered the reference being resolved.
            FieldInfo fi = typeof(ScriptReferenceBase).GetField("_containingControl", BindingFlags.NonPublic | BindingFlags.Instance);
            Control containingControl = (Control)fi.GetValue(e.Script);
            // References are matched by order: the first saved entry for the owning control
            // supplies Path, Assembly, Name and IgnoreScriptPath, and is then dropped. For
            // example, with two saved editor references, the first two editor references resolved
            // take them in turn, and a third is left unchanged.
            if (containingControl == this && _savedReferencesEditor.Count > 0)
            {
                e.Script.Path = _savedReferencesEditor[0].Path;
                e.Script.Assembly = _savedReferencesEditor[0].Assembly;
                e.Script.Name = _savedReferencesEditor[0].Name;
                e.Script.IgnoreScriptPath = _savedReferencesEditor[0].IgnoreScriptPath;
                _savedReferencesEditor.RemoveAt(0);
            }
            else if (containingControl == DialogOpener && _savedReferencesDO.Count > 0)
            {
                e.Script.Path = _savedReferencesDO[0].Path;
                e.Script.Assembly = _savedReferencesDO[0].Assembly;
                e.Script.Name = _savedReferencesDO[0].Name;
                e.Script.IgnoreScriptPath = _savedReferencesDO[0].IgnoreScriptPath;
                _savedReferencesDO.RemoveAt(0);
            }
            else if (containingControl == DialogOpener.Window && _savedReferencesDOWin.Count > 0)
            {
                e.Script.Path = _savedReferencesDOWin[0].Path;
                e.Script.Assembly = _savedReferencesDOWin[0].Assembly;
                e.Script.Name = _savedReferencesDOWin[0].Name;
                e.Script.IgnoreScriptPath = _savedReferencesDOWin[0].IgnoreScriptPath;
                _savedReferencesDOWin.RemoveAt(0);
            }

        }
        #endregion

        /// <summary>
        /// Pixel multiplier that OnLoad uses to size the editor from the field's line count and
        /// display size.
        /// </summary>
        private int _fontSizeCoef = 7;

        public int FontSizeCoef
        {
            get
            {
                return _fontSizeCoef;
            }
            set
            {
                _fontSizeCoef = value;
            }
        }

        private SPFieldMultiLineText baseField;
        private SPField htmlField;
        private TextBox htmlBox;

        private RichTextField rtField;

        private void SetSPField()
        {
            // Preconditions: the parent's naming container must be a RichTextField whose Field is
            // an SPFieldMultiLineText, or these casts throw InvalidCastException.
            this.rtField = (RichTextField)Parent.NamingContainer;
            this.htmlField = rtField.Field;
            this.htmlBox = FindHtmlTextBox(Parent);
            baseField = (SPFieldMultiLineText)htmlField;
        }


        protected override void OnLoad(EventArgs e)
        {
            // The list tools and config files are set before base.OnLoad. The accessible variants
            // replace them afterwards when the editor is in accessible mode.
            ToolsFile = SetWebSpecificConfiguration(VirtualResourceFolder + @"ListToolsFile.xml");
            ConfigFile = SetWebSpecificConfiguration(VirtualResourceFolder + @"ListConfigFile.xml");
            base.OnLoad(e);
            if (IsInAccessibleMode)
            {
                ToolsFile = SetWebSpecificConfiguration(VirtualResourceFolder + @"AccessibleToolsFile.xml");
                ConfigFile = SetWebSpecificConfiguration(VirtualResourceFolder + @"AccessibleConfigFile.xml");
            }

            if (EditorTools.IsFeatureEnabled("747755CD-D060-4663-961C-9B0CC43724E9"))
            {
                // The original TextBox's parent is hidden rather than removed, so the TextBox
                // stays on the page and its client ID can be handed to the submit script.
                SetSPField();

                ((HtmlControl)htmlBox.Parent).Style.Add("display", "none");
                // Size rules only grow the editor. With the default coefficient 7, 10 lines gives
                // 10*7*2 = 140 pixels of height, and 6 lines or fewer keeps the default.
                // DisplaySize 80 gives 560 pixels of width, and 75 or less keeps the default.
                if (baseField.NumberOfLines > 6)
                {
                    base.Height = baseField.NumberOfLines * FontSizeCoef * 2;
                }
                if (rtField.DisplaySize > 75)
                {
                    base.Width = rtField.DisplaySize * FontSizeCoef;
                }
                if (baseField.RichTextMode == SPRichTextMode.Compatible)
                {
                    // Compatible mode removes the first entry of Tools, drops the HTML edit mode
                    // and disables two content filters.
                    base.Tools.RemoveAt(0);
                    base.EditModes = EditModes.Design | EditModes.Preview;
                    base.DisableFilter(EditorFilters.ConvertFontToSpan);
                    base.DisableFilter(EditorFilters.FixUlBoldItalic);
                    base.EditingScenario = "RadTextField";
                }
                else if (IsInAsyncPostBack)
                {
                    // Non-compatible modes use a different scenario during partial postbacks than
                    // on a full page load.
                    base.EditingScenario = "WikiFullHtml";
                }
                else
                {
                    base.EditingScenario = "EnhancedRadTextField";
                }

                RegisterSubmitScript();
                // Content is loaded late, at PreRenderComplete, so the TextBox value is read after
                // the PreRender phase.
                this.Page.PreRenderComplete += Page_PreRenderComplete;
            }
            else
            {
                // Without the feature, the editor is made invisible and SharePoint's own text box
                // is left as it was.
                Visible = false;
            }

        }

        private TextBox FindHtmlTextBox(Control templateContainer)
        {
            // Prefers a control named originalEditorContainer. Otherwise it scans the children
            // from last to first and takes the first one holding a TextField, which is the last in
            // document order. A TextField must be found in one of these places.
            Control textBoxContainer = templateContainer.FindControl("originalEditorContainer");
            if (textBoxContainer == null)
            {
                for (int i = templateContainer.Controls.Count - 1; i >= 0; i--)
                {
                    if (templateContainer.Controls[i].FindControl("TextField") != null)
                    {
                        textBoxContainer = templateContainer.Controls[i];
                        break;
                    }
                }
            }

            return (TextBox)textBoxContainer.FindControl("TextField");
        }

        private void RegisterSubmitScript()
        {
            // Defines three RTE_ client functions that return at once, so calls to them do
            // nothing. They are registered once per page under the EditorFocus key.
            string script = "\r\n";
            script += "function RTE_GiveEditorFirstFocus(strBaseElementID) {return;}\r\n";
            script += "function RTE_TransferIFrameContentsToTextArea(strBaseElementID) {return;}\r\n";
            script += "function RTE_TransferTextAreaContentsToIFrame(strBaseElementID) {return;}\r\n";

            if (!this.Page.ClientScript.IsClientScriptBlockRegistered(Page.GetType(), "EditorFocus"))
            {
                // Registered through the ScriptManager when one is present, so the block is also
                // sent in partial-postback responses.
                if (ScriptManager != null)
                {
                    ScriptManager.RegisterClientScriptBlock(this.Page, Page.GetType(), "EditorFocus", script, true);
                }
                else
                {
                    this.Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "EditorFocus", script, true);
                }
            }

            // Per-editor startup script: on load it hooks the editor's submit event to
            // Telerik_SP_RichTextSubmit, passing the hidden TextBox's client ID. The registration
            // key includes ClientID, so each editor gets its own script.
            string validationScript = "\r\n";
            validationScript += "Sys.Application.add_load(function() {\r\n";
            validationScript += string.Format("var editor = $find('{0}');\r\n", ClientID);
            validationScript += string.Format("editor.add_submit(function(){{Telerik_SP_RichTextSubmit(editor,'{0}');}});\r\n", htmlBox.ClientID);
            validationScript += "});\r\n";

            if (ScriptManager != null)
            {
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "Editor" + ClientID, validationScript, true);
            }
            else
            {
                this.Page.ClientScript.RegisterStartupScript(Page.GetType(), "Editor" + ClientID, validationScript, true);
            }
        }

        private void SetEditorContent()
        {
            // On the first load of a non-display form for an append-only field on a versioned
            // list, the editor starts empty. In every other case the TextBox text is copied into
            // the editor.
            if (!Page.IsPostBack && rtField.ControlMode != SPControlMode.Display &&
                baseField.AppendOnly &&
                rtField.List != null &&
                rtField.List.EnableVersioning)
            {
                Content = string.Empty;
            }
            else
            {
                Content = htmlBox.Text;
            }
        }

        private void Page_PreRenderComplete(object sender, System.EventArgs e)
        {
            SetEditorContent();
            if (IsInAsyncPostBack)
            {
                // A partial postback also needs the SharePoint tools script, included through the
                // ScriptManager.
                ScriptManager.RegisterClientScriptInclude(Page, Page.GetType(), "RadEditorSharePointTools", EditorToolsScriptFilePath);
            }
        }
    }
}
