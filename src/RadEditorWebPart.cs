using System;
using System.Web.UI;
using System.Xml.Serialization;
using Microsoft.SharePoint.WebPartPages;
using System.ComponentModel;
using System.Collections;
using System.Web.UI.WebControls;


namespace Telerik.SharePoint
{
    /// <summary>
    /// This is a custom Web Part used to seamlessly bind SharePoint with the RadEditor
    /// The web part inherits from the SharePoint WebPart base class
    /// </summary>
    [XmlRoot(Namespace = "Telerik.SharePoint")]
    public class RadEditorWebPart : WebPart
    {
        private SPRadEditor _contentEditor = new SPRadEditor();
        private Literal _literalContent = new Literal();
        private string _text;
        private string _language;
        /// <summary>
        /// This is not persisted. It stays false on every request unless the tool part sets it
        /// during that request's pre-render.
        /// </summary>
        private bool _inEditMode;

        /// <summary>
        /// Holds the Content Editor object which is used to edit the content when the 
        /// RadEditorWebPart is in edit mode
        /// </summary>
        [Browsable(false), WebPartStorage(Storage.None)]
        public SPRadEditor ContentEditor
        {
            get { return _contentEditor; }
            set { _contentEditor = value; }
        }

        /// <summary>
        /// Holds the LiteralControl object which contains the HTML content that will be rendered on the web page
        /// </summary>
        [Browsable(false), WebPartStorage(Storage.None)]
        public Literal LiteralContent
        {
            get
            {
                // Callers get the literal only after the child controls have been built. Inside
                // CreateChildControls itself the call does not recurse.
                EnsureChildControls();
                return _literalContent;
            }
        }

        /// <summary>
        /// Indicates whether the RadEditorWebPart is in edit mode
        /// </summary>
        [WebPartStorage(Storage.None),
        DefaultValue(false),
        Browsable(false),
        FriendlyName("InEditMode")]
        public bool InEditMode
        {
            get { return _inEditMode; }
            set { _inEditMode = value; }
        }

        /// <summary>
        /// Sets the default Language of all UI strings that are located within the editor
        /// </summary>
        [WebPartStorage(Storage.Shared),
        FriendlyName("Localization Language"),
        DefaultValue("en-US"),
        Browsable(false),
        Category("Localization")]
        public string Language
        {
            get
            {
                // A null value falls back to "en-US", which matches the DefaultValue attribute.
                return (_language != null) ? _language : "en-US";
            }
            set { _language = value; }
        }

        /// <summary>
        /// Holds the HTML markup that is used to fill the viewable area of the web part on the web page
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Text"),
        Description("Text Property"),
        DefaultValue(""),
        Browsable(false)]
        public virtual string Text
        {
            get
            {
                // This never returns null. Unset or null text reads as an empty string.
                return _text != null ? _text : "";
            }
            set { _text = value; }
        }

        /// <summary>
        /// Adds all child controls to the Controls Collection of the Web Part
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            EnsureChildControls();
            base.OnLoad(e);
        }

        /// <summary>
        /// Adds the Controls to the controls collection of the Web Part
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            try
            {
                //Add the conditional script manager since we might want to use ajax
                ScriptManagerConditional scriptManager = new ScriptManagerConditional();
                scriptManager.ID = "EditorScriptManager";
                Controls.Add(scriptManager);

                // The ID is derived from UniqueID, so literals of several editor parts on one page
                // do not clash.
                LiteralContent.ID = "literal" + this.UniqueID;
                Controls.Add(LiteralContent);

                // Set the width and height of the editor
                if (!string.IsNullOrEmpty(Width))
                {
                    // An explicit size on the part makes the editor fill it. Without one, the
                    // editor keeps its own default size.
                    ContentEditor.Width = Unit.Percentage(100);
                }
                if (!string.IsNullOrEmpty(Height))
                {
                    ContentEditor.Height = Unit.Percentage(100);
                }

                ContentEditor.EditingScenario = "WebPart";

                // Add css editor style that allows the user to define a CSS class for the generated webpart HTML markup
                EditorTools.CssEditorDeclaration(ContentEditor.VirtualResourceFolder);
            }
            catch (Exception e)
            {
                // An exception stops setup at the failing step. Its message is shown in the part
                // instead of failing the page.
                Controls.Add(new LiteralControl("CreateChildControls:" + e.Message));
            }
        }

        /// <summary>
        /// This method specifies to the runtime what should be rendered when the WebPart is shown on the web page
        /// If the WebPart is in edit mode then the Content Editor object is filled with the content
        /// else the HTML content is rendered through the LiteralControl
        /// </summary>
        /// <param name="output"></param>
        protected override void RenderWebPart(HtmlTextWriter output)
        {
            try
            {
                if (InEditMode)
                {
                    // The content is copied at render time, so any Text change made by
                    // ApplyChanges earlier in the request is shown.
                    ContentEditor.Content = Text;
                    ContentEditor.Language = Language;
                }
                else
                {
                    LiteralContent.Text = Text;
                }
                this.RenderChildren(output);
                if (this.InEditMode)
                {
                    output.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
                    output.RenderBeginTag(HtmlTextWriterTag.Script);
                    // This exposes the editor's client ID as a page-global variable. With several
                    // parts in edit mode, the last one rendered wins.
                    output.Write(String.Format("var inPageEditor = '{0}';", ContentEditor.ClientID));
                    output.RenderEndTag();
                }
            }
            catch (Exception)
            {
                // Any render failure is reduced to this fixed message, and the exception details
                // are dropped.
                output.Write("RenderWebPart: A problem occured while trying to render the web part. <br/>");
            }
        }

        /// <summary>
        /// Overrides the function to return the standard Web Part ToolPart, the Content Editor ToolPart and the Language ToolPart
        /// </summary>
        /// <returns></returns>
        public override ToolPart[] GetToolParts()
        {
            ArrayList ToolPartList = new ArrayList();
            ToolPartList.Add(new WebPartToolPart());
            ToolPartList.Add(new RadEditorToolPart(ContentEditor.VirtualResourceFolder));
            ToolPartList.Add(new LanguageToolPart());
            // A typed array is required. A plain ToArray() would return object[], and the cast
            // would fail.
            return (ToolPart[])ToolPartList.ToArray(typeof(ToolPart));
        }
    }
}
