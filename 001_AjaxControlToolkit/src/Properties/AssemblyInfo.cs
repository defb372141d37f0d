using System.Web.UI;

// ASP.NET serves an embedded resource only when it is declared here.
[assembly: WebResource("ControlToolkitExtended.BreadCrumb.BreadCrumbBehavior.js", "text/javascript")]
[assembly: WebResource("ControlToolkitExtended.BreadCrumb.BreadCrumb.css", "text/css")]
[assembly: WebResource("ControlToolkitExtended.Common.jquery.js", "text/javascript")]
[assembly: WebResource("ControlToolkitExtended.Common.CommonPatched.js", "text/javascript")]
[assembly: WebResource("ControlToolkitExtended.LongOperations.UpdatePanelExtenderBehavior.js", "text/javascript")]
[assembly: WebResource("ControlToolkitExtended.LongOperations.UpdatePanelExtenderStyle.css", "text/css")]
[assembly: WebResource("ControlToolkitExtended.LongOperations.loading2.gif", "image/gif")]

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ControlToolkitExtended.Tests")]
