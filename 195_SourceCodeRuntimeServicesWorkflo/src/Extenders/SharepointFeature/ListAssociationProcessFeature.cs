/*
 * Links a workflow process to a SharePoint list in two phases. During shredding, ExtendProcess
 * reads a list identity and site address from the process data, either from the InputXML data
 * field or, failing that, from the K2_Sharepoint XML field. It then tries to resolve a matching
 * SharePointList item and adds a SharePointListSetting member to the process, with a reference to
 * that item when one is found. During alter, AlterProcess follows that reference back to the list
 * setting and writes its current site address, list ID and display name into both XML fields and
 * the matching simple data fields.
 */
using System;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.PersistableObjects;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Net;

namespace SourceCode.Runtime.Services.Workflow.Extenders.SharepointFeature
{
    /// <summary>
    /// Wizard Extender for the List Association Process Feature.
    /// </summary>
    [ProcessFeatureExtenderExport]
    public class ListAssociationProcessFeature : ProcessFeatureExtenderBase
    {
        /// <summary>
        /// These suffixes are used in both directions: ExtendProcessWithSharepointXml strips them
        /// to recover the list name and site address, and UpdateSharepointXml appends them again
        /// when it rebuilds the addresses.
        /// </summary>
        private const string DispFormSuffix = "/dispform.aspx";
        private const string EditFormSuffix = "/editform.aspx";
        private const string AllItemsSuffix = "/AllItems.aspx";
        private const string SiteUrlSuffx = "/K2Pages/K2SharePointUserTaskForm.aspx";

