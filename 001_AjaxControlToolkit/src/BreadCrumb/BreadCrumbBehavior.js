// Client half of BreadCrumbExtender: shows the path in the link with a drop arrow after each level
// whose next level may be chosen, lists that level's children from the web service, and makes the
// chosen child the next level.
Type.registerNamespace('Sys.Extended.UI');

Sys.Extended.UI.BreadCrumbBehavior = function(element) {
    Sys.Extended.UI.BreadCrumbBehavior.initializeBase(this, [element]);
    this._currentPath = null;
    this._dropArrowImageUrl = null;
    this._dropArrowWidth = null;
    this._dropArrowBackgroundColor = null;
    this._serviceMethod = null;
    this._servicePath = null;
    this._completionListCssClass = null;
    this._completionListHoverCssClass = null;
    this._completionListItemCssClass = null;
    this._highlightedItemCssClass = null;
    this._readOnly = false;
    this._autoPostBack = false;
    this._minSelectableLevel = -1;
    this._levels = [];
    this._list = null;
    this._closeList = null;
};
Sys.Extended.UI.BreadCrumbBehavior.prototype = {
    initialize: function() {
        Sys.Extended.UI.BreadCrumbBehavior.callBaseMethod(this, 'initialize');
        // Each element of currentPath is the JSON of a Pair {First: key, Second: text}.
        var levels = this._currentPath ? JSON.parse(this._currentPath) : [];
        for (var i = 0; i < levels.length; i++) {
            this._levels.push(JSON.parse(levels[i]));
        }
        this._list = document.createElement('ul');
        this._list.style.display = 'none';
        document.body.appendChild(this._list);
        var list = jQuery(this._list);
        var hoverCssClass = this._completionListHoverCssClass;
        list.on('mouseenter', function() { list.addClass(hoverCssClass); });
        list.on('mouseleave', function() { list.removeClass(hoverCssClass); });
        this._closeList = Function.createDelegate(this, this._hideList);
        jQuery(document).on('click', this._closeList);
        this._render();
    },
    dispose: function() {
        jQuery(document).off('click', this._closeList);
        if (this._list) jQuery(this._list).remove();
        this._list = null;
        Sys.Extended.UI.BreadCrumbBehavior.callBaseMethod(this, 'dispose');
    },

    // Writes the path into the link as the server renders it ("Root > Second"), with the arrows.
    _render: function() {
        if (this._levels.length == 0) return;
        var link = jQuery(this.get_element()).empty();
        for (var i = 0; i < this._levels.length; i++) {
            if (i > 0) link.append(document.createTextNode(' > '));
            link.append(document.createTextNode(this._levels[i].Second));
            if (!this._readOnly && (i + 1) >= this._minSelectableLevel) {
                link.append(this._createArrow(i));
            }
        }
    },

    _createArrow: function(level) {
        var arrow = jQuery('<span class="ajax__breadcrumb_arrow"></span>');
        if (this._dropArrowImageUrl) arrow.append(jQuery('<img alt="" />').attr('src', this._dropArrowImageUrl));
        if (this._dropArrowWidth) arrow.css('width', this._dropArrowWidth);
        if (this._dropArrowBackgroundColor) arrow.css('background-color', this._dropArrowBackgroundColor);
        var behavior = this;
        // The arrow lies inside the link: its click must not post back.
        arrow.on('click', function(e) {
            e.preventDefault();
            e.stopPropagation();
            behavior._showChildren(level, arrow);
        });
        return arrow;
    },

    _showChildren: function(level, arrow) {
        var behavior = this;
        jQuery.ajax({
            type: 'POST',
            url: this._servicePath + '/' + this._serviceMethod,
            contentType: 'application/json; charset=utf-8',
            dataType: 'json',
            data: JSON.stringify({ contextKey: this._levels[level].First })
        }).done(function(answer) {
            behavior._showList(level, arrow, answer.d || []);
        });
    },

    _showList: function(level, arrow, items) {
        var list = jQuery(this._list).empty().attr('class', this._completionListCssClass || 'ajax__breadcrumb_list');
        var behavior = this;
        var highlightedCssClass = this._highlightedItemCssClass || 'ajax__breadcrumb_highlighted';
        for (var i = 0; i < items.length; i++) {
            // Each item is the JSON of a Pair {First: text, Second: value}.
            var pair = JSON.parse(items[i]);
            jQuery('<li></li>').text(pair.First).addClass(this._completionListItemCssClass || 'ajax__breadcrumb_item')
                .on('mouseenter', function() { jQuery(this).addClass(highlightedCssClass); })
                .on('mouseleave', function() { jQuery(this).removeClass(highlightedCssClass); })
                .on('click', { text: pair.First, value: pair.Second }, function(e) {
                    e.stopPropagation();
                    behavior._hideList();
                    behavior._select(level, e.data.text, e.data.value);
                })
                .appendTo(list);
        }
        var offset = arrow.offset();
        list.css({ left: offset.left, top: offset.top + arrow.outerHeight() }).toggle(items.length > 0);
    },

    _hideList: function() {
        if (this._list) this._list.style.display = 'none';
    },

    // The chosen child becomes the level after the arrow's, and the levels after it are dropped.
    _select: function(level, text, value) {
        this._levels.splice(level + 1, this._levels.length, { First: value, Second: text });
        this._render();
        var path = [];
        for (var i = 0; i < this._levels.length; i++) {
            path.push(JSON.stringify(this._levels[i]));
        }
        this.set_ClientState(JSON.stringify({ currentPath: JSON.stringify(path), readOnly: this._readOnly }));
        var handler = this.get_events().getHandler('onItemSelected');
        if (handler) {
            handler(this, { get_text: function() { return text; }, get_value: function() { return value; } });
        }
        if (this._autoPostBack) {
            this.get_element().click();
        }
    },

    add_onItemSelected: function(handler) { this.get_events().addHandler('onItemSelected', handler); },
    remove_onItemSelected: function(handler) { this.get_events().removeHandler('onItemSelected', handler); },

    get_currentPath: function() { return this._currentPath; },
    set_currentPath: function(value) { this._currentPath = value; },
    get_dropArrowImageUrl: function() { return this._dropArrowImageUrl; },
    set_dropArrowImageUrl: function(value) { this._dropArrowImageUrl = value; },
    get_dropArrowWidth: function() { return this._dropArrowWidth; },
    set_dropArrowWidth: function(value) { this._dropArrowWidth = value; },
    get_dropArrowBackgroundColor: function() { return this._dropArrowBackgroundColor; },
    set_dropArrowBackgroundColor: function(value) { this._dropArrowBackgroundColor = value; },
    get_serviceMethod: function() { return this._serviceMethod; },
    set_serviceMethod: function(value) { this._serviceMethod = value; },
    get_servicePath: function() { return this._servicePath; },
    set_servicePath: function(value) { this._servicePath = value; },
    get_completionListCssClass: function() { return this._completionListCssClass; },
    set_completionListCssClass: function(value) { this._completionListCssClass = value; },
    get_completionListHoverCssClass: function() { return this._completionListHoverCssClass; },
    set_completionListHoverCssClass: function(value) { this._completionListHoverCssClass = value; },
    get_completionListItemCssClass: function() { return this._completionListItemCssClass; },
    set_completionListItemCssClass: function(value) { this._completionListItemCssClass = value; },
    get_highlightedItemCssClass: function() { return this._highlightedItemCssClass; },
    set_highlightedItemCssClass: function(value) { this._highlightedItemCssClass = value; },
    get_readOnly: function() { return this._readOnly; },
    set_readOnly: function(value) { this._readOnly = value; },
    get_autoPostBack: function() { return this._autoPostBack; },
    set_autoPostBack: function(value) { this._autoPostBack = value; },
    get_minSelectableLevel: function() { return this._minSelectableLevel; },
    set_minSelectableLevel: function(value) { this._minSelectableLevel = value; }
};
Sys.Extended.UI.BreadCrumbBehavior.registerClass('Sys.Extended.UI.BreadCrumbBehavior', Sys.Extended.UI.BehaviorBase);
