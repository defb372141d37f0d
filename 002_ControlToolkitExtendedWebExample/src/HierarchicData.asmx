<%@ WebService Language="C#" CodeBehind="HierarchicData.asmx.cs" Class="ControlToolkitExtended.WebExample.HierarchicData" %>
