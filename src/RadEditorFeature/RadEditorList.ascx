<%@ Control Language="C#" %>
<%@ Register TagPrefix="SharePoint" Assembly="Microsoft.SharePoint" Namespace="Microsoft.SharePoint.WebControls" %>
<%@ Register TagPrefix="Telerik" Assembly="RadEditorSharePoint" Namespace="Telerik.SharePoint" %>
<SharePoint:RenderingTemplate ID="RichTextField" runat="server">
	<Template>
		<span id="originalEditorContainer" runat="server"><asp:TextBox ID="TextField" TextMode="MultiLine" Rows="6" runat="server" /></span>
		<Telerik:RadTextField ID="RadTextField" runat="server" />
	</Template>
</SharePoint:RenderingTemplate>
