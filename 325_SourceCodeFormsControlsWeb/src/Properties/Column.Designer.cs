namespace SourceCode.Forms.Controls.Web.Properties
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Column
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Column()
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("SourceCode.Forms.Controls.Web.Properties.Column", typeof(Column).Assembly);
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

        internal static string AggregationCategoryText
        {
            get
            {
                return ResourceManager.GetString("AggregationCategoryText", resourceCulture);
            }
        }

        internal static string ControlDisplayName
        {
            get
            {
                return ResourceManager.GetString("ControlDisplayName", resourceCulture);
            }
        }

        internal static string DoAverageLabelText
        {
            get
            {
                return ResourceManager.GetString("DoAverageLabelText", resourceCulture);
            }
        }

        internal static string DoCountLabelText
        {
            get
            {
                return ResourceManager.GetString("DoCountLabelText", resourceCulture);
            }
        }

        internal static string DoMaximumLabelText
        {
            get
            {
                return ResourceManager.GetString("DoMaximumLabelText", resourceCulture);
            }
        }

        internal static string DoMinimumLabelText
        {
            get
            {
                return ResourceManager.GetString("DoMinimumLabelText", resourceCulture);
            }
        }

        internal static string DoSummaryLabelText
        {
            get
            {
                return ResourceManager.GetString("DoSummaryLabelText", resourceCulture);
            }
        }

        internal static string ImageClassLabelText
        {
            get
            {
                return ResourceManager.GetString("ImageClassLabelText", resourceCulture);
            }
        }
    }
}
