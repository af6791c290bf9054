<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Example site</title></head>
<body>
  <h1>Example site</h1>
  <ul>
    <li><a href="Features.aspx">Features</a>: install, activate, deactivate and uninstall the plug-in's features.</li>
    <li><a href="WebPart.aspx">Web part page</a>, and <a href="WebPart.aspx?SelectedWebPart=ContentPart">the web part in edit mode</a>.</li>
    <li><a href="Notes/EditForm.aspx?ID=1">Notes item form</a> (<a href="Notes/EditForm.aspx?ID=1&amp;Mode=Display">display</a>)
      and <a href="Log/EditForm.aspx?ID=1">Log item form</a> with an append-only field.</li>
    <li><a href="Pages/Default.aspx?ID=1">Publishing page</a> (<a href="Pages/Default.aspx?ID=1&amp;Mode=Display">display</a>).</li>
    <li><a href="sub/Default.aspx">Sub-web page</a> with two editors and a web part.</li>
  </ul>
</body>
</html>
