namespace SourceCode.Workflow.Wizards.SharePoint {
    /// <summary>
    ///   The texts the SharePoint wizards' pages and value controls share (SPSharedResources.resx beside
    ///   this file, embedded under this class's name).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class SPSharedResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal SPSharedResources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Workflow.Wizards.SharePoint.SPSharedResources", typeof(SPSharedResources).Assembly);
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
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap (no part holds the image).
        /// </summary>
        internal static System.Drawing.Bitmap Add {
            get {
                object obj = ResourceManager.GetObject("Add", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap (no part holds the image).
        /// </summary>
        internal static System.Drawing.Bitmap Delete {
            get {
                object obj = ResourceManager.GetObject("Delete", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap (no part holds the image).
        /// </summary>
        internal static System.Drawing.Bitmap DeleteAll {
            get {
                object obj = ResourceManager.GetObject("DeleteAll", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select only one SmartObject property: the SharePoint field takes a single value.
        /// </summary>
        internal static string errorInvalidSOPropCount {
            get {
                return ResourceManager.GetString("errorInvalidSOPropCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select a SmartObject property of a number, autonumber or decimal type.
        /// </summary>
        internal static string errorInvalidSOPropCurrencyType {
            get {
                return ResourceManager.GetString("errorInvalidSOPropCurrencyType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select a SmartObject property of a number or autonumber type.
        /// </summary>
        internal static string errorInvalidSOPropNumericType {
            get {
                return ResourceManager.GetString("errorInvalidSOPropNumericType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The SharePoint site could not be reached. Check the site URL and your credentials.
        /// </summary>
        internal static string errorInvalidSite {
            get {
                return ResourceManager.GetString("errorInvalidSite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select a value.
        /// </summary>
        internal static string errorSelectValue {
            get {
                return ResourceManager.GetString("errorSelectValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Supply a numeric value.
        /// </summary>
        internal static string errorSupplyNumericValue {
            get {
                return ResourceManager.GetString("errorSupplyNumericValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Supply a value.
        /// </summary>
        internal static string errorSupplyValue {
            get {
                return ResourceManager.GetString("errorSupplyValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Today's date
        /// </summary>
        internal static string labelTodaysDate {
            get {
                return ResourceManager.GetString("labelTodaysDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The specified value is not valid. Please specify a correct value.
        /// </summary>
        internal static string errorEmptyValue {
            get {
                return ResourceManager.GetString("errorEmptyValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The field holds more than typed text and cannot be edited.
        /// </summary>
        internal static string errorFieldIsNotUserEditable {
            get {
                return ResourceManager.GetString("errorFieldIsNotUserEditable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specify a valid URL that starts with http:// or https://.
        /// </summary>
        internal static string errorInvalidURL {
            get {
                return ResourceManager.GetString("errorInvalidURL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The text box has no activity or event as its plug-in context.
        /// </summary>
        internal static string errorK2TextBoxPlugInContextMissing {
            get {
                return ResourceManager.GetString("errorK2TextBoxPlugInContextMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value has no type.
        /// </summary>
        internal static string errorTypeEmpty {
            get {
                return ResourceManager.GetString("errorTypeEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid Boolean.
        /// </summary>
        internal static string errorTypeSystemBoolean {
            get {
                return ResourceManager.GetString("errorTypeSystemBoolean", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid Byte.
        /// </summary>
        internal static string errorTypeSystemByte {
            get {
                return ResourceManager.GetString("errorTypeSystemByte", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid Char.
        /// </summary>
        internal static string errorTypeSystemChar {
            get {
                return ResourceManager.GetString("errorTypeSystemChar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid DBNull.
        /// </summary>
        internal static string errorTypeSystemDBNull {
            get {
                return ResourceManager.GetString("errorTypeSystemDBNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid DateTime.
        /// </summary>
        internal static string errorTypeSystemDateTime {
            get {
                return ResourceManager.GetString("errorTypeSystemDateTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid Decimal.
        /// </summary>
        internal static string errorTypeSystemDecimal {
            get {
                return ResourceManager.GetString("errorTypeSystemDecimal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid Double.
        /// </summary>
        internal static string errorTypeSystemDouble {
            get {
                return ResourceManager.GetString("errorTypeSystemDouble", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid Int16.
        /// </summary>
        internal static string errorTypeSystemInt16 {
            get {
                return ResourceManager.GetString("errorTypeSystemInt16", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid Int32.
        /// </summary>
        internal static string errorTypeSystemInt32 {
            get {
                return ResourceManager.GetString("errorTypeSystemInt32", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid Int64.
        /// </summary>
        internal static string errorTypeSystemInt64 {
            get {
                return ResourceManager.GetString("errorTypeSystemInt64", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid Object.
        /// </summary>
        internal static string errorTypeSystemObject {
            get {
                return ResourceManager.GetString("errorTypeSystemObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid SByte.
        /// </summary>
        internal static string errorTypeSystemSByte {
            get {
                return ResourceManager.GetString("errorTypeSystemSByte", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid Single.
        /// </summary>
        internal static string errorTypeSystemSingle {
            get {
                return ResourceManager.GetString("errorTypeSystemSingle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid String.
        /// </summary>
        internal static string errorTypeSystemString {
            get {
                return ResourceManager.GetString("errorTypeSystemString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid UInt16.
        /// </summary>
        internal static string errorTypeSystemUInt16 {
            get {
                return ResourceManager.GetString("errorTypeSystemUInt16", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid UInt32.
        /// </summary>
        internal static string errorTypeSystemUInt32 {
            get {
                return ResourceManager.GetString("errorTypeSystemUInt32", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid UInt64.
        /// </summary>
        internal static string errorTypeSystemUInt64 {
            get {
                return ResourceManager.GetString("errorTypeSystemUInt64", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The type is unknown.
        /// </summary>
        internal static string errorUnknownType {
            get {
                return ResourceManager.GetString("errorUnknownType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The XML file name is not valid: it needs a file extension.
        /// </summary>
        internal static string errorXMLFileNameInvalid {
            get {
                return ResourceManager.GetString("errorXMLFileNameInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The XSD file name is not valid: it needs a file extension.
        /// </summary>
        internal static string errorXSDFileNameInvalid {
            get {
                return ResourceManager.GetString("errorXSDFileNameInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap (no part holds the image).
        /// </summary>
        internal static System.Drawing.Bitmap LevelUp {
            get {
                object obj = ResourceManager.GetObject("LevelUp", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap (no part holds the image).
        /// </summary>
        internal static System.Drawing.Bitmap Refresh {
            get {
                object obj = ResourceManager.GetObject("Refresh", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specify the URL of a SharePoint site.
        /// </summary>
        internal static string errorEmptySiteURL {
            get {
                return ResourceManager.GetString("errorEmptySiteURL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The content type was not found on the SharePoint site or list.
        /// </summary>
        internal static string errorInvalidContentType {
            get {
                return ResourceManager.GetString("errorInvalidContentType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specify a content type.
        /// </summary>
        internal static string errorEmptyContentType {
            get {
                return ResourceManager.GetString("errorEmptyContentType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The list or library was not found on the SharePoint site.
        /// </summary>
        internal static string errorInvalidList {
            get {
                return ResourceManager.GetString("errorInvalidList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specify a list or library.
        /// </summary>
        internal static string errorEmptyList {
            get {
                return ResourceManager.GetString("errorEmptyList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access to the SharePoint site was denied. Check your credentials and permissions on the site.
        /// </summary>
        internal static string errorUnauthorisedException {
            get {
                return ResourceManager.GetString("errorUnauthorisedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No SharePoint site was found at the URL given.
        /// </summary>
        internal static string errorNoSharePointServer {
            get {
                return ResourceManager.GetString("errorNoSharePointServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specify a list item.
        /// </summary>
        internal static string errorEmptyListItem {
            get {
                return ResourceManager.GetString("errorEmptyListItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The SharePoint site does not answer through the K2 web services: check that they are installed and activated on the site.
        /// </summary>
        internal static string errorK2Services {
            get {
                return ResourceManager.GetString("errorK2Services", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Content types
        /// </summary>
        internal static string Invalid_ContentType_Environment_Error_Header {
            get {
                return ResourceManager.GetString("Invalid_ContentType_Environment_Error_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The folder was not found in the list or library.
        /// </summary>
        internal static string errorInvalidFolder {
            get {
                return ResourceManager.GetString("errorInvalidFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specify a folder.
        /// </summary>
        internal static string errorEmptyFolder {
            get {
                return ResourceManager.GetString("errorEmptyFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Content types are not enabled on this list. Enable the management of content types in the list's advanced settings.
        /// </summary>
        internal static string warningCTNotEnabledList {
            get {
                return ResourceManager.GetString("warningCTNotEnabledList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Content types are not enabled on this document library. Enable the management of content types in the library's advanced settings.
        /// </summary>
        internal static string warningCTNotEnabledDocLib {
            get {
                return ResourceManager.GetString("warningCTNotEnabledDocLib", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The SharePoint site has no content types available.
        /// </summary>
        internal static string warningCTNoAvailCTs {
            get {
                return ResourceManager.GetString("warningCTNoAvailCTs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The SharePoint site is not of the site template required.
        /// </summary>
        internal static string errorSiteTemplateMismatch {
            get {
                return ResourceManager.GetString("errorSiteTemplateMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The SharePoint site could not be reached.
        /// </summary>
        internal static string errorSharePointSiteException {
            get {
                return ResourceManager.GetString("errorSharePointSiteException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specify a SharePoint group.
        /// </summary>
        internal static string errorEmptyGroup {
            get {
                return ResourceManager.GetString("errorEmptyGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to (No items found)
        /// </summary>
        internal static string labelNoResults {
            get {
                return ResourceManager.GetString("labelNoResults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to (No document sets found)
        /// </summary>
        internal static string labelNoDocSets {
            get {
                return ResourceManager.GetString("labelNoDocSets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The SharePoint site is not the top-level site of its site collection.
        /// </summary>
        internal static string errorInvalidTopLevelSite {
            get {
                return ResourceManager.GetString("errorInvalidTopLevelSite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The list item name holds characters SharePoint does not allow in a file name.
        /// </summary>
        internal static string errorInvalidListItemName {
            get {
                return ResourceManager.GetString("errorInvalidListItemName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The group name holds characters that are not allowed.
        /// </summary>
        internal static string errorInvalidGroup {
            get {
                return ResourceManager.GetString("errorInvalidGroup", resourceCulture);
            }
        }
    }
}
