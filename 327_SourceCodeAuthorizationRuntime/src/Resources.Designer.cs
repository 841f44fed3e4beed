namespace SourceCode.Authorization.Runtime
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("SourceCode.Authorization.Runtime.Resources", typeof(Resources).Assembly);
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
        
        internal static string ArchiveXLoadMethodNotFound
        {
            get
            {
                return ResourceManager.GetString("ArchiveXLoadMethodNotFound", resourceCulture);
            }
        }
        
        internal static string ArchiveXSaveMethodNotFound
        {
            get
            {
                return ResourceManager.GetString("ArchiveXSaveMethodNotFound", resourceCulture);
            }
        }
        
        internal static string AuthorizationServiceNotHosted
        {
            get
            {
                return ResourceManager.GetString("AuthorizationServiceNotHosted", resourceCulture);
            }
        }
        
        internal static string DBError_ActionNameAndClassIDNotSpecified
        {
            get
            {
                return ResourceManager.GetString("DBError_ActionNameAndClassIDNotSpecified", resourceCulture);
            }
        }
        
        internal static string DBError_ActionNameNotSpecified
        {
            get
            {
                return ResourceManager.GetString("DBError_ActionNameNotSpecified", resourceCulture);
            }
        }
        
        internal static string DBError_ClassNameAndIDNotSpecified
        {
            get
            {
                return ResourceManager.GetString("DBError_ClassNameAndIDNotSpecified", resourceCulture);
            }
        }
        
        internal static string DBError_IdentityIDNotSpecified
        {
            get
            {
                return ResourceManager.GetString("DBError_IdentityIDNotSpecified", resourceCulture);
            }
        }
        
        internal static string DBError_IdentityNameAndIDNotSpecified
        {
            get
            {
                return ResourceManager.GetString("DBError_IdentityNameAndIDNotSpecified", resourceCulture);
            }
        }
        
        internal static string DBError_ObjectIDNotSpecified
        {
            get
            {
                return ResourceManager.GetString("DBError_ObjectIDNotSpecified", resourceCulture);
            }
        }
        
        internal static string DBError_ObjectNameAndClassIDNotSpecified
        {
            get
            {
                return ResourceManager.GetString("DBError_ObjectNameAndClassIDNotSpecified", resourceCulture);
            }
        }
        
        internal static string DBError_ObjectNameAndIDNotSpecified
        {
            get
            {
                return ResourceManager.GetString("DBError_ObjectNameAndIDNotSpecified", resourceCulture);
            }
        }
        
        internal static string DBError_RightsNotSpecified
        {
            get
            {
                return ResourceManager.GetString("DBError_RightsNotSpecified", resourceCulture);
            }
        }
        
        internal static string IdentityServiceNotHosted
        {
            get
            {
                return ResourceManager.GetString("IdentityServiceNotHosted", resourceCulture);
            }
        }
        
        internal static string IdentityTypeNotSupported
        {
            get
            {
                return ResourceManager.GetString("IdentityTypeNotSupported", resourceCulture);
            }
        }
    }
}
