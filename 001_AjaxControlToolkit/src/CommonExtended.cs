/*
 * Declares an empty marker class whose attributes register the common toolkit scripts, jQuery and
 * a patched common script for loading.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    [RequiredScript(typeof(CommonToolkitScripts), 1)]
    [ClientScriptResource(null, "ControlToolkitExtended.Common.jquery.js", LoadOrder = 0)]
    [ClientScriptResource(null, "ControlToolkitExtended.Common.CommonPatched.js", LoadOrder = 2)]
    public class CommonExtended
    {
    }
}
