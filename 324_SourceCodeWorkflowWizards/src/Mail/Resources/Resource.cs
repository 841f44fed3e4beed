/*
 * Gives typed static access to the mail wizard's embedded strings and bitmaps, read from the
 * resources under the base name set in ResourceManager. Every accessor makes a fresh lookup on
 * each call through the one shared manager, passing Culture, so text and images follow whatever
 * culture is set at the time of the call. Strings come from GetString and images from GetObject
 * with a cast to Bitmap. This class has its own manager and Culture, apart from the other wizards'
 * Resource classes, which share its name in other namespaces.
 */
namespace SourceCode.Workflow.Wizards.Mail.Resources
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resource
    {
        /// <summary>
        /// Left null until the first ResourceManager read, then kept for the life of the
        /// application domain.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Static, so a culture set by any caller changes every later lookup through this class;
        /// null means the current UI culture.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The base name joins the namespace and class name; if it matched no embedded
                // resource in this assembly, each lookup would throw
                // MissingManifestResourceException.
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Workflow.Wizards.Mail.Resources.Resource", typeof(Resource).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// GetObject gives null for a missing key, which the cast passes through as a null Bitmap;
        /// an entry that is not a bitmap makes the cast throw InvalidCastException.
        /// </summary>
        internal static global::System.Drawing.Bitmap AddImage { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("AddImage", Culture); } }

        /// <summary>
        /// Like the other image accessors, each read performs a new lookup rather than holding a
        /// field of its own.
        /// </summary>
        internal static global::System.Drawing.Bitmap EditImage { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("EditImage", Culture); } }

        internal static global::System.Drawing.Bitmap FullScreenImage { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("FullScreenImage", Culture); } }

        /// <summary>
        /// A string key missing from the resources gives null here rather than an exception.
        /// </summary>
        internal static string GetFileFromContent { get { return ResourceManager.GetString("GetFileFromContent", Culture); } }

        /// <summary>
        /// The GetFileFrom entries each come paired with a Description entry, and every one is
        /// fetched by its own separate lookup.
        /// </summary>
        internal static string GetFileFromContentContent { get { return ResourceManager.GetString("GetFileFromContentContent", Culture); } }

        internal static string GetFileFromContentContentDescription { get { return ResourceManager.GetString("GetFileFromContentContentDescription", Culture); } }

        internal static string GetFileFromContentDescription { get { return ResourceManager.GetString("GetFileFromContentDescription", Culture); } }

        /// <summary>
        /// The key is the literal in the call, not the property name, though the two are identical
        /// throughout this class.
        /// </summary>
        internal static string GetFileFromContentFilename { get { return ResourceManager.GetString("GetFileFromContentFilename", Culture); } }

        internal static string GetFileFromContentFilenameDescription { get { return ResourceManager.GetString("GetFileFromContentFilenameDescription", Culture); } }

        /// <summary>
        /// Lookups fall back through parent cultures to the neutral resources, so a culture lacking
        /// this entry still gets the neutral text if that has it.
        /// </summary>
        internal static string GetFileFromLocation { get { return ResourceManager.GetString("GetFileFromLocation", Culture); } }

        internal static string GetFileFromLocationDescription { get { return ResourceManager.GetString("GetFileFromLocationDescription", Culture); } }

        internal static string GetFileFromLocationFileName { get { return ResourceManager.GetString("GetFileFromLocationFileName", Culture); } }

        internal static string GetFileFromLocationFileNameDescription { get { return ResourceManager.GetString("GetFileFromLocationFileNameDescription", Culture); } }

        internal static string GetFileFromLocationLocation { get { return ResourceManager.GetString("GetFileFromLocationLocation", Culture); } }

        internal static string GetFileFromLocationLocationDescription { get { return ResourceManager.GetString("GetFileFromLocationLocationDescription", Culture); } }

        /// <summary>
        /// Renaming this property leaves the key unchanged; renaming the resource entry needs the
        /// literal changed too.
        /// </summary>
        internal static string GetFileFromSharePointItemReference { get { return ResourceManager.GetString("GetFileFromSharePointItemReference", Culture); } }

        internal static string GetFileFromSharePointItemReferenceDescription { get { return ResourceManager.GetString("GetFileFromSharePointItemReferenceDescription", Culture); } }

        internal static string GetFileFromSharePointItemReferenceItemReference { get { return ResourceManager.GetString("GetFileFromSharePointItemReferenceItemReference", Culture); } }

        internal static string GetFileFromSharePointItemReferenceItemReferenceDescription { get { return ResourceManager.GetString("GetFileFromSharePointItemReferenceItemReferenceDescription", Culture); } }

        /// <summary>
        /// All accessors are internal and static, so any code in this assembly can read them
        /// without an instance.
        /// </summary>
        internal static string GetFileFromWorkflowAttachments { get { return ResourceManager.GetString("GetFileFromWorkflowAttachments", Culture); } }

        internal static string GetFileFromWorkflowAttachmentsDescription { get { return ResourceManager.GetString("GetFileFromWorkflowAttachmentsDescription", Culture); } }

        internal static string GetInfoPathAttachments { get { return ResourceManager.GetString("GetInfoPathAttachments", Culture); } }

        internal static string GetInfoPathAttachmentsDescription { get { return ResourceManager.GetString("GetInfoPathAttachmentsDescription", Culture); } }

        internal static string GetInfoPathAttachmentsDocumentXPath { get { return ResourceManager.GetString("GetInfoPathAttachmentsDocumentXPath", Culture); } }

        internal static string GetInfoPathAttachmentsDocumentXPathDescription { get { return ResourceManager.GetString("GetInfoPathAttachmentsDocumentXPathDescription", Culture); } }

        /// <summary>
        /// The underscore in this key is part of the entry name and must appear in the resource
        /// file the same way.
        /// </summary>
        internal static string MailEventItemAttachmentPropertyPage_RemoveAllConfirmation { get { return ResourceManager.GetString("MailEventItemAttachmentPropertyPage_RemoveAllConfirmation", Culture); } }

        internal static string PagesNotAllValid { get { return ResourceManager.GetString("PagesNotAllValid", Culture); } }

        /// <summary>
        /// Same pattern as AddImage: a missing entry gives null, a non-bitmap entry throws on the
        /// cast.
        /// </summary>
        internal static global::System.Drawing.Bitmap RemoveAllImage { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("RemoveAllImage", Culture); } }

        internal static global::System.Drawing.Bitmap RemoveImage { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("RemoveImage", Culture); } }

        /// <summary>
        /// Each call reads Culture at that moment, so strings fetched before a culture change keep
        /// their old text.
        /// </summary>
        internal static string cbiHigh { get { return ResourceManager.GetString("cbiHigh", Culture); } }

        internal static string cbiLow { get { return ResourceManager.GetString("cbiLow", Culture); } }

        internal static string cbiNormal { get { return ResourceManager.GetString("cbiNormal", Culture); } }

        internal static string errorEmptyAttachments { get { return ResourceManager.GetString("errorEmptyAttachments", Culture); } }

        internal static string errorFileNameRequired { get { return ResourceManager.GetString("errorFileNameRequired", Culture); } }

        internal static string errorFromAddress { get { return ResourceManager.GetString("errorFromAddress", Culture); } }

        internal static string errorFromAddressRequiresOne { get { return ResourceManager.GetString("errorFromAddressRequiresOne", Culture); } }

        /// <summary>
        /// Nothing here caches the returned strings; every property read goes back to the manager.
        /// </summary>
        internal static string errorIMailItem { get { return ResourceManager.GetString("errorIMailItem", Culture); } }

        internal static string errorIMailItemWithAttachments { get { return ResourceManager.GetString("errorIMailItemWithAttachments", Culture); } }

        internal static string errorInvalidBCCAddress { get { return ResourceManager.GetString("errorInvalidBCCAddress", Culture); } }

        internal static string errorInvalidCCAddress { get { return ResourceManager.GetString("errorInvalidCCAddress", Culture); } }

        internal static string errorInvalidToAddress { get { return ResourceManager.GetString("errorInvalidToAddress", Culture); } }

        internal static string errorUpgradeEventTemplates { get { return ResourceManager.GetString("errorUpgradeEventTemplates", Culture); } }

        internal static string errorUpgradeEventTemplatesHeading { get { return ResourceManager.GetString("errorUpgradeEventTemplatesHeading", Culture); } }

        /// <summary>
        /// The lowercase c after error is part of the key and must match the entry exactly, since
        /// case counts.
        /// </summary>
        internal static string errorcheckboxMailEventItemHeaderPropertyPage { get { return ResourceManager.GetString("errorcheckboxMailEventItemHeaderPropertyPage", Culture); } }

        /// <summary>
        /// The four ribbon keys share one prefix and differ only in the final word; each needs its
        /// own entry.
        /// </summary>
        internal static string labelMailEventItemAttachmentPropertyPage_RibbonItem_Add { get { return ResourceManager.GetString("labelMailEventItemAttachmentPropertyPage_RibbonItem_Add", Culture); } }

        internal static string labelMailEventItemAttachmentPropertyPage_RibbonItem_Edit { get { return ResourceManager.GetString("labelMailEventItemAttachmentPropertyPage_RibbonItem_Edit", Culture); } }

        internal static string labelMailEventItemAttachmentPropertyPage_RibbonItem_Remove { get { return ResourceManager.GetString("labelMailEventItemAttachmentPropertyPage_RibbonItem_Remove", Culture); } }

        internal static string labelMailEventItemAttachmentPropertyPage_RibbonItem_RemoveAll { get { return ResourceManager.GetString("labelMailEventItemAttachmentPropertyPage_RibbonItem_RemoveAll", Culture); } }

        internal static string labelMailEventItemBodyPropertyPage_MessageFormat { get { return ResourceManager.GetString("labelMailEventItemBodyPropertyPage_MessageFormat", Culture); } }

        internal static string labelWizard_Heading { get { return ResourceManager.GetString("labelWizard_Heading", Culture); } }

        internal static string pageAttachmentAdd_TitleBarContent { get { return ResourceManager.GetString("pageAttachmentAdd_TitleBarContent", Culture); } }

        internal static string pageBody_InfoBarContent { get { return ResourceManager.GetString("pageBody_InfoBarContent", Culture); } }

        internal static string pageBody_InfoBarContentExpanded { get { return ResourceManager.GetString("pageBody_InfoBarContentExpanded", Culture); } }

        internal static string pageBody_TitleBarContent { get { return ResourceManager.GetString("pageBody_TitleBarContent", Culture); } }

        internal static string radMailEventItemBodyPropertyPage_Html { get { return ResourceManager.GetString("radMailEventItemBodyPropertyPage_Html", Culture); } }

        /// <summary>
        /// Ends the class; every accessor above follows the same lookup with Culture and differs
        /// only in its key and return type.
        /// </summary>
        internal static string radMailEventItemBodyPropertyPage_PlainText { get { return ResourceManager.GetString("radMailEventItemBodyPropertyPage_PlainText", Culture); } }
    }
}
