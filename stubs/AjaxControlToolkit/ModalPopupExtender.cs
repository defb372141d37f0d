// Stand-in for the toolkit package: a modal popup with the properties that UpdatePanelExtender sets.
using System.Web.UI;

namespace AjaxControlToolkit
{
    public enum ModalPopupRepositionMode
    {
        None = 0,
        RepositionOnWindowResize = 1,
        RepositionOnWindowScroll = 2,
        RepositionOnWindowResizeAndScroll = 3
    }

    [ClientScriptResource("Sys.Extended.UI.ModalPopupBehavior", "AjaxControlToolkit.ModalPopupBehavior.js", LoadOrder = 1)]
    [RequiredScript(typeof(CommonToolkitScripts))]
    public class ModalPopupExtender : ExtenderControlBase
    {
        [ExtenderControlProperty]
        [ClientPropertyName("popupControlID")]
        public string PopupControlID
        {
            get { return ClientIDOf(GetPropertyValue("PopupControlID", "")); }
            set { SetPropertyValue("PopupControlID", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("cancelControlID")]
        public string CancelControlID
        {
            get { return ClientIDOf(GetPropertyValue("CancelControlID", "")); }
            set { SetPropertyValue("CancelControlID", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("onCancelScript")]
        public string OnCancelScript
        {
            get { return GetPropertyValue("OnCancelScript", ""); }
            set { SetPropertyValue("OnCancelScript", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("backgroundCssClass")]
        public string BackgroundCssClass
        {
            get { return GetPropertyValue("BackgroundCssClass", ""); }
            set { SetPropertyValue("BackgroundCssClass", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("dropShadow")]
        public bool DropShadow
        {
            get { return GetPropertyValue("DropShadow", false); }
            set { SetPropertyValue("DropShadow", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("repositionMode")]
        public ModalPopupRepositionMode RepositionMode
        {
            get { return GetPropertyValue("RepositionMode", ModalPopupRepositionMode.RepositionOnWindowResizeAndScroll); }
            set { SetPropertyValue("RepositionMode", value); }
        }

        private string ClientIDOf(string id)
        {
            Control control = string.IsNullOrEmpty(id) ? null : FindControlHelper(id);
            return control != null ? control.ClientID : id;
        }
    }
}
