/*
 * Design-time designer class for the breadcrumb extender that adds nothing, so all behaviour comes
 * from ExtenderControlDesigner.
 */
using System.ComponentModel.Design;

using System.Web.UI;
using System.Web.UI.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Security.Permissions;

using System.Web;

namespace AjaxControlToolkit
{
    class BreadCrumpDesigner : ExtenderControlDesigner
    {
    }
}
