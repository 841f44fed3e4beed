namespace SourceCode.Forms.Controls.Web.Properties
{
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Exceptions
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Exceptions()
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("SourceCode.Forms.Controls.Web.Properties.Exceptions", typeof(Exceptions).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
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

        internal static string DeclaringType
        {
            get
            {
                return ResourceManager.GetString("DeclaringType", resourceCulture);
            }
        }

        internal static string Description
        {
            get
            {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }

        internal static string DisplayMessage
        {
            get
            {
                return ResourceManager.GetString("DisplayMessage", resourceCulture);
            }
        }

        internal static string ErrorText
        {
            get
            {
                return ResourceManager.GetString("ErrorText", resourceCulture);
            }
        }

        internal static string ErrorTextWithCorrelationID
        {
            get
            {
                return ResourceManager.GetString("ErrorTextWithCorrelationID", resourceCulture);
            }
        }

        internal static string FullName
        {
            get
            {
                return ResourceManager.GetString("FullName", resourceCulture);
            }
        }

        internal static string GenericMessageWithCorrelationID
        {
            get
            {
                return ResourceManager.GetString("GenericMessageWithCorrelationID", resourceCulture);
            }
        }

        internal static string MemberType
        {
            get
            {
                return ResourceManager.GetString("MemberType", resourceCulture);
            }
        }

        internal static string Message
        {
            get
            {
                return ResourceManager.GetString("Message", resourceCulture);
            }
        }

        internal static string MethodBase
        {
            get
            {
                return ResourceManager.GetString("MethodBase", resourceCulture);
            }
        }

        internal static string Module
        {
            get
            {
                return ResourceManager.GetString("Module", resourceCulture);
            }
        }

        internal static string Name
        {
            get
            {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }

        internal static string ScopeName
        {
            get
            {
                return ResourceManager.GetString("ScopeName", resourceCulture);
            }
        }

        internal static string Source
        {
            get
            {
                return ResourceManager.GetString("Source", resourceCulture);
            }
        }

        internal static string StackTrace
        {
            get
            {
                return ResourceManager.GetString("StackTrace", resourceCulture);
            }
        }

        internal static string Type
        {
            get
            {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
    }
}
