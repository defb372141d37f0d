// Stand-in for the toolkit package: the base of the extenders. It keeps the client state in a hidden
// field and builds the behaviour's descriptor and script references from the attributes of the type.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    public abstract class ExtenderControlBase : ExtenderControl
    {
        private HiddenField _clientStateField;

        public bool EnableClientState { get; set; }

        /// <summary>The posted value of the client-state field, rendered back into it.</summary>
        public string ClientState { get; set; }

        /// <summary>Raised at PreLoad of every request, once ClientState holds the posted value.</summary>
        public event EventHandler ClientStateValuesLoaded;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (EnableClientState)
            {
                _clientStateField = new HiddenField();
                Controls.Add(_clientStateField);
                _clientStateField.ID = ID + "_ClientState";
                Page.PreLoad += delegate
                {
                    ClientState = _clientStateField.Value;
                    if (ClientStateValuesLoaded != null)
                    {
                        ClientStateValuesLoaded(this, EventArgs.Empty);
                    }
                };
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (_clientStateField != null)
            {
                _clientStateField.Value = ClientState;
            }
            foreach (KeyValuePair<Type, ClientCssResourceAttribute> css in Declared<ClientCssResourceAttribute>(GetType()))
            {
                string url = Page.ClientScript.GetWebResourceUrl(css.Key, css.Value.ResourcePath);
                if (Page.Header != null && Page.Items[url] == null)
                {
                    Page.Items[url] = url;
                    HtmlLink link = new HtmlLink();
                    link.Href = url;
                    link.Attributes["rel"] = "stylesheet";
                    link.Attributes["type"] = "text/css";
                    Page.Header.Controls.Add(link);
                }
            }
        }

        protected override IEnumerable<ScriptDescriptor> GetScriptDescriptors(Control targetControl)
        {
            ClientScriptResourceAttribute component = Declared<ClientScriptResourceAttribute>(GetType())
                .Select(a => a.Value).FirstOrDefault(a => a.ComponentType != null);
            if (component == null)
            {
                return null;
            }

            ScriptBehaviorDescriptor descriptor = new ScriptBehaviorDescriptor(component.ComponentType, targetControl.ClientID);
            descriptor.ID = ClientID;
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                ClientPropertyNameAttribute clientName = (ClientPropertyNameAttribute)Attribute.GetCustomAttribute(property, typeof(ClientPropertyNameAttribute));
                string name = clientName != null ? clientName.PropertyName : property.Name;
                if (property.IsDefined(typeof(ExtenderControlPropertyAttribute), true))
                {
                    descriptor.AddProperty(name, ToClientValue(property, property.GetValue(this, null)));
                }
                else if (property.IsDefined(typeof(ExtenderControlEventAttribute), true))
                {
                    string handler = (string)property.GetValue(this, null);
                    if (!string.IsNullOrEmpty(handler))
                    {
                        descriptor.AddEvent(name, handler);
                    }
                }
            }
            if (_clientStateField != null)
            {
                descriptor.AddProperty("ClientStateFieldID", _clientStateField.ClientID);
            }
            return new ScriptDescriptor[] { descriptor };
        }

        private object ToClientValue(PropertyInfo property, object value)
        {
            if (value is string && property.IsDefined(typeof(UrlPropertyAttribute), true) && ((string)value).Length > 0)
            {
                return ResolveClientUrl((string)value);
            }
            if (value == null || value is string || value.GetType().IsPrimitive)
            {
                return value;
            }
            return TypeDescriptor.GetConverter(value).ConvertToInvariantString(value);
        }

        /// <summary>
        /// The scripts of the type and of the types it requires, each once, ordered by load order; a
        /// required type's scripts load no earlier than the order it is required with.
        /// </summary>
        protected override IEnumerable<ScriptReference> GetScriptReferences()
        {
            List<KeyValuePair<int, ScriptReference>> scripts = new List<KeyValuePair<int, ScriptReference>>();
            CollectScripts(GetType(), 0, scripts, new HashSet<Type>());
            return scripts.OrderBy(s => s.Key).Select(s => s.Value).ToList();
        }

        private static void CollectScripts(Type type, int minLoadOrder, List<KeyValuePair<int, ScriptReference>> scripts, HashSet<Type> visited)
        {
            if (!visited.Add(type))
            {
                return;
            }
            foreach (KeyValuePair<Type, RequiredScriptAttribute> required in Declared<RequiredScriptAttribute>(type))
            {
                CollectScripts(required.Value.ExtenderType, Math.Max(minLoadOrder, required.Value.LoadOrder), scripts, visited);
            }
            foreach (KeyValuePair<Type, ClientScriptResourceAttribute> script in Declared<ClientScriptResourceAttribute>(type))
            {
                ScriptReference reference = new ScriptReference(script.Value.ResourcePath, script.Key.Assembly.FullName);
                scripts.Add(new KeyValuePair<int, ScriptReference>(Math.Max(minLoadOrder, script.Value.LoadOrder), reference));
            }
        }

        /// <summary>The attributes of a type and its base types, each with the type that declares it.</summary>
        private static IEnumerable<KeyValuePair<Type, T>> Declared<T>(Type type) where T : Attribute
        {
            for (; type != null && type != typeof(ExtenderControlBase); type = type.BaseType)
            {
                foreach (T attribute in type.GetCustomAttributes(typeof(T), false))
                {
                    yield return new KeyValuePair<Type, T>(type, attribute);
                }
            }
        }

        protected Control FindControlHelper(string id)
        {
            Control control = null;
            for (Control container = NamingContainer; control == null && container != null; container = container.NamingContainer)
            {
                control = container.FindControl(id);
            }
            return control;
        }

        protected T GetPropertyValue<T>(string propertyName, T nullValue)
        {
            object value = ViewState[propertyName];
            return value == null ? nullValue : (T)value;
        }

        protected void SetPropertyValue<T>(string propertyName, T value)
        {
            ViewState[propertyName] = value;
        }
    }
}
