/*
 * Code-behind for a demo page. On init it sets a two-level breadcrumb path on the breadcrumb
 * extender. The start button hands a slow operation to the update-panel extender.
 * OnExecutionComplete stores the extender's result in a field, and the click handler copies that
 * field into the label only when ReserveLongOperation returns false.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using System.Threading;
using AjaxControlToolkit.LongOperations;
using AjaxControlToolkit;

namespace ControlToolkitExtended.WebExample {
    public partial class _Default : System.Web.UI.Page
    {
        #region Fields

        /// <summary>
        /// A new page instance serves each request, so this starts empty and holds text only if
        /// OnExecutionComplete ran earlier in the same request.
        /// </summary>
        private string returnedResult = "";

        #endregion Fields

        #region Private Classes

        class OperationExecutor : IOperationExecutor
        {
            public string Execute()
            {
                int times = 10;

                string result = "";

                for (int i = 0; i < times; i++)
                {
                    result += string.Format("step <b>[{0}]</b> generated result [{1}]<br/>", i, Guid.NewGuid().ToString());
                    // With ten steps at one second each, Execute takes about ten seconds and
                    // returns ten HTML lines.
                    Thread.Sleep(1000);
                }

                return result;
            }
        }

        #endregion Private Classes

        #region Protected Methods

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();

            list.Add(new KeyValuePair<string, string>("1", "Root"));
            list.Add(new KeyValuePair<string, string>("2", "Second"));

            nGUPathEx.CurrentBreadCrumbPath = list;
        }

        #endregion Protected Methods

        #region Public Methods

        public void OnExecutionComplete(object sender, UpdatePanelExtenderEventArgs e)
        {
            returnedResult = e.ExecutionResult;
        }

        public void startExecutionBtn_Click(object sender, EventArgs e)
        {
            IOperationExecutor executor = new OperationExecutor();

            // A false return means no new operation was reserved, so the label shows whatever
            // result was stored, which may be empty.
            if (updatePanelExtender.ReserveLongOperation(executor) == false)
            {
                labelResult.Text = returnedResult;
            }
        }
        #endregion Public Methods

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
