/*
 * Rebuilds the process's primary and secondary item references, the ReferenceField entries on
 * MainApplication's process, from a chosen SmartObject and an XML list of secondary SmartObjects.
 * SyncProcessItemReferences is the entry point. It finds the existing primary reference and
 * decides whether its custom name should be kept. CleanUpItemReferences then removes old
 * references, and UpdateOrAddItemReference creates or replaces the primary and each secondary,
 * building each field through BuildItemReference. Secondary names are mapped by swapping the
 * primary reference name inside them, so secondaries named after the primary follow a kept or
 * changed primary name.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections.Generic;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Helpers
{
    /// <summary>
    /// Holds no state; every method works directly on
    /// MainApplication.MainApplicationControl.Process.ReferenceFields.
    /// </summary>
    public class ItemReferences
    {
        #region SharePoint APIs
        ///
        /// <summary>
        /// Synchronizes the item references.
        /// </summary>
        /// <param name="primarySmoName">The primary SMO name.</param>
        /// <param name="primarySmoType">The primary SMO type.</param>
        /// <param name="primarySmoDisplayName">The primary SMO display name.</param>
        /// <param name="isDocLib">if set to <c>true</c> [is doc lib].</param>
        /// <param name="primarySmoMethodName">The primary SMO method name.</param>
        /// <param name="primarySmoMethodType">The primary SMO method type.</param>
        /// <param name="secondaryItemRefs">The secondary item refs.</param>
        public void SyncProcessItemReferences(string primarySmoName, string primarySmoType, string primarySmoDisplayName, bool isDocLib, string primarySmoMethodName, string primarySmoMethodType, XElement secondaryItemRefs,XElement oldSecondaryItemRefs = null,bool syncSecondaryItemReferncesOnly = false)
        {
            // Set when the existing primary points at the same SmartObject but under a different
            // reference name, so that custom name is reused.
            bool useOldPrimaryItemReferenceName = false;
            // Despite the "old" prefix, this starts as the incoming primarySmoName and is later
            // passed on as the new primary name.
            string oldPrimaryItemReferenceName = primarySmoName;
            string oldPrimarySmoDisplayName = primarySmoDisplayName;
            string oldPrimaryItemReference = string.Empty;
            string oldPrimaryItemReferenceDisplayName = string.Empty;
            ReferenceField oldPrimaryField = null;
            // Only the first primary field found is used.
            foreach (ReferenceField rf in MainApplication.MainApplicationControl.Process.ReferenceFields)
            {
                if (rf.Primary)
                {
                    oldPrimaryItemReference = rf.Name;
                    oldPrimaryField = rf;
                    oldPrimaryItemReferenceDisplayName = rf.DisplayName;

                    // Reads back the objectName stored in the field's settings, the element
                    // BuildItemReference writes under method.
                    XElement oldSettings = XElement.Parse(rf.GetXml()).XPathSelectElement("settings/method/objectName");
                    // With no stored objectName the flag stays false and the old name is not
                    // reused.
                    if (oldSettings == null)
                        break;

                    // Example: an existing primary named "MyOrder" with objectName "Orders", and
                    // primarySmoName "Orders", sets the flag, so the rebuilt primary keeps
                    // "MyOrder". If objectName were different, or the field were already named
                    // "Orders", the flag stays false and the new primary is named "Orders". The
                    // objectName compare ignores case; the name compare does not.
                    useOldPrimaryItemReferenceName = (string.Equals(oldPrimaryItemReferenceName, oldSettings.Value, StringComparison.OrdinalIgnoreCase) && !string.Equals(rf.Name, oldPrimaryItemReferenceName));
                    break;
                }
            }

            // Removal happens only when oldSecondaryItemRefs is given; otherwise the old primary
            // stays and is replaced only if UpdateOrAddItemReference finds one with the same name.
            CleanUpItemReferences(useOldPrimaryItemReferenceName, oldPrimaryItemReference, oldPrimaryItemReferenceName, oldSecondaryItemRefs);

            if (!syncSecondaryItemReferncesOnly)
            {
                // The primary takes its name and display name from the existing field when its
                // name is kept, else from the SmartObject's own names.
                UpdateOrAddItemReference(primarySmoName, primarySmoType, primarySmoDisplayName, isDocLib, primarySmoMethodName,
                                     primarySmoMethodType, true,
                                     (useOldPrimaryItemReferenceName ? oldPrimaryItemReference : oldPrimaryItemReferenceName),
                                     (useOldPrimaryItemReferenceName ? oldPrimaryItemReferenceDisplayName : oldPrimarySmoDisplayName));
            }
            else if (oldPrimaryField != null && oldSecondaryItemRefs != null)
            {
                // In secondary-only mode, CleanUpItemReferences has just removed every primary, so
                // the previous primary field object is appended back at the end of the list.
                MainApplication.MainApplicationControl.Process.ReferenceFields.Add(oldPrimaryField);
            }

            if (secondaryItemRefs != null)
            {
                // Passes the existing primary's name as old and primarySmoName as new, so
                // secondary names can be mapped between them.
                SyncSecondaryItemReferences(secondaryItemRefs, isDocLib, oldPrimaryItemReference, oldPrimaryItemReferenceName);
            }
        }
        /// <summary>
        /// For each SmartObject under SecondaryItemRef, adds or replaces a non-primary reference of
        /// type "SmartObjectItem", reusing an existing secondary's name and display name when that
        /// name maps onto the incoming one. SecondaryItemRef, SmartObjectName,
        /// SmartObjectDisplayName and Method with Name and Type must be present, or reading .Value
        /// throws NullReferenceException; ItemReferenceName and ItemReferenceDisplayName are
        /// optional.
        /// </summary>
        private void SyncSecondaryItemReferences(XElement secondaryXml, bool isDocLib, string oldPrimaryItemReferenceName, string newPrimaryItemReferenceName)
        {
            string secondaryItemRefType = "SmartObjectItem";
            string secondaryMethodName = string.Empty;
            string secondarymethodType = string.Empty;
            string secondarySmoName = string.Empty;
            string secondarySmoDisplayName = string.Empty;

            foreach (XElement smo in secondaryXml.Element("SecondaryItemRef").Elements("SmartObject"))
            {
                // These are reset for every object.
                string secondaryItemRefName = string.Empty;
                string secondaryItemRefDisplayName = string.Empty;
                bool useoldReferenceName = false;
                string oldItemReferenceName=string.Empty;
                string oldItemReferenceDisplayName=string.Empty;
                if (smo.Element("ItemReferenceName") != null)
                {
                    secondaryItemRefName = smo.Element("ItemReferenceName").Value;
                }

                if (smo.Element("ItemReferenceDisplayName") != null)
                {
                    secondaryItemRefDisplayName = smo.Element("ItemReferenceDisplayName").Value;
                }

                // String.Replace throws on an empty search string, so the mapping is skipped when
                // there was no previous primary.
                if (!string.IsNullOrEmpty(oldPrimaryItemReferenceName))
                {
                    foreach (ReferenceField rf in MainApplication.MainApplicationControl.Process.ReferenceFields)
                    {
                        // An existing secondary matches when swapping the old primary name for the
                        // new one gives the incoming name, ignoring case. With old "MyOrder" and
                        // new "Orders", the field "MyOrder_Customer" matches incoming
                        // "Orders_Customer" and keeps the name "MyOrder_Customer".
                        if (!rf.Primary && string.Equals(secondaryItemRefName, rf.Name.Replace(oldPrimaryItemReferenceName, newPrimaryItemReferenceName), StringComparison.OrdinalIgnoreCase))
                        {
                            oldItemReferenceName = rf.Name;
                            oldItemReferenceDisplayName = rf.DisplayName;
                            useoldReferenceName = true;
                            break;
                        }
                    }
                }

                secondarySmoName = smo.Element("SmartObjectName").Value;
                secondarySmoDisplayName = smo.Element("SmartObjectDisplayName").Value;
                secondaryMethodName = smo.Element("Method").Element("Name").Value;
                secondarymethodType = smo.Element("Method").Element("Type").Value;
                // An empty name or display name here falls back to the SmartObject's own names
                // inside BuildItemReference.
                UpdateOrAddItemReference(secondarySmoName, secondaryItemRefType, secondarySmoDisplayName, isDocLib, secondaryMethodName,
                                     secondarymethodType, false, (useoldReferenceName ? oldItemReferenceName : secondaryItemRefName), (useoldReferenceName ? oldItemReferenceDisplayName : secondaryItemRefDisplayName));
            }
        }
        /// <summary>
        /// Creates a detached ReferenceField without touching the process. Name and display name
        /// fall back to the SmartObject's system and display names when empty. The settings hold
        /// one method element containing objectName, objectTypes/type ("Document" for a document
        /// library, else "List"), methodName and methodType, in that order.
        /// </summary>
        private static ReferenceField BuildItemReference(string smoSystemName, string itemRefType, string smoDisplayName, bool isDocLib, string smoMethodName,
                                         string smoMethodType, bool isPrimary, string itemRefName, string itemRefDisplayName)
        {
            ReferenceField rf = new ReferenceField();
            rf.Name = string.IsNullOrEmpty(itemRefName) ? smoSystemName : itemRefName;
            rf.Type = itemRefType;
            rf.DisplayName = string.IsNullOrEmpty(itemRefDisplayName) ? smoDisplayName : itemRefDisplayName;
            rf.Primary = isPrimary;
            XElement settings = new XElement("settings");

            XElement method = new XElement("method");
            method.Add(new XElement("objectName", smoSystemName));

            XElement objectTypes = new XElement("objectTypes");

            // Add the types
            XElement type = new XElement("type", isDocLib ? "Document" : "List");

            objectTypes.Add(type);
            method.Add(objectTypes);

            // Complete rest of the Settings
            method.Add(new XElement("methodName", smoMethodName));
            method.Add(new XElement("methodType", smoMethodType));
            settings.Add(method);

            // Set the Settings on the ReferenceField
            rf.EnumSettings = settings.Elements();

            return rf;
        }

        /// <summary>
        /// Updates the or add item reference.
        /// </summary>
        /// <param name="smoSystemName">Name of the SMO system.</param>
        /// <param name="itemRefType">Type of the item ref.</param>
        /// <param name="smoDisplayName">Display name of the SMO.</param>
        /// <param name="isDocLib">if set to <c>true</c> [is doc lib].</param>
        /// <param name="smoMethodName">Name of the SMO method.</param>
        /// <param name="smoMethodType">Type of the SMO method.</param>
        /// <param name="isPrimary">if set to <c>true</c> [is primary].</param>
        private void UpdateOrAddItemReference(string smoSystemName, string itemRefType, string smoDisplayName, bool isDocLib, string smoMethodName,
                                              string smoMethodType, bool isPrimary,string itemRefName,string itemRefDisplayName)
        {
            // Builds the new field, then looks for an existing one under the same
            // fallback-adjusted name. The first case-insensitive name match is overwritten in
            // place, keeping its position; otherwise the field is appended. For example,
            // itemRefName "" with smoSystemName "Orders" replaces an existing "orders".
            ReferenceField rf = BuildItemReference(smoSystemName, itemRefType, smoDisplayName, isDocLib, smoMethodName, smoMethodType, isPrimary,itemRefName,itemRefDisplayName);
            // Repeats BuildItemReference's fallback so the search uses the name the new field
            // actually has.
            itemRefName = string.IsNullOrEmpty(itemRefName) ? smoSystemName : itemRefName;
            itemRefDisplayName = string.IsNullOrEmpty(itemRefDisplayName) ? smoDisplayName : itemRefDisplayName;
            // Add or update the RefernceField
            bool foundRef = false;
            for (int i = 0; i < MainApplication.MainApplicationControl.Process.ReferenceFields.Count; i++)
            {
                // Existing ItemRef Found, Update it's Settings
                if (MainApplication.MainApplicationControl.Process.ReferenceFields[i].Name.Equals(itemRefName, StringComparison.OrdinalIgnoreCase))
                {
                    // The whole object is swapped, so the primary flag and settings all come from
                    // the new field.
                    MainApplication.MainApplicationControl.Process.ReferenceFields[i] = rf;
                    foundRef = true;
                    break;
                }
            }

            if (!foundRef)
            {
                MainApplication.MainApplicationControl.Process.ReferenceFields.Add(rf);
            }
        }

        /// <summary>
        /// Cleans up item references based on updates to the primary and secondary item references
        /// </summary>
        /// <param name="useOldPrimaryItemReferenceName">if set to true we should restore the old primary item reference name where applicable</param>
        /// <param name="oldPrimaryItemReferenceName">Previous name for the primary item reference</param>
        /// <param name="newPrimaryItemReferenceName">New name for the primary item reference</param>
        /// <param name="oldSecondaryItemReferences">XML element containing old secondary item reference list</param>
        private void CleanUpItemReferences(bool useOldPrimaryItemReferenceName, string oldPrimaryItemReferenceName,string newPrimaryItemReferenceName,XElement oldSecondaryItemReferences)
        {
            // Removes references only when the old secondary list is given. It removes every
            // primary field, and for each old secondary ItemReferenceName the first field with
            // that exact, case-sensitive name, mapped back to the old primary name when the old
            // name is kept.
            if (oldSecondaryItemReferences != null)
            {
                IEnumerable<XElement> oldSecondaryItemReferenceList =
                    oldSecondaryItemReferences.XPathSelectElements("SecondaryItemRef/SmartObject/ItemReferenceName");

                // The inner secondary removal repeats on every step of this loop, so a name that
                // occurs on several fields loses one more field per repeat.
                for (int i = MainApplication.MainApplicationControl.Process.ReferenceFields.Count - 1; i >= 0; i--)
                {
                    // Remove previous primary
                    if (i < MainApplication.MainApplicationControl.Process.ReferenceFields.Count && MainApplication.MainApplicationControl.Process.ReferenceFields[i].Primary)
                    {
                        // Walking from the end means a removal never moves an unvisited entry
                        // past slot i.
                        MainApplication.MainApplicationControl.Process.ReferenceFields.Remove(MainApplication.MainApplicationControl.Process.ReferenceFields[i]);
                    }

                    foreach (XElement smoItemRef in oldSecondaryItemReferenceList)
                    {
                        foreach (ReferenceField rf in MainApplication.MainApplicationControl.Process.ReferenceFields)
                        {
                            // Example: with the old name kept, old primary "MyOrder" and new
                            // "Orders", an old entry "Orders_Customer" removes the field
                            // "MyOrder_Customer".
                            if (
                                string.Equals(rf.Name,
                                              useOldPrimaryItemReferenceName
                                                  ? smoItemRef.Value.Replace(newPrimaryItemReferenceName, oldPrimaryItemReferenceName)
                                                  : smoItemRef.Value))
                            {
                                MainApplication.MainApplicationControl.Process.ReferenceFields.Remove(rf);
                                // Leaving right after Remove means the collection is not
                                // enumerated further once it has changed.
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
