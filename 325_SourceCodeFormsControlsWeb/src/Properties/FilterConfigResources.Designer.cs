namespace SourceCode.Forms.Controls.Web.Properties
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class FilterConfigResources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal FilterConfigResources()
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("SourceCode.Forms.Controls.Web.Properties.FilterConfigResources", typeof(FilterConfigResources).Assembly);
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
        
        internal static string Add {
            get {
                return ResourceManager.GetString("Add", resourceCulture);
            }
        }
        
        internal static string AddFilter {
            get {
                return ResourceManager.GetString("AddFilter", resourceCulture);
            }
        }
        
        internal static string AddFilterDetail {
            get {
                return ResourceManager.GetString("AddFilterDetail", resourceCulture);
            }
        }
        
        internal static string AddFilterName {
            get {
                return ResourceManager.GetString("AddFilterName", resourceCulture);
            }
        }
        
        internal static string AddNewFilter {
            get {
                return ResourceManager.GetString("AddNewFilter", resourceCulture);
            }
        }
        
        internal static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        internal static string Configure {
            get {
                return ResourceManager.GetString("Configure", resourceCulture);
            }
        }
        
        internal static string ConfigureDesc {
            get {
                return ResourceManager.GetString("ConfigureDesc", resourceCulture);
            }
        }
        
        internal static string ConfigureFilter {
            get {
                return ResourceManager.GetString("ConfigureFilter", resourceCulture);
            }
        }
        
        internal static string Confirmation {
            get {
                return ResourceManager.GetString("Confirmation", resourceCulture);
            }
        }
        
        internal static string Default {
            get {
                return ResourceManager.GetString("Default", resourceCulture);
            }
        }
        
        internal static string DefaultFilterName {
            get {
                return ResourceManager.GetString("DefaultFilterName", resourceCulture);
            }
        }
        
        internal static string DefaultHead {
            get {
                return ResourceManager.GetString("DefaultHead", resourceCulture);
            }
        }
        
        internal static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        
        internal static string EditFilter {
            get {
                return ResourceManager.GetString("EditFilter", resourceCulture);
            }
        }
        
        internal static string EditFilterDetail {
            get {
                return ResourceManager.GetString("EditFilterDetail", resourceCulture);
            }
        }
        
        internal static string EditFilterName {
            get {
                return ResourceManager.GetString("EditFilterName", resourceCulture);
            }
        }
        
        internal static string EditNewFilter {
            get {
                return ResourceManager.GetString("EditNewFilter", resourceCulture);
            }
        }
        
        internal static string FieldHead {
            get {
                return ResourceManager.GetString("FieldHead", resourceCulture);
            }
        }
        
        internal static string FieldName {
            get {
                return ResourceManager.GetString("FieldName", resourceCulture);
            }
        }
        
        internal static string FilterDetailDelete {
            get {
                return ResourceManager.GetString("FilterDetailDelete", resourceCulture);
            }
        }
        
        internal static string FilterName {
            get {
                return ResourceManager.GetString("FilterName", resourceCulture);
            }
        }
        
        internal static string FilterNameHead {
            get {
                return ResourceManager.GetString("FilterNameHead", resourceCulture);
            }
        }
        
        internal static string FilterNameValidation {
            get {
                return ResourceManager.GetString("FilterNameValidation", resourceCulture);
            }
        }
        
        internal static string FilterValueValidation {
            get {
                return ResourceManager.GetString("FilterValueValidation", resourceCulture);
            }
        }
        
        internal static string LogicalHead {
            get {
                return ResourceManager.GetString("LogicalHead", resourceCulture);
            }
        }
        
        internal static string NewFilterDelete {
            get {
                return ResourceManager.GetString("NewFilterDelete", resourceCulture);
            }
        }
        
        internal static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        internal static string OperatorHead {
            get {
                return ResourceManager.GetString("OperatorHead", resourceCulture);
            }
        }
        
        internal static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        
        internal static string RemoveFilter {
            get {
                return ResourceManager.GetString("RemoveFilter", resourceCulture);
            }
        }
        
        internal static string RemoveFilterName {
            get {
                return ResourceManager.GetString("RemoveFilterName", resourceCulture);
            }
        }
        
        internal static string SwitchToAdvancedFilter {
            get {
                return ResourceManager.GetString("SwitchToAdvancedFilter", resourceCulture);
            }
        }
        
        internal static string SwitchToAdvancedFilterDesc {
            get {
                return ResourceManager.GetString("SwitchToAdvancedFilterDesc", resourceCulture);
            }
        }
        
        internal static string SwitchToSimpleFilter {
            get {
                return ResourceManager.GetString("SwitchToSimpleFilter", resourceCulture);
            }
        }
        
        internal static string SwitchToSimpleFilterDesc {
            get {
                return ResourceManager.GetString("SwitchToSimpleFilterDesc", resourceCulture);
            }
        }
        
        internal static string Value {
            get {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }
        
        internal static string ValueHead {
            get {
                return ResourceManager.GetString("ValueHead", resourceCulture);
            }
        }
        
        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
    }
}
