<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="_Default.aspx.cs" Inherits="ControlToolkitExtended.WebExample._Default" %>
<%@ Register Assembly="ControlToolkitExtended" Namespace="AjaxControlToolkit" TagPrefix="cte" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
    <meta charset="utf-8" />
    <title>ControlToolkitExtended</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="sm" runat="server" />
        <asp:Panel ID="breadCrubmsPanel" runat="server">
            <asp:Panel ID="nPathHolder" runat="server">
                <asp:LinkButton ID="nGUPathLink" runat="server" />
                <cte:BreadCrumbExtender ID="nGUPathEx" runat="server" TargetControlID="nGUPathLink"
                    ServicePath="HierarchicData.asmx" ServiceMethod="GetChildren" />
            </asp:Panel>
        </asp:Panel>
        <asp:Button ID="startExecutionBtn" runat="server" Text="Start" OnClick="startExecutionBtn_Click" />
        <asp:UpdatePanel ID="contentUpdatePanel" runat="server">
            <Triggers>
                <asp:AsyncPostBackTrigger ControlID="startExecutionBtn" />
            </Triggers>
            <ContentTemplate>
                <asp:Label ID="labelHeader" runat="server" Text="Result:" /><br />
                <asp:Label ID="labelResult" runat="server" />
            </ContentTemplate>
        </asp:UpdatePanel>
        <cte:UpdatePanelExtender ID="updatePanelExtender" runat="server" TargetControlID="contentUpdatePanel"
            OnExecutionComplete="OnExecutionComplete" />
    </form>
</body>
</html>
