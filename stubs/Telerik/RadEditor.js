// Stand-in for the rich-text editor library's client component: the editor's HTML is the value
// of its text area.
Type.registerNamespace("Telerik.Web.UI");
Type.registerNamespace("Telerik.Web.UI.Editor");

Telerik.Web.UI.Editor.Utils = {
    setElementInnerHtml: function (element, html) {
        element.innerHTML = html;
    }
};

Telerik.Web.UI.RadEditor = function (element) {
    Telerik.Web.UI.RadEditor.initializeBase(this, [element]);
    this._clientLoad = null;
    this._editModes = 7;
    this._toolProviderID = null;
};

Telerik.Web.UI.RadEditor.prototype = {
    initialize: function () {
        Telerik.Web.UI.RadEditor.callBaseMethod(this, "initialize");
        var editor = this;
        var form = this.get_element();
        while (form && form.tagName != "FORM") {
            form = form.parentNode;
        }
        if (form) {
            $addHandler(form, "submit", function () {
                var handler = editor.get_events().getHandler("submit");
                if (handler) {
                    handler(editor, Sys.EventArgs.Empty);
                }
            });
        }
        var onLoad = function () {
            Sys.Application.remove_load(onLoad);
            if (editor._clientLoad && window[editor._clientLoad]) {
                window[editor._clientLoad](editor, Sys.EventArgs.Empty);
            }
        };
        Sys.Application.add_load(onLoad);
    },
    _getTextarea: function () {
        return $get(this.get_id() + "_contentHiddenTextarea");
    },
    get_html: function () {
        return this._getTextarea().value;
    },
    set_html: function (html) {
        this._getTextarea().value = html;
    },
    _updateHiddenTextarea: function () {
        return this.get_html();
    },
    add_submit: function (handler) {
        this.get_events().addHandler("submit", handler);
    },
    remove_submit: function (handler) {
        this.get_events().removeHandler("submit", handler);
    },
    get_clientLoad: function () { return this._clientLoad; },
    set_clientLoad: function (value) { this._clientLoad = value; },
    get_editModes: function () { return this._editModes; },
    set_editModes: function (value) { this._editModes = value; },
    get_toolProviderID: function () { return this._toolProviderID; },
    set_toolProviderID: function (value) { this._toolProviderID = value; }
};

Telerik.Web.UI.RadEditor.registerClass("Telerik.Web.UI.RadEditor", Sys.UI.Control);
if (typeof (Sys) !== "undefined") Sys.Application.notifyScriptLoaded();
