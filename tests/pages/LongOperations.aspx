<%@ Page Language="C#" %>
<%@ Register Assembly="ControlToolkitExtended" Namespace="AjaxControlToolkit" TagPrefix="cte" %>
<%@ Import Namespace="AjaxControlToolkit" %>
<%@ Import Namespace="AjaxControlToolkit.LongOperations" %>
<script runat="server">
    // A caller's page that starts its operation from the client: ?mode=throws gives an executor
    // that throws, ?mode=none names no executor method, ?mode=onload starts it on the first load.
    class Executor : IOperationExecutor
    {
        public bool Throws;

        public string Execute()
        {
            System.Threading.Thread.Sleep(1500);
            if (Throws)
                throw new InvalidOperationException("executor failed");
            return "executed";
        }
    }

    public IOperationExecutor GetExecutor()
    {
        return new Executor { Throws = Request.QueryString["mode"] == "throws" };
    }

    void Page_PreInit(object sender, EventArgs e)
    {
        if (Request.QueryString["mode"] == "none")
            upe.GetExecutorMethod = null;
    }

    void Page_Load(object sender, EventArgs e)
    {
        startButton.Attributes["onclick"] = upe.GetClientStartScript();
        if (!IsPostBack && Request.QueryString["mode"] == "onload")
            upe.ReserveLongOperation(GetExecutor());
    }

    void Completed(object sender, UpdatePanelExtenderEventArgs e)
    {
        result.Text = "complete: " + e.ExecutionResult;
    }

    void Failed(object sender, UpdatePanelExtenderEventArgs e)
    {
        result.Text = "failed: " + e.ExecutionResult;
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>Long operations</title></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="sm" runat="server" />
        <input type="button" id="startButton" runat="server" value="Start" />
        <asp:Button ID="postBackButton" runat="server" Text="Post back" />
        <asp:UpdatePanel ID="panel" runat="server">
            <ContentTemplate><asp:Label ID="result" runat="server" /></ContentTemplate>
        </asp:UpdatePanel>
        <cte:UpdatePanelExtender ID="upe" runat="server" TargetControlID="panel" GetExecutorMethod="GetExecutor"
            OnExecutionComplete="Completed" OnExecutionFailed="Failed" />
    </form>
</body>
</html>
