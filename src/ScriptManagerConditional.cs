/*
 * Makes sure the page has an ASP.NET AJAX ScriptManager during load, adding one as a child control
 * with partial rendering enabled only when the page has none.
 */
using System;
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;

namespace Telerik.SharePoint
{
	[ToolboxItem(false)]
	public class ScriptManagerConditional : WebControl
	{
        protected override void OnLoad(EventArgs e)
        {
            ScriptManager sm = ScriptManager.GetCurrent(Page);
            if (sm == null)
            {
                sm = new ScriptManager();
                sm.EnablePartialRendering = true;
                sm.ID = "TelerikScriptManager";
                this.Controls.Add(sm);
            }
            base.OnLoad(e);
        }
	}
}
