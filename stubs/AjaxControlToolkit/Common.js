// Stand-in for the toolkit package's common script: the namespace and the base of the behaviours,
// which keeps the client state in the hidden field named by ClientStateFieldID.
Type.registerNamespace('Sys.Extended.UI');

Sys.Extended.UI.BehaviorBase = function(element) {
    Sys.Extended.UI.BehaviorBase.initializeBase(this, [element]);
    this._ClientStateFieldID = null;
};
Sys.Extended.UI.BehaviorBase.prototype = {
    get_ClientStateFieldID: function() { return this._ClientStateFieldID; },
    set_ClientStateFieldID: function(value) { this._ClientStateFieldID = value; },
    get_ClientState: function() {
        var field = this._ClientStateFieldID ? $get(this._ClientStateFieldID) : null;
        return field ? field.value : null;
    },
    set_ClientState: function(value) {
        var field = this._ClientStateFieldID ? $get(this._ClientStateFieldID) : null;
        if (field) field.value = value;
    }
};
Sys.Extended.UI.BehaviorBase.registerClass('Sys.Extended.UI.BehaviorBase', Sys.UI.Behavior);
