// Stand-in for the toolkit package: the script carriers that the extenders require, and the small
// helpers that ControlToolkitExtended and its example site call.
using System.ComponentModel;
using System.Web.Script.Serialization;
using System.Web.UI;

namespace AjaxControlToolkit
{
    /// <summary>Carries the namespace Sys.Extended.UI and its BehaviorBase.</summary>
    [ClientScriptResource(null, "AjaxControlToolkit.Common.js")]
    public class CommonToolkitScripts
    {
    }

    /// <summary>Named by [RequiredScript] only; carries no script here.</summary>
    public class TimerScript
    {
    }

    /// <summary>Named by [RequiredScript] only; carries no script here.</summary>
    public class AnimationExtender
    {
    }

    /// <summary>Found by type only.</summary>
    public class UpdatePanelAnimationExtender : ExtenderControlBase
    {
    }

    public class AutoCompleteExtender
    {
        /// <summary>The JSON text of a Pair with First = text, Second = value.</summary>
        public static string CreateAutoCompleteItem(string text, string value)
        {
            return new JavaScriptSerializer().Serialize(new Pair(text, value));
        }
    }

    public class ServicePathConverter : StringConverter
    {
    }
}
