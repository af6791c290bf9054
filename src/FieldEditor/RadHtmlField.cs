/*
 * Hosts a RadEditor inside a SharePoint publishing rich HTML field control. The field is edited in
 * SPRadEditor, and in display mode it is shown as SharePoint HTML. The constructor builds a
 * standalone editor. In edit modes, CreateChildControls either adds that editor or swaps in an
 * SPRadEditor found in the rendering template. OnLoad then calls EnsureChildControls and applies
 * the ViewState-backed Allow and Disable settings to whichever editor was chosen, mostly by
 * stripping toolbar tools. Value reads and writes the editor's Content, escaping or unescaping
 * special tags. Validate runs the submitted HTML through HtmlValidationContext, setting aside and
 * restoring any reusable-content ID section, and on a tag violation registers client script
 * offering an auto-correct.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing.Fields;
using Microsoft.SharePoint.Publishing.Internal.WebControls;
using Microsoft.SharePoint.WebControls;
using Telerik.Web.UI;

namespace Telerik.SharePoint.FieldEditor
{
    public class RadHtmlField : RichTextField
    {
        /// <summary>
        /// The editor this field wraps. It starts as the instance made in the constructor. In edit
        /// modes CreateChildControls may replace it with the SPRadEditor from the template, so a
        /// member read before EnsureChildControls can see the other instance.
        /// </summary>
        protected SPRadEditor radEditorControl;

        public RadHtmlField()
            : base()
        {
            // ValidationContext is assigned only here and is later used by Validate for the
            // second, header-free validation pass.
            this.ValidationContext = new HtmlValidationContext();
            this.radEditorControl = new SPRadEditor();
        }

        public override object Value
        {
            get
            {
                // EnsureChildControls runs first so Content comes from the editor that
                // CreateChildControls settled on, not from the constructor's instance.
                this.EnsureChildControls();
                string result = String.Empty;
                // With AllowSpecialTags (default false) the content is passed through
                // EditorTools.EscapeSpecialTags before being returned as the field value;
                // otherwise the raw editor HTML is returned.
                if (AllowSpecialTags)
                {
                    result = EditorTools.EscapeSpecialTags(this.radEditorControl.Content);
                }
                else
                {
                    result = radEditorControl.Content;
                }
                return result;
            }

            set
            {
                this.EnsureChildControls();
                // Unescaping happens whatever AllowSpecialTags says, so a value escaped by the
                // getter comes back to its editable form. The string cast throws
                // InvalidCastException for a non-string value.
                this.radEditorControl.Content = EditorTools.UnEscapeSpecialTags((string)value);
                // Text is copied only when the editor ended up with content, so assigning null or
                // an empty string leaves the previous Text in place.
                if (!string.IsNullOrEmpty(this.radEditorControl.Content))
                {
                    this.Text = this.radEditorControl.Content;
                }
            }
        }

        protected override string DefaultTemplateName
        {
            get
            {
                return "RadHtmlField";
            }
        }

        /// <summary>
        /// The settings below share one pattern: the value lives in ViewState under the property's
        /// own name, and a missing entry yields a default, so a setting survives postbacks once
        /// set. Every ViewState-backed Allow flag except AllowSpecialTags defaults to true, so a
        /// feature stays available unless it is turned off.
        /// </summary>
        public bool AllowExternalUrls
        {
            get
            {
                if (this.ViewState["AllowExternalUrls"] == null)
                {
                    return true;
                }
                return (bool)this.ViewState["AllowExternalUrls"];
            }
            set
            {
                this.ViewState["AllowExternalUrls"] = value;
            }
        }

        public bool AllowFonts
        {
            get
            {
                if (this.ViewState["AllowFonts"] == null)
                {
                    return true;
                }
                return (bool)this.ViewState["AllowFonts"];
            }
            set
            {
                this.ViewState["AllowFonts"] = value;
            }
        }

        public bool AllowHeadings
        {
            get
            {
                if (this.ViewState["AllowHeadings"] == null)
                {
                    return true;
                }
                return (bool)this.ViewState["AllowHeadings"];
            }
            set
            {
                this.ViewState["AllowHeadings"] = value;
            }
        }

        public bool AllowHtmlSourceEditing
        {
            get
            {
                if (this.ViewState["AllowHtmlSourceEditing"] == null)
                {
                    return true;
                }
                return (bool)this.ViewState["AllowHtmlSourceEditing"];
            }
            set
            {
                this.ViewState["AllowHtmlSourceEditing"] = value;
            }
        }

        public bool AllowHyperlinks
        {
            get
            {
                if (this.ViewState["AllowHyperlinks"] == null)
                {
                    return true;
                }
                return (bool)this.ViewState["AllowHyperlinks"];
            }
            set
            {
                this.ViewState["AllowHyperlinks"] = value;
            }
        }

        public bool AllowImages
        {
            get
            {
                if (this.ViewState["AllowImages"] == null)
                {
                    return true;
                }
                return (bool)this.ViewState["AllowImages"];
            }
            set
            {
                this.ViewState["AllowImages"] = value;
            }
        }

        public bool AllowLists
        {
            get
            {
                if (this.ViewState["AllowLists"] == null)
                {
                    return true;
                }
                return (bool)this.ViewState["AllowLists"];
            }
            set
            {
                this.ViewState["AllowLists"] = value;
            }
        }

        public bool AllowReusableContent
        {
            get
            {
                if (this.ViewState["AllowReusableContent"] == null)
                {
                    return true;
                }
                return (bool)this.ViewState["AllowReusableContent"];
            }
            set
            {
                this.ViewState["AllowReusableContent"] = value;
            }
        }

        public bool AllowTables
        {
            get
            {
                if (this.ViewState["AllowTables"] == null)
                {
                    return true;
                }
                return (bool)this.ViewState["AllowTables"];
            }
            set
            {
                this.ViewState["AllowTables"] = value;
            }
        }

        public bool AllowTextMarkup
        {
            get
            {
                if (this.ViewState["AllowTextMarkup"] == null)
                {
                    return true;
                }
                return (bool)this.ViewState["AllowTextMarkup"];
            }
            set
            {
                this.ViewState["AllowTextMarkup"] = value;
            }
        }

        /// <summary>
        /// Asset locations return an empty string rather than null when unset.
        /// </summary>
        public string DefaultAssetImageLocation
        {
            get
            {
                if (this.ViewState["DefaultAssetImageLocation"] == null)
                {
                    return string.Empty;
                }
                return (string)this.ViewState["DefaultAssetImageLocation"];
            }
            set
            {
                this.ViewState["DefaultAssetImageLocation"] = value;
            }
        }

        public string DefaultAssetLocation
        {
            get
            {
                if (this.ViewState["DefaultAssetLocation"] == null)
                {
                    return string.Empty;
                }
                return (string)this.ViewState["DefaultAssetLocation"];
            }
            set
            {
                this.ViewState["DefaultAssetLocation"] = value;
            }
        }

        /// <summary>
        /// The Disable flags default to false, so by default nothing is removed from the toolbar on
        /// their account.
        /// </summary>
        public bool DisableBasicFormattingButtons
        {
            get
            {
                if (this.ViewState["DisableBasicFormattingButtons"] == null)
                {
                    return false;
                }
                return (bool)this.ViewState["DisableBasicFormattingButtons"];
            }
            set
            {
                this.ViewState["DisableBasicFormattingButtons"] = value;
            }
        }

        public bool DisableCustomStyles
        {
            get
            {
                if (this.ViewState["DisableCustomStyles"] == null)
                {
                    return false;
                }
                return (bool)this.ViewState["DisableCustomStyles"];
            }
            set
            {
                this.ViewState["DisableCustomStyles"] = value;
            }
        }

        /// <summary>
        /// Returns Color.Empty when unset. OnLoad copies this onto the editor unconditionally, so
        /// an unset value is passed through as Color.Empty.
        /// </summary>
        public Color EditorBackgroundColor
        {
            get
            {
                if (this.ViewState["EditorBackgroundColor"] == null)
                {
                    return Color.Empty;
                }
                return (Color)this.ViewState["EditorBackgroundColor"];
            }
            set
            {
                this.ViewState["EditorBackgroundColor"] = value;
            }
        }

        public bool EnableExtensions
        {
            get
            {
                if (this.ViewState["EnableExtensions"] == null)
                {
                    return true;
                }
                return (bool)this.ViewState["EnableExtensions"];
            }
            set
            {
                this.ViewState["EnableExtensions"] = value;
            }
        }

        public string Html
        {
            get
            {
                if (this.ViewState["Html"] == null)
                {
                    return string.Empty;
                }
                return (string)this.ViewState["Html"];
            }
            set
            {
                this.ViewState["Html"] = value;
            }
        }

        /// <summary>
        /// Defaults to false when unset.
        /// </summary>
        public bool PopupEditorMode
        {
            get
            {
                if (this.ViewState["PopupEditorMode"] == null)
                {
                    return false;
                }
                return (bool)this.ViewState["PopupEditorMode"];
            }
            set
            {
                this.ViewState["PopupEditorMode"] = value;
            }
        }

        /// <summary>
        /// Unlike the other string settings, this one falls back to the non-empty "ms-rte" when
        /// unset.
        /// </summary>
        public string PrefixStyleSheet
        {
            get
            {
                if (this.ViewState["PrefixStyleSheet"] == null)
                {
                    return "ms-rte";
                }
                return (string)this.ViewState["PrefixStyleSheet"];
            }
            set
            {
                this.ViewState["PrefixStyleSheet"] = value;
            }
        }

        /// <summary>
        /// Falls back to SPPreviewValueSize.Large when unset.
        /// </summary>
        public SPPreviewValueSize PreviewValueSize
        {
            get
            {
                if (this.ViewState["PreviewValueSize"] == null)
                {
                    return SPPreviewValueSize.Large;
                }
                return (SPPreviewValueSize)this.ViewState["PreviewValueSize"];
            }
            set
            {
                this.ViewState["PreviewValueSize"] = value;
            }
        }

        /// <summary>
        /// Returns Unit.Empty when unset. OnLoad applies DisplayHeight and DisplayWidth to the
        /// editor only when they are not empty, so otherwise the editor keeps its own size.
        /// </summary>
        public Unit DisplayHeight
        {
            get
            {
                if (this.ViewState["DisplayHeight"] == null)
                {
                    return Unit.Empty;
                }
                return (Unit)this.ViewState["DisplayHeight"];
            }
            set
            {
                this.ViewState["DisplayHeight"] = value;
            }
        }

        public Unit DisplayWidth
        {
            get
            {
                if (this.ViewState["DisplayWidth"] == null)
                {
                    return Unit.Empty;
                }
                return (Unit)this.ViewState["DisplayWidth"];
            }
            set
            {
                this.ViewState["DisplayWidth"] = value;
            }
        }

        /// <summary>
        /// Not stored in ViewState; it reads and writes the current editor directly. Before
        /// CreateChildControls that is the constructor's editor, and InitEditorInTemplate copies
        /// the value across when the template supplies a different one.
        /// </summary>
        public string ToolsFile
        {
            get
            {
                return radEditorControl.ToolsFile;
            }
            set
            {
                radEditorControl.ToolsFile = value;
            }
        }

        /// <summary>
        /// Same pass-through as ToolsFile, relying on the same copy in InitEditorInTemplate.
        /// </summary>
        public string ConfigFile
        {
            get
            {
                return radEditorControl.ConfigFile;
            }
            set
            {
                radEditorControl.ConfigFile = value;
            }
        }

        /// <summary>
        /// Defaults to false. When true, the Value getter escapes special tags on the way out.
        /// </summary>
        public bool AllowSpecialTags
        {
            get
            {
                if (this.ViewState["AllowSpecialTags"] == null)
                {
                    return false;
                }

                return (bool)this.ViewState["AllowSpecialTags"];
            }
            set
            {
                this.ViewState["AllowSpecialTags"] = value;
            }
        }

        /// <summary>
        /// Backed by the editor's RemoveScripts content filter instead of ViewState: scripts count
        /// as allowed exactly when that flag is clear in ContentFilters. For example, if
        /// ContentFilters includes RemoveScripts, the AND is nonzero and the getter returns false.
        /// </summary>
        public bool AllowScripts
        {
            get
            {
                return ((this.radEditorControl.ContentFilters & EditorFilters.RemoveScripts) > 0) ? false : true;
            }
            set
            {
                // Allowing scripts disables the removal filter, and disallowing enables it. Like
                // ToolsFile, this acts on whichever editor instance is current at the time.
                if (value)
                {
                    this.radEditorControl.DisableFilter(EditorFilters.RemoveScripts);
                }
                else
                {
                    this.radEditorControl.EnableFilter(EditorFilters.RemoveScripts);
                }
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // In any mode other than Display, the editor must end up in the control tree. The
            // template's own SPRadEditor is preferred; otherwise the standalone editor is added as
            // a child.
            if (this.ControlMode != SPControlMode.Display)
            {
                // The lookup uses TemplateName as the control ID. A match of another type yields
                // null through the as cast and falls back to the standalone editor.
                SPRadEditor control = this.TemplateContainer.FindControl(this.TemplateName) as SPRadEditor;
                if (control == null)
                {
                    this.Controls.Add(radEditorControl);
                }
                else
                {
                    // Settings already made on the standalone editor (config files, script filter)
                    // are copied to the template editor before the field switches to it, so they
                    // are not lost.
                    InitEditorInTemplate(control);
                    radEditorControl = control;
                }
                // Set after the swap, so it lands on whichever editor was chosen.
                radEditorControl.EditingScenario = "PublishingRadHtmlField";

                return;
            }

            // Display mode adds no editor; it only registers the editor's CSS from its resource
            // folder, and the content is written by RenderFieldForDisplay.
            EditorTools.CssEditorDeclaration(radEditorControl.VirtualResourceFolder);
        }

        /// <summary>
        /// Reads ConfigFile, ToolsFile and AllowScripts while radEditorControl is still the
        /// standalone editor, so these are that editor's values, and writes them onto the template
        /// editor.
        /// </summary>
        private void InitEditorInTemplate(SPRadEditor editor)
        {
            editor.ConfigFile = this.ConfigFile;
            editor.ToolsFile = this.ToolsFile;
            if (this.AllowScripts)
            {
                editor.DisableFilter(EditorFilters.RemoveScripts);
            }
            else
            {
                editor.EnableFilter(EditorFilters.RemoveScripts);
            }
        }

        protected override void RenderFieldForDisplay(HtmlTextWriter output)
        {
            // Only string field values are rendered; any other value type writes nothing.
            if (this.ItemFieldValue is string)
            {
                // Storage HTML is converted to view format, passed through the field's
                // GetFieldValueAsHtml, and has special tags unescaped last, before the base class
                // writes it out.
                string text = HtmlEditorInternal.ConvertStorageFormatToViewFormat((string)this.ItemFieldValue);
                text = base.Field.GetFieldValueAsHtml(text);
                text = EditorTools.UnEscapeSpecialTags(text);
                base.RenderHtmlForDisplay(output, text);
            }
        }

        /// <summary>
        /// Created in the constructor and never replaced in this class, so each field instance
        /// validates with its own context.
        /// </summary>
        private HtmlValidationContext ValidationContext { get; set; }

        /// <summary>
        /// Per-instance scratch state shared by RemoveReusableContentHeader and
        /// AddReusableContentHeader. Validate must call them as a pair and in that order, because
        /// each Remove call overwrites this value.
        /// </summary>
        private string reusableContentHeader = string.Empty;

        /// <summary>
        /// Cuts the reusable-fragment ID section out of the HTML and keeps it in
        /// reusableContentHeader. A start marker with no closing div after it counts as no section,
        /// so the whole input is kept as content.
        /// </summary>
        private string RemoveReusableContentHeader(string inputHtml)
        {
            int indexOfStorageIdSection;
            int indexOfStorageIdSectionSuffix;
            GetStorageIdSectionIndexes(inputHtml, out indexOfStorageIdSection, out indexOfStorageIdSectionSuffix);
            if ((indexOfStorageIdSection >= 0) && (indexOfStorageIdSectionSuffix >= 0))
            {
                // Example: if the section starts at 10 and the suffix index is 70, the 60
                // characters from index 10 are saved as the header and removed. The returned HTML
                // keeps the 10 characters before the section and everything after it.
                reusableContentHeader = inputHtml.Substring(indexOfStorageIdSection, indexOfStorageIdSectionSuffix - indexOfStorageIdSection);
                return inputHtml.Remove(indexOfStorageIdSection, indexOfStorageIdSectionSuffix - indexOfStorageIdSection);
            }
            // no ID section; treat whole thing as content
            reusableContentHeader = string.Empty;
            return inputHtml;
        }

        /// <summary>
        /// Given a block of HTML, finds the position of the ID section.
        /// </summary>
        /// <param name="storageHtml">HTML in storage format.</param>
        /// <param name="storageIdSectionIndex">Position of the start of the storage ID section, or -1 if none exists.</param>
        /// <param name="storageIdSectionSuffixIndex">
        /// Position just after the ID section's closing div tag when an ID section exists, or -1 if there is no ID section.
        /// </param>
        private static void GetStorageIdSectionIndexes(string storageHtml, out int storageIdSectionIndex, out int storageIdSectionSuffixIndex)
        {
            // Null input is rejected up front. An empty string simply finds no section and leaves
            // both indexes at -1.
            if (storageHtml == null)
            {
                throw new ArgumentNullException("storageHtml");
            }

            storageIdSectionSuffixIndex = -1;

            // An ordinal, case-sensitive match on the exact opening tag, so different attribute
            // quoting, spacing or extra attributes are not recognised.
            storageIdSectionIndex = storageHtml.IndexOf("<div id=\"__publishingReusableFragmentIdSection\">", StringComparison.Ordinal);
            if (storageIdSectionIndex >= 0)
            {
                // The section ends at the first closing div after its start; the header takes the
                // section with that close tag and nothing before it.
                storageIdSectionSuffixIndex = storageHtml.IndexOf("</div>", storageIdSectionIndex, StringComparison.Ordinal);
                if (storageIdSectionSuffixIndex >= 0)
                {
                    // Moves the index past the closing tag. For example, a closing div found at 60
                    // gives 66, so the caller's Substring and Remove include the close tag.
                    storageIdSectionSuffixIndex += "</div>".Length;
                }
                return;
            }

            // no ID section
        }

        /// <summary>
        /// The saved header is put in front of the validated body, so a section that was not at the
        /// start of the original HTML now comes first. With no section the header is empty and the
        /// input is returned unchanged.
        /// </summary>
        private string AddReusableContentHeader(string validatedHtml)
        {
            return reusableContentHeader + validatedHtml;
        }

        /// <summary>
        /// Client-side helper appended to the auto-correct startup script. It asks the user to
        /// confirm, then replaces the editor's HTML with the corrected value. Its $find lookup
        /// relies on the ASP.NET AJAX client library being on the page.
        /// </summary>
        private readonly string AutoCorrectScript = "\r\n" +
        "function RadEditorCorrect(editorId, correctValue)" +
        "{" +
        "var acDialog = confirm('The content is invalid. Do you want to auto-correct it?');" +
        "if(acDialog)" +
        "{ var editor = $find(editorId);" +
        " editor.set_html(correctValue);" +
        "}};\r\n";

        public override void Validate()
        {
            // An earlier failure from base validation stands. The checks below run only on
            // otherwise valid input, and only for HtmlField fields.
            if (!base.IsValid)
            {
                return;
            }
            HtmlField htmlField = base.Field as HtmlField;
            if (htmlField == null)
            {
                return;
            }
            HtmlValidationContext customHTMLValidationContext = ValidationContext;
            HtmlValidationContext alwaysValidHTMLValidationContext = new HtmlValidationContext();
            string text = base.Value as string;
            bool allowedTagsViolated = false;
            bool viewStateTamperingDetected = false;
            // First pass: the whole value, header included, goes through a fresh
            // HtmlValidationContext, and the result replaces base.Value. The two flags it sets are
            // overwritten by the second call before being read.
            base.Value = alwaysValidHTMLValidationContext.ValidateHtml(text, out allowedTagsViolated, out viewStateTamperingDetected);
            // The second pass starts from text as read before the first pass, not from the first
            // pass's result. The reusable-content header is taken out so it is not validated.
            text = RemoveReusableContentHeader(text);
            // These flags decide validity. For example, if this pass reports a disallowed tag, the
            // field turns invalid and the cleaned HTML, with the header re-added, becomes the
            // auto-correct offer.
            string validatedHtml = customHTMLValidationContext.ValidateHtml(text, out allowedTagsViolated, out viewStateTamperingDetected);
            validatedHtml = AddReusableContentHeader(validatedHtml);
            string correctValue = string.Empty;
            if (allowedTagsViolated || viewStateTamperingDetected)
            {
                base.IsValid = false;
                base.ErrorMessage = customHTMLValidationContext.AllowedTagsSettingsMessage + EditorTools.GetSPLocalizedString("FieldControlsValidationClickAutoCorrect");
                correctValue = validatedHtml;
            }
            else if (string.IsNullOrEmpty(validatedHtml) && htmlField.Required)
            {
                // Reached only when no tag rule was broken; an empty result fails a required
                // field. Because validatedHtml includes the re-added header, a value that is only
                // a header still counts as non-empty.
                base.IsValid = false;
                base.ErrorMessage = EditorTools.GetSPLocalizedString("FieldControlsValidationRequiredContent");
            }
            else
            {
                base.IsValid = true;
                base.ErrorMessage = string.Empty;
            }

            // Only the tag-violation branch sets correctValue, so a required-content failure
            // registers no script. Both values are JavaScript-string-encoded so they fit inside
            // the double-quoted arguments.
            if (!base.IsValid && !string.IsNullOrEmpty(correctValue))
            {
                string incorrectHTMLAlert = string.Format("if (Sys) Sys.Application.add_load(function() {{RadEditorCorrect(\"{0}\",\"{1}\");}});", HttpUtility.JavaScriptStringEncode(this.radEditorControl.ClientID), HttpUtility.JavaScriptStringEncode(correctValue));
                incorrectHTMLAlert += AutoCorrectScript;
                // The key is fixed per page type, and ClientScriptManager registers a given type
                // and key pair only once. So when several of these fields fail on one page, only
                // the first registration's script is emitted.
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "RadEditorAutoCorrect", incorrectHTMLAlert, true);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // Child controls are built first so the settings below land on the editor that will
            // actually render, whether template or standalone.
            this.EnsureChildControls();

            if (this.ControlMode != SPControlMode.Display)
            {
                // Once the AJAX library loads, this script finds the editor by client ID, adds it
                // to RadE_RadHtmlFields when that exists, and attaches a submit handler. On the
                // first submit only (guarded by spSubmitExecuted), the HTML is replaced with
                // RadEditorGetStorageHtml's result and the hidden textarea is updated.
                string submitScript = "\r\n" +
                "if (Sys)\r\n" +
                "{\r\n" +
                "\tSys.Application.add_load(function()\r\n" +
                "\t{\r\n" +
                "\t\tvar editor = $find('" + radEditorControl.ClientID + "');\r\n" +
                "\t\tif (!editor) return;\r\n" +
                "\t\tif (RadE_RadHtmlFields) RadE_RadHtmlFields.push(editor);\r\n" +
                "\t\teditor.add_submit(function(sender)\r\n" +
                "\t\t{\r\n" +
                "\t\t\tif (typeof(editor.spSubmitExecuted) == 'undefined')\r\n" +
                "\t\t\t{ \r\n" +
                "\t\t\t\tif (RadEditorGetStorageHtml)\r\n" +
                "\t\t\t\t\tsender.set_html(RadEditorGetStorageHtml(sender));\r\n" +
                "\r\n" +
                "\t\t\t\tsender._updateHiddenTextarea();\r\n" +
                "\t\t\t\tsender.spSubmitExecuted = true;\r\n" +
                "\t\t\t}\r\n" +
                "\t\t});\r\n" +
                "\t});\r\n" +
                "}\r\n";

                // The key includes the editor's ClientID, so each field on the page registers its
                // own copy.
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "reusableFis" + radEditorControl.ClientID, submitScript, true);


                radEditorControl.AllowExternalUrls = this.AllowExternalUrls;
                
                radEditorControl.EditorBackgroundColor = this.EditorBackgroundColor;
                
                // CssClass, width and height are copied only when set; otherwise the editor keeps
                // its own values.
                if (this.CssClass.Length > 0)
                {
                    radEditorControl.CssClass = this.CssClass;
                }
                if (!this.DisplayWidth.IsEmpty)
                {
                    radEditorControl.Width = this.DisplayWidth;
                }
                if (!this.DisplayHeight.IsEmpty)
                {
                    radEditorControl.Height = this.DisplayHeight;
                }
                // Tool removal is cumulative: each flag strips its tools independently. FontName,
                // FontSize, ForeColor and BackColor are targeted both here and by a false
                // AllowFonts.
                if (this.DisableBasicFormattingButtons)
                {
                    EditorTools.RemoveTool(this.radEditorControl, "FontName");
                    EditorTools.RemoveTool(this.radEditorControl, "FontSize");
                    EditorTools.RemoveTool(this.radEditorControl, "Bold");
                    EditorTools.RemoveTool(this.radEditorControl, "Italic");
                    EditorTools.RemoveTool(this.radEditorControl, "Underline");
                    EditorTools.RemoveTool(this.radEditorControl, "ForeColor");
                    EditorTools.RemoveTool(this.radEditorControl, "BackColor");
                    EditorTools.RemoveTool(this.radEditorControl, "JustifyLeft");
                    EditorTools.RemoveTool(this.radEditorControl, "JustifyRight");
                    EditorTools.RemoveTool(this.radEditorControl, "JustifyCenter");
                }
                if (!this.AllowFonts)
                {
                    EditorTools.RemoveTool(this.radEditorControl, "FontName");
                    EditorTools.RemoveTool(this.radEditorControl, "FontSize");
                    EditorTools.RemoveTool(this.radEditorControl, "ForeColor");
                    EditorTools.RemoveTool(this.radEditorControl, "BackColor");
                }
                if (!this.AllowTables)
                {
                    EditorTools.RemoveTool(this.radEditorControl, "InsertTable");
                    EditorTools.RemoveTool(this.radEditorControl, "ToggleTableBorder");
                }
                if (!this.AllowHtmlSourceEditing)
                {
                    // Removing the source button is not enough on its own. EditModes also drops
                    // the HTML mode, so only Design and Preview remain.
                    this.radEditorControl.EditModes = EditModes.Design|EditModes.Preview;
                    EditorTools.RemoveTool(this.radEditorControl, "ToggleSource");
                }
                if (!this.AllowHyperlinks)
                {
                    EditorTools.RemoveTool(this.radEditorControl, "LinkManager");
                    EditorTools.RemoveTool(this.radEditorControl, "Unlink");
                }
                if (!this.AllowImages)
                {
                    EditorTools.RemoveTool(this.radEditorControl, "ImageManager");
                }
                if (!this.AllowLists)
                {
                    EditorTools.RemoveTool(this.radEditorControl, "InsertOrderedList");
                    EditorTools.RemoveTool(this.radEditorControl, "InsertUnorderedList");
                }
                if (!this.AllowReusableContent)
                {
                    EditorTools.RemoveTool(this.radEditorControl, "TemplateManager");
                }
                if (this.DisableCustomStyles)
                {
                    EditorTools.RemoveTool(this.radEditorControl, "ApplyClass");
                }
                if (!this.AllowHeadings)
                {
                    EditorTools.RemoveTool(this.radEditorControl, "FormatBlock");
                }
            }

            // Base OnLoad runs only after the editor has been configured.
            base.OnLoad(e);
        }

        protected override void Render(HtmlTextWriter output)
        {
            if (this.ControlMode != SPControlMode.Display)
            {
                // In edit modes the editor's storage-format content is converted to view format
                // just before output, and the result is written back into Content.
                radEditorControl.Content = GetSharePointDisplayContent(radEditorControl.Content);
            }
            base.Render(output);
        }

        /// <summary>
        /// Converts storage HTML to view format, renders it through RenderHtmlForInput into an
        /// in-memory StringBuilder, and returns that markup.
        /// </summary>
        private string GetSharePointDisplayContent(string content)
        {
            string text = HtmlEditorInternal.ConvertStorageFormatToViewFormat(content);
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            using (System.IO.TextWriter textWriter = new System.IO.StringWriter(stringBuilder, System.Globalization.CultureInfo.InvariantCulture))
            {
                System.Web.UI.HtmlTextWriter htmlTextWriter = null;
                // Uses the browser's own HtmlTextWriter when the request supplies one, and
                // otherwise falls back to an Html32TextWriter, so a writer is always available.
                if (this.Context.Request != null && this.Context.Request.Browser != null)
                {
                    htmlTextWriter = this.Context.Request.Browser.CreateHtmlTextWriter(textWriter);
                }
                if (htmlTextWriter == null)
                {
                    htmlTextWriter = new System.Web.UI.Html32TextWriter(textWriter);
                }
                base.RenderHtmlForInput(htmlTextWriter, text);
                // The writer is closed inside the using block, before the StringBuilder is read.
                htmlTextWriter.Close();
            }
            text = stringBuilder.ToString();
            return text;
        }
    }
}
