/*
 * Replaces SharePoint's rich text control for a multi-line list field with a RadEditor. On load it
 * points the editor at list-specific tools and config files, then asks ShowEditorOnPage whether to
 * appear. If it appears, it finds the enclosing RichTextField and that field's original text box,
 * hides the box's container, and sizes itself from the field settings. It also drops enhanced
 * features in compatible mode and registers a client submit script that copies the editor HTML
 * back into the hidden box. At PreRenderComplete it loads its content from that box. If it does
 * not appear, it hides itself.
 */
using System;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;

namespace Telerik.SharePoint.ListFieldEditor
{
	public class RadHtmlListField : MOSSRadEditor
	{
		public RadHtmlListField()
		{
		}

		#region Sizes

		/// <summary>
		/// Multiplier for sizing: Height is NumberOfLines * coef * 2 and Width is DisplaySize *
		/// coef, so 10 lines give 10*7*2 = 140 and a display size of 80 gives 80*7 = 560.
		/// </summary>
		private int _fontSizeCoef = 7;
		
		public int FontSizeCoef
		{
			get
			{
				return this._fontSizeCoef;
			}
			set
			{
				this._fontSizeCoef = value;
			}
		}

		#endregion

		#region Fields

		private RichTextField rtField;
		private TextBox htmlBox;

		private SPField htmlField;
		private SPFieldMultiLineText baseField;

		private void SetSPField()
		{
			// This expects the parent's naming container to be a RichTextField whose field is an
			// SPFieldMultiLineText; either cast throws otherwise.
			this.rtField = (RichTextField)this.Parent.NamingContainer;
			this.htmlField = rtField.Field;
			this.htmlBox = FindHtmlTextBox(this.Parent);
			this.baseField = (SPFieldMultiLineText)this.htmlField;
		}
		#endregion

		#region ASP.NET pipeline plug-in

		protected override void OnLoad(EventArgs e)
		{
			this.ToolsFile = SetWebSpecificConfiguration(this.RadControlsDir + @"Editor/ListToolsFile.xml");
            this.ConfigFile = SetWebSpecificConfiguration(this.RadControlsDir + @"Editor/ListConfigFile.xml");
			base.OnLoad(e);

			if(ShowEditorOnPage())
			{
				// This must run before RegisterSubmitScript, which reads htmlBox.ClientID.
				SetSPField();

				((WebControl)this.htmlBox.Parent).Style.Add("display", "none");
                
				// Fields of 6 lines or fewer, and display sizes of 75 or less, keep the editor's
				// default height or width.
				if (this.baseField.NumberOfLines > 6)
				{
					this.Height = this.baseField.NumberOfLines * this.FontSizeCoef*2;
				}

				if (this.rtField.DisplaySize > 75)
				{
					this.Width = this.rtField.DisplaySize * this.FontSizeCoef;
				}

				if (this.baseField.RichTextMode == SPRichTextMode.Compatible)
				{
					// Compatible rich text mode removes the toolbar named EnhancedToolbar and
					// turns off HTML mode.
					this.Toolbars.Remove(this.Toolbars["EnhancedToolbar"]); 
					this.ShowHtmlMode = false;
				}

				RegisterSubmitScript();

				// The content is read from the text box only after the page's PreRender phase has
				// completed.
				this.Page.PreRenderComplete += new EventHandler(Page_PreRenderComplete);
			}
			else
			{
				this.Visible = false;
			}
		}
		
		/// <summary>
		/// Shows the editor if both features are found with a definition. If only the inactive one
		/// is found, it shows the editor for browsers other than IE 6 or later. If the inactive
		/// feature is not found, it hides the editor.
		/// </summary>
		private bool ShowEditorOnPage()
		{
            SPFeature activeEditorFeature = GetFeature("F374A3CA-F4A7-11DB-827C-8DD056D89593");
            SPFeature inactiveEditorFeature = GetFeature("747755CD-D060-4663-961C-9B0CC43724E9");

			if (inactiveEditorFeature != null &&
				inactiveEditorFeature.Definition != null)
			{
				if (activeEditorFeature != null &&
					activeEditorFeature.Definition != null)
				{
					return true;
				}
				else
				{
                    // The inactive feature is active and the active feature is not
					if(this.Page.Request.Browser.IsBrowser("IE") && this.Page.Request.Browser.MajorVersion>=6)
					{
						return false;
					}
					else
					{
						return true;
					}
				}
			}
			else
			{
				// The inactive feature is not active. Do not show the editor.
				return false;
			}
		}


