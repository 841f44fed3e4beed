namespace SourceCode.Security.Claims.Web.Properties {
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
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Security.Claims.Web.Properties.Resources", typeof(Resources).Assembly);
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

        internal static string ErrorConfigSectionNotFound {
            get {
                return ResourceManager.GetString("ErrorConfigSectionNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorCouldNotDetermineUserPrincipalName {
            get {
                return ResourceManager.GetString("ErrorCouldNotDetermineUserPrincipalName", resourceCulture);
            }
        }
        
        internal static string ErrorFailedToApplyTokenToConnection {
            get {
                return ResourceManager.GetString("ErrorFailedToApplyTokenToConnection", resourceCulture);
            }
        }
        
        internal static string ErrorFailedToDecryptToken {
            get {
                return ResourceManager.GetString("ErrorFailedToDecryptToken", resourceCulture);
            }
        }
        
        internal static string ErrorFBALoginHandlerAssemblyFQNExample {
            get {
                return ResourceManager.GetString("ErrorFBALoginHandlerAssemblyFQNExample", resourceCulture);
            }
        }
        
        internal static string ErrorFBALoginHandlerAssemblyFQNMissing {
            get {
                return ResourceManager.GetString("ErrorFBALoginHandlerAssemblyFQNMissing", resourceCulture);
            }
        }
        
        internal static string ErrorHTTPContextUnableToFindWindowsIdentity {
            get {
                return ResourceManager.GetString("ErrorHTTPContextUnableToFindWindowsIdentity", resourceCulture);
            }
        }
        
        internal static string ErrorIdentityProviderClaimNotFound {
            get {
                return ResourceManager.GetString("ErrorIdentityProviderClaimNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorIdentityProviderClaimNullReference {
            get {
                return ResourceManager.GetString("ErrorIdentityProviderClaimNullReference", resourceCulture);
            }
        }
        
        internal static string ErrorInvalidRedirectUrl {
            get {
                return ResourceManager.GetString("ErrorInvalidRedirectUrl", resourceCulture);
            }
        }
        
        internal static string ErrorInvalidSamlTokenType {
            get {
                return ResourceManager.GetString("ErrorInvalidSamlTokenType", resourceCulture);
            }
        }
        
        internal static string ErrorMaxConnectionPoolSizeReached {
            get {
                return ResourceManager.GetString("ErrorMaxConnectionPoolSizeReached", resourceCulture);
            }
        }
        
        internal static string ErrorNoIssuersFoundForLogin {
            get {
                return ResourceManager.GetString("ErrorNoIssuersFoundForLogin", resourceCulture);
            }
        }
        
        internal static string ErrorNoTrustSpecified {
            get {
                return ResourceManager.GetString("ErrorNoTrustSpecified", resourceCulture);
            }
        }
        
        internal static string ErrorQueryStringParametersInvalid {
            get {
                return ResourceManager.GetString("ErrorQueryStringParametersInvalid", resourceCulture);
            }
        }
        
        internal static string ErrorRealmConfigNullReference {
            get {
                return ResourceManager.GetString("ErrorRealmConfigNullReference", resourceCulture);
            }
        }
        
        internal static string ErrorRealmNotConfigured {
            get {
                return ResourceManager.GetString("ErrorRealmNotConfigured", resourceCulture);
            }
        }
        
        internal static string ErrorRealmNotFound {
            get {
                return ResourceManager.GetString("ErrorRealmNotFound", resourceCulture);
            }
        }
        
        internal static string MultiAuth {
            get {
                return ResourceManager.GetString("MultiAuth", resourceCulture);
            }
        }
        
        internal static string MultiAuth_aspx {
            get {
                return ResourceManager.GetString("MultiAuth_aspx", resourceCulture);
            }
        }
        
        internal static string MultiAuthJS {
            get {
                return ResourceManager.GetString("MultiAuthJS", resourceCulture);
            }
        }
        
        internal static string MultiAuthStyles {
            get {
                return ResourceManager.GetString("MultiAuthStyles", resourceCulture);
            }
        }
        
        internal static string ErrorSamlTokenExpired {
            get {
                return ResourceManager.GetString("ErrorSamlTokenExpired", resourceCulture);
            }
        }
    }
}