        /// <summary>
        /// Base type for the SharePointListSetting member added in ExtendProcessWithComplexType: an
        /// Object in urn:SourceCode/Workflow, derived from PersistableObject.
        /// </summary>
        private TypeRef CreateProcessBaseType()
        {
            return new TypeRef("Object", "urn:SourceCode/Workflow", new TypeRef("PersistableObject", "urn:SourceCode/ComponentModel"));
        }
        /// <inheritdoc/>
        public override void ExtendProcess(PoShredInformation context, ComplexType process)
        {
            // Nothing is added unless the get options ask for local reference children, so a
            // lighter retrieval leaves the process without a SharePointListSetting member.
            if ((context.GetOptions.IncludeFlags & GetOptionFlags.IncludeLocalReferenceChildren) != GetOptionFlags.IncludeLocalReferenceChildren)
            {
                return;
            }

            // Priority #1 lookup InputXML
            var inputXmlValue = (string)context.PoObject.Properties("DataFields").Properties("DataField").Where(x => (string)x.Property("Name") == "InputXML").Properties("Value").FirstOrDefault();

            // InputXML wins when it holds both the list ID and the site address. If it is absent
            // or lacks either value, the method returns false and control falls through to the
            // K2_Sharepoint field.
            if (inputXmlValue != null && ExtendProcessWithInputXml(context, process, inputXmlValue))
            {
                return;
            }

            // Priority #2 use K2_Sharepoint xml field
            var sharepointXmlValue = (string)context.PoObject.Properties("XmlFields").Properties("XmlField").Where(x => (string)x.Property("Name") == "K2_Sharepoint").Properties("Value").FirstOrDefault();
            if (sharepointXmlValue != null)
            {
                // The result of this call is not checked. A form or site address with an
                // unexpected suffix simply leaves the process without a SharePointListSetting
                // member.
                ExtendProcessWithSharepointXml(context, process, sharepointXmlValue);
                return;
            }
        }
        private bool ExtendProcessWithSharepointXml(PoShredInformation context, ComplexType process, string sharepointXmlValue)
        {
            // Both values are optional elements under the Settings root. A missing element casts
            // to null and fails the suffix check below.
            XDocument xmlDoc = XDocument.Parse(sharepointXmlValue);
            string siteUrlValue = (string)xmlDoc.Elements("Settings").Elements("SiteUrl").FirstOrDefault();
            string formUrlValue = (string)xmlDoc.Elements("Settings").Elements("FormUrl").FirstOrDefault();

            // The form address must end in the display or edit form page, and the site address
            // must end in the K2 task form page; otherwise there is no list name to extract.
            if (formUrlValue == null ||
                !(formUrlValue.EndsWith(DispFormSuffix) || formUrlValue.EndsWith(EditFormSuffix)) ||
                siteUrlValue == null ||
                !siteUrlValue.EndsWith(SiteUrlSuffx))
            {
                return false;
            }

            // get list name from dispform url
            formUrlValue = formUrlValue.Substring(0, formUrlValue.Length - DispFormSuffix.Length);
            // The form address has just lost its last 14 characters. Both form suffixes are 14
            // characters long, so that works for either one. Here the task form page is removed
            // from the site address.
            siteUrlValue = siteUrlValue.Substring(0, siteUrlValue.Length - SiteUrlSuffx.Length);

            // The list name is the last path segment left. For example,
            // "…/Lists/Orders/dispform.aspx" becomes "…/Lists/Orders" and then "Orders".
            int lastSlashIndex = formUrlValue.LastIndexOf('/');
            if (lastSlashIndex < 0)
            {
                return false;
            }

            formUrlValue = formUrlValue.Substring(lastSlashIndex + 1);

            ExtendProcessWithComplexType(context, process, formUrlValue, siteUrlValue);
            return true;
        }
        private bool ExtendProcessWithInputXml(PoShredInformation context, ComplexType process, string inputXmlValue)
        {
            XDocument inputXmlDocument = XDocument.Parse(inputXmlValue);

            // The SharePointListID value may hold either a list GUID or a display name.
            // ExtendProcessWithComplexType accepts both.
            string listIDOrName = (string)inputXmlDocument.Elements("InputData").Elements("Property").Where(x => (string)x.Element("Name") == "SharePointListID").Elements("Value").FirstOrDefault();
            string siteURL = (string)inputXmlDocument.Elements("InputData").Elements("Property").Where(x => (string)x.Element("Name") == "SharePointSiteURL").Elements("Value").FirstOrDefault();

            // Both values are required. A missing Property element or Value child yields null
            // here.
            if (listIDOrName == null || siteURL == null)
            {
                return false;
            }

            ExtendProcessWithComplexType(context, process, listIDOrName, siteURL);
            return true;
        }
        /// <summary>
        /// This method is trying to find existing SharePointList complextypes that belongs to the matching site url, and list name value.
        /// The reference would point to the 'list metadata' bts version of a SharePointList complextype ('685' version) .
        /// </summary>
        /// <param name="context"></param>
        /// <param name="process"></param>
        /// <param name="listIDorName">either the guid of the list, or the display name</param>
        /// <param name="sharepointSiteUrl"></param>
        private void ExtendProcessWithComplexType(PoShredInformation context, ComplexType process, string listIDorName, string sharepointSiteUrl)
        {
            // Builds a search reference for the list under the given site address. The first
            // lookup uses it directly.
            TypeRef listLookupTypeRef = ReferenceBuilder.CreateSharepointListReferenceSearch(listIDorName, sharepointSiteUrl);

            // normally this works , because CreateSharepointListReferenceSearch will also populate the displayname and the ListID in the object path id.
            TypeRef referencedListMetadataVersion = context.PoShredContext.FindItem(listLookupTypeRef);

            // for 'well formed sharepoint names' this does not work, because the additional assembly metadata interferes with the itemref lookup.
            // This code is a bit of a kluge / hack to quickly resolve the issue, would have been better be done in the Shredding provider layer.
            Guid listGuid;
            // The fallback scan runs only when the direct lookup found nothing, a local query
            // context exists, and the identifier parses as a GUID. Display names never reach it.
            if (referencedListMetadataVersion == null && context.PoShredContext.LocalQueryContext != null && Guid.TryParse(listIDorName, out listGuid))
            {
                // Try to find an existing SharePointList complextype  - it is most likely a local reference
                TypeRef sharepointListBaseType = ReferenceBuilder.CreateSharepointListReferenceSearch("*", sharepointSiteUrl);
                FindItemsResult findSharepointLists = context.PoShredContext.LocalQueryContext.FindItems(QueryItemOptions.Create(sharepointListBaseType));
                if (findSharepointLists != null && findSharepointLists.Result != null)
                {
                    // Each candidate is loaded with its assembly, and the loop does not stop at a
                    // match. If several lists matched, the last one would be kept.
                    foreach (TypeRef sharepointListReference in findSharepointLists.Result.OfType<TypeRef>())
                    {
                        GetItemResult sharepointListResult = context.PoShredContext.LocalQueryContext.GetItem(GetItemOptions.CreateInclude(sharepointListReference, GetOptionFlags.IncludeAssembly));
                        if (sharepointListResult != null && sharepointListResult.Result is ComplexType && ((ComplexType)sharepointListResult.Result).PropertyValue<Guid>("ListID") == listGuid)
                        {
                            // We have a match - by definition a list with a unique guid can only exist once.
                            referencedListMetadataVersion = ((ComplexType)sharepointListResult.Result).GetReference();
                        }
                    }
                }
            }

            // The member is added even when no list reference was resolved. AlterProcess then
            // finds the member but returns early because it has no ListSetting reference.
            string namespac = process.CreateNamespace();
            ComplexType sharepointListSetting = new ComplexType("SharePointListSetting", namespac, this.CreateProcessBaseType());
            process.Members.Add(sharepointListSetting);

            if (referencedListMetadataVersion != null)
            {
                sharepointListSetting.References.Add(referencedListMetadataVersion);
            }
        }
        /// <inheritdoc/>
        public override void AlterProcess(PoAlterInformation context, ComplexType process)
        {
            // This is the member created by ExtendProcessWithComplexType. Processes that were
            // never extended are left alone.
            var sharepointListSetting = process.GetMember<ComplexType>("SharePointListSetting");
            if (sharepointListSetting == null)
            {
                return;
            }

            // Only a reference inheriting from ListSetting in urn:SourceCode/SharePoint is
            // followed. The member may carry no such reference.
            var listReference = sharepointListSetting.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint"));
            if (listReference == null)
            {
                return;
            }

            // The local variable is replaced by the referenced list setting, fully populated, so
            // its property values can be read.
            sharepointListSetting = context.AlterContext.GetItem<ComplexType>(listReference, GetOptionFlags.FullyPopulatedObject);

            var listIdProp = sharepointListSetting.GetMember<Property>("ListID");
            var siteUrlProp = sharepointListSetting.GetMember<Property>("SiteURL");
            var listDisplayNameProp = sharepointListSetting.GetMember<Property>("ListDisplayName");

            var listId = listIdProp.GetValue();
            var siteUrl = siteUrlProp.GetValue();
            var listDisplayName = listDisplayNameProp.GetValue();

            // Both updates need a site address. The K2_Sharepoint XML is rebuilt from the display
            // name, while InputXML is keyed on the list ID. The display name is passed even when
            // empty, and UpdateInputXml then leaves that node unchanged.
            if (!string.IsNullOrEmpty(siteUrl))
            {
                if (!string.IsNullOrEmpty(listDisplayName))
                {
                    UpdateSharepointXml(context, siteUrl, listDisplayName);
                }

                if (!string.IsNullOrEmpty(listId))
                {
                    UpdateInputXml(context, listId, siteUrl, listDisplayName);
                }
            }
        }

