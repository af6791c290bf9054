<%@ Page Language="C#" Inherits="Example.FormPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Notes</title></head>
<body>
  <form id="Form" runat="server">
    <asp:ScriptManager ID="ScriptManager" runat="server" />
    <h1>Notes: Body</h1>
    <asp:PlaceHolder ID="EditModePanel" runat="server">
      <SharePoint:RichTextField ID="BodyField" FieldName="Body" ControlMode="Edit" DisplaySize="100" runat="server" />
      <SharePoint:SaveButton ID="SaveButton" runat="server" />
      <a href="EditForm.aspx?ID=1&amp;Mode=Display">Display</a>
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="DisplayModePanel" runat="server">
      <SharePoint:RichTextField ID="BodyDisplay" FieldName="Body" ControlMode="Display" runat="server" />
      <a href="EditForm.aspx?ID=1">Edit</a>
    </asp:PlaceHolder>
    <p><a href="../Default.aspx">Home</a></p>
  </form>
</body>
</html>
