namespace ServiceBrokerStore.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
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
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ServiceBrokerStore.Properties.Resources", typeof(Resources).Assembly);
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

        internal static string ErrorDefaultNotTypeListOrRead
        {
            get
            {
                return ResourceManager.GetString("ErrorDefaultNotTypeListOrRead", resourceCulture);
            }
        }

        internal static string ErrorExecutionBlockNotExist
        {
            get
            {
                return ResourceManager.GetString("ErrorExecutionBlockNotExist", resourceCulture);
            }
        }

        internal static string ErrorImcompatibleMethodTypes
        {
            get
            {
                return ResourceManager.GetString("ErrorImcompatibleMethodTypes", resourceCulture);
            }
        }

        internal static string ErrorInconsitencySOSvcObject
        {
            get
            {
                return ResourceManager.GetString("ErrorInconsitencySOSvcObject", resourceCulture);
            }
        }

        internal static string ErrorMappedMethodNotFound
        {
            get
            {
                return ResourceManager.GetString("ErrorMappedMethodNotFound", resourceCulture);
            }
        }

        internal static string ErrorMappedParameterNotFound
        {
            get
            {
                return ResourceManager.GetString("ErrorMappedParameterNotFound", resourceCulture);
            }
        }

        internal static string ErrorMappedPropertyNotFound
        {
            get
            {
                return ResourceManager.GetString("ErrorMappedPropertyNotFound", resourceCulture);
            }
        }

        internal static string ErrorMappedServiceInstanceNotFound
        {
            get
            {
                return ResourceManager.GetString("ErrorMappedServiceInstanceNotFound", resourceCulture);
            }
        }

        internal static string ErrorMappedServiceObjectNotFound
        {
            get
            {
                return ResourceManager.GetString("ErrorMappedServiceObjectNotFound", resourceCulture);
            }
        }

        internal static string ErrorNotImplemented
        {
            get
            {
                return ResourceManager.GetString("ErrorNotImplemented", resourceCulture);
            }
        }

        internal static string ErrorRequiredEmpty
        {
            get
            {
                return ResourceManager.GetString("ErrorRequiredEmpty", resourceCulture);
            }
        }

        internal static string ErrorServiceInstanceGUIDDoesNotExist
        {
            get
            {
                return ResourceManager.GetString("ErrorServiceInstanceGUIDDoesNotExist", resourceCulture);
            }
        }

        internal static string ErrorServiceInstanceNameNotFound
        {
            get
            {
                return ResourceManager.GetString("ErrorServiceInstanceNameNotFound", resourceCulture);
            }
        }

        internal static string ErrorServiceObjectNotFound
        {
            get
            {
                return ResourceManager.GetString("ErrorServiceObjectNotFound", resourceCulture);
            }
        }

        internal static string ErrorSettingFolders
        {
            get
            {
                return ResourceManager.GetString("ErrorSettingFolders", resourceCulture);
            }
        }

        internal static string ErrorSettingObjects
        {
            get
            {
                return ResourceManager.GetString("ErrorSettingObjects", resourceCulture);
            }
        }

        internal static string ErrorSmartMethodDefinitionNotInContext
        {
            get
            {
                return ResourceManager.GetString("ErrorSmartMethodDefinitionNotInContext", resourceCulture);
            }
        }

        internal static string ErrorSmartObjectGUIDDoesNotExist
        {
            get
            {
                return ResourceManager.GetString("ErrorSmartObjectGUIDDoesNotExist", resourceCulture);
            }
        }

        internal static string ErrorSmartObjectNameDoesNotExist
        {
            get
            {
                return ResourceManager.GetString("ErrorSmartObjectNameDoesNotExist", resourceCulture);
            }
        }

        internal static string ErrorSvcMethodNotInExecBlock
        {
            get
            {
                return ResourceManager.GetString("ErrorSvcMethodNotInExecBlock", resourceCulture);
            }
        }

        internal static string LoggingStoreCacheDurationSeconds
        {
            get
            {
                return ResourceManager.GetString("LoggingStoreCacheDurationSeconds", resourceCulture);
            }
        }

        internal static string LoggingStoreSubscribeToEventServiceEvent
        {
            get
            {
                return ResourceManager.GetString("LoggingStoreSubscribeToEventServiceEvent", resourceCulture);
            }
        }

        internal static string LoggingStoreUnsubscribeFromEventServiceEvent
        {
            get
            {
                return ResourceManager.GetString("LoggingStoreUnsubscribeFromEventServiceEvent", resourceCulture);
            }
        }
    }
}
