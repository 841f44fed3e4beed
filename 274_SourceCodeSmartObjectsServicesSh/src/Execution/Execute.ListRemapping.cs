/*
 * Builds DataTable rows for remapping SharePoint lists and fields in a deployment client session.
 * Source-side rows come from the session's model and its comparison errors. Target-side rows come
 * from items fetched again through the session. Each table method appends rows with fixed column
 * names to the table it is given and returns that same table. Field rows are tagged "ModelField"
 * or "ServerField", and list rows "ModelList" or "ServerList". Several target lookups call
 * ExpireItemCache on a reference before fetching it.
 */
using SourceCode.ComponentModel;
using SourceCode.Deployment.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    /// <summary>
    /// List Integration
    /// </summary>
    public partial class Execute
    {
        /// <summary>
        /// Get Source List Fields with Related Changes
        /// </summary>
        /// <param name="session"></param>
        /// <param name="resultTable"></param>
        /// <param name="primaryLists"></param>
        /// <returns></returns>
        private DataTable GetSourceListFields(ClientSession session, DataTable resultTable, HashSet<TypeRef> primaryLists)
        {
            // Only comparison errors that IsFieldChange accepts are used, and Distinct drops
            // duplicate results before matching.
            var results = session.ComparisonResults.Errors.Where(IsFieldChange).Distinct();
            var resultListFields = new HashSet<TypeRef>();

            foreach (var cr in results)
            {
                var sourceItem = cr.Source;
                var sourceFormalNamespace = FormalNamespace.Parse(sourceItem.Namespace);
                var fieldsListName = sourceFormalNamespace.ObjectName;
                // A changed field counts only when the object name parsed from its namespace
                // equals the name of one of the primary lists.
                if (primaryLists.Where(x => x.Name == fieldsListName).Any())
                {
                    resultListFields.Add(cr.Source as TypeRef);
                }
            }

            // Keyed by the target's UniqueName, so a field referenced from several proxy types
            // still produces a single row.
            var fieldsAlreadyExisted = new HashSet<string>();

            // Only proxy complex types that reference a list are scanned for property references
            // to the changed fields.
            foreach (var ov in session.Model.Members.OfType<ComplexType>().Where(IsProxy))
            {
                if (ov.References.OfType<TypeRef>().Any(IsList))
                {
                    // Sorting by the string form keeps the row order the same from run to run.
                    foreach (var missingItem in resultListFields.OrderBy(x => x.ToString()))
                    {
                        // Picks this proxy's property references whose target equals the changed
                        // field.
                        foreach (PropertyRef field in ov.References.OfType<PropertyRef>().Where(x => ((TypeRef)x.Target).Equals(missingItem)))
                        {
                            if (!fieldsAlreadyExisted.Contains(field.Target.UniqueName))
                            {
                                var fieldrow = resultTable.NewRow();
                                fieldrow["TypeRefId"] = field.Target.Id;
                                fieldrow["k2_Int_Result"] = session.Name;
                                fieldrow["FieldName"] = field.Target.Name;
                                // Model fields get an empty FieldType and are reported as Missing,
                                // since they were found only through comparison errors.
                                fieldrow["FieldType"] = "";
                                fieldrow["FieldStatus"] = ConflictType.Missing.ToString();
                                fieldrow["FieldNamespace"] = (field.Target as TypeRef).Namespace;
                                fieldrow["TargetItemDisplayName"] = GetPackageFieldDisplayName(field);
                                fieldrow["SourceType"] = "ModelField";

                                fieldsAlreadyExisted.Add(field.Target.UniqueName);
                                resultTable.Rows.Add(fieldrow);
                            }
                        }
                    }
                }
            }

            return resultTable;
        }

        /// <summary>
        /// Get Package's Fields with Related Changes 
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private string GetPackageFieldDisplayName(PropertyRef field)
        {
            // A field name may end with its internal name in parentheses. For "Due Date (DueDate)"
            // with internal value "DueDate", LastIndexOf returns 9 and Substring(0, 8) gives "Due
            // Date"; the extra minus one drops the space before the parenthesis.
            var fieldName = field.Target.Name;
            var fieldInternalName = field.GetValueRefFromReference().Value.ToString();
            var fieldNameIndex = fieldName.LastIndexOf("(" + fieldInternalName + ")");

            // When the suffix is absent, the full target name is returned unchanged.
            if (fieldNameIndex > -1)
            {
                fieldName = fieldName.Substring(0, fieldNameIndex - 1);
            }
            return fieldName;
        }

        /// <summary>
        /// Get Target List Fields with Related Changes
        /// </summary>
        /// <param name="session"></param>
        /// <param name="resultTable"></param>
        /// <param name="primaryLists"></param>
        /// <returns></returns>
        private DataTable GetTargetListFields(ClientSession session, DataTable resultTable, HashSet<TypeRef> primaryLists)
        {
            // A mutable copy of the primary list names; a name is removed once matched so each
            // list's fields are gathered once, and an empty copy makes the later service objects
            // skip all work.
            var primaryListsTemp = new List<string>();
            primaryLists.ToList().ForEach(x => primaryListsTemp.Add(x.Name));
            // Case-insensitive set of field unique names used to suppress rows already produced.
            var addedFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var ov in session.Model.Members.OfType<ComplexType>().Where(x => x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")))
            {
                if (primaryListsTemp.Count > 0 && ov.References.OfType<TypeRef>().Any(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint")))
                {
                    // Fetches the server copy of the service object by its reference, so the list
                    // references come from the target rather than the model.
                    var targetOv = session.GetItem(GetItemOptions.Create(ov.GetReference())).Result as ComplexType;
                    if (targetOv != null)
                    {
                        foreach (var tempReference in targetOv.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint")))
                        {
                            var targetRef = tempReference;
                            // List names are matched ignoring case.
                            if (targetRef != null && primaryListsTemp.Any(x => x.Equals(targetRef.Name, StringComparison.OrdinalIgnoreCase)))
                            {
                                primaryListsTemp.Remove(targetRef.Name);
                                // The set is replaced by what GetResolvedFields returns for this
                                // list, and fields in that set are excluded from the rows below.
                                addedFields = GetResolvedFields(session, addedFields, targetRef);

                                var fieldNamespace = new FormalNamespace(targetRef.Namespace.ToString(), targetRef.Name);
                                // A "*" name with a Field base type under the list's own namespace
                                // forms a query for every field of that list.
                                var fieldTypeRef = new TypeRef("*", fieldNamespace.ToString(), new TypeRef("Field", "urn:SourceCode/SharePoint", null));

                                // The cache entry is expired before querying so the field list is
                                // fetched again.
                                session.ExpireItemCache(fieldTypeRef);

                                var fields = session.FindItems(QueryItemOptions.Create(fieldTypeRef));
                                if (fields != null)
                                {
                                    foreach (var fieldRef in fields.Result.OrderBy(x => x.Name))
                                    {
                                        // If the cached lookup yields nothing, the entry is
                                        // expired and the fetch is tried once more.
                                        var field = session.GetItem(GetItemOptions.Create(fieldRef)).Result as ComplexType;
                                        if (field == null)
                                        {
                                            session.ExpireItemCache(fieldRef);
                                            field = session.GetItem(GetItemOptions.Create(fieldRef)).Result as ComplexType;
                                        }
                                        // Fields already added and fields flagged Secure produce
                                        // no row.
                                        if (field != null && !addedFields.Contains(field.UniqueName, StringComparer.OrdinalIgnoreCase) && !field.Flags.Contains(ComplexTypeFlags.Secure))
                                        {
                                            var fieldrow = resultTable.NewRow();
                                            fieldrow["TypeRefId"] = field.Id;
                                            fieldrow["k2_Int_Result"] = session.Name;
                                            fieldrow["FieldName"] = field.Name;
                                            // The display title is read from the FieldTitle
                                            // member, looked up in the namespace of the field's
                                            // first member.
                                            fieldrow["TargetItemDisplayName"] = field.GetMember<Property>("FieldTitle", field.Members[0].Namespace).GetValue();
                                            fieldrow["FieldType"] = "";
                                            fieldrow["FieldStatus"] = ConflictType.Missing.ToString();
                                            fieldrow["FieldNamespace"] = (field as TypedItemBase).Namespace;

                                            // Hidden holds the IsHidden value as text, or "False"
                                            // when the field has no such member.
                                            var isHiddenMember = field.Members.FirstOrDefault(f => f.Name.ToString().Equals("IsHidden", StringComparison.OrdinalIgnoreCase));
                                            if (isHiddenMember != null)
                                            {
                                                var hiddenValue = (isHiddenMember as Property).GetValue();
                                                fieldrow["Hidden"] = hiddenValue.ToString();
                                            }
                                            else
                                            {
                                                fieldrow["Hidden"] = false.ToString();
                                            }
                                            fieldrow["SourceType"] = "ServerField";
                                            // Recording the unique name keeps a field shared by
                                            // several lists from appearing twice.
                                            addedFields.Add(field.UniqueName);
                                            resultTable.Rows.Add(fieldrow);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return resultTable;
        }

        /// <summary>
        /// Get Lookup Source Lists for Remapping
        /// </summary>
        /// <param name="session"></param>
        /// <param name="resultTable"></param>
        /// <param name="lookupLists"></param>
        /// <returns></returns>
        private DataTable GetSourceListsForRemapping(ClientSession session, DataTable resultTable, HashSet<TypeRef> lookupLists)
        {
            // Rows are ordered by DisplayName, though the display name column is filled with Name.
            foreach (var item in lookupLists.OrderBy(x => x.DisplayName))
            {
                var targetItem = item;
                var listrow = resultTable.NewRow();
                listrow["ComplexTypeId"] = targetItem.Id;
                listrow["ComplexTypeDisplayName"] = item.Name;
                listrow["ComplexTypeName"] = item.Name;
                listrow["ComplexTypeNamespace"] = targetItem.Namespace;
                listrow["BasetypeName"] = targetItem.BaseType.Name;
                listrow["BasetypeNamespace"] = targetItem.BaseType.Namespace;
                // Source lists start with no chosen target and unresolved, for the remapping step
                // to fill in.
                listrow["ConflictHasTarget"] = false;
                listrow["ConflictIsResolved"] = false;
                listrow["SourceType"] = "ModelList";
                resultTable.Rows.Add(listrow);
            }

            return resultTable;
        }

        /// <summary>
        /// Get Look up Target Lists for Remapping
        /// </summary>
        /// <param name="session"></param>
        /// <param name="resultTable"></param>
        /// <param name="primaryLists"></param>
        /// <returns></returns>
        private DataTable GetTargetListsForRemapping(ClientSession session, DataTable resultTable, HashSet<TypeRef> primaryLists)
        {
            // Only the first primary list is used; First throws on an empty set, and a failed
            // fetch throws with the list name in the message.
            var targetList = session.GetItem(GetItemOptions.Create(primaryLists.First())).Result as ComplexType;
            if (targetList == null)
            {
                throw new NullReferenceException(string.Format(Resources.generatePackage_targetList_not_found, primaryLists.First().Name));
            }
            // The four list settings below are all required; a missing one throws
            // ArgumentNullException naming that member.
            var idProperty = targetList.Members.OfType<Property>().Where(x => x.Name.Equals("Id")).FirstOrDefault();
            var relativeUrlProperty = targetList.Members.OfType<Property>().Where(x => x.Name.Equals("ListRelativeUrl")).FirstOrDefault();
            var listNameProperty = targetList.Members.OfType<Property>().Where(x => x.Name.Equals("ListEntityTypeName")).FirstOrDefault();
            var siteUrlProperty = targetList.Members.OfType<Property>().Where(x => x.Name.Equals("ListSiteRootwebUrl")).FirstOrDefault();
            var listTitle = string.Empty;


            if (idProperty is null)
            {
                throw new ArgumentNullException("Id", Resources.generatePackage_ListSetting_member_not_found);
            }
            if (relativeUrlProperty is null)
            {
                throw new ArgumentNullException("ListRelativeUrl", Resources.generatePackage_ListSetting_member_not_found);
            }
            if (listNameProperty is null)
            {
                throw new ArgumentNullException("ListEntityTypeName", Resources.generatePackage_ListSetting_member_not_found);
            }
            if (siteUrlProperty is null)
            {
                throw new ArgumentNullException("ListSiteRootwebUrl", Resources.generatePackage_ListSetting_member_not_found);
            }


            // Integration settings are looked up by the list Id; if several rows come back, the
            // last row's display name wins, and no rows leave the title empty.
            foreach (DataRow targetRow in _execute.GetSharePointIntegrationSettings(null, Guid.Parse(idProperty.GetValue()), null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null).Rows)
            {
                listTitle = targetRow["ListDisplayName"].ToString();
            }

            if (string.IsNullOrEmpty(listTitle))
            {
                throw new ArgumentNullException("Title", Resources.generatePackage_ListSetting_member_not_found);
            }


            // The service object's namespace name comes from the site URL's display name. Its
            // system name comes from the site URL, list title, relative URL and entity type name,
            // and these together locate the service object on the server.
            var smoName = ServiceInstanceArtifactNaming.GetNameFromDisplay(ServiceInstanceArtifactNaming.GenerateInstanceDisplayName(siteUrlProperty.GetValue()));
            var toname = ServiceInstanceArtifactNaming.GenerateServiceObjectSystemName(siteUrlProperty.GetValue(), listTitle, relativeUrlProperty.GetValue(), listNameProperty.GetValue());

            var baseRef = new TypeRef("ServiceObject", "urn:SourceCode/SmartObjects");
            var smoTypeFormalNamespace = new FormalNamespace("urn:SourceCode/SmartObjects/ServiceObject", smoName);
            TypeRef serviceObjectRef = new TypeRef(toname, smoTypeFormalNamespace.ToString(), baseRef);
            // Expired so the service object is fetched again rather than taken from the cache.
            session.ExpireItemCache(serviceObjectRef);

            var smo = session.GetItem(GetItemOptions.Create(serviceObjectRef)).Result as ComplexType;

            var addedFields = new HashSet<string>();

            // Only member references whose target is a list type are considered.
            foreach (var member in smo.References.OfType<MemberRefBase>().Where(x => x.Target is TypeRef && (x.Target as TypeRef).IsInheritedFrom("List", "urn:SourceCode/SharePoint")))
            {

                // Primary lists are skipped, matched by name ignoring case, so only the other
                // lists the service object references, such as lookup lists, become target rows.
                if (!primaryLists.Any(x => x.Name.Equals(member.Target.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    var targetOv = session.GetItem(GetItemOptions.Create(member.Target as TypeRef)).Result as ComplexType;
                    // Here the set holds list names, so each target list yields one row even if
                    // several members reference it.
                    if (targetOv != null && !addedFields.Contains(targetOv.Name))
                    {
                        var listrow = resultTable.NewRow();
                        listrow["ComplexTypeId"] = targetOv.Id;
                        listrow["TargetItemDisplayName"] = targetOv.Name;
                        listrow["TargetItemName"] = targetOv.Name;
                        listrow["TargetItemNamespace"] = targetOv.Namespace;
                        listrow["BasetypeName"] = targetOv.BaseType.Name;
                        listrow["BasetypeNamespace"] = targetOv.BaseType.Namespace;
                        listrow["SourceType"] = "ServerList";
                        // ListId is read from the list's Id member, looked up in the namespace of
                        // its first member.
                        listrow["ListId"] = targetOv.GetMember<Property>("Id", targetOv.Members[0].Namespace).GetValue();
                        resultTable.Rows.Add(listrow);
                        addedFields.Add(targetOv.Name);
                    }
                }
            }

            return resultTable;
        }
    }
}
