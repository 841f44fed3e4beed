namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.SmartObjects.Services.ExchangeManagementService.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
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

        internal static string errorAuthenticationMode
        {
            get
            {
                return ResourceManager.GetString("errorAuthenticationMode", resourceCulture);
            }
        }

        internal static string errorAutodiscoverFailure
        {
            get
            {
                return ResourceManager.GetString("errorAutodiscoverFailure", resourceCulture);
            }
        }

        internal static string errorAutodiscoverServiceUnavailable
        {
            get
            {
                return ResourceManager.GetString("errorAutodiscoverServiceUnavailable", resourceCulture);
            }
        }

        internal static string errorDisableMailbox
        {
            get
            {
                return ResourceManager.GetString("errorDisableMailbox", resourceCulture);
            }
        }

        internal static string errorDomainControllerNotFound
        {
            get
            {
                return ResourceManager.GetString("errorDomainControllerNotFound", resourceCulture);
            }
        }

        internal static string errorDuplicateToken
        {
            get
            {
                return ResourceManager.GetString("errorDuplicateToken", resourceCulture);
            }
        }

        internal static string errorEnabledMailbox
        {
            get
            {
                return ResourceManager.GetString("errorEnabledMailbox", resourceCulture);
            }
        }

        internal static string errorExchangeServiceFailure
        {
            get
            {
                return ResourceManager.GetString("errorExchangeServiceFailure", resourceCulture);
            }
        }

        internal static string errorExecutingCommand
        {
            get
            {
                return ResourceManager.GetString("errorExecutingCommand", resourceCulture);
            }
        }

        internal static string errorInvalidCertificate
        {
            get
            {
                return ResourceManager.GetString("errorInvalidCertificate", resourceCulture);
            }
        }

        internal static string errorInvalidEmail
        {
            get
            {
                return ResourceManager.GetString("errorInvalidEmail", resourceCulture);
            }
        }

        internal static string errorInvalidEnum
        {
            get
            {
                return ResourceManager.GetString("errorInvalidEnum", resourceCulture);
            }
        }

        internal static string errorLogonUser
        {
            get
            {
                return ResourceManager.GetString("errorLogonUser", resourceCulture);
            }
        }

        internal static string errorLogonUser_1326
        {
            get
            {
                return ResourceManager.GetString("errorLogonUser_1326", resourceCulture);
            }
        }

        internal static string errorLogonUser_1327
        {
            get
            {
                return ResourceManager.GetString("errorLogonUser_1327", resourceCulture);
            }
        }

        internal static string errorLogonUser_1328
        {
            get
            {
                return ResourceManager.GetString("errorLogonUser_1328", resourceCulture);
            }
        }

        internal static string errorLogonUser_1329
        {
            get
            {
                return ResourceManager.GetString("errorLogonUser_1329", resourceCulture);
            }
        }

        internal static string errorLogonUser_1330
        {
            get
            {
                return ResourceManager.GetString("errorLogonUser_1330", resourceCulture);
            }
        }

        internal static string errorLogonUser_1331
        {
            get
            {
                return ResourceManager.GetString("errorLogonUser_1331", resourceCulture);
            }
        }

        internal static string errorLogonUser_1385
        {
            get
            {
                return ResourceManager.GetString("errorLogonUser_1385", resourceCulture);
            }
        }

        internal static string errorNoAdjustmentRule
        {
            get
            {
                return ResourceManager.GetString("errorNoAdjustmentRule", resourceCulture);
            }
        }

        internal static string errorNoExchangeImpersonationRights
        {
            get
            {
                return ResourceManager.GetString("errorNoExchangeImpersonationRights", resourceCulture);
            }
        }

        internal static string errorNotConfigured
        {
            get
            {
                return ResourceManager.GetString("errorNotConfigured", resourceCulture);
            }
        }

        internal static string errorPowerShellUnexpectedResult
        {
            get
            {
                return ResourceManager.GetString("errorPowerShellUnexpectedResult", resourceCulture);
            }
        }

        internal static string errorRunspaceNotCreated
        {
            get
            {
                return ResourceManager.GetString("errorRunspaceNotCreated", resourceCulture);
            }
        }

        internal static string errorUnexpected
        {
            get
            {
                return ResourceManager.GetString("errorUnexpected", resourceCulture);
            }
        }

        internal static string errorUnexpectedResult
        {
            get
            {
                return ResourceManager.GetString("errorUnexpectedResult", resourceCulture);
            }
        }

        internal static string errorVersionNotSupported
        {
            get
            {
                return ResourceManager.GetString("errorVersionNotSupported", resourceCulture);
            }
        }

        internal static string warningAutodiscoverUsed
        {
            get
            {
                return ResourceManager.GetString("warningAutodiscoverUsed", resourceCulture);
            }
        }
    }
}
