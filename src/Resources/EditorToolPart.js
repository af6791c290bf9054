// Client object of the web part's editor tool part: OK and Apply put the HTML of the editor on the
// page (inPageEditor) into the tool part's content holder, encoded as the server decodes it.
function RadEditorToolPart()
{
	this.ResourcePath = "";
	this.ContentHolderId = "";
}

RadEditorToolPart.EncodeContent = function (content)
{
	return content.replace(/%/g, "%25").replace(/</g, "%3C").replace(/>/g, "%3E");
};

RadEditorToolPart.prototype.UpdateContentHolder = function ()
{
	var editor = $find(inPageEditor);
	var contentHolder = document.getElementById(this.ContentHolderId);
	if (editor && contentHolder)
	{
		contentHolder.value = RadEditorToolPart.EncodeContent(editor.get_html());
	}
};

RadEditorToolPart.prototype.OnEditorUpdate = function ()
{
	this.UpdateContentHolder();
};

RadEditorToolPart.prototype.OnEditorApply = function ()
{
	this.UpdateContentHolder();
};
