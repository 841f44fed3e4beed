/*
 * A mutable data object holding settings for a list: names, IDs, URLs, and nullable flag and
 * number properties. It gives those settings value equality. The typed Equals compares 22 of its
 * properties one by one, the object overload passes to it, and GetHashCode XORs the hashes of
 * those same 22 properties so equal settings hash alike. ListDisplayName, ListExists and
 * DefaultFormName take no part in either, so two settings that differ only there count as equal.
 */
namespace SourceCode.Runtime.Services.SharePoint.Objects
{
    using System;
    using SourceCode.Runtime.Services.SharePoint.Interfaces;

    /// <summary>
    /// A binary serializer writes every backing field, including the one behind List, so whatever
    /// object List refers to must itself be serializable or serialization fails.
    /// </summary>
    [Serializable]
    public class ListSetting : ISPListSetting, IEquatable<ISPListSetting>
    {
        public string Name { get; set; }

        public Guid Id { get; set; }

        public Guid ListID { get; set; }

        public ISPList List { get; set; }

        /// <summary>
        /// The bool? and int? properties have three states, and in equality null matches only null,
        /// so null and false are different settings.
        /// </summary>
        public bool? CreateSmartObjects { get; set; }

        public bool? CreateForms { get; set; }

        public bool? CreateWorkflows { get; set; }

        public bool? CreateEditForm { get; set; }

        public bool? CreateDisplayForm { get; set; }

        public bool? CreateStartForm { get; set; }

        public bool? FormSubmitted { get; set; }

        public bool? EventOccurred { get; set; }

        public bool? Manual { get; set; }

        public bool? IsDocumentLibrary { get; set; }

        public int? CategoryID { get; set; }

        public int? FormResetVersion { get; set; }

        public Guid FormForSubmit { get; set; }

        public string SiteURL { get; set; }

        public string ListDisplayName { get; set; }

        public string StartFormURL { get; set; }

        public string DisplayFormURL { get; set; }

        public string EditFormURL { get; set; }

        public string SmartObjectName { get; set; }

        public bool ListExists { get; set; }

        public string DefaultFormName { get; set; }

        /// <summary>
        /// Accepts any ISPListSetting implementation, not only ListSetting, and reads each property
        /// through the interface. Strings compare ordinally and case-sensitively, so URLs that
        /// differ only in case are unequal, and Guid properties compare by value.
        /// </summary>
        public bool Equals(ISPListSetting listSetting)
        {
            if ((object)listSetting == null)
            {
                return false;
            }

            bool idEqual = this.Id.Equals(listSetting.Id);
            bool nameEqual = string.Equals(this.Name, listSetting.Name);
            // object.Equals treats two null Lists as equal and otherwise defers to the list
            // object's own Equals, so this result depends on that type's equality.
            bool listEqual = object.Equals(this.List, listSetting.List);
            bool siteURLEqual = string.Equals(this.SiteURL, listSetting.SiteURL);
            bool listIDEqual = this.ListID.Equals(listSetting.ListID);
            bool smartObjectNameEqual = string.Equals(this.SmartObjectName, listSetting.SmartObjectName);
            bool isDocumentLibraryEqual = this.IsDocumentLibrary.Equals(listSetting.IsDocumentLibrary);
            bool editFormURLEqual = string.Equals(this.EditFormURL, listSetting.EditFormURL);
            bool createSmartObjectsEqual = this.CreateSmartObjects.Equals(listSetting.CreateSmartObjects);
            bool createDisplayFormEqual = this.CreateDisplayForm.Equals(listSetting.CreateDisplayForm);
            bool createEditFormEqual = this.CreateEditForm.Equals(listSetting.CreateEditForm);
            bool createFormsEqual = this.CreateForms.Equals(listSetting.CreateForms);
            bool createStartFormEqual = this.CreateStartForm.Equals(listSetting.CreateStartForm);
            bool createWorkflowsEqual = this.CreateWorkflows.Equals(listSetting.CreateWorkflows);
            bool displayFormURLEqual = string.Equals(this.DisplayFormURL, listSetting.DisplayFormURL);
            bool startFormURLEqual = string.Equals(this.StartFormURL, listSetting.StartFormURL);

            bool categoryIDEqual = this.CategoryID.Equals(listSetting.CategoryID);
            bool eventOccurredEqual = this.EventOccurred.Equals(listSetting.EventOccurred);
            bool formForSubmitEqual = this.FormForSubmit.Equals(listSetting.FormForSubmit);
            bool formResetVersionEqual = this.FormResetVersion.Equals(listSetting.FormResetVersion);
            bool formSubmittedEqual = this.FormSubmitted.Equals(listSetting.FormSubmitted);
            bool manualEqual = this.Manual.Equals(listSetting.Manual);

            // Every comparison is computed before they are combined, so all properties are read
            // even when an earlier one already differs; the result is true only when each one
            // matches.
            return idEqual && nameEqual && listEqual && createSmartObjectsEqual && createDisplayFormEqual && siteURLEqual && listIDEqual && createEditFormEqual && createFormsEqual && createStartFormEqual && smartObjectNameEqual && isDocumentLibraryEqual && editFormURLEqual && createWorkflowsEqual && displayFormURLEqual && startFormURLEqual && categoryIDEqual && eventOccurredEqual && formForSubmitEqual && formResetVersionEqual && formSubmittedEqual && manualEqual;
        }

        public override bool Equals(object obj)
        {
            if ((object)obj == null)
            {
                return false;
            }

            // Any object that does not implement ISPListSetting, such as a string, gives false.
            return obj is ISPListSetting ? this.Equals(obj as ISPListSetting) : false;
        }

        /// <summary>
        /// XORs the same properties that Equals compares, so equal settings always hash equally;
        /// null strings and empty nullables add 0. Every property is settable, so changing one
        /// while the object is a dictionary key or HashSet member leaves it in the wrong bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Id.GetHashCode() ^
                (this.Name is null ? 0 : this.Name.GetHashCode()) ^ (this.List is null ? 0 : this.List.GetHashCode()) ^
                (this.SiteURL is null ? 0 : this.SiteURL.GetHashCode()) ^ this.ListID.GetHashCode() ^
                (this.SmartObjectName is null ? 0 : this.SmartObjectName.GetHashCode()) ^ this.IsDocumentLibrary.GetHashCode() ^
                this.CreateSmartObjects.GetHashCode() ^ this.CreateDisplayForm.GetHashCode() ^
                this.CreateEditForm.GetHashCode() ^ this.CreateForms.GetHashCode() ^
                this.CreateStartForm.GetHashCode() ^ this.CreateWorkflows.GetHashCode() ^
                (this.DisplayFormURL is null ? 0 : this.DisplayFormURL.GetHashCode()) ^ (this.StartFormURL is null ? 0 : this.StartFormURL.GetHashCode()) ^
                this.CategoryID.GetHashCode() ^ this.EventOccurred.GetHashCode() ^ this.FormForSubmit.GetHashCode() ^ this.FormResetVersion.GetHashCode() ^ this.FormSubmitted.GetHashCode() ^ this.Manual.GetHashCode() ^
                (this.EditFormURL is null ? 0 : this.EditFormURL.GetHashCode());
        }
    }
}
