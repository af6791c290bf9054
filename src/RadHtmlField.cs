/*
 * Replaces a publishing page's built-in rich HTML field editor with this editor when a given
 * feature is enabled, and hides itself otherwise. OnLoad finds the built-in HtmlEditor, hides its
 * container, copies its content and look into this control, and registers a client submit handler.
 * OnPreRender hides the original editor and writes hidden inputs and a display div carrying its
 * IDs. The submit script fills these, so the post-back carries the edited HTML under the original
 * field's names. Render reloads Content from the field's hidden input and registers those names
 * for event validation.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using Microsoft.SharePoint;
using System.Security;
using Telerik.Web.UI.Editor;
using Telerik.Web.UI.Editor.DialogControls;
using Telerik.Web.UI;
using Microsoft.SharePoint.Publishing.WebControls;
using System.ComponentModel;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Publishing.Internal.WebControls;
using Microsoft.SharePoint.Publishing;
using System.Web.UI.HtmlControls;

namespace Telerik.SharePoint
{
	public class RadHtmlField : SPRadEditor
	{
        private HtmlEditor originalEditor;
        private HtmlGenericControl originalEditorContainer = null;
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (EditorTools.IsFeatureEnabled("FB3233F6-235A-11DD-B0A8-FCC255D89593"))
            {
                // The original editor is looked up in the grandparent first and then in the
                // parent, to cover both nestings of the field.
                originalEditor = (Microsoft.SharePoint.Publishing.WebControls.HtmlEditor)Parent.Parent.FindControl("RichHtmlField");
                if (originalEditor == null)
                {
                    originalEditor = (Microsoft.SharePoint.Publishing.WebControls.HtmlEditor)Parent.FindControl("RichHtmlField");
                }
                originalEditorContainer = (HtmlGenericControl)Parent.FindControl("originalEditorContainer");

                if (originalEditorContainer != null)
                {
                    originalEditorContainer.Attributes["style"] = "display:none";
                }

        
                SetEditorProperties();
                RegisterSubmitScript();
            }

            else
            {
                this.Visible = false;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (this.Visible)
            {
                // Visible is false when the feature is off, and in that case originalEditor was
                // never looked up.
                this.Content = (originalEditor.Field as RichTextField).HiddenInput.Value;
                Page.ClientScript.RegisterForEventValidation(originalEditor.UniqueID + "$hiddenDisplay");
                Page.ClientScript.RegisterForEventValidation(originalEditor.UniqueID + "$hiddenStorage");
            }
            base.Render(writer);
        }

        protected override void OnPreRender(EventArgs e)
        {
            if (originalEditor != null)
            {
                originalEditor.Visible = false;
                // These elements reuse the original editor's ClientID and UniqueID with fixed
                // suffixes. The submit script finds them by ID, and their post-back names match
                // the ones registered for event validation in Render.
                originalEditorContainer.Controls.Add(new LiteralControl("<input type=\"hidden\" id=\"" + originalEditor.ClientID + "_hiddenDisplay\" name=\"" + originalEditor.UniqueID + "$hiddenDisplay\" />"));
                originalEditorContainer.Controls.Add(new LiteralControl("<input type=\"hidden\" id=\"" + originalEditor.ClientID + "_hiddenStorage\" name=\"" + originalEditor.UniqueID + "$hiddenStorage\" />"));
                originalEditorContainer.Controls.Add(new LiteralControl("<div style=\"display: none;\" id=\"" + originalEditor.ClientID + "_displayContent\"></div>"));
            }
            base.OnPreRender(e);
        }
        private void SetEditorProperties()
		{
            this.EditingScenario = "RadHtmlField";

            string editorContent = originalEditor.Html;

            bool isHtml;
            // The stored HTML is converted to its view form before it is loaded into this editor.
            editorContent = HtmlEditorInternal.ConvertStorageFormatToViewFormat(editorContent, out isHtml);
            this.Content = editorContent;

            if (originalEditor.CssClass.Length>0)
                this.CssClass = originalEditor.CssClass;

            if (!(originalEditor.Width.IsEmpty))
                this.Width = originalEditor.Width;

            if (!(originalEditor.Height.IsEmpty))
                this.Height = originalEditor.Height;

            this.EditorBackgroundColor = originalEditor.BackColor;
        }

        private void RegisterSubmitScript()
        {
            // In this String.Format template, {0} is this editor's ClientID and {1} is the
            // original editor's ClientID, while doubled braces are literal braces. The
            // spSubmitExecuted flag makes the handler copy content only once per editor instance,
            // writing the display HTML and the storage HTML into the original field's elements.
            string script = String.Format(@"
function OnSubmit_{0}(sender, args)
{{
	var editor = sender;
	if (typeof(editor.spSubmitExecuted) == 'undefined')
	{{ 
		var editorContent = editor._updateHiddenTextarea();
		var originalEditorArea = $get('{1}_displayContent');
		if (originalEditorArea)
		{{
			Telerik.Web.UI.Editor.Utils.setElementInnerHtml(originalEditorArea, editorContent);
			$get('{1}_hiddenStorage').value = RadEditorGetStorageHtml(editor);
			$get('{1}_hiddenDisplay').value = editorContent;
		}}
		else
		{{
			alert('cannot save editor content!');
		}}
		editor.spSubmitExecuted = true;
	}}
}}
Sys.Application.add_load(function() {{var editor = $find('{0}');if (!editor) return;editor.add_submit(OnSubmit_{0});if (RadE_RadHtmlFields) RadE_RadHtmlFields.push(editor);}});
"
            , this.ClientID
            , this.originalEditor.ClientID);

            // The key includes ClientID, so several fields on one page each register their own
            // script.
            Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "Editor" + ClientID, script, true);
        }
    }
}
