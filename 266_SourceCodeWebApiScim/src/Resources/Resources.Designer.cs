namespace SourceCode.Web.Api.Scim.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Logging {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Logging() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Web.Api.Scim.Resources.Logging", typeof(Logging).Assembly);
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

        internal static string AnonymousLogon {
            get {
                return ResourceManager.GetString("AnonymousLogon", resourceCulture);
            }
        }
                
        internal static string MissingRequestBody {
            get {
                return ResourceManager.GetString("MissingRequestBody", resourceCulture);
            }
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Swagger {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Swagger() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Web.Api.Scim.Resources.Swagger", typeof(Swagger).Assembly);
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

        internal static string MicrosoftFlow_DataFieldNameFormat {
            get {
                return ResourceManager.GetString("MicrosoftFlow_DataFieldNameFormat", resourceCulture);
            }
        }
                
        internal static string MicrosoftFlow_ItemReferenceNameFormat {
            get {
                return ResourceManager.GetString("MicrosoftFlow_ItemReferenceNameFormat", resourceCulture);
            }
        }
                
        internal static string ModelExampleErrorMessage {
            get {
                return ResourceManager.GetString("ModelExampleErrorMessage", resourceCulture);
            }
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class HttpResponses {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal HttpResponses() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Web.Api.Scim.Resources.HttpResponses", typeof(HttpResponses).Assembly);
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
                
        internal static string ApiVersionNotFound {
            get {
                return ResourceManager.GetString("ApiVersionNotFound", resourceCulture);
            }
        }
                
        internal static string ConnectionFailedException {
            get {
                return ResourceManager.GetString("ConnectionFailedException", resourceCulture);
            }
        }
                
        internal static string ConversionFailed {
            get {
                return ResourceManager.GetString("ConversionFailed", resourceCulture);
            }
        }
                
        internal static string DataFieldsSchemaMismatch {
            get {
                return ResourceManager.GetString("DataFieldsSchemaMismatch", resourceCulture);
            }
        }
                
        internal static string GenericFailureException {
            get {
                return ResourceManager.GetString("GenericFailureException", resourceCulture);
            }
        }
                
        internal static string InputNullOrEmpty {
            get {
                return ResourceManager.GetString("InputNullOrEmpty", resourceCulture);
            }
        }
                
        internal static string InvalidAuthConfiguration {
            get {
                return ResourceManager.GetString("InvalidAuthConfiguration", resourceCulture);
            }
        }
                
        internal static string ItemReferenceNoXmlFields {
            get {
                return ResourceManager.GetString("ItemReferenceNoXmlFields", resourceCulture);
            }
        }
                
        internal static string ItemReferencesUnableToProcessItemReference {
            get {
                return ResourceManager.GetString("ItemReferencesUnableToProcessItemReference", resourceCulture);
            }
        }
                
        internal static string ItemReferencesUnableToProcessXmlField {
            get {
                return ResourceManager.GetString("ItemReferencesUnableToProcessXmlField", resourceCulture);
            }
        }
                
        internal static string ModelStateFieldRequired {
            get {
                return ResourceManager.GetString("ModelStateFieldRequired", resourceCulture);
            }
        }
                
        internal static string NoConversionSpecs {
            get {
                return ResourceManager.GetString("NoConversionSpecs", resourceCulture);
            }
        }
                
        internal static string NoDataFields {
            get {
                return ResourceManager.GetString("NoDataFields", resourceCulture);
            }
        }
        
        internal static string OperationMethodNotFound {
            get {
                return ResourceManager.GetString("OperationMethodNotFound", resourceCulture);
            }
        }
                
        internal static string RouteParameterNotFoundException {
            get {
                return ResourceManager.GetString("RouteParameterNotFoundException", resourceCulture);
            }
        }
                
        internal static string ScimRefreshCompleted {
            get {
                return ResourceManager.GetString("ScimRefreshCompleted", resourceCulture);
            }
        }
                
        internal static string ScimRefreshException {
            get {
                return ResourceManager.GetString("ScimRefreshException", resourceCulture);
            }
        }
                
        internal static string ScimServiceDisabledException {
            get {
                return ResourceManager.GetString("ScimServiceDisabledException", resourceCulture);
            }
        }
                
        internal static string SerialNumberParameterFormatException {
            get {
                return ResourceManager.GetString("SerialNumberParameterFormatException", resourceCulture);
            }
        }
                
        internal static string ServerEventNotFound {
            get {
                return ResourceManager.GetString("ServerEventNotFound", resourceCulture);
            }
        }
                
        internal static string SleepTaskDurationParameterNotFoundException {
            get {
                return ResourceManager.GetString("SleepTaskDurationParameterNotFoundException", resourceCulture);
            }
        }
                
        internal static string SleepTaskMultipleDurationParametersException {
            get {
                return ResourceManager.GetString("SleepTaskMultipleDurationParametersException", resourceCulture);
            }
        }
                
        internal static string TaskActionInvalidValue {
            get {
                return ResourceManager.GetString("TaskActionInvalidValue", resourceCulture);
            }
        }
                
        internal static string TaskActionNotSupported {
            get {
                return ResourceManager.GetString("TaskActionNotSupported", resourceCulture);
            }
        }
                
        internal static string TaskAlreadyAssigned {
            get {
                return ResourceManager.GetString("TaskAlreadyAssigned", resourceCulture);
            }
        }
                
        internal static string TaskAlreadyAwake {
            get {
                return ResourceManager.GetString("TaskAlreadyAwake", resourceCulture);
            }
        }
                
        internal static string TaskAssignException {
            get {
                return ResourceManager.GetString("TaskAssignException", resourceCulture);
            }
        }
                
        internal static string TaskAttachmentFailure {
            get {
                return ResourceManager.GetString("TaskAttachmentFailure", resourceCulture);
            }
        }
                
        internal static string TaskCannotActionAsleep {
            get {
                return ResourceManager.GetString("TaskCannotActionAsleep", resourceCulture);
            }
        }
                
        internal static string TaskCannotBeAwoken {
            get {
                return ResourceManager.GetString("TaskCannotBeAwoken", resourceCulture);
            }
        }
                
        internal static string TaskMissingFqn {
            get {
                return ResourceManager.GetString("TaskMissingFqn", resourceCulture);
            }
        }
                
        internal static string TaskMissingSerialNumber {
            get {
                return ResourceManager.GetString("TaskMissingSerialNumber", resourceCulture);
            }
        }
                
        internal static string TaskNoActionToPerform {
            get {
                return ResourceManager.GetString("TaskNoActionToPerform", resourceCulture);
            }
        }
                
        internal static string TaskNotAllocated {
            get {
                return ResourceManager.GetString("TaskNotAllocated", resourceCulture);
            }
        }
                
        internal static string TaskNotBatchableNotAllocatedToUSer {
            get {
                return ResourceManager.GetString("TaskNotBatchableNotAllocatedToUSer", resourceCulture);
            }
        }
                
        internal static string TaskNotFound {
            get {
                return ResourceManager.GetString("TaskNotFound", resourceCulture);
            }
        }
                
        internal static string TaskRedirectFailure {
            get {
                return ResourceManager.GetString("TaskRedirectFailure", resourceCulture);
            }
        }
                
        internal static string TaskReleaseFailure {
            get {
                return ResourceManager.GetString("TaskReleaseFailure", resourceCulture);
            }
        }
                
        internal static string TaskShareFailure {
            get {
                return ResourceManager.GetString("TaskShareFailure", resourceCulture);
            }
        }
                
        internal static string TaskStateConversionException {
            get {
                return ResourceManager.GetString("TaskStateConversionException", resourceCulture);
            }
        }
                
        internal static string TaskTooManyActions {
            get {
                return ResourceManager.GetString("TaskTooManyActions", resourceCulture);
            }
        }
                
        internal static string TaskUnshareFailure {
            get {
                return ResourceManager.GetString("TaskUnshareFailure", resourceCulture);
            }
        }
                
        internal static string TypeParameterOutOfRangeException {
            get {
                return ResourceManager.GetString("TypeParameterOutOfRangeException", resourceCulture);
            }
        }
                
        internal static string UnsupportedContentTypeError {
            get {
                return ResourceManager.GetString("UnsupportedContentTypeError", resourceCulture);
            }
        }

        internal static string XmlParseException {
            get {
                return ResourceManager.GetString("XmlParseException", resourceCulture);
            }
        }
    }
}
