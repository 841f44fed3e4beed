/*
 * Resolves deployment comparison conflicts between a source model and the target environment, and
 * rewrites identifiers so that deployed items line up with items already in the target. Keeping
 * the source only marks and resolves the result. Adopting the target also copies form, view and
 * control Guids from the target copy, refreshes property references to the target type, and
 * removes related results that are already resolved. Other helpers copy unique identifiers from
 * target items or generate fresh Guids when the target has none, remap SmartObject Guids, and
 * rename workflow-related system types after a list rename, collecting renamed items in a static
 * list. String helpers strip characters and find or replace text while skipping positions where an
 * excluded string also matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SourceCode.Deployment.Management;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using System.IO;
using SourceCodeNames = SourceCode.Deployment.Management.Components.Names.SourceCode;
using ModelComplexType = SourceCode.ComponentModel.ComplexType;
using ModelProperty = SourceCode.ComponentModel.Property;

namespace SourceCode.SmartObjects.Services.Deployment
{
    partial class Checklist
    {
        /// <summary>
        /// Holds the items renamed by the workflow/list refactoring, added through AddToList
        /// without duplicates; being static, the list accumulates across every call and session in
        /// the process until something clears it.
        /// </summary>
        private static List<ITypedItem> _itemsToCompare = new List<ITypedItem>();
        private static object mutex = new object();
        private static HashSet<uint> itemsResolved = new HashSet<uint>();

        /// <summary>
        /// Copies one unique property's value from the target copy of an item onto the source item,
        /// but only when the comparison reports a conflicting change; if the target has no copy, or
        /// the source lacks the named member, the source stays unchanged.
        /// </summary>
        private static void UpdateSourcePropertyValueUsingTargetValue(ClientSession session, ComparisonResult result, ModelComplexType sourceItem, String propertyName)
        {
            try
            {
                // The source item's own reference is used for the lookup, so a null result means
                // the target holds no item with that identity.
                var targetMember = (ModelComplexType)session.GetItem(GetItemOptions.CreateInclude(sourceItem.GetReference())).Result;

                if (targetMember != null && result.ConflictType == ConflictType.ConflictingChange)
                {
                    ModelProperty prop = sourceItem.GetMember<ModelProperty>(propertyName);
                    if (prop != null)
                    {
                        // The target property must be flagged Unique and match the name ignoring
                        // case; the first such match supplies the value.
                        ModelProperty targetProperty = targetMember.Members.OfType<ModelProperty>().Where(x => x.Unique && x.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        prop.Value = targetProperty.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Aligns an item's identifiers with the target: items missing from the target get fresh
        /// Guids, and existing items take the target's value for the named property, or for "Id"
        /// when the item has no member with that name.
        /// </summary>
        private static void RefactorItemIdentifiers(ClientSession session, ModelComplexType item, String propertyName)
        {
            // Locking on the item serializes concurrent refactoring of the same item object,
            // because its property values are overwritten in place.
            lock (item)
            {
                try
                {
                    ModelComplexType targetItem = (ModelComplexType)session.GetItem(GetItemOptions.CreateInclude(item.GetReference())).Result;

                    //If the item isn't in the target, it does not exist. For example, during a version upgrade, we will need to generate a new GUID
                    if (targetItem == null)
                    {
                        // Every unique Guid-typed property is regenerated, not only "Id".
                        foreach (ModelProperty oProperty in item.Members.OfType<ModelProperty>().Where(x => x.Unique && x.ReturnType.DataType == ComponentModel.DataType.Guid))
                            oProperty.Value = new ValueRef(Guid.NewGuid());
                        return;
                    }

                    //Now do propertyName and ID.

                    if (propertyName != null)
                    {
                        // This block runs only for a non-null propertyName; with a null name, an
                        // item found in the target keeps its current values.
                        ModelProperty prop = item.GetMember<ModelProperty>(propertyName);
                        if (prop != null)
                        {
                            ModelProperty targetProperty = targetItem.Members.OfType<ModelProperty>().Where(x => x.Unique && x.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                            prop.Value = targetProperty.Value;
                        }
                        else
                        {
                            // Fallback: when the named member is absent, the item's "Id" property
                            // is aligned with the target's unique "Id" instead.
                            prop = item.GetMember<ModelProperty>("Id");
                            if (prop != null)
                            {
                                ModelProperty targetProperty = targetItem.Members.OfType<ModelProperty>().Where(x => x.Unique && x.Name.Equals("Id", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                                prop.Value = targetProperty.Value;
                            }
                        }
                    }
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Acts only when the target has no copy of the item, and then regenerates just the unique
        /// Guid property named "Id", leaving other Guid properties alone; an item that exists in
        /// the target is not changed.
        /// </summary>
        private static void RefactorSharePointItemIdentifiers(ClientSession session, ModelComplexType item)
        {
            ModelComplexType targetItem = (ModelComplexType)session.GetItem(GetItemOptions.CreateInclude(item.GetReference())).Result;

            //If the item isn't in the target, it does not exist. For example, during a version upgrade, we will need to generate a new GUID
            if (targetItem == null)
            {
                foreach (ModelProperty oProperty in item.Members.OfType<ModelProperty>().Where(x => x.Unique && x.ReturnType.DataType == ComponentModel.DataType.Guid && x.Name.Equals("Id", StringComparison.OrdinalIgnoreCase)))
                    oProperty.Value = new ValueRef(Guid.NewGuid());
            }
        }
        /// <summary>
        /// The result is marked to use the given item before being handed to the session, so the
        /// resolution carries that choice.
        /// </summary>
        private static void ResolveResultToUseSource(ClientSession session, ComparisonResult result, ITypedItem item)
        {
            result.UseSource(item);
            session.ResolveConflict(result);
        }
        /// <summary>
        /// Adopts the target version and then repairs identifiers so source content points at
        /// target objects. The order is: choose the target and synchronize, copy form/view and
        /// control Guids, refresh property references to the target type, resolve, then drop
        /// related results already resolved. A null target returns without resolving anything.
        /// </summary>
        private static void ResolveResultToUseTarget(ClientSession session, ComparisonResult result, ITypedItem target)
        {
            try
            {
                if (target == null) return;

                result.UseTarget(target, true);
                session.Synchronize();

                //Do the form guid thing, if you are a view or form.
                if (target.IsInheritedFrom("View", XmlNamespace.SmartForms) || target.IsInheritedFrom("Form", XmlNamespace.SmartForms))
                {
                    // The item is fetched by the target's type reference; if the session returns
                    // none, both Guid copies are skipped.
                    ModelComplexType targetItem = (ModelComplexType)session.GetItem(GetItemOptions.CreateInclude((TypeRef)target)).Result;
                    if (targetItem != null)
                    {
                        //Form Guids are exceptional, as they relate to complete items, no properties.
                        ModelProperty guidProperty = ((ModelComplexType)result.Source).GetMember<ModelProperty>("Guid");
                        if (guidProperty != null)
                        {
                            // Gives the form or view itself the target's unique "Guid", so the
                            // deployed item keeps the identity it already has in the target.
                            var p = targetItem.Members.OfType<ModelProperty>().Where(x => x.Unique && x.Name.Equals("Guid", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                            guidProperty.Value = p.Value;
                        }

                        //Get the children, can be just controls
                        IEnumerable<ModelProperty> sourceGuids = (((ModelComplexType)result.Source)).FindItems<ModelProperty>(x => x.Name.Equals("Guid", StringComparison.OrdinalIgnoreCase) && x.DeclaringParent.IsInheritedFrom("Control", XmlNamespace.SmartForms));
                        // Both sets hold only properties named "Guid" whose declaring parent
                        // inherits from the SmartForms Control type.
                        IEnumerable<ModelProperty> targetGuids = targetItem.FindItems<ModelProperty>(x => x.Name.Equals("Guid", StringComparison.OrdinalIgnoreCase) && x.DeclaringParent.IsInheritedFrom("Control", XmlNamespace.SmartForms));

                        //Now work your magic
                        foreach (ModelProperty s in sourceGuids)
                        {
                            foreach (ModelProperty t in targetGuids)
                            {
                                // Since both sets contain only properties named "Guid", the name
                                // test always passes and the namespace decides the match; if
                                // several target controls share a namespace, the last one in
                                // targetGuids supplies the value.
                                if (string.Equals(s.Name, t.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(s.Namespace, t.Namespace, StringComparison.OrdinalIgnoreCase))
                                {
                                    s.Value = t.Value; //Yes, match and then do the fix.
                                }
                            }
                        }
                    }
                }

                //Deal with form or control changes
                foreach (TypeRef refer in session.Model.GetModelItemsByName<TypeRef>(target.Name, target.Namespace))
                {
                    // Only type references that are the Target of their parent PropertyRef are
                    // handled; other places where the same type name appears are skipped.
                    if (refer.ParentItem is PropertyRef && ((PropertyRef)refer.ParentItem).Target.Equals(refer))
                    {
                        PropertyRef property = (PropertyRef)refer.ParentItem;
                        // The referenced property is fetched from the session, and its value is
                        // copied onto the PropertyRef only when it is a ValueRef; null or other
                        // values leave the reference as it was.
                        ModelProperty parent = session.GetItem(GetItemOptions.CreateInclude(property)).Result as ModelProperty;
                        if (parent != null && parent.Value != null && parent.Value is ValueRef)
                        {
                            property.Value = parent.Value;
                        }
                    }
                }

                //Now fix the conflict
                session.ResolveConflict(result);

                //Remove the related conflicts that are already resolved.
                if (result.Source is ModelComplexType)
                {
                    // ComparisonSync serializes access to the results while entries are removed,
                    // and ToList takes a snapshot so that RemoveConflict does not change the
                    // sequence being enumerated.
                    lock (session.ComparisonSync)
                    {
                        // Related results are those returned for the source item's Id; only those
                        // already marked Resolved are removed, and unresolved ones stay.
                        foreach (ComparisonResult cr in session.ComparisonResults.GetRelated(result.SourceId).ToList())
                        {
                            if (cr.Status == ComparisonResultStatus.Resolved)
                            {
                                session.RemoveConflict(cr);
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Renames system workflow, process and SharePoint workflow-setting types whose names carry
        /// an old list name, so that they carry the new list name and site name, and records each
        /// item whose Name was rewritten. Example with old list "MyList", new list "Orders" and
        /// site "Finance": Name "HR Site MyList\MyList Approval" yields the prefix "HR Site" and
        /// becomes "Finance Orders\Orders Approval".
        /// </summary>
        static void RefactorWorkflowNameToPrefixListName(ClientSession session, Model model, string oldListName, string listName, string siteName)
        {
            try
            {
                IEnumerable<ModelComplexType> complextTypes = model.Members
                 .OfType<ModelComplexType>()
                 .Where(x =>
                     x.Flags.Contains(ComplexTypeFlags.System)
                     && (x.IsInheritedFrom("Process", XmlNamespace.Workflow)
                        || x.IsInheritedFrom("Workflow", XmlNamespace.Workflow)
                        || x.IsInheritedFrom("WorkflowSetting", XmlNamespace.SharePoint)));

                // The compact forms drop unsupported characters; they drive the case-insensitive
                // filter and the text placed in the second name segment.
                string oldListNameReplaced = RemoveSpecialCharacters(oldListName, false);
                string newListNameReplaced = RemoveSpecialCharacters(listName, false);

                // Only names that contain the old list name and do not yet contain the new one are
                // processed, so an item that already carries the new name is not renamed again.
                var matchedComplexTypes = complextTypes.Where(x => x.Name.IndexOf(oldListNameReplaced, StringComparison.OrdinalIgnoreCase) > -1 && x.Name.IndexOf(newListNameReplaced, StringComparison.OrdinalIgnoreCase) == -1);

                // The spaced forms turn unsupported characters into spaces; temp2 locates the old
                // name inside the item name, and temp1 replaces it in the first segment.
                string temp2 = RemoveSpecialCharacters(oldListName, true);
                string temp1 = RemoveSpecialCharacters(listName, true);

                foreach (ModelComplexType x in matchedComplexTypes)
                {
                    string temp3 = string.Empty;

                    // The spaced old list name does not occur in this name, so there is no prefix to take.
                    int oldNameIndex = x.Name.IndexOf(temp2);
                    // string.IndexOf(string) is culture-sensitive and case-sensitive here, unlike
                    // the ignore-case filter above, so a name can pass the filter and still be
                    // skipped.
                    if (oldNameIndex < 0)
                        continue;

                    //Something odd in the code that may never happen.
                    if (string.IsNullOrEmpty(x.Name.Substring(0, oldNameIndex)))
                    {
                        //We could not find the Workflow name within the SO name. Something is very odd in the original solution.
                        return;
                    }

                    // temp3 is the text before the old name minus its last character; in the
                    // example the old name sits at index 8, giving "HR Site". An empty prefix has
                    // already exited the whole method above, leaving any remaining items
                    // untouched.
                    temp3 = x.Name.Substring(0, oldNameIndex - 1);

                    // The site name is reduced in the spaced form so that it can stand in for the
                    // prefix.
                    string temp4 = RemoveSpecialCharacters(siteName, true);

                    string[] xs = x.Name.Split('\\');
                    // Name is only rewritten when it splits on a backslash into at least two parts
                    // and the first two are non-empty.
                    if (xs.Length > 1 && !string.IsNullOrEmpty(xs[0]) && !string.IsNullOrEmpty(xs[1]))
                    {
                        if (xs[0].Contains(oldListNameReplaced))
                        {
                            // The list name is swapped first and the prefix second, so "HR Site
                            // MyList" becomes "HR Site Orders" and then "Finance Orders"; these
                            // are ordinal, case-sensitive string.Replace calls.
                            xs[0] = xs[0].Replace(oldListNameReplaced, temp1).Replace(temp3, temp4);
                        }
                        else
                        {
                            xs[0] = xs[0].Replace(temp2, temp1).Replace(temp3, temp4);
                        }

                        // The second segment takes the compact new name, so "MyList Approval"
                        // becomes "Orders Approval".
                        if (xs[1].Contains(temp2))
                        {
                            xs[1] = xs[1].Replace(temp2, newListNameReplaced);
                        }
                        else
                        {
                            xs[1] = xs[1].Replace(oldListNameReplaced, newListNameReplaced);
                        }

                        x.Name = xs[0] + @"\" + xs[1];
                        // Only items whose Name was rewritten are recorded; a change to
                        // DisplayName alone does not add the item.
                        AddToList(x);
                    }

                    // DisplayName follows the same two-segment rules, and a display name with no
                    // backslash gets only the first-segment rule.
                    string[] disNames = x.DisplayName.Split('\\');
                    if (disNames.Length > 1 && !string.IsNullOrEmpty(disNames[0]) && !string.IsNullOrEmpty(disNames[1]))
                    {
                        if (disNames[0].Contains(oldListNameReplaced))
                        {
                            disNames[0] = disNames[0].Replace(oldListNameReplaced, temp1).Replace(temp3, temp4);
                        }
                        else
                        {
                            disNames[0] = disNames[0].Replace(temp2, temp1).Replace(temp3, temp4);
                        }

                        if (disNames[1].Contains(temp2))
                        {
                            disNames[1] = disNames[1].Replace(temp2, newListNameReplaced);
                        }
                        else
                        {
                            disNames[1] = disNames[1].Replace(oldListNameReplaced, newListNameReplaced);
                        }
                        x.DisplayName = disNames[0] + @"\" + disNames[1];
                    }
                    else if (disNames.Length == 1)
                    {
                        if (disNames[0].Contains(oldListNameReplaced))
                        {
                            disNames[0] = disNames[0].Replace(oldListNameReplaced, temp1).Replace(temp3, temp4);
                        }
                        else
                        {
                            disNames[0] = disNames[0].Replace(temp2, temp1).Replace(temp3, temp4);
                        }
                        x.DisplayName = disNames[0];
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Makes a SmartObject's "Guid" property equal its comparison target's "Guid" when both are
        /// Guid-typed and their values differ, committing the change in a named changeset. The
        /// target comes from the session's comparison result for the type's Id and may be a complex
        /// type or a type reference resolved to one; if neither yields a complex type, nothing
        /// changes.
        /// </summary>
        static void RefactorSpSmoGuid(ClientSession session, ModelComplexType complexType)
        {
            ModelProperty sourceProperty = (ModelProperty)complexType.Members.Where(x => x.Name.Equals("Guid", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            var targetItem = session.ComparisonResults[complexType.Id].Target;

            if (targetItem != null)
            {
                ModelComplexType targetComplexType = null;
                if (targetItem is ModelComplexType)
                {
                    targetComplexType = (ModelComplexType)targetItem;
                }
                else if (targetItem is TypeRef)
                {
                    targetComplexType = ComplexType.GetComplexTypeFromTypeRef(session, (TypeRef)targetItem);
                }

                if (targetComplexType != null)
                {
                    ModelProperty targetProperty = (ModelProperty)targetComplexType.Members.Where(x => x.Name.Equals("Guid", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    if (sourceProperty.ReturnType.DataType == DataType.Guid && targetProperty.ReturnType.DataType == DataType.Guid)
                    {
                        // Parsing compares Guid values rather than text, so differently cased
                        // spellings of the same Guid count as equal; Guid.Parse throws on text
                        // that is not a Guid.
                        Guid sourceValue = Guid.Parse(sourceProperty.GetValue());
                        Guid targetValue = Guid.Parse(targetProperty.GetValue());
                        if (!sourceValue.Equals(targetValue))
                        {
                            using (var changeset = complexType.Model.CreateChangeset("SMO Guid Remapping"))
                            {
                                sourceProperty.Value = targetProperty.Value;
                                changeset.Commit();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps ASCII letters, digits, spaces and hyphens. Other characters are dropped, or become
        /// one space when useSpace is true, and a '.' adds a further space either way. Example:
        /// "My.List_1" gives "My List1" without useSpace and "My  List 1" (two spaces for the dot)
        /// with it. inputString must not be null.
        /// </summary>
        static String RemoveSpecialCharacters(String inputString, bool useSpace)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < inputString.Length; i++)
            {
                if ((inputString[i] >= 'A' && inputString[i] <= 'Z')
                    || (inputString[i] >= 'a' && inputString[i] <= 'z')
                    || (inputString[i] >= '0' && inputString[i] <= '9')
                    || (inputString[i] == ' ')
                    || (inputString[i] == '-'))
                {
                    sb.Append(inputString[i]);
                }
                else if (useSpace)
                {
                    sb.Append(" ");
                }

                if (inputString[i] == '.')
                {
                    sb.Append(" ");
                }

            }

            return sb.ToString();
        }

        /// <summary>
        /// Replaces case-insensitive occurrences of search, except where butNot also matches from
        /// the same index. Example: subject "ab abc", search "ab", butNot "abc" and replacement "X"
        /// give "X abc": at index 0 the space breaks butNot, so "ab" is replaced, while at index 3
        /// "abc" matches butNot and the text is copied. A subject equal to search as a whole
        /// returns the replacement directly.
        /// </summary>
        static String Replace(string subject, string search, string butNot, string replacement)
        {
            if (String.IsNullOrEmpty(subject))
                return subject;
            if (subject.Equals(search, StringComparison.OrdinalIgnoreCase))
                return replacement;
            StringBuilder output = new StringBuilder(subject.Length);
            for (int x = 0; x < subject.Length; x++)
            {
                // Positions where search can no longer fit are copied unchanged.
                if (x > subject.Length - search.Length)
                {
                    output.Append(subject[x]);
                    continue;
                }
                // Enough characters are checked to cover the longer of search and butNot, capped
                // at what remains; butNot can only block a match when it fits entirely in the
                // remaining text.
                int totalSteps = Math.Min(Math.Max(search.Length, butNot.Length), subject.Length - x);
                bool butNotComplete = x <= subject.Length - butNot.Length;
                bool searchComplete = x <= subject.Length - search.Length;
                // The loop stops as soon as search fails to match, because butNot no longer
                // matters then.
                for (int y = 0; y < totalSteps & searchComplete; y++)
                {
                    String oneChar = subject[x + y].ToString();
                    if (y < search.Length)
                    {
                        if (!String.Equals(search[y].ToString(), oneChar, StringComparison.OrdinalIgnoreCase))
                        {
                            searchComplete = false;
                        }
                    }
                    if (butNotComplete && y < butNot.Length)
                    {
                        if (!String.Equals(butNot[y].ToString(), oneChar, StringComparison.OrdinalIgnoreCase))
                        {
                            butNotComplete = false;
                        }
                    }
                }
                searchComplete &= !butNotComplete;
                if (searchComplete)
                {
                    output.Append(replacement);
                    // Skips past the matched text; the loop's own increment covers the last
                    // character.
                    x += search.Length - 1;
                }
                else
                {
                    output.Append(subject[x]);
                }
            }
            return output.ToString();
        }

        /// <summary>
        /// Returns the first index from startIndex where search occurs (ignoring case) and butNot
        /// does not also start there, or -1. When search is longer than butNot, a plain
        /// case-insensitive search is used with no exclusion check. Example: in "abc ab" with
        /// search "ab" and butNot "abc", the hit at 0 is followed by "abc", so the scan moves on
        /// and returns 4, where butNot no longer fits.
        /// </summary>
        static int IndexOf(string subject, string search, string butNot, int startIndex = 0)
        {
            if (search.Length > butNot.Length)
            {
                return subject.IndexOf(search, startIndex, StringComparison.OrdinalIgnoreCase);
            }

            int returnValue = startIndex;
            while (returnValue < subject.Length && (returnValue = subject.IndexOf(search, returnValue, StringComparison.OrdinalIgnoreCase)) != -1)
            {
                if (returnValue + butNot.Length > subject.Length)
                {
                    return returnValue;
                }

                // The exclusion check compares characters exactly, so it is case-sensitive even
                // though matching on search ignores case.
                for (int x = 0; x < butNot.Length; x++)
                {
                    if (subject[returnValue + x] != butNot[x])
                        return returnValue;
                }
                // Resumes one past the rejected hit, so overlapping occurrences are still found.
                returnValue++;
            }
            return -1;
        }


        /// <summary>
        /// Backward counterpart of IndexOf with the same exclusion rule but no length shortcut.
        /// Example: in "ab abc" with search "ab" and butNot "abc", the hit at 3 is rejected because
        /// "abc" starts there, the scan restarts at 2 and returns 0. An empty subject starts at -1
        /// and returns -1.
        /// </summary>
        static int LastIndexOf(string subject, string search, string butNot)
        {
            int returnValue = subject.Length - 1;
            while (returnValue >= 0 && (returnValue = subject.LastIndexOf(search, returnValue, StringComparison.OrdinalIgnoreCase)) != -1)
            {
                if (returnValue + butNot.Length > subject.Length)
                {
                    return returnValue;
                }

                for (int x = 0; x < butNot.Length; x++)
                {
                    if (subject[returnValue + x] != butNot[x])
                        return returnValue;
                }
                returnValue--;
            }
            return -1;
        }

        private static void AddToList(ITypedItem item)
        {
            // Contains relies on the item's Equals, so an item equal to one already recorded is
            // not added again.
            if (!_itemsToCompare.Contains(item))
            {
                _itemsToCompare.Add(item);
            }
        }

        /// <summary>
        /// Returns the Title of the SharePoint site that the service object references, or null
        /// when there is no Site reference or the lookup returns nothing. The Title is read in the
        /// namespace of the site type's first member and dereferenced from its ValueRef to the
        /// stored value.
        /// </summary>
        private static String GetSiteName(ClientSession clientSession, ModelComplexType targetSmartObjectServiceObjectComplexType)
        {
            var refer = targetSmartObjectServiceObjectComplexType.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("Site", XmlNamespace.SharePoint)).FirstOrDefault();
            if (refer != null)
            {
                ModelComplexType complexType = (ModelComplexType)clientSession.GetItem(GetItemOptions.Create(refer)).Result;
                if (complexType != null)
                {
                    //We should not rely upon the order of this enumerator, but the site object does not have a baseitem to overwrite the title value, so it is safe for now.
                    string nameSpace = complexType.Members[0].Namespace;
                    return complexType.GetMember<ModelProperty>("Title", nameSpace).Value.GetValueRefFromReference().Value.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Twenty-five result property names in a fixed order, held in a static field.
        /// </summary>
        private static string[] _allReturnProperties = new string[] { "SessionName", "ComplexTypeId", "DisplayName", "ItemName", "ItemNamespace", "ItemBaseDisplayName", "ItemBaseTypeName", "ItemBaseTypeNamespace", "ItemImagePath", "MessageTypeImagePath", "Message", "HasTarget", "UseTarget", "AllowUseSource", "AllowUseTarget", "Resolved", "ExistingItemDisplayName", "ExistingItemName", "ExistingItemNamespace", "ConfigureUrl", "IsExcluded", "DefaultFormName", "DefaultFormDisplayName", "IsSystem", "TargetItemImagePath" };
    }
}
