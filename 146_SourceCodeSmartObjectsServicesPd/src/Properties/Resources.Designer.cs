namespace SourceCode.SmartObjects.Services.PdfConverter.Properties {
    using System;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.SmartObjects.Services.PdfConverter.Properties.Resources", typeof(Resources).Assembly);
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
        ///   Looks up a localized string similar to Could not find the method {0} on the SmartObject {1}..
        /// </summary>
        internal static string CouldNotFindMethod {
            get {
                return ResourceManager.GetString("CouldNotFindMethod", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not find the property {0} on the SmartObject {1}..
        /// </summary>
        internal static string CouldNotFindProperty {
            get {
                return ResourceManager.GetString("CouldNotFindProperty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not find the SmartObject {0}..
        /// </summary>
        internal static string CouldNotFindSMO {
            get {
                return ResourceManager.GetString("CouldNotFindSMO", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not read the bottom margin; 0 is used..
        /// </summary>
        internal static string CouldNotParseBottomMargin {
            get {
                return ResourceManager.GetString("CouldNotParseBottomMargin", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not read Clean IFrames; true is used..
        /// </summary>
        internal static string CouldNotParseCleanIFrames {
            get {
                return ResourceManager.GetString("CouldNotParseCleanIFrames", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not read the conversion delay; 0 is used..
        /// </summary>
        internal static string CouldNotParseConversionDelay {
            get {
                return ResourceManager.GetString("CouldNotParseConversionDelay", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not read the left margin; 0 is used..
        /// </summary>
        internal static string CouldNotParseLeftMargin {
            get {
                return ResourceManager.GetString("CouldNotParseLeftMargin", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not read the right margin; 0 is used..
        /// </summary>
        internal static string CouldNotParseRightMargin {
            get {
                return ResourceManager.GetString("CouldNotParseRightMargin", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not read the top margin; 0 is used..
        /// </summary>
        internal static string CouldNotParseTopMargin {
            get {
                return ResourceManager.GetString("CouldNotParseTopMargin", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to convert the HTML to a PDF..
        /// </summary>
        internal static string FailedConvertHTMLPDF {
            get {
                return ResourceManager.GetString("FailedConvertHTMLPDF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to convert the URL to a PDF..
        /// </summary>
        internal static string FailedConvertURLPDF {
            get {
                return ResourceManager.GetString("FailedConvertURLPDF", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to return the ID of the record the PDF was saved to..
        /// </summary>
        internal static string FailedRecordID {
            get {
                return ResourceManager.GetString("FailedRecordID", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to save the PDF through the SmartObject method..
        /// </summary>
        internal static string FailedToExecuteSMO {
            get {
                return ResourceManager.GetString("FailedToExecuteSMO", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The property {0} of the SmartObject {1} is not a file or image property..
        /// </summary>
        internal static string MissingFileProperty {
            get {
                return ResourceManager.GetString("MissingFileProperty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The property {0} of the SmartObject {1} cannot hold an ID..
        /// </summary>
        internal static string MissingKeyProperty {
            get {
                return ResourceManager.GetString("MissingKeyProperty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No URL or HTML was given to convert..
        /// </summary>
        internal static string NoUrlOrHtmlSpecified {
            get {
                return ResourceManager.GetString("NoUrlOrHtmlSpecified", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not connect to the SmartObject server..
        /// </summary>
        internal static string SMOConnectionfailed {
            get {
                return ResourceManager.GetString("SMOConnectionfailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PDFConverter.
        /// </summary>
        internal static string ServiceName {
            get {
                return ResourceManager.GetString("ServiceName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PDF Converter.
        /// </summary>
        internal static string ServiceDisplayName {
            get {
                return ResourceManager.GetString("ServiceDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Converts HTML or a web page to a PDF file..
        /// </summary>
        internal static string ServiceDescription {
            get {
                return ResourceManager.GetString("ServiceDescription", resourceCulture);
            }
        }
    }
}
