<%@ Page Language="C#" %>
<%@ Register Assembly="ControlToolkitExtended" Namespace="AjaxControlToolkit" TagPrefix="cte" %>
<%@ Import Namespace="System.Collections.Generic" %>
<script runat="server">
    // A caller's page: ?key= is the root's key; readonly=1, min=N, autopost=1 and handler=1 set
    // the extender's properties.
    void Page_Init(object sender, EventArgs e)
    {
        List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
        list.Add(new KeyValuePair<string, string>(Request.QueryString["key"] ?? "1", "Root"));
        list.Add(new KeyValuePair<string, string>("2", "Second"));
        path.CurrentBreadCrumbPath = list;
        path.ReadOnly = Request.QueryString["readonly"] == "1";
        if (Request.QueryString["min"] != null)
            path.MinSelectableLevel = int.Parse(Request.QueryString["min"]);
        path.AutoPostBackOnItemSelected = Request.QueryString["autopost"] == "1";
        if (Request.QueryString["handler"] == "1")
            path.OnClientItemSelected = "itemSelected";
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>Breadcrumb</title></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="sm" runat="server" />
        <asp:LinkButton ID="link" runat="server" />
        <cte:BreadCrumbExtender ID="path" runat="server" TargetControlID="link"
            ServicePath="~/HierarchicData.asmx" ServiceMethod="GetChildren" />
        <script type="text/javascript">
            function itemSelected(sender, args) {
                window.selectedItem = { text: args.get_text(), value: args.get_value() };
            }
        </script>
    </form>
</body>
</html>
