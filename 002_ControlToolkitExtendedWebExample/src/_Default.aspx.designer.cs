namespace ControlToolkitExtended.WebExample {

    public partial class _Default {

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager sm;

        protected global::System.Web.UI.WebControls.Panel breadCrubmsPanel;

        protected global::System.Web.UI.WebControls.Panel nPathHolder;

        protected global::System.Web.UI.WebControls.LinkButton nGUPathLink;

        protected global::AjaxControlToolkit.BreadCrumbExtender nGUPathEx;

        protected global::System.Web.UI.WebControls.Button startExecutionBtn;

        protected global::System.Web.UI.UpdatePanel contentUpdatePanel;

        protected global::System.Web.UI.WebControls.Label labelHeader;

        protected global::System.Web.UI.WebControls.Label labelResult;

        protected global::AjaxControlToolkit.UpdatePanelExtender updatePanelExtender;
    }
}
