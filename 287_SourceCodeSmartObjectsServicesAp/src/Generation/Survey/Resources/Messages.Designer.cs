namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.Resources
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Messages
    {

        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages()
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.Resources.Messages", typeof(Messages).Assembly);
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

        internal static string Form_Landing_ActiveLandingListTitle
        {
            get
            {
                return ResourceManager.GetString("Form_Landing_ActiveLandingListTitle", resourceCulture);
            }
        }

        internal static string Form_Landing_CompletedLandingListTitle
        {
            get
            {
                return ResourceManager.GetString("Form_Landing_CompletedLandingListTitle", resourceCulture);
            }
        }

        internal static string Form_Redirect_Detail
        {
            get
            {
                return ResourceManager.GetString("Form_Redirect_Detail", resourceCulture);
            }
        }

        internal static string Form_Submit_LinkText
        {
            get
            {
                return ResourceManager.GetString("Form_Submit_LinkText", resourceCulture);
            }
        }
    }
}
