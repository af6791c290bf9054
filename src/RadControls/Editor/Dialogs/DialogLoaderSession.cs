using System;
using System.Web.SessionState;
using Microsoft.SharePoint.Administration;


namespace Telerik.SharePoint.RadControls.Editor.Dialogs
{
	/// <summary>
	/// This class should ensure that all the configuration settings are passed to the SharePointContext present in the AppThread. This ensures that all the objects
	/// needed are properly instantiated.
	/// The dialogs pages will not raise the OnSetVariables event so that is the reason why this class has to override the OnInit event of the Page itself.
	/// </summary>
	public class DialogLoaderSession : Telerik.WebControls.Dialogs.DialogLoaderSession
	{
		/// <summary>
		/// Rebuilds SharePointContext from the site, web and web ID passed in the dialog
		/// parameters, since the dialog runs outside the page that opened it.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// retrieve the right info from the dialog parameters
			string siteUrl = (string)this.DialogParameters["SiteUrl"];
			string webUrl = (string)this.DialogParameters["WebUrl"];
			string webId = (string)this.DialogParameters["WebID"];

			// and init the right context
			SharePointContext.Init(this.Context, siteUrl, webUrl, webId);

		}

		/// <summary>
		/// The Load handler is attached before base.OnInit so it is in place before the Load event
		/// runs.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}
  
	}

	/// <summary>
	/// This class should ensure that all the configuration settings are passed to the SharePointContext present in the AppThread. This ensures that all the objects
	/// needed are properly instantiated.
	/// The dialogs pages will not raise the OnSetVariables event so that is the reason why this class has to override the OnInit event of the Page itself.
	/// </summary>
	public class DialogLoaderJavascript : Telerik.WebControls.Dialogs.DialogLoaderJavascript
	{
		/// <summary>
		/// Same context setup as DialogLoaderSession, applied to JavaScript dialogs.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			
			// retrieve the right info from the dialog parameters
			string siteUrl = (string)this.DialogParameters["SiteUrl"];
			string webUrl = (string)this.DialogParameters["WebUrl"];
			string webId = (string)this.DialogParameters["WebID"];

			// and init the right context
			SharePointContext.Init(this.Context, siteUrl, webUrl, webId);

		}
		/// <summary>
		/// The handler is attached before base initialization runs, as in DialogLoaderSession.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}


		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}
	}
    
}
