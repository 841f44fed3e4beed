namespace SourceCode.Security.Identity.WebServices.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Security.Identity.WebServices.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string Access_Denied_Error {
            get {
                return ResourceManager.GetString("Access_Denied_Error", resourceCulture);
            }
        }

        internal static string Authorize_OAuth_AuthCodeEmpty_Error {
            get {
                return ResourceManager.GetString("Authorize_OAuth_AuthCodeEmpty_Error", resourceCulture);
            }
        }

        internal static string Authorize_OAuth_General_Error {
            get {
                return ResourceManager.GetString("Authorize_OAuth_General_Error", resourceCulture);
            }
        }

        internal static string Authorize_OAuth_MissingStateParameter_Error {
            get {
                return ResourceManager.GetString("Authorize_OAuth_MissingStateParameter_Error", resourceCulture);
            }
        }

        internal static string Common_BadRequest_Error {
            get {
                return ResourceManager.GetString("Common_BadRequest_Error", resourceCulture);
            }
        }

        internal static string Common_InvalidClientID_Error {
            get {
                return ResourceManager.GetString("Common_InvalidClientID_Error", resourceCulture);
            }
        }

        internal static string Common_InvalidRealmID_Error {
            get {
                return ResourceManager.GetString("Common_InvalidRealmID_Error", resourceCulture);
            }
        }

        internal static string Common_OAuthResource_NotFound_Error {
            get {
                return ResourceManager.GetString("Common_OAuthResource_NotFound_Error", resourceCulture);
            }
        }

        internal static string Common_OAuthResource_ValuesNotFound_Error {
            get {
                return ResourceManager.GetString("Common_OAuthResource_ValuesNotFound_Error", resourceCulture);
            }
        }

        internal static string Common_OAuth_SessionExpired_Error {
            get {
                return ResourceManager.GetString("Common_OAuth_SessionExpired_Error", resourceCulture);
            }
        }

        internal static string Common_OAuth_SessionStateNotFound_Error {
            get {
                return ResourceManager.GetString("Common_OAuth_SessionStateNotFound_Error", resourceCulture);
            }
        }

        internal static string Common_ParameterMissing_Error {
            get {
                return ResourceManager.GetString("Common_ParameterMissing_Error", resourceCulture);
            }
        }

        internal static string Common_UnauthorizedAccess_Error {
            get {
                return ResourceManager.GetString("Common_UnauthorizedAccess_Error", resourceCulture);
            }
        }

        internal static string Common_UserNotAdmin_Error {
            get {
                return ResourceManager.GetString("Common_UserNotAdmin_Error", resourceCulture);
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

        internal static string Error_Description {
            get {
                return ResourceManager.GetString("Error_Description", resourceCulture);
            }
        }

        internal static string InitiatingUserAndCompletingUserAndOriginatorUserRequired {
            get {
                return ResourceManager.GetString("InitiatingUserAndCompletingUserAndOriginatorUserRequired", resourceCulture);
            }
        }

        internal static string Invalid_Request_Error {
            get {
                return ResourceManager.GetString("Invalid_Request_Error", resourceCulture);
            }
        }

        internal static string Invalid_Resource_Error {
            get {
                return ResourceManager.GetString("Invalid_Resource_Error", resourceCulture);
            }
        }

        internal static string Invalid_Scope_Error {
            get {
                return ResourceManager.GetString("Invalid_Scope_Error", resourceCulture);
            }
        }

        internal static string Invalid_Session_State_Id {
            get {
                return ResourceManager.GetString("Invalid_Session_State_Id", resourceCulture);
            }
        }

        internal static string Server_Error_Error {
            get {
                return ResourceManager.GetString("Server_Error_Error", resourceCulture);
            }
        }

        internal static string Temporarily_Unavailable_Error {
            get {
                return ResourceManager.GetString("Temporarily_Unavailable_Error", resourceCulture);
            }
        }

        internal static string Token_Invalid {
            get {
                return ResourceManager.GetString("Token_Invalid", resourceCulture);
            }
        }

        internal static string Token_OAuth_General_Error {
            get {
                return ResourceManager.GetString("Token_OAuth_General_Error", resourceCulture);
            }
        }

        internal static string Unauthorized_Client_Error {
            get {
                return ResourceManager.GetString("Unauthorized_Client_Error", resourceCulture);
            }
        }

        internal static string Unknown_Error_Error {
            get {
                return ResourceManager.GetString("Unknown_Error_Error", resourceCulture);
            }
        }

        internal static string Unsupported_Response_Type_Error {
            get {
                return ResourceManager.GetString("Unsupported_Response_Type_Error", resourceCulture);
            }
        }
    }
}
