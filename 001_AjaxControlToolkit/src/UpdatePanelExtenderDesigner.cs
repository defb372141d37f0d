/*
 * Design-time designer whose private property casts the designed component to UpdatePanelExtender,
 * throwing on any other type.
 */
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    public class UpdatePanelExtenderDesigner : ControlDesigner
    {
        private UpdatePanelExtender UpdatePanelExtender
        {
            get { return (UpdatePanelExtender)Component; }
        }
    }
}
