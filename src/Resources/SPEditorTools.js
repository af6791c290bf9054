// Client functions of the SharePoint editors.

// The publishing field editors of the page.
var RadE_RadHtmlFields = [];

// The editor's HTML in the form the field stores.
function RadEditorGetStorageHtml(editor)
{
	return editor.get_html();
}

// Copies the editor's HTML into the list field's text box, which the form posts.
function Telerik_SP_RichTextSubmit(editor, textBoxId)
{
	var textBox = document.getElementById(textBoxId);
	if (textBox)
	{
		textBox.value = editor.get_html();
	}
}

// Applies the parameters the server wrote for this editor, then calls the load function it had.
function RadEditorClientLoad(editor, args)
{
	var parameters = RadEditorClientDialogParameters[editor.get_id()];
	if (!parameters)
	{
		return;
	}
	if (parameters.EditorBackgroundColor)
	{
		editor.get_element().style.backgroundColor = parameters.EditorBackgroundColor;
	}
	if (parameters.LoadFunction && typeof (window[parameters.LoadFunction]) == "function")
	{
		window[parameters.LoadFunction](editor, args);
	}
}
