/*
 * Lets the user choose the language of the RadEditorWebPart selected in the tool pane. The
 * drop-down is filled from the subfolders of the editor's Localization resource folder: each
 * folder name is used as a culture name and is shown by its display name. ApplyChanges writes the
 * chosen value back to the web part's Language. Rendering and ApplyChanges both call
 * EnsureChildControls first, so the list exists before it is read.
 */
using System.Globalization;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;

namespace Telerik.SharePoint
{
    public class LanguageToolPart : ToolPart
    {
        public LanguageToolPart()
        {
            this.UseDefaultStyles = true;
            this.ChromeState = PartChromeState.Minimized;
            this.Title = "Language";
        }

        private DropDownList availableLanguages;

        /// <summary>
        /// The cast throws InvalidCastException if the tool pane has any other kind of web part
        /// selected.
        /// </summary>
        private RadEditorWebPart WebPart
        {
            get
            {
                return (RadEditorWebPart)base.ParentToolPane.SelectedWebPart;
            }
        }

        protected override void RenderToolPart(HtmlTextWriter output ) 
        {
            this.EnsureChildControls();
			this.RenderChildren(output);
        }

		public override void ApplyChanges()
		{
            this.EnsureChildControls();
            this.WebPart.Language = this.availableLanguages.SelectedValue;
        }

		protected override void CreateChildControls()
		{
            this.availableLanguages = new DropDownList();
            // The items are rebuilt by FillLanguages on every request instead of being restored
            // from view state.
            this.availableLanguages.EnableViewState = false;
            this.Controls.Add(availableLanguages);
            this.FillLanguages();

            base.CreateChildControls();
        }

        private void FillLanguages()
        {
            string rootResourcesFolder = this.Page.Server.MapPath(this.WebPart.ContentEditor.VirtualResourceFolder) +
                @"RadControls\Editor\Localization";

            // The name of each subfolder must be a valid culture name, because new CultureInfo
            // throws for an unknown one; a folder named "de-DE" becomes an item with the text
            // "German (Germany)" and the value "de-DE".
            string[] langFolders = Directory.GetDirectories(rootResourcesFolder);
            foreach (string langFolder in langFolders)
            {
                string culture = Path.GetFileName(langFolder);

                CultureInfo ci = new CultureInfo(culture);
                this.availableLanguages.Items.Add(new ListItem(ci.DisplayName, culture));
            }

            // The web part's current Language has to match one of the folder names for this
            // selection to succeed.
            this.availableLanguages.SelectedValue = this.WebPart.Language;
        }
    }
}
