<%@ Page Language="C#" Inherits="Example.FormPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Publishing page</title></head>
<body>
  <form id="Form" runat="server">
    <asp:ScriptManager ID="ScriptManager" runat="server" />
    <asp:PlaceHolder ID="EditModePanel" runat="server">
      <h2>Page content</h2>
      <div id="originalEditorContainer" runat="server">
        <Publishing:HtmlEditor ID="RichHtmlField" FieldName="PublishingPageContent" runat="server" />
      </div>
      <Telerik:RadHtmlField ID="PageContentEditor" runat="server" />
      <h2>Summary</h2>
      <FieldEditor:RadHtmlField ID="SummaryField" FieldName="Summary" ControlMode="Edit" AllowImages="false" AllowTables="false" AllowFonts="false"
        ToolsFile="~/wpresources/RadEditorSharePoint/Resources/ToolsFile.xml" runat="server" />
      <SharePoint:SaveButton ID="SaveButton" runat="server" />
      <a href="Default.aspx?ID=1&amp;Mode=Display">Display</a>
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="DisplayModePanel" runat="server">
      <h2>Page content</h2>
      <FieldEditor:RadHtmlField ID="ContentDisplay" FieldName="PublishingPageContent" ControlMode="Display" runat="server" />
      <h2>Summary</h2>
      <FieldEditor:RadHtmlField ID="SummaryDisplay" FieldName="Summary" ControlMode="Display" runat="server" />
      <a href="Default.aspx?ID=1">Edit</a>
    </asp:PlaceHolder>
    <p><a href="../Default.aspx">Home</a></p>
  </form>
</body>
</html>
