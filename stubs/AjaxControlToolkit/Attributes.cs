// Stand-in for the toolkit package: the attributes that ControlToolkitExtended puts on its extenders.
using System;
using System.Web.UI;

[assembly: WebResource("AjaxControlToolkit.Common.js", "text/javascript")]
[assembly: WebResource("AjaxControlToolkit.ModalPopupBehavior.js", "text/javascript")]

namespace AjaxControlToolkit
{
    /// <summary>A client script embedded in the assembly of the type it is put on; componentType is the client class it declares, or null.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ClientScriptResourceAttribute : Attribute
    {
        public ClientScriptResourceAttribute(string componentType, string resourcePath)
        {
            ComponentType = componentType;
            ResourcePath = resourcePath;
        }

        public string ComponentType { get; private set; }
        public string ResourcePath { get; private set; }
        public int LoadOrder { get; set; }
    }

    /// <summary>A style sheet embedded in the assembly of the type it is put on.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ClientCssResourceAttribute : Attribute
    {
        public ClientCssResourceAttribute(string resourcePath)
        {
            ResourcePath = resourcePath;
        }

        public string ResourcePath { get; private set; }
    }

    /// <summary>The scripts of another type that must load with this one.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequiredScriptAttribute : Attribute
    {
        public RequiredScriptAttribute(Type extenderType) : this(extenderType, 0)
        {
        }

        public RequiredScriptAttribute(Type extenderType, int loadOrder)
        {
            ExtenderType = extenderType;
            LoadOrder = loadOrder;
        }

        public Type ExtenderType { get; private set; }
        public int LoadOrder { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TargetControlTypeAttribute : Attribute
    {
        public TargetControlTypeAttribute(Type targetControlType)
        {
            TargetControlType = targetControlType;
        }

        public Type TargetControlType { get; private set; }
    }

    /// <summary>The property is sent to the client behaviour.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExtenderControlPropertyAttribute : Attribute
    {
    }

    /// <summary>The property names a client function that handles an event of the behaviour.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExtenderControlEventAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ClientPropertyNameAttribute : Attribute
    {
        public ClientPropertyNameAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredPropertyAttribute : Attribute
    {
    }
}
