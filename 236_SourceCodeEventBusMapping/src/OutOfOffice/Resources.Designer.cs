namespace SourceCode.EventBus.Mapping.OutOfOffice
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.EventBus.Mapping.OutOfOffice.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string DefaultFooter
        {
            get
            {
                return ResourceManager.GetString("DefaultFooter", resourceCulture);
            }
        }

        internal static string OutOfOfficeNotificationTemplate
        {
            get
            {
                return ResourceManager.GetString("OutOfOfficeNotificationTemplate", resourceCulture);
            }
        }

        internal static string SmartActionsFooter
        {
            get
            {
                return ResourceManager.GetString("SmartActionsFooter", resourceCulture);
            }
        }

        internal static string SmartActionsText
        {
            get
            {
                return ResourceManager.GetString("SmartActionsText", resourceCulture);
            }
        }

        internal static string Subject
        {
            get
            {
                return ResourceManager.GetString("Subject", resourceCulture);
            }
        }
    }
}