        /// <summary>
        /// Looks for the feature at web, site collection, web application and then farm content
        /// service scope, and stops at the first one with a non-null Definition. The result may
        /// still be null or have a null Definition.
        /// </summary>
        private SPFeature GetFeature(string featureId)
        {
            SPWeb site = SharePointContext.Current.Web;
            SPSite current = SharePointContext.Current.Site;
            Guid feature = new Guid(featureId);
            
            SPFeature featureObject = site.Features[feature];
            
            if (featureObject == null ||
                featureObject.Definition == null)
            {
                featureObject = current.Features[feature];
            }

            if (featureObject == null ||
                featureObject.Definition == null)
            {
                featureObject = current.WebApplication.Features[feature];
            }

            if (featureObject == null ||
                featureObject.Definition == null)
            {
                featureObject = SPWebService.ContentService.Features[feature];
            }

            return featureObject;
        }

		/// <summary>
		/// Prefers the control named "originalEditorContainer"; otherwise it takes the last child
		/// that contains a "TextField" control, so one of them must be present.
		/// </summary>
		private TextBox FindHtmlTextBox(Control templateContainer)
		{
			Control originalEditor = templateContainer.FindControl("originalEditorContainer");
			
			if (originalEditor == null)
			{
				for (int i = templateContainer.Controls.Count - 1; i >= 0; i--)
				{
					if (templateContainer.Controls[i].FindControl("TextField") != null)
					{
						originalEditor = templateContainer.Controls[i];
						break;
					}
				}
			}
			return (TextBox)originalEditor.FindControl("TextField");
		}

		/// <summary>
		/// On submit, the script repeatedly strips a leading wrapper div whose class starts with
		/// ExternalClass until the length stops shrinking, so "&lt;div
		/// class=ExternalClassA&gt;&lt;div class=ExternalClassB&gt;x&lt;/div&gt;&lt;/div&gt;"
		/// becomes "x". It then writes the result into the hidden text box and turns SharePoint's
		/// RTE transfer functions into no-ops.
		/// </summary>
		private void RegisterSubmitScript()
		{
			//Register a global function explicitly for the editor
			string globalscript = string.Format(@"
<script type='text/javascript'>
    function OnSubmit_{0}()
    {{
        var editor = window['{0}'];
        var editorContent = editor.GetHtml(true);
        if (editorContent.length >0)
        {{                       
            var contentLength = 1+editorContent.length;
            while (editorContent.length<contentLength)
            {{
                contentLength = editorContent.length;
                editorContent = editorContent.replace(/^[\s]*<div\s+class=[\""\']?ExternalClass\w*[\""\']?>([\s\S]*)<\/div>/ig, '$1');
            }}
        }}
        var contentTextBox = document.getElementById('{1}');
        if(editor.IsSafari && typeof(contentTextBox.innerText) != 'undefined')
        {{
            contentTextBox.innerText = editorContent;
        }}
        else
        {{
            contentTextBox.value = editorContent;
        }}
    }}
    var editor = window['{0}'];
    editor.AttachEventHandler('RADEVENT_SUBMIT', OnSubmit_{0}, false);
    function RTE_TransferIFrameContentsToTextArea(strBaseElementID) {{return;}}
    function RTE_TransferTextAreaContentsToIFrame(strBaseElementID) {{return;}}
</script>
",this.ClientID,this.htmlBox.ClientID);

			// The key includes ClientID, so each editor instance registers its script once.
			this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(),"Editor" + this.ClientID,globalscript,false);			
		}
		
		#endregion

		#region Editor Content Logic

		private void SetEditorContent()
		{
			// On the first load in a non-display mode, an append-only field on a versioned list
			// starts with an empty editor; in every other case the editor shows the text box's
			// current text.
			if(!this.Page.IsPostBack &&
				this.rtField.ControlMode!=SPControlMode.Display &&
				this.baseField.AppendOnly &&
				this.rtField.List!=null &&
				this.rtField.List.EnableVersioning)
			{
				this.Content = string.Empty;
			}
			else
			{
				this.Content = htmlBox.Text;
			}
		}

		private void Page_PreRenderComplete(object sender, EventArgs e)
		{
			this.SetEditorContent();	
		}

		#endregion
	}
}
