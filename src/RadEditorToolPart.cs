using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.SessionState;
using Microsoft.SharePoint.WebPartPages;

namespace Telerik.SharePoint
{
    /// <summary>
    /// The RadEditorToolPart is a custom ToolPart that is used by the RadEditorWebPart object.
    /// The ToolPart displays the Source view of the Content within the editor
    /// </summary>
    public class RadEditorToolPart : ToolPart
    {
        private string _virtualResourceFolder;

        private string ContentHolderId
        {
            // UniqueID is used for both the id and the name of the textarea, and the client
            // object's ContentHolderId. The posted value can then be found under this key in
            // ApplyChanges.
            get { return "Content" + this.UniqueID; }
        }

        private string ClientObject
        {
            get { return "o" + this.ClientID; }
        }

        public RadEditorToolPart(string virtualResourceFolder)
        {
            _virtualResourceFolder = virtualResourceFolder;
            this.ChromeType = PartChromeType.None;
        }

        /// <summary>
        /// Encodes the HTML in the Content Editor to fit as the content of a TextArea
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private string EncodeContent(string content)
        {
            // The percent sign must be encoded first. Otherwise the '%' produced for '<' and '>'
            // would be encoded a second time, and "<" would come out as "%253C".
            string toBeEncoded = content.Replace("%", "%25");
            toBeEncoded = toBeEncoded.Replace("<", "%3C");
            toBeEncoded = toBeEncoded.Replace(">", "%3E");
            return toBeEncoded;
        }

        private string DecodeContent(string content)
        {
            // This reverses EncodeContent, so "%25" is decoded last. A literal "%3C" in the text
            // is encoded as "%253C". It comes back as "%3C" here, not as "<".
            string toBeDecoded = content.Replace("%3C", "<");
            toBeDecoded = toBeDecoded.Replace("%3E", ">");
            toBeDecoded = toBeDecoded.Replace("%25", "%");
            return toBeDecoded;
        }

        /// <summary>
        /// Updates the RadEditorWebPart's Text property to match the TextArea's value
        /// </summary>
        public override void ApplyChanges()
        {
            // The field is missing from the form when the textarea was not posted. In that case
            // Text is left as it was.
            string content = Context.Request.Form[ContentHolderId];
            if (content != null)
            {
                WebPart.Text = DecodeContent(content);
            }
        }

        private RadEditorWebPart WebPart
        {
            // This throws an InvalidCastException if the selected part is not a RadEditorWebPart.
            get { return (RadEditorWebPart)this.ParentToolPane.SelectedWebPart; }
        }

        /// <summary>
        /// Responsible for rendering the ToolPart by rendering the JS manager and then binding it to the OK and Apply buttons of the ToolPane. 
        /// Finally it renders the TextArea used to create the Source view for the RadEditorWebPart
        /// </summary>
        /// <param name="output"></param>
        protected override void RenderToolPart(HtmlTextWriter output)
        {
            RenderClientObject(output);
            output.Write("<br />");

            //If the ToolPane OK button is clicked it calls the OnEditorUpdate() function of the JS Client Manger
            ParentToolPane.OK.Attributes["onclick"] = String.Format("javascript:{0}.OnEditorUpdate();", ClientObject);

            //If the ToolPane Apply button is clicked it calls the OnEditorApply() function of the JS Client Manger
            ParentToolPane.Apply.Attributes["onclick"] = String.Format("javascript:{0}.OnEditorApply();", ClientObject);

            RenderContentHolder(output);
        }


        /// <summary>
        /// Renders the JS which create a new RadEditorToolPart object which is used in the Client Side Manager scripts. 
        /// </summary>
        /// <param name="output"></param>
        private void RenderClientObject(HtmlTextWriter output)
        {
            //Remove the trailing slash (/) from the virtual folder!
            string resourceFolder = _virtualResourceFolder;
            // This assumes the folder is non-empty and ends with a slash. An empty string would
            // make Remove throw. RegisterClientScripts relies on the same trailing slash when it
            // appends the script file name.
            resourceFolder = resourceFolder.Remove(resourceFolder.Length - 1);

            output.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            output.RenderBeginTag(HtmlTextWriterTag.Script);
            output.Write(String.Format("var {0} = new RadEditorToolPart();", ClientObject));
            output.Write(String.Format("var editorToolPart = {0};", ClientObject));
            output.Write(String.Format("{0}.ResourcePath = \"{1}\";", ClientObject, resourceFolder));
            output.Write(String.Format("{0}.ContentHolderId = \"{1}\";", ClientObject, ContentHolderId));
            output.RenderEndTag();
        }

        private void RenderContentHolder(HtmlTextWriter output)
        {
            output.AddAttribute(HtmlTextWriterAttribute.Style, "display:none");
            output.AddAttribute(HtmlTextWriterAttribute.Id, ContentHolderId);
            output.AddAttribute(HtmlTextWriterAttribute.Name, ContentHolderId);
            output.RenderBeginTag(HtmlTextWriterTag.Textarea);
            // Encoding the angle brackets keeps markup in Text from closing the textarea early.
            // Text is never null, because its getter falls back to an empty string.
            output.Write(EncodeContent(WebPart.Text));
            output.RenderEndTag();
        }

        /// <summary>
        /// Registers the client scripts used by the ToolPart
        /// </summary>
        private void RegisterClientScripts()
        {
            // The key is checked so that the script include is emitted once per page, even when
            // several tool parts render.
            if (!Page.ClientScript.IsClientScriptBlockRegistered("EditorWebPartScript"))
            {
                string toReturn = "<script type='text/javascript' src='{0}'></script>";
                string script = string.Format("{0}EditorToolPart.js", _virtualResourceFolder);
                // App-relative paths must be resolved, or the browser would request a URL that
                // starts with "~".
                if (script.StartsWith("~"))
                {
                    script = Page.ResolveUrl(script);
                }

                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "EditorWebPartScript", string.Format(toReturn, script), false);
            }
        }

        /// <summary>
        /// Sets the InEditMode to true and replaces the LiteralControl with a content editor object. 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            // Edit mode is switched on before rendering, and the literal is swapped for the
            // editor. RenderWebPart then fills and renders the editor instead of the static HTML.
            WebPart.InEditMode = true;
            WebPart.Controls.Remove(WebPart.LiteralContent);
            WebPart.Controls.Add(WebPart.ContentEditor);
            base.OnPreRender(e);
            RegisterClientScripts();
        }
    }
}
