/*
 * Before the dialog handler runs, rebuilds SharePointContext from the dialog parameters so the
 * file browser code can use SharePointContext.Current. Nothing is initialized when a checkHandler
 * query value is present or when the parameters are missing or empty.
 */
using System;
using Telerik.Web.UI;

namespace Telerik.SharePoint
{
	public class SPDialogHandler : DialogHandler
	{
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (string.IsNullOrEmpty(Request.QueryString["checkHandler"]))
            {
                DialogParameters parameters = DialogHandlerNoSession.GetDialogParameters(this);

                if (parameters != null && parameters.Count != 0)
                {
                    string siteUrl = (string)parameters["SiteUrl"];
                    string webUrl = (string)parameters["WebUrl"];
                    string webId = (string)parameters["WebID"];
                    SPContextOptions options = new SPContextOptions();
                    // Each option keeps its SPContextOptions default unless the parameter is
                    // present, and present values must be booleans for the casts to succeed.
                    if (parameters["DisplayNotFoundLibraries"] != null) options.DisplayNotFoundLibraries = (bool)parameters["DisplayNotFoundLibraries"];
                    if (parameters["EnableAutomaticApprove"] != null) options.EnableAutomaticApprove = (bool)parameters["EnableAutomaticApprove"];
                    if (parameters["EnableAutomaticPublish"] != null) options.EnableAutomaticPublish = (bool)parameters["EnableAutomaticPublish"];
                    SharePointContext.Init(this.Context, siteUrl, webUrl, webId, options);
                }
            }
        }
	}
}
