<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Sub-web page</title></head>
<body>
  <form id="Form" runat="server">
    <asp:ScriptManager ID="ScriptManager" runat="server" />
    <Telerik:SPRadEditor ID="Editor1" Content="&lt;p&gt;First editor.&lt;/p&gt;" runat="server" />
    <Telerik:MOSSRadEditor ID="Editor2" Content="&lt;p&gt;Second editor.&lt;/p&gt;" runat="server" />
    <asp:Button ID="Submit" Text="Submit" runat="server" />
    <Telerik:RadEditorWebPart ID="SubPart" Text="&lt;p&gt;The sub-web's web part.&lt;/p&gt;" runat="server" />
    <p><a href="../Default.aspx">Home</a></p>
  </form>
</body>
</html>