        private void UpdateSharepointXml(PoAlterInformation context, string siteUrl, string listDisplayName)
        {
            // Only the list display name is escaped as a data string; the site address and the
            // "/lists/" path are kept as they are.
            string listUrlValue = siteUrl + "/lists/" + Uri.EscapeDataString(listDisplayName);

            // The Value property object is kept so it can be emptied and refilled below, and is
            // also read as a string.
            var sharepointXmlValue = (PoObject)context.Replacement.Properties("XmlFields").Properties("XmlField").Where(x => (string)x.Property("Name") == "K2_Sharepoint").Properties("Value").FirstOrDefault();

            string xmlString = (string)sharepointXmlValue;
            // A missing or empty K2_Sharepoint field is left untouched.
            if (string.IsNullOrEmpty(xmlString))
            {
                return;
            }

            var xmlDoc = XDocument.Parse(xmlString);

            var siteUrlNode = xmlDoc.Elements("Settings").Elements("SiteUrl").FirstOrDefault();
            var formUrlNode = xmlDoc.Elements("Settings").Elements("FormUrl").FirstOrDefault();
            var sourceUrlValue = xmlDoc.Elements("Settings").Elements("SourceUrl").FirstOrDefault();

            if (siteUrlNode != null)
            {
                // Reverses the stripping done during shredding by appending the task form page to
                // the new site address.
                siteUrlNode.Value = siteUrl + SiteUrlSuffx;
            }

            if (formUrlNode != null && formUrlNode.Value != null)
            {
                // An edit form address stays an edit form. Any other existing value, even one that
                // is not a display form, becomes the display form of the list.
                if (formUrlNode.Value.EndsWith(EditFormSuffix))
                {
                    formUrlNode.Value = listUrlValue + EditFormSuffix;
                }
                else
                {
                    formUrlNode.Value = listUrlValue + DispFormSuffix;
                }
            }

            if (sourceUrlValue != null)
            {
                // The Source parameter is URL-encoded once more on top of the list address, whose
                // name part is already escaped.
                sourceUrlValue.Value = WebUtility.UrlEncode("&Source=" + listUrlValue + AllItemsSuffix);
            }

            // The old content is replaced by the rewritten XML as unformatted CDATA.
            sharepointXmlValue.Clear();
            sharepointXmlValue.Append(new PoValue(xmlDoc.ToString(SaveOptions.DisableFormatting)) { IsCData = true });
        }

