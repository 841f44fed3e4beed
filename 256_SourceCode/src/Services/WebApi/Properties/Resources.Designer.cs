namespace SourceCode.Services.WebApi.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Services.WebApi.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ActionNotFound {
            get {
                return ResourceManager.GetString("ActionNotFound", resourceCulture);
            }
        }

        internal static string ActionNotSupported {
            get {
                return ResourceManager.GetString("ActionNotSupported", resourceCulture);
            }
        }
        
        internal static string ArgumentOutOfRange_NoDefaultConnectionString {
            get {
                return ResourceManager.GetString("ArgumentOutOfRange_NoDefaultConnectionString", resourceCulture);
            }
        }
        
        internal static string Configuration_SSLRequiredForBasic {
            get {
                return ResourceManager.GetString("Configuration_SSLRequiredForBasic", resourceCulture);
            }
        }
        
        internal static string DataFieldNotFound {
            get {
                return ResourceManager.GetString("DataFieldNotFound", resourceCulture);
            }
        }
        
        internal static string EscapeInvalid {
            get {
                return ResourceManager.GetString("EscapeInvalid", resourceCulture);
            }
        }
        
        internal static string FailureWLIActioned {
            get {
                return ResourceManager.GetString("FailureWLIActioned", resourceCulture);
            }
        }
        
        internal static string QueryParameterNotProvided {
            get {
                return ResourceManager.GetString("QueryParameterNotProvided", resourceCulture);
            }
        }
        
        internal static string QueryParameterNotSupported {
            get {
                return ResourceManager.GetString("QueryParameterNotSupported", resourceCulture);
            }
        }
        
        internal static string QueryParameterTwice {
            get {
                return ResourceManager.GetString("QueryParameterTwice", resourceCulture);
            }
        }
        
        internal static string QueryParamterNotValid {
            get {
                return ResourceManager.GetString("QueryParamterNotValid", resourceCulture);
            }
        }
        
        internal static string SleepParamInvalid {
            get {
                return ResourceManager.GetString("SleepParamInvalid", resourceCulture);
            }
        }
        
        internal static string TypeNotSupported {
            get {
                return ResourceManager.GetString("TypeNotSupported", resourceCulture);
            }
        }
        
        internal static string UnsupportedAuthentication {
            get {
                return ResourceManager.GetString("UnsupportedAuthentication", resourceCulture);
            }
        }
        
        internal static string WliActNotBatchable {
            get {
                return ResourceManager.GetString("WliActNotBatchable", resourceCulture);
            }
        }

        internal static string WliActNotFound {
            get {
                return ResourceManager.GetString("WliActNotFound", resourceCulture);
            }
        }

        internal static string WliIncorrectState {
            get {
                return ResourceManager.GetString("WliIncorrectState", resourceCulture);
            }
        }
        
        internal static string WliNotFound {
            get {
                return ResourceManager.GetString("WliNotFound", resourceCulture);
            }
        }
        
        internal static string XmlFieldNotFound {
            get {
                return ResourceManager.GetString("XmlFieldNotFound", resourceCulture);
            }
        }
    }
}
