namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Properties.Resources" +
                            "", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executing Method {0}..
        /// </summary>
        internal static string DebugLoggingMethodExecuteMessage {
            get {
                return ResourceManager.GetString("DebugLoggingMethodExecuteMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Can not specify both StartDate and EndDate..
        /// </summary>
        internal static string ErrorBothDates {
            get {
                return ResourceManager.GetString("ErrorBothDates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not convert CALRELIO type {0} to .Net type..
        /// </summary>
        internal static string ErrorCouldNotConvertK2TypeToDotNetType {
            get {
                return ResourceManager.GetString("ErrorCouldNotConvertK2TypeToDotNetType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not create a service object of type {0}..
        /// </summary>
        internal static string ErrorCouldNotCreateServiceObjectOfType {
            get {
                return ResourceManager.GetString("ErrorCouldNotCreateServiceObjectOfType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not get file from {0}. Did not return a row therefore cannot determine size of file..
        /// </summary>
        internal static string ErrorCouldNotDownloadFileGetInfoMoreThanOneRow {
            get {
                return ResourceManager.GetString("ErrorCouldNotDownloadFileGetInfoMoreThanOneRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not resolve a .Net method for CloudStorage service object {0} and method {1} for execute..
        /// </summary>
        internal static string ErrorCouldNotResolveDotNetMethodForExecute {
            get {
                return ResourceManager.GetString("ErrorCouldNotResolveDotNetMethodForExecute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not resolve .Net type for CloudStorage service object {0}. First attempted to get Type from specific resolved .Net methods (i.e. DescribeMethodListCustomers) was unsuccessful. Also tried to get Type by finding assembly & classes containing methods marked with designated System.Attributes.ServiceObjectMethodAttribute (e.g. [ServiceObjectMethodAttribute(&quot;CustomerService.svc&quot;, &quot;GetCustomers&quot;)]) was unsuccessful..
        /// </summary>
        internal static string ErrorCouldNotResolveDotNetTypeForServiceObject {
            get {
                return ResourceManager.GetString("ErrorCouldNotResolveDotNetTypeForServiceObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Element ID must be provided..
        /// </summary>
        internal static string ErrorElementIdNotFound {
            get {
                return ResourceManager.GetString("ErrorElementIdNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not get file name..
        /// </summary>
        internal static string ErrorInvalidFileName {
            get {
                return ResourceManager.GetString("ErrorInvalidFileName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error parsing Json Tags.  {0}..
        /// </summary>
        internal static string ErrorInvalidJsonTags {
            get {
                return ResourceManager.GetString("ErrorInvalidJsonTags", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Action property value is required..
        /// </summary>
        internal static string ErrorMessageMapperActionRequired {
            get {
                return ResourceManager.GetString("ErrorMessageMapperActionRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is not a valid property on CloudStorage Type {1}..
        /// </summary>
        internal static string ErrorMethodInputPropertyDoesNotExistOnServiceObject {
            get {
                return ResourceManager.GetString("ErrorMethodInputPropertyDoesNotExistOnServiceObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The CloudStorage endpoint is misconfigured.  Kindly check the CloudStorage configuration section to ensure that all the necessary properties under the following groups have been set: &lt;general&gt; and &lt;defaults&gt; and that the Authentication Tokens on the endpoint are valid..
        /// </summary>
        internal static string ErrorMisconfiguredBroker {
            get {
                return ResourceManager.GetString("ErrorMisconfiguredBroker", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OAuth Token is required..
        /// </summary>
        internal static string ErrorOAuthTokenIsRequired {
            get {
                return ResourceManager.GetString("ErrorOAuthTokenIsRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not execute. Required dependencies not satisfied.  Try restarting the Smartbox service/App Pool..
        /// </summary>
        internal static string ErrorRequiredDependenciesNotSet {
            get {
                return ResourceManager.GetString("ErrorRequiredDependenciesNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is a required value..
        /// </summary>
        internal static string ErrorRequiredProperty {
            get {
                return ResourceManager.GetString("ErrorRequiredProperty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Broker was not found in the CloudStorage configuration section..
        /// </summary>
        internal static string ErrorYouAreNotConfigured {
            get {
                return ResourceManager.GetString("ErrorYouAreNotConfigured", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CloudStorage Service Broker for CloudStorage..
        /// </summary>
        internal static string LoggingMessageSource {
            get {
                return ResourceManager.GetString("LoggingMessageSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copy.
        /// </summary>
        internal static string MethodDisplayNameCopy {
            get {
                return ResourceManager.GetString("MethodDisplayNameCopy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create.
        /// </summary>
        internal static string MethodDisplayNameCreate {
            get {
                return ResourceManager.GetString("MethodDisplayNameCreate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete.
        /// </summary>
        internal static string MethodDisplayNameDelete {
            get {
                return ResourceManager.GetString("MethodDisplayNameDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download.
        /// </summary>
        internal static string MethodDisplayNameDownload {
            get {
                return ResourceManager.GetString("MethodDisplayNameDownload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Get Metadata.
        /// </summary>
        internal static string MethodDisplayNameGetInfo {
            get {
                return ResourceManager.GetString("MethodDisplayNameGetInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Get Quota.
        /// </summary>
        internal static string MethodDisplayNameGetQuota {
            get {
                return ResourceManager.GetString("MethodDisplayNameGetQuota", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to List Contents.
        /// </summary>
        internal static string MethodDisplayNameListContents {
            get {
                return ResourceManager.GetString("MethodDisplayNameListContents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Move.
        /// </summary>
        internal static string MethodDisplayNameMove {
            get {
                return ResourceManager.GetString("MethodDisplayNameMove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Search.
        /// </summary>
        internal static string MethodDisplayNameSearch {
            get {
                return ResourceManager.GetString("MethodDisplayNameSearch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update Tags.
        /// </summary>
        internal static string MethodDisplayNameUpdateTags {
            get {
                return ResourceManager.GetString("MethodDisplayNameUpdateTags", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload.
        /// </summary>
        internal static string MethodDisplayNameUpload {
            get {
                return ResourceManager.GetString("MethodDisplayNameUpload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Destination Path.
        /// </summary>
        internal static string PropertyDisplayNameDestinationPath {
            get {
                return ResourceManager.GetString("PropertyDisplayNameDestinationPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to EndDate.
        /// </summary>
        internal static string PropertyDisplayNameEndDate {
            get {
                return ResourceManager.GetString("PropertyDisplayNameEndDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File Name.
        /// </summary>
        internal static string PropertyDisplayNameFileName {
            get {
                return ResourceManager.GetString("PropertyDisplayNameFileName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Fetch Tags.
        /// </summary>
        internal static string PropertyDisplayNameIncludeData {
            get {
                return ResourceManager.GetString("PropertyDisplayNameIncludeData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keywords.
        /// </summary>
        internal static string PropertyDisplayNameKeywords {
            get {
                return ResourceManager.GetString("PropertyDisplayNameKeywords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ModifiedDate.
        /// </summary>
        internal static string PropertyDisplayNameModifiedDate {
            get {
                return ResourceManager.GetString("PropertyDisplayNameModifiedDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parent Folder Id.
        /// </summary>
        internal static string PropertyDisplayNameParentFolderId {
            get {
                return ResourceManager.GetString("PropertyDisplayNameParentFolderId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source Path.
        /// </summary>
        internal static string PropertyDisplayNameSourcePath {
            get {
                return ResourceManager.GetString("PropertyDisplayNameSourcePath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to StartDate.
        /// </summary>
        internal static string PropertyDisplayNameStartDate {
            get {
                return ResourceManager.GetString("PropertyDisplayNameStartDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ElementType.
        /// </summary>
        internal static string ServiceConfigurationKeyElementType {
            get {
                return ResourceManager.GetString("ServiceConfigurationKeyElementType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Defines after how many milliseconds should the execution of a method be logged.  Default is 10000..
        /// </summary>
        internal static string ServiceConfigurationKeyLogMethodAfterDuration {
            get {
                return ResourceManager.GetString("ServiceConfigurationKeyLogMethodAfterDuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CloudStorage Service Object Service Description..
        /// </summary>
        internal static string ServiceInstanceDescription {
            get {
                return ResourceManager.GetString("ServiceInstanceDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CloudStorage Service Instance for CloudStorage..
        /// </summary>
        internal static string ServiceInstanceDisplayName {
            get {
                return ResourceManager.GetString("ServiceInstanceDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CloudStorage..
        /// </summary>
        internal static string ServiceInstanceName {
            get {
                return ResourceManager.GetString("ServiceInstanceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File.
        /// </summary>
        internal static string ServiceObjectDisplayNameFile {
            get {
                return ResourceManager.GetString("ServiceObjectDisplayNameFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Folder.
        /// </summary>
        internal static string ServiceObjectDisplayNameFolder {
            get {
                return ResourceManager.GetString("ServiceObjectDisplayNameFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service.
        /// </summary>
        internal static string ServiceObjectDisplayNameService {
            get {
                return ResourceManager.GetString("ServiceObjectDisplayNameService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File.
        /// </summary>
        internal static string ServiceObjectNameFile {
            get {
                return ResourceManager.GetString("ServiceObjectNameFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Folder.
        /// </summary>
        internal static string ServiceObjectNameFolder {
            get {
                return ResourceManager.GetString("ServiceObjectNameFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service.
        /// </summary>
        internal static string ServiceObjectNameService {
            get {
                return ResourceManager.GetString("ServiceObjectNameService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not remove configuration cache could for key {0}.  Configuration changes (if any) on the &lt;cloudstorage&gt; configuration section could not be applied..
        /// </summary>
        internal static string WarningCouldNotRemoveBrokerConfigurationCacheKey {
            get {
                return ResourceManager.GetString("WarningCouldNotRemoveBrokerConfigurationCacheKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not get a configuration value for {0}.  Loaded value from file. Kindly check that the portal database is accessible and DB credentials are correct..
        /// </summary>
        internal static string WarningDbReturnedEmptyValueForConfigurationToken {
            get {
                return ResourceManager.GetString("WarningDbReturnedEmptyValueForConfigurationToken", resourceCulture);
            }
        }
    }
}
