/*
 * Server side of a breadcrumb extender that attaches to a LinkButton, with its client script, CSS
 * and dependent scripts named by the class attributes. The current path is kept in ViewState as a
 * string array in which each element is a JSON-serialized Pair of key and value.
 * CurrentBreadCrumbPath converts that array to and from a list of key/value pairs, while the
 * private CurrentPath exposes the whole array as one JSON string. That string reaches the browser
 * through GetScriptDescriptors, and on postback the client-state handler writes currentPath and
 * readOnly back into ViewState. At pre-render the stored values become the link's text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Security.Principal;
using System.Collections.Generic;
using System.Collections;
using AjaxControlToolkit;

namespace AjaxControlToolkit
{
    [ClientCssResource("ControlToolkitExtended.BreadCrumb.BreadCrumb.css")]
    [ClientScriptResource("Sys.Extended.UI.BreadCrumbBehavior", "ControlToolkitExtended.BreadCrumb.BreadCrumbBehavior.js", LoadOrder = 2)]
    [RequiredScript(typeof(CommonExtended))]
    [RequiredScript(typeof(TimerScript))]
    [RequiredScript(typeof(AnimationExtender), 1)]
    [TargetControlType(typeof(LinkButton))]
    [Designer("ControlToolkitExtended.BreadCrumpDesigner, ControlToolkitExtended")]
    public class BreadCrumbExtender : ExtenderControlBase
    {
        /// <summary>
        /// Being static, one serializer instance is shared by every extender on every request; it
        /// does all JSON conversion of the path and of the client state.
        /// </summary>
        static System.Web.Script.Serialization.JavaScriptSerializer _javaScriptSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();

        #region Constructor
        /// <summary>
        /// Client state must be enabled for the browser's state to reach the server, and the
        /// subscription makes the handler below run once the base class has loaded those values.
        /// </summary>
        public BreadCrumbExtender()
        {
            EnableClientState = true;
            ClientStateValuesLoaded += new EventHandler(BreadCrumbExtender_ClientStateValuesLoaded);
        }
        /// <summary>
        /// The client state is a JSON object whose keys map to values. Only currentPath and
        /// readOnly are used; other keys, empty keys and null values are ignored, and nothing
        /// happens when the state is null or empty.
        /// </summary>
        void BreadCrumbExtender_ClientStateValuesLoaded(object sender, EventArgs e)
        {
            string clientState = ClientState;
 
            if (!string.IsNullOrEmpty(clientState))
            {
                Dictionary<string, object> clientStateProperties = _javaScriptSerializer.Deserialize<Dictionary<string, object>>(clientState);

                foreach (string key in clientStateProperties.Keys)
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        if (clientStateProperties[key] != null)
                        {
                            if (key == "currentPath")
                            {
                                // The value must itself be JSON text of a string array, because
                                // the CurrentPath setter decodes it into the ViewState array that
                                // CurrentBreadCrumbPath reads.
                                CurrentPath = clientStateProperties[key].ToString();
                            } else if (key == "readOnly"){
                                // Stored as text under the same key the ReadOnly getter parses
                                // with bool.Parse, so a JSON true arrives as "True" and parses
                                // back to true.
                                this.ViewState[key] = clientStateProperties[key].ToString();
                            }
                        }
                    }
                }

            }
        }
        #endregion
        #region Overrides

        /// <summary>
        /// Renders the path as the link text, with each level's Value HTML-encoded and joined by
        /// " &gt; ". For example, Home and Docs become "Home &gt; Docs".
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // If the target is missing or is not a LinkButton, the link text is left as it was.
            LinkButton currentLB = FindControlHelper(TargetControlID) as LinkButton;

            if (currentLB != null)
            {
                List<KeyValuePair<string, string>> currentPath = CurrentBreadCrumbPath;

                // With an empty path the link keeps whatever text it already had.
                if (currentPath.Count  > 0)
                {
                    string breadCrumbFullPath = "";

                    for (int i = 0; i < currentPath.Count; i++)
                    {
                        // Only each level's Value is shown; the Key is not rendered. The separator
                        // itself is appended unencoded.
                        breadCrumbFullPath += HttpUtility.HtmlEncode(currentPath[i].Value) + " > ";
                    }

                    // Cuts the trailing three-character separator: for levels A, B and C the loop
                    // builds "A > B > C > " (12 characters), and keeping the first 9 leaves "A > B
                    // > C".
                    breadCrumbFullPath = breadCrumbFullPath.Substring(0, breadCrumbFullPath.Length - 3);

                    currentLB.Text = breadCrumbFullPath;
                }
            }

        }
        #endregion


        /// <summary>
        /// Drop Arrow Image Url
        /// </summary>
        [DefaultValue("")]
        [ExtenderControlProperty]
        [ClientPropertyName("dropArrowImageUrl")]
        [UrlProperty]
        public string DropArrowImageUrl
        {
            get
            {
                // Unset keys fall back to empty values in this and the other ViewState getters
                // that use ??, so those getters do not return null.
                return (string) (ViewState["dropArrowImageUrl"] ?? string.Empty);
            }
            set
            {
                ViewState["dropArrowImageUrl"] = value;
            }
        }

        /// <summary>
        /// Width of the Drop Arrow Image
        /// </summary>
        [DefaultValue(typeof(Unit), "")]
        [ExtenderControlProperty]
        [ClientPropertyName("dropArrowWidth")]
        public Unit DropArrowWidth
        {
            get
            {
                return (Unit)(ViewState["dropArrowWidth"] ?? Unit.Empty);
            }
            set
            {
                ViewState["dropArrowWidth"] = value;
            }
        }

        /// <summary>
        /// Background color of the drop arrow image
        /// </summary>
        [DefaultValue(typeof(Color), "")]
        [ExtenderControlProperty]
        [ClientPropertyName("dropArrowBackgroundColor")]
        public Color DropArrowBackColor
        {
            get
            {
                return (Color)(ViewState["dropArrowBackColor"] ?? Color.Empty);
            }
            set
            {
                ViewState["dropArrowBackColor"] = value;
            }
        }

        /// <summary>
        /// Service method from which return the values of the drop down
        /// </summary>
        [DefaultValue("")]
        [ExtenderControlProperty]
        [ClientPropertyName("serviceMethod")]
        [RequiredProperty()]
        public virtual string ServiceMethod
        {
            get
            {
               return (string) (ViewState["serviceMethod"] ?? "");
            }
            set
            {
                ViewState["serviceMethod"] = value;
            }
        }

        /// <summary>
        /// The url of the service
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("servicePath")]
        [UrlProperty]
        [TypeConverter(typeof(ServicePathConverter))]
        public virtual string ServicePath
        {
            get
            {
                return (string)(ViewState["servicePath"] ?? "");
            }
            set
            {
                ViewState["servicePath"] = value;
            }
        }


        /// <summary>
        /// Represents the Css Class name of the completion list
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("completionListCssClass")]
        [DefaultValue("")]
        public string CompletionListCssClass
        {
            get
            {
                return (string)(ViewState["completionListCssClass"] ?? "");
            }
            set
            {
                ViewState["completionListCssClass"] = value;
            }
        }
        /// <summary>
        /// Represents the Css Class name of the completion list on mouse orver
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("completionListHoverCssClass")]
        [DefaultValue("")]
        public string CompletionListHoverCssClass
        {
            get
            {
                return (string)(ViewState["completionListHoverCssClass"] ?? "");
            }
            set
            {
                ViewState["completionListHoverCssClass"] = value;
            }
        }

        /// <summary>
        /// Represents the Css Class for the item on mouse over
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("completionListItemCssClass")]
        [DefaultValue("")]
        public string CompletionListItemCssClass
        {
            get
            {
                return (string)(ViewState["completionListItemCssClass"] ?? "");
            }
            set
            {
                ViewState["completionListItemCssClass"] = value;
            }
        }

        /// <summary>
        /// Represents the Css Class for the item under the cursor
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("highlightedItemCssClass")]
        [DefaultValue("")]
        public string CompletionListHighlightedItemCssClass
        {
            get
            {
                // The ViewState key is separate from the client name highlightedItemCssClass that
                // the attribute sends.
                return (string)(ViewState["completionListHighlightedItemCssClass"] ?? "");
            }
            set
            {
                ViewState["completionListHighlightedItemCssClass"] = value;
            }
        }

        /// <summary>
        /// True: If you want don't have the possibility to  change the current path
        /// False: If you want have the possibility to  change the current path
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("readOnly")]
        [DefaultValue("false")]
        public bool ReadOnly
        {
            get
            {
                // Kept as a string because the client-state handler writes the same key as text;
                // bool.Parse accepts "True" or "false" in any letter case, and any other stored
                // text throws FormatException.
                return bool.Parse((string)(ViewState["readOnly"] ?? "false"));
            }
            set
            {
                ViewState["readOnly"] = value.ToString();
            }
        }

        /// <summary>
        /// Determines if the PostBack is enable
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("autoPostBack")]
        [DefaultValue("false")]
        public bool AutoPostBackOnItemSelected
        {
            get
            {
                // Same string-backed pattern as ReadOnly, defaulting to false when unset.
                return bool.Parse((string)(ViewState["autoPostBack"] ?? "false"));
            }
            set
            {
                ViewState["autoPostBack"] = value.ToString();
            }
        }
        /// <summary>
        /// Represents the path from the last destination
        /// </summary>
        public List<KeyValuePair<string, string>> CurrentBreadCrumbPath
        { 
            get {
               // A new list is built on each read, so changing the returned list leaves ViewState
               // alone; assign the property to store a change.
               List<KeyValuePair<string, string>> currentPath = new List<KeyValuePair<string, string>>();

                // Null when no path has been stored, which yields an empty list.
                string[] currentBreadCrumb = this.ViewState["currentPath"] as string[];

               if (currentBreadCrumb != null)
               {
                   for (int i = 0; i < currentBreadCrumb.Length; i++)
                   {
                       // Each element holds a JSON Pair; First and Second must be strings, because
                       // the casts below throw InvalidCastException on numbers or other types.
                       Pair currentLevel = _javaScriptSerializer.Deserialize<Pair>(currentBreadCrumb[i]);

                       KeyValuePair<string, string> currKeyEnt = new KeyValuePair<string, string>((string)currentLevel.First, (string)currentLevel.Second);
                       
                       currentPath.Add(currKeyEnt);
                   }
               }

               return currentPath; 
            }
            set {

                // The value must not be null, since its Count is read; an empty list stores an
                // empty array, which the getter turns back into an empty list.
                string[] Items = new string[value.Count];

                if (value.Count > 0)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        // The Key goes into First and the Value into Second, the order the getter
                        // reads back.
                        Items[i] = _javaScriptSerializer.Serialize(new Pair( value[i].Key, value[i].Value));
                    }
                }
                this.ViewState["currentPath"] = Items;
            }
        }


        /// <summary>
        /// Setup the minimum level avaiable to select by the user
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("minSelectableLevel")]
        [DefaultValue(typeof(int), "-1")]
        public int MinSelectableLevel
        {
            get
            {
                // Returns -1 when no level has been set.
                return  ViewState["minSelectableLevel"] != null ? (int)this.ViewState["minSelectableLevel"] : -1; 
            }

            set
            {
                ViewState["minSelectableLevel"] = value;
            }
        }

        /// <summary>
        /// Represents the path from the last destination
        /// </summary>
        [ExtenderControlProperty]
        [ClientPropertyName("currentPath")]
        [DefaultValue("")]
        private string CurrentPath
        {
           get
            {
                // The whole stored array is serialized again, so the result is JSON text of an
                // array of JSON strings. When no path is stored, the result is an empty string.
                string[] currentPath = this.ViewState["currentPath"] as string[];

                string jsonEncodedString = "";

                if (currentPath != null)
                {
                    jsonEncodedString = _javaScriptSerializer.Serialize(currentPath);
                }

                return jsonEncodedString; 
            }
            set {
                // Replaces the stored array with the decoded one; the text must be a JSON string
                // array, the form the getter produces.
                string[] deserializedArrayString = _javaScriptSerializer.Deserialize<string[]> (value);

                this.ViewState["currentPath"] = deserializedArrayString;
            }
        }

        /// <summary>
        /// Name of the client JavaScript function that will
        /// be added to the onitemselected event of the extender
        /// </summary>
        [ExtenderControlEvent]
        [ClientPropertyName("onItemSelected")]
        [DefaultValue("")]
        public string OnClientItemSelected
        {
            get
            {
                return GetPropertyValue("OnClientItemSelected", string.Empty);
            }
            set
            {
                SetPropertyValue("OnClientItemSelected", value);
            }
        }
       
        /// <summary>
        /// Creates a collection of ScriptDescriptor objects that represent
        /// miscellaneous properties that the control uses
        /// </summary>
        /// <param name="targetControl">The target control</param>
        /// <returns></returns>
        protected override IEnumerable<System.Web.UI.ScriptDescriptor> GetScriptDescriptors(System.Web.UI.Control targetControl)
        {
            List<ScriptDescriptor> descriptors = null;

            var baseScriptDescriptors = base.GetScriptDescriptors(targetControl); 
            
            // When the base yields no descriptors, null is returned unchanged.
            if (baseScriptDescriptors != null)
            {
                descriptors = new List<ScriptDescriptor>(baseScriptDescriptors);

                for (int i = 0; i < descriptors.Count; i++)
                {
                    // Each behaviour descriptor is given the JSON text from CurrentPath under the
                    // client name currentPath.
                    if (descriptors[i] is ScriptBehaviorDescriptor)
                    {
                        ((ScriptBehaviorDescriptor)descriptors[i]).AddProperty("currentPath", CurrentPath);
                    }
                }
            }
            return descriptors;
        }

        #region IDisposable Members

        public override void Dispose()
        {
            base.Dispose();
            System.GC.SuppressFinalize(this);
        }

        #endregion
    }
}
