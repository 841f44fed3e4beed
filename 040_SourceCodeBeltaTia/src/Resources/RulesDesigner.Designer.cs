using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Resources
{
    [GeneratedCode("Microsoft.VisualStudio.Web.Application.StronglyTypedResourceProxyBuilder", "14.0.0.0")]
    [DebuggerNonUserCode]
    internal class RulesDesigner
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal RulesDesigner()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Resources.RulesDesigner", Assembly.Load("App_GlobalResources"));
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string general_RuleDeisgner_And => ResourceManager.GetString("general_RuleDeisgner_And", resourceCulture);
        internal static string general_RuleDeisgner_Else => ResourceManager.GetString("general_RuleDeisgner_Else", resourceCulture);
        internal static string general_RuleDeisgner_If => ResourceManager.GetString("general_RuleDeisgner_If", resourceCulture);
        internal static string general_RuleDeisgner_Or => ResourceManager.GetString("general_RuleDeisgner_Or", resourceCulture);
        internal static string general_RuleDeisgner_Then => ResourceManager.GetString("general_RuleDeisgner_Then", resourceCulture);
        internal static string ruleDesigner_DefaultEmptyRule_DescRow1 => ResourceManager.GetString("ruleDesigner_DefaultEmptyRule_DescRow1", resourceCulture);
        internal static string ruleDesigner_DefaultEmptyRule_DescRow2 => ResourceManager.GetString("ruleDesigner_DefaultEmptyRule_DescRow2", resourceCulture);
        internal static string ruleDesigner_DefaultEmptyRule_Title => ResourceManager.GetString("ruleDesigner_DefaultEmptyRule_Title", resourceCulture);
        internal static string ruleDesigner_DefaultInvalidRule_DescRow1 => ResourceManager.GetString("ruleDesigner_DefaultInvalidRule_DescRow1", resourceCulture);
        internal static string ruleDesigner_Merge_ChoosePath => ResourceManager.GetString("ruleDesigner_Merge_ChoosePath", resourceCulture);
        internal static string ruleDesigner_ThisResponse_ChooseAction => ResourceManager.GetString("ruleDesigner_ThisResponse_ChooseAction", resourceCulture);
        internal static string ruleDesigner_ThisResponse_EmptyAction => ResourceManager.GetString("ruleDesigner_ThisResponse_EmptyAction", resourceCulture);
        internal static string ruleDesigner_ThisResponse_Select => ResourceManager.GetString("ruleDesigner_ThisResponse_Select", resourceCulture);
        internal static string rulesDesigner_Heading => ResourceManager.GetString("rulesDesigner_Heading", resourceCulture);
    }
}
