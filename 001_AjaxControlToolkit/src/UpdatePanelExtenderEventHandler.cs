/*
 * Declares the handler delegate for events that carry UpdatePanelExtenderEventArgs, the type that
 * the long-operation state store saves and returns.
 */
using System.ComponentModel.Design;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using AjaxControlToolkit.LongOperations;
using System.Web.SessionState;

namespace AjaxControlToolkit
{
    public delegate void UpdatePanelExtenderEventHandler(object sender, UpdatePanelExtenderEventArgs e);        
}
