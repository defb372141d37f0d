// Stand-in for the toolkit package's modal popup: show() centres the popup control over a
// full-window layer of backgroundCssClass, hide() hides both, and a click on the cancel control
// hides them and runs onCancelScript without posting the form.
Sys.Extended.UI.ModalPopupBehavior = function(element) {
    Sys.Extended.UI.ModalPopupBehavior.initializeBase(this, [element]);
    this._popupControlID = null;
    this._cancelControlID = null;
    this._onCancelScript = null;
    this._backgroundCssClass = null;
    this._dropShadow = false;
    this._repositionMode = null;
    this._background = null;
};
Sys.Extended.UI.ModalPopupBehavior.prototype = {
    initialize: function() {
        Sys.Extended.UI.ModalPopupBehavior.callBaseMethod(this, 'initialize');
        var cancel = this._cancelControlID ? $get(this._cancelControlID) : null;
        if (cancel) $addHandler(cancel, 'click', Function.createDelegate(this, this._onCancel));
    },
    show: function() {
        var popup = $get(this._popupControlID);
        if (!this._background) {
            this._background = document.createElement('div');
            this._background.className = this._backgroundCssClass || '';
            this._background.style.cssText = 'position:fixed;left:0;top:0;width:100%;height:100%;z-index:10000';
            popup.parentNode.appendChild(this._background);
        }
        this._background.style.display = '';
        popup.style.position = 'fixed';
        popup.style.zIndex = 10001;
        popup.style.display = '';
        popup.style.left = Math.max(0, (window.innerWidth - popup.offsetWidth) / 2) + 'px';
        popup.style.top = Math.max(0, (window.innerHeight - popup.offsetHeight) / 2) + 'px';
    },
    hide: function() {
        $get(this._popupControlID).style.display = 'none';
        if (this._background) this._background.style.display = 'none';
    },
    _onCancel: function(e) {
        e.preventDefault();
        this.hide();
        if (this._onCancelScript) eval(this._onCancelScript);
    },
    get_popupControlID: function() { return this._popupControlID; },
    set_popupControlID: function(value) { this._popupControlID = value; },
    get_cancelControlID: function() { return this._cancelControlID; },
    set_cancelControlID: function(value) { this._cancelControlID = value; },
    get_onCancelScript: function() { return this._onCancelScript; },
    set_onCancelScript: function(value) { this._onCancelScript = value; },
    get_backgroundCssClass: function() { return this._backgroundCssClass; },
    set_backgroundCssClass: function(value) { this._backgroundCssClass = value; },
    get_dropShadow: function() { return this._dropShadow; },
    set_dropShadow: function(value) { this._dropShadow = value; },
    get_repositionMode: function() { return this._repositionMode; },
    set_repositionMode: function(value) { this._repositionMode = value; }
};
Sys.Extended.UI.ModalPopupBehavior.registerClass('Sys.Extended.UI.ModalPopupBehavior', Sys.Extended.UI.BehaviorBase);