        private static void UpdateInputXml(PoAlterInformation context, string listId, string siteUrl, string listDisplayName)
        {
            // This reads the InputXML data field of the replacement object, the same field
            // ExtendProcess prefers during shredding.
            var inputXmlValue = (PoObject)context.Replacement.Properties("DataFields").Properties("DataField").Where(x => (string)x.Property("Name") == "InputXML").Properties("Value").FirstOrDefault();
            string inputXmlString = (string)inputXmlValue;
            if (string.IsNullOrEmpty(inputXmlString))
            {
                return;
            }

            XDocument inputXml = XDocument.Parse(inputXmlString);

            var listIdNode = inputXml.Elements("InputData").Elements("Property").Where(x => (string)x.Element("Name") == "SharePointListID").Elements("Value").FirstOrDefault();
            var siteUrlNode = inputXml.Elements("InputData").Elements("Property").Where(x => (string)x.Element("Name") == "SharePointSiteURL").Elements("Value").FirstOrDefault();
            var listDisplayNameNode = inputXml.Elements("InputData").Elements("Property").Where(x => (string)x.Element("Name") == "ListSmartObjectTitleName").Elements("Value").FirstOrDefault();

            // Each node is replaced only when both the node and the new value exist. Otherwise the
            // old text stays. RemoveAll also drops any attributes on the node.
            if (listIdNode != null && !string.IsNullOrEmpty(listId))
            {
                listIdNode.RemoveAll();
                listIdNode.Add(listId);
            }

            if (siteUrlNode != null && !string.IsNullOrEmpty(siteUrl))
            {
                siteUrlNode.RemoveAll();
                siteUrlNode.Add(siteUrl);
            }

            if (listDisplayNameNode != null && !string.IsNullOrEmpty(listDisplayName))
            {
                listDisplayNameNode.RemoveAll();
                listDisplayNameNode.Add(listDisplayName);
            }

            // InputXML is written back with default formatting and without CDATA, unlike the
            // K2_Sharepoint field.
            inputXmlValue.Clear();
            inputXmlValue.Append(new PoValue(inputXml.ToString()));

            // update simple variables
            var listIdVariable = context.Replacement.Properties("DataFields").Properties("DataField").Where(x => (string)x.Property("Name") == "SharePointListID").Properties("Value").FirstOrDefault();
            // The list ID and site address also exist as separate data fields and are kept in step
            // with InputXML. The display name has no such field here.
            if (listIdVariable != null && !string.IsNullOrEmpty(listId))
            {
                listIdVariable.Clear();
                listIdVariable.Append(new PoValue(listId));
            }
            var siteUrlVariable = context.Replacement.Properties("DataFields").Properties("DataField").Where(x => (string)x.Property("Name") == "SharePointSiteURL").Properties("Value").FirstOrDefault();
            if (siteUrlVariable != null && !string.IsNullOrEmpty(siteUrl))
            {
                siteUrlVariable.Clear();
                siteUrlVariable.Append(new PoValue(siteUrl));
            }
        }
    }
}
