namespace SourceCode.SmartObjects.Services.AssureSign.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // StronglyTypedResourceBuilder class via a tool like ResGen or Visual Studio.
    // To add or remove a member, edit your .ResX file then rerun ResGen
    // with the /str option, or rebuild your VS project.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Errors {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Errors() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.SmartObjects.Services.AssureSign.Properties.Errors", typeof(Errors).Assembly);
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
        
        internal static string BooleanValueParseException {
            get {
                return ResourceManager.GetString("BooleanValueParseException", resourceCulture);
            }
        }
        
        internal static string DetailedException {
            get {
                return ResourceManager.GetString("DetailedException", resourceCulture);
            }
        }
        
        internal static string EnvelopeNotFoundException {
            get {
                return ResourceManager.GetString("EnvelopeNotFoundException", resourceCulture);
            }
        }
        
        internal static string ErrorRequiredEmpty {
            get {
                return ResourceManager.GetString("ErrorRequiredEmpty", resourceCulture);
            }
        }
        
        internal static string GenericException {
            get {
                return ResourceManager.GetString("GenericException", resourceCulture);
            }
        }
        
        internal static string InvalidAccountUrlException {
            get {
                return ResourceManager.GetString("InvalidAccountUrlException", resourceCulture);
            }
        }
        
        internal static string InvalidArrayJsonFormatException {
            get {
                return ResourceManager.GetString("InvalidArrayJsonFormatException", resourceCulture);
            }
        }
        
        internal static string InvalidCharactersExceptions {
            get {
                return ResourceManager.GetString("InvalidCharactersExceptions", resourceCulture);
            }
        }
        
        internal static string InvalidGuidException {
            get {
                return ResourceManager.GetString("InvalidGuidException", resourceCulture);
            }
        }
        
        internal static string InvalidJsonFormatException {
            get {
                return ResourceManager.GetString("InvalidJsonFormatException", resourceCulture);
            }
        }
        
        internal static string InvalidServiceConfigurationKeyValue {
            get {
                return ResourceManager.GetString("InvalidServiceConfigurationKeyValue", resourceCulture);
            }
        }
        
        internal static string InvalidWebAddressException {
            get {
                return ResourceManager.GetString("InvalidWebAddressException", resourceCulture);
            }
        }
        
        internal static string MissingCollectionKey {
            get {
                return ResourceManager.GetString("MissingCollectionKey", resourceCulture);
            }
        }
        
        internal static string MissingServiceConfigurationKeyMissingServiceConfigurationKey {
            get {
                return ResourceManager.GetString("MissingServiceConfigurationKeyMissingServiceConfigurationKey", resourceCulture);
            }
        }
        
        internal static string MultipleFilesValueParseException {
            get {
                return ResourceManager.GetString("MultipleFilesValueParseException", resourceCulture);
            }
        }
        
        internal static string MultiplePagesValueParseException {
            get {
                return ResourceManager.GetString("MultiplePagesValueParseException", resourceCulture);
            }
        }
        
        internal static string MultipleStringsValueParseException {
            get {
                return ResourceManager.GetString("MultipleStringsValueParseException", resourceCulture);
            }
        }
        
        internal static string NonNegativeIntegerException {
            get {
                return ResourceManager.GetString("NonNegativeIntegerException", resourceCulture);
            }
        }
        
        internal static string NullorEmptyValue {
            get {
                return ResourceManager.GetString("NullorEmptyValue", resourceCulture);
            }
        }
        
        internal static string PlaceholderFileInputException {
            get {
                return ResourceManager.GetString("PlaceholderFileInputException", resourceCulture);
            }
        }
        
        internal static string PlaceholderFileUploadException {
            get {
                return ResourceManager.GetString("PlaceholderFileUploadException", resourceCulture);
            }
        }
        
        internal static string PositiveIntegerException {
            get {
                return ResourceManager.GetString("PositiveIntegerException", resourceCulture);
            }
        }
        
        internal static string ServiceAuthenticationFailedException {
            get {
                return ResourceManager.GetString("ServiceAuthenticationFailedException", resourceCulture);
            }
        }
        
        internal static string ServiceAuthenticationModeNotSupported {
            get {
                return ResourceManager.GetString("ServiceAuthenticationModeNotSupported", resourceCulture);
            }
        }
        
        internal static string ServiceAuthenticationUnauthorizedDetailedException {
            get {
                return ResourceManager.GetString("ServiceAuthenticationUnauthorizedDetailedException", resourceCulture);
            }
        }
        
        internal static string ServiceAuthenticationUnauthorizedException {
            get {
                return ResourceManager.GetString("ServiceAuthenticationUnauthorizedException", resourceCulture);
            }
        }
        
        internal static string ServiceCredentialsNotSpecified {
            get {
                return ResourceManager.GetString("ServiceCredentialsNotSpecified", resourceCulture);
            }
        }
        
        internal static string ServiceObjectCreationException {
            get {
                return ResourceManager.GetString("ServiceObjectCreationException", resourceCulture);
            }
        }
        
        internal static string SmartObjectCreationException {
            get {
                return ResourceManager.GetString("SmartObjectCreationException", resourceCulture);
            }
        }
        
        internal static string StringNullOrEmptyException {
            get {
                return ResourceManager.GetString("StringNullOrEmptyException", resourceCulture);
            }
        }
        
        internal static string SubmissionRequestFailedException {
            get {
                return ResourceManager.GetString("SubmissionRequestFailedException", resourceCulture);
            }
        }
        
        internal static string TemplateNotFoundException {
            get {
                return ResourceManager.GetString("TemplateNotFoundException", resourceCulture);
            }
        }
    }
}
