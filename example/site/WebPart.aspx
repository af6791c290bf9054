<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Web part page</title></head>
<body>
  <form id="Form" runat="server">
    <p><a href="WebPart.aspx">Browse</a> | <a href="WebPart.aspx?SelectedWebPart=ContentPart">Edit the web part</a> | <a href="Default.aspx">Home</a></p>
    <div style="float:left;width:64%">
      <Telerik:RadEditorWebPart ID="ContentPart" Text="&lt;p&gt;Hello from the &lt;b&gt;web part&lt;/b&gt;.&lt;/p&gt;" runat="server" />
    </div>
    <div style="float:right;width:34%">
      <WebPartPages:ToolPane ID="ToolPane" runat="server" />
    </div>
  </form>
</body>
</html>
