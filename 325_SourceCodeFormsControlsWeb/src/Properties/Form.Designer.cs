namespace SourceCode.Forms.Controls.Web.Properties
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Form
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Form()
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("SourceCode.Forms.Controls.Web.Properties.Form", typeof(Form).Assembly);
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

        internal static string BackgroundColorLabelText
        {
            get
            {
                return ResourceManager.GetString("BackgroundColorLabelText", resourceCulture);
            }
        }

        internal static string BehaviorCategoryText
        {
            get
            {
                return ResourceManager.GetString("BehaviorCategoryText", resourceCulture);
            }
        }

        internal static string BorderColorLabelText
        {
            get
            {
                return ResourceManager.GetString("BorderColorLabelText", resourceCulture);
            }
        }

        internal static string BorderWidthLabelText
        {
            get
            {
                return ResourceManager.GetString("BorderWidthLabelText", resourceCulture);
            }
        }

        internal static string FormCategoryText
        {
            get
            {
                return ResourceManager.GetString("FormCategoryText", resourceCulture);
            }
        }

        internal static string InitializeIndicatorDelayLabelText
        {
            get
            {
                return ResourceManager.GetString("InitializeIndicatorDelayLabelText", resourceCulture);
            }
        }

        internal static string InitializeIndicatorModeLabelText
        {
            get
            {
                return ResourceManager.GetString("InitializeIndicatorModeLabelText", resourceCulture);
            }
        }

        internal static string IsAnonymousLabelText
        {
            get
            {
                return ResourceManager.GetString("IsAnonymousLabelText", resourceCulture);
            }
        }

        internal static string IsApplicationLabelText
        {
            get
            {
                return ResourceManager.GetString("IsApplicationLabelText", resourceCulture);
            }
        }

        internal static string IsOfflineLabelText
        {
            get
            {
                return ResourceManager.GetString("IsOfflineLabelText", resourceCulture);
            }
        }

        internal static string LayoutCategoryText
        {
            get
            {
                return ResourceManager.GetString("LayoutCategoryText", resourceCulture);
            }
        }

        internal static string MaxWidthLabelText
        {
            get
            {
                return ResourceManager.GetString("MaxWidthLabelText", resourceCulture);
            }
        }

        internal static string MinWidthLabelText
        {
            get
            {
                return ResourceManager.GetString("MinWidthLabelText", resourceCulture);
            }
        }

        internal static string OverlayOpacityLabelText
        {
            get
            {
                return ResourceManager.GetString("OverlayOpacityLabelText", resourceCulture);
            }
        }

        internal static string PaddingLabelText
        {
            get
            {
                return ResourceManager.GetString("PaddingLabelText", resourceCulture);
            }
        }

        internal static string PageBackgroundImageLabelText
        {
            get
            {
                return ResourceManager.GetString("PageBackgroundImageLabelText", resourceCulture);
            }
        }

        internal static string PageCategoryText
        {
            get
            {
                return ResourceManager.GetString("PageCategoryText", resourceCulture);
            }
        }

        internal static string TitleTooltipText
        {
            get
            {
                return ResourceManager.GetString("TitleTooltipText", resourceCulture);
            }
        }
    }
}
