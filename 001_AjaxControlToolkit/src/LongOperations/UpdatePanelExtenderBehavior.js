// Client half of UpdatePanelExtender: starts, watches and cancels a long operation through the
// page's commands (upse, upegs, upece), with the modal popup shown while it runs.
Type.registerNamespace('Sys.Extended.UI');

// Mirrors the server's ExecutionResultState.
Sys.Extended.UI.ExecutionResultState = { Undefined: 0, Executing: 1, Successed: 2, Error: 3, Canceled: 4, Started: 5, NotFound: 6 };

Sys.Extended.UI.UpdatePanelExtender = function(element) {
    Sys.Extended.UI.UpdatePanelExtender.initializeBase(this, [element]);
    this._postBackUrl = null;
    this._formName = null;
    this._popup = null;
    this._processingLabel = null;
    this._cancelButton = null;
    this._updatepanel = null;
    this._animationextender = null;
    this._updatePanelRefreshFunction = null;
    this._startUpOperation = null;
    this._updatePeriod = 1000;
    this._processGUID = null;
    this._timer = null;
    this._waitStarted = null;
};
Sys.Extended.UI.UpdatePanelExtender.prototype = {
    initialize: function() {
        Sys.Extended.UI.UpdatePanelExtender.callBaseMethod(this, 'initialize');
        var operation = this._startUpOperation && this._startUpOperation != 'null' ? JSON.parse(this._startUpOperation) : null;
        if (operation && operation.guid) {
            this.WaitForExecutionComplete(operation.guid);
        }
    },
    dispose: function() {
        this._stopPolling();
        Sys.Extended.UI.UpdatePanelExtender.callBaseMethod(this, 'dispose');
    },

    // Starts an operation through the page's GetExecutorMethod and waits for it.
    ClientStartExecution: function() {
        this._sendCommand('upse', null, function(answer) {
            if (answer.ExecutionResultState == Sys.Extended.UI.ExecutionResultState.Started) {
                this.WaitForExecutionComplete(answer.ExecutionResult);
            } else {
                alert(answer.ExecutionResult);
            }
        });
    },

    // Keeps the GUID in client state, shows the popup and polls the state every period.
    WaitForExecutionComplete: function(guid) {
        this._stopPolling();
        this._processGUID = guid;
        this.set_ClientState(JSON.stringify({ processGUID: guid }));
        this._waitStarted = new Date();
        this._showSeconds();
        if (this._popup) this._popup.show();
        this._timer = window.setInterval(Function.createDelegate(this, this._poll), this._updatePeriod);
    },

    CanelExecution: function() {
        var guid = this._processGUID;
        this._stopPolling();
        this._sendCommand('upece', guid, function(answer) {
            // A cancel that came too late: the result is fetched instead of being lost.
            if (answer.ExecutionResultState == Sys.Extended.UI.ExecutionResultState.Successed) {
                eval(this._updatePanelRefreshFunction);
            } else {
                this._freeUpdatePanel();
            }
        });
    },

    _freeUpdatePanel: function() {
        this._stopPolling();
        this._processGUID = null;
        if (this._popup) this._popup.hide();
        this.set_ClientState('');
    },

    _poll: function() {
        var guid = this._processGUID;
        this._showSeconds();
        this._sendCommand('upegs', guid, function(answer) {
            if (!this._timer || guid != this._processGUID) return;
            switch (answer.ExecutionResultState) {
                case Sys.Extended.UI.ExecutionResultState.Successed:
                    // The postback carries the GUID in client state, so the server raises ExecutionComplete.
                    this._stopPolling();
                    eval(this._updatePanelRefreshFunction);
                    break;
                case Sys.Extended.UI.ExecutionResultState.Error:
                    this._freeUpdatePanel();
                    alert(answer.ExecutionResult);
                    break;
                case Sys.Extended.UI.ExecutionResultState.Canceled:
                case Sys.Extended.UI.ExecutionResultState.NotFound:
                    this._freeUpdatePanel();
                    break;
            }
        });
    },

    _stopPolling: function() {
        if (this._timer) window.clearInterval(this._timer);
        this._timer = null;
    },

    _showSeconds: function() {
        if (this._processingLabel) {
            this._processingLabel.innerHTML = Math.floor((new Date() - this._waitStarted) / 1000) + ' \u0441\u0435\u043a.';
        }
    },

    // The answer is a page whose element with this behaviour's id holds the JSON of the state.
    _sendCommand: function(command, guid, callback) {
        var url = this._postBackUrl + (this._postBackUrl.indexOf('?') < 0 ? '?' : '&') + 'upec=' + command +
            (guid ? '&upeGUID=' + encodeURIComponent(guid) : '') + '&elemid=' + encodeURIComponent(this.get_id());
        var request = new XMLHttpRequest();
        var behavior = this;
        request.onreadystatechange = function() {
            if (request.readyState != 4) return;
            var holder = new DOMParser().parseFromString(request.responseText, 'text/html').getElementById(behavior.get_id());
            var answer = holder ? JSON.parse(holder.textContent) :
                { ExecutionResultState: Sys.Extended.UI.ExecutionResultState.Error, ExecutionResult: request.status + ' ' + request.statusText };
            callback.call(behavior, answer);
        };
        request.open('GET', url, true);
        request.send(null);
    },

    get_postBackUrl: function() { return this._postBackUrl; },
    set_postBackUrl: function(value) { this._postBackUrl = value; },
    get_formName: function() { return this._formName; },
    set_formName: function(value) { this._formName = value; },
    get_popup: function() { return this._popup; },
    set_popup: function(value) { this._popup = value; },
    get_processingLabel: function() { return this._processingLabel; },
    set_processingLabel: function(value) { this._processingLabel = value; },
    get_cancelButton: function() { return this._cancelButton; },
    set_cancelButton: function(value) { this._cancelButton = value; },
    get_updatepanel: function() { return this._updatepanel; },
    set_updatepanel: function(value) { this._updatepanel = value; },
    get_animationextender: function() { return this._animationextender; },
    set_animationextender: function(value) { this._animationextender = value; },
    get_updatePanelRefreshFunction: function() { return this._updatePanelRefreshFunction; },
    set_updatePanelRefreshFunction: function(value) { this._updatePanelRefreshFunction = value; },
    get_startUpOperation: function() { return this._startUpOperation; },
    set_startUpOperation: function(value) { this._startUpOperation = value; },
    get_updatePeriod: function() { return this._updatePeriod; },
    set_updatePeriod: function(value) { this._updatePeriod = value; }
};
Sys.Extended.UI.UpdatePanelExtender.registerClass('Sys.Extended.UI.UpdatePanelExtender', Sys.Extended.UI.BehaviorBase);
