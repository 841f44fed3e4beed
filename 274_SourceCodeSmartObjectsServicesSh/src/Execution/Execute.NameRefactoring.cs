using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using SourceCode;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// Renames persistent SmartObjects, SmartObject data, forms and views whose name holds
        /// oldSmoSystemName. Every matching item goes into refactoredItems, keyed by Id and added
        /// once. Only the renamed ones go into refactoredIds.
        /// </summary>
        private static void RefactorAllObjectsToSmoName(IModel model, string oldSmoSystemName, string newSmoSystemName, ref HashSet<uint> refactoredIds, ref Dictionary<uint, ITypedItem> refactoredItems)
        {
            // Persistent is required, so only stored items are renamed.
            foreach (var item in model.Members.OfType<ComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.Persistent) && (x.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects") || x.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects")
                                       || x.IsInheritedFrom("Form", "urn:SourceCode/SmartForms") || x.IsInheritedFrom("View", "urn:SourceCode/SmartForms"))))
            {
                // An item can sit in refactoredItems without being changed, so callers must read
                // refactoredIds to learn what was renamed.
                bool changed = false;
                //check if oldSmoSystemName is a substring of ModelItem name if so replace it with the new name
                if (IndexOf(item.Name, oldSmoSystemName, newSmoSystemName) >= 0)
                {
                    // An exact match, ignoring case, is replaced whole instead of spliced.
                    if (item.Name.Equals(oldSmoSystemName, StringComparison.OrdinalIgnoreCase))
                    {
                        var newSmoName = newSmoSystemName;
                        if (!item.Name.Equals(newSmoName, StringComparison.OrdinalIgnoreCase))
                        {
                            item.Name = newSmoName;
                            changed = true;
                        }
                    }
                    else
                    {
                        var index = item.Name.IndexOf(oldSmoSystemName, StringComparison.OrdinalIgnoreCase);
                        // Splices the first hit ignoring case. "Tasks_Form" with old "Tasks" and
                        // new "Tasks_Site1" becomes "Tasks_Site1_Form".
                        var newName = item.Name.Remove(index, oldSmoSystemName.Length).Insert(index, newSmoSystemName);
                        // A change in case alone does not count as a rename.
                        if (!item.Name.Equals(newName, StringComparison.OrdinalIgnoreCase))
                        {
                            item.Name = newName;
                            changed = true;

                        }
                    }
                }
                if (changed)
                {
                    refactoredIds.Add(item.Id);
                }
                if (!refactoredItems.ContainsKey(item.Id))
                {
                    refactoredItems.Add(item.Id, item);
                }
            }
        }

        /// <summary>
        /// Appends the changed list suffix to an item, found through Item, Category, ListSetting
        /// and List. Any broken link in that chain leaves the item untouched.
        /// </summary>
        private static void RefactorRemainingObjectsToAppendSmoName(SourceCode.Deployment.Management.Session session, ComplexType item, Dictionary<Tuple<string, string>, TypeRef> changedSmartObjectNames)
        {
            // SmartObject data is renamed together with its SmartBox SmartObject further down, not
            // here.
            if (item.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects"))
            {
                return;//If smartobject data skip
            }
            // .Result blocks until the model query completes.
            var itemRefs = session.Model.FindItems(QueryItemOptions.Create(item, QueryItemSelectionMode.References)).Result;
            if (itemRefs == null)
            {
                return;
            }
            var catRef = itemRefs.Where(x => x.IsInheritedFrom("Category", "urn:SourceCode/Category")).FirstOrDefault();
            if (catRef == null)//if not part of a category skip 
            {
                return;
            }
            var catBackRef = session.Model.FindItems(QueryItemOptions.Create(catRef, QueryItemSelectionMode.Backreferences)).Result;
            if (catBackRef == null)//should not happen so if null skipping this
            {
                return;
            }
            var listSetting = catBackRef.Where(x => x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint")).FirstOrDefault();
            if (listSetting != null)
            {
                var listSettingBackRefs = session.Model.FindItems(QueryItemOptions.Create(listSetting, QueryItemSelectionMode.Backreferences)).Result;
                if (listSettingBackRefs == null)
                {
                    return;//should not happen so if null skipping this
                }
                var listRef = listSettingBackRefs.Where(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint")).FirstOrDefault();
                if (listRef != null)
                {
                    if (IsSmartBoxSmartObject(item))
                    {
                        // The name is captured before the suffix is appended, so the data name
                        // below is built from the bare name.
                        var originalItemName = item.Name;
                        // When no entry matches, kv is the default pair and its Key is null, which
                        // counts as "no rename for this list".
                        var kv = changedSmartObjectNames.Where(x => x.Value.IsEqual(listRef)).FirstOrDefault();
                        // The contains check makes a repeated run idempotent. "Tasks" gets
                        // "_Site1" once and is not turned into "Tasks_Site1_Site1".
                        if (kv.Key != null && item.Name.IndexOf(kv.Key.Item2, StringComparison.OrdinalIgnoreCase) == -1)
                        {
                            item.Name = item.Name + "_" + kv.Key.Item2;
                        }

                        //a SmartBox SmartObject always has data, so rename its data as well
                        var smartBox = item.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects")).FirstOrDefault();
                        if (smartBox != null)
                        {
                            //the smartboxdata ComplexType will be the complex type that matches the reference to the data
                            var smartBoxData = item.Model.GetModelItemsByName<ComplexType>(smartBox.Name, smartBox.Namespace).FirstOrDefault();
                            if (smartBoxData != null)
                            {
                                if (changedSmartObjectNames.Where(x => x.Value.IsEqual(listRef)).FirstOrDefault().Key != null)
                                {
                                    if (smartBoxData.Name.IndexOf(kv.Key.Item2, StringComparison.OrdinalIgnoreCase) == -1)
                                    {
                                        // With original "Tasks" and suffix "Site1", the data
                                        // becomes "Tasks_Site1 Data".
                                        smartBoxData.Name = originalItemName + "_" + kv.Key.Item2 + " Data";
                                    }
                                    var formalNamespace = FormalNamespace.Parse(smartBoxData.Namespace);
                                    // Keeps the root namespace and sets the leaf to the renamed
                                    // SmartObject's name, so the data stays tied to its
                                    // SmartObject.
                                    smartBoxData.Namespace = new FormalNamespace(formalNamespace.RootNamespace, item.Name).ToString();
                                    // A non-SmartBox SmartObject never reaches here. It gets its
                                    // suffix in the else branch.
                                    return;
                                }
                            }

                        }
                    }
                    else
                    {
                        var kvp = changedSmartObjectNames.Where(x => x.Value.IsEqual(listRef)).FirstOrDefault();
                        if (kvp.Key != null && item.Name.IndexOf(kvp.Key.Item2, StringComparison.OrdinalIgnoreCase) == -1)
                        {
                            item.Name = item.Name + "_" + kvp.Key.Item2;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refactor any Workflow items that contain the old list name 
        /// , and replace it with the new list name.
        /// Items that are Targeted will have "\" as the seperator that will need to be valid, so we reformat that.
        /// </summary>
        private static void RefactorWorkflowNameToPrefixListName(IModel model, string oldListName, string listName, string siteName)
        {
            // The catch wraps the whole loop, so an exception on one item stops the renaming of
            // every later item, and nothing is reported.
            try
            {
                var workflowItems = model.Members.OfType<ComplexType>()
                                       .Where(x => x.Flags.Contains(ComplexTypeFlags.Persistent) &&
                                                   (x.IsInheritedFrom("Process", "urn:SourceCode/Workflow")
                                                   || x.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow")
                                                    || x.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint")
                                                       ));

                // The combined form has special characters stripped. The clean form comes from
                // GetCleanName. Names may contain either form.
                var combinedOldListName = RemoveSpecialCharacters(oldListName);
                var combinedListName = RemoveSpecialCharacters(listName);
                var oldItemName = GetCleanName(oldListName);
                var newItemName = GetCleanName(listName);
                foreach (var item in workflowItems)
                {
                    if (item.Name.IndexOf(oldItemName, StringComparison.OrdinalIgnoreCase) > -1)
                    {

                        //We split on "\" is we are referring to a URN for targetted worklows, if we are not targetted then the "\" will not exist so the the array will have 1 element
                        string[] bits = item.Name.Split('\\');
                        //Build up the OldName
                        var oldNameIndex = bits[0].LastIndexOf(GetCleanName(oldListName), StringComparison.OrdinalIgnoreCase);
                        var oldName = oldNameIndex > 0 ? bits[0].Substring(0, oldNameIndex - 1) : String.Empty;
                        //Built up NewName
                        string newName = GetCleanName(siteName);
                        // One changeset per item, so every item is committed on its own.
                        using (var changeset = model.CreateChangeset(String.Format("RefactorWorkflowNames: {0}", item.Id)))
                        {
                            // A targeted name has the form "prefix\\list". Both parts must be
                            // non-empty to rebuild it.
                            if (bits.Count() > 1 && !String.IsNullOrEmpty(bits[0]) && !String.IsNullOrEmpty(bits[1]))
                            {
                                // The list name may appear either in its combined form or in its clean form
                                if (bits[0].Contains(combinedOldListName))
                                    bits[0] = bits[0].Replace(combinedOldListName, newItemName);
                                else
                                    bits[0] = bits[0].Replace(oldItemName, newItemName);
                                if (oldName.Length > 0)
                                    bits[0] = bits[0].Replace(oldName, newName);

                                //Because bits is separated by a \, we need to remove any spaces otherwise it wont be valid
                                if (bits[1].Contains(oldItemName))
                                    bits[1] = bits[1].Replace(oldItemName, combinedListName);
                                else
                                    bits[1] = bits[1].Replace(combinedOldListName, combinedListName);
                                // The name is rebuilt from exactly two parts, so any text after a
                                // second "\\" is dropped.
                                item.Name = bits[0] + "\\" + bits[1];
                            }
                            // Cater for no "\" i.e not targetted
                            item.DisplayName = item.DisplayName.Replace(oldItemName, combinedListName);
                            item.DisplayName = item.DisplayName.Replace(combinedOldListName, combinedListName);
                            if (oldName.Length > 0)
                                item.DisplayName = item.DisplayName.Replace(oldName, newName);
                            changeset.Commit();
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Takes the source side of the conflict and records the resolution in the session.
        /// </summary>
        private static void ResolveResultToUseSource(SourceCode.Deployment.Management.Session session, ComparisonResult result, ITypedItem item)
        {
            result.UseSource(item);
            session.ResolveConflict(result);
        }
        /// <summary>
        /// Takes the target side and restores property values that point at the target before the
        /// conflict is recorded as resolved. A null target leaves the conflict unresolved.
        /// </summary>
        private static void ResolveResultToUseTarget(SourceCode.Deployment.Management.Session session,ComparisonResult result, ITypedItem target)
        {
            try
            {
                if  (target == null)
                {
                    return;
                }

                // After the switch, PropertyRefs whose target is this type still hold the old
                // value. The loop reloads them.
                result.UseTarget(target, true);

                // reset itemvalue
                foreach (var tr in session.Model.GetModelItemsByName<TypeRef>(target.Name, target.Namespace))
                {
                    if (tr.ParentItem is PropertyRef && ((PropertyRef)tr.ParentItem).Target.Equals(tr))
                    {
                        var tempTypeRef = (PropertyRef)tr.ParentItem;
                        var tempPropRef = new PropertyRef(tempTypeRef.Target, tempTypeRef.Name, tempTypeRef.Namespace, tempTypeRef.ReturnType);
                        // BypassCache forces a fresh read instead of a cached copy of the
                        // property.
                        var tempProp = session.GetItem(GetItemOptions.CreateInclude(tempPropRef, GetOptionFlags.BypassCache)).Result as SourceCode.ComponentModel.Property;
                        // Only a ValueRef value is copied back. Other values leave the reference
                        // as it is.
                        if (tempProp != null && tempProp.Value != null && tempProp.Value is ValueRef)
                        {
                            tempTypeRef.Value = tempProp.Value;
                        }
                    }
                }

                session.ResolveConflict(result);

                // remove related conflicts right after resolution of the conflict, for complex types only
                if (result.Source is ComplexType)
                {
                    // Removing conflicts touches the shared comparison state, so it runs under
                    // ComparisonSync.
                    lock (session.ComparisonSync)
                    {
                        session.RemoveRelatedConflicts(result.SourceId);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Keeps 0-9, A-Z, a-z, space and hyphen. Every other character is dropped, or becomes a
        /// space when useSpace is set. A '.' always adds a space, so with useSpace "a.b" gives "a
        /// b" and without it gives "a b".
        /// </summary>
        private string RemoveSpecialCharacters(string inputString, bool useSpace)
        {
            //This will be our new string without the special characters
            System.Text.StringBuilder SB = new System.Text.StringBuilder();
            for (var i = 0; i < inputString.Length; i++)
            {
                //If char is a number, a letter, a space or a hyphen JUST output it
                if ((inputString[i] >= 48 && inputString[i] <= 57) ||
                     (inputString[i] >= 65 && inputString[i] <= 90) ||
                     (inputString[i] >= 97 && inputString[i] <= 122) ||
                     inputString[i] == 32 ||
                     inputString[i] == 45
                   )
                {
                    SB.Append(inputString[i]);
                }
                else if (useSpace) //old style, no spaces are wanted anymore when renaming List Names
                {
                    SB.Append(" ");
                }
                // replace any "." with spaces to show if its a repeat of name
                if (inputString[i] == '.')
                {
                    SB.Append(" ");
                }

            }
            return SB.ToString();
        }
        /// <summary>
        /// Replaces all the occurrances of a specified substring with the specified replacement substring, 
        /// but only if a partiular substring is not found next to the search match.
        /// </summary>
        /// <param name="subject">string to be looped through.</param>
        /// <param name="search">The substring we are looking for.</param>
        /// <param name="butNot">The substring that means the replace should not happen.</param>
        /// <param name="replacement">The string to use as the replacement.</param>
        private static string Replace(string subject, string search, string butNot, string replacement)
        {
            // skip if we don't have a subject to replace
            if (string.IsNullOrEmpty(subject))
                return subject;

            // if they are the same, just return the replacement
            if (subject.Equals(search, System.StringComparison.OrdinalIgnoreCase))
                return replacement;

            // set up string builder in case we need it
            System.Text.StringBuilder sb = new System.Text.StringBuilder(subject.Length);

            // loop through the characters in the subject.
            // we loop through all of them because we need to store them all in case
            // we cant do the replacement after all
            for (int i = 0; i < subject.Length; i++)
            {
                // if the remaining part is shorter than the search, just build string and continue
                if (i > (subject.Length - search.Length))
                {
                    // build string
                    sb.Append(subject[i]);
                    continue;
                }

                // compare the characters at this position with search and butNot
                int shortest = Math.Min(Math.Max(search.Length, butNot.Length), subject.Length - i);

                // butNot can only block a replacement when it is at least as long as search and
                // fits at i. Subject "OrdersArchive" with search "Orders" and butNot
                // "OrdersArchive" stays as it is.
                bool matchNoReplace = i <= subject.Length - butNot.Length && butNot.Length >= search.Length;
                bool matchDoReplace = i <= subject.Length - search.Length;

                for (int j = 0; j < shortest && matchDoReplace; j++)
                {
                    // Both characters are compared as strings ignoring case, so butNot is matched
                    // case-insensitively here, unlike in IndexOf.
                    char curSub = Convert.ToChar(subject[i + j].ToString(), CultureInfo.InvariantCulture);

                    // see if it matches the replace item still
                    if (j < search.Length)
                    {
                        if (!string.Equals(search[j].ToString(), curSub.ToString(), StringComparison.OrdinalIgnoreCase))
                            matchDoReplace = false;
                    }

                    // see if it matches the no replace item still
                    if (matchNoReplace && (j < butNot.Length))
                    {
                        if (!string.Equals(butNot[j].ToString(), curSub.ToString(), StringComparison.OrdinalIgnoreCase))
                            matchNoReplace = false;
                    }
                }

                // see if it should not be doing the replacement after all
                matchDoReplace &= !matchNoReplace;

                // now check if we have a match
                if (matchDoReplace)
                {
                    // found a match, replacing that in it's place
                    sb.Append(replacement);

                    // increment index for next loop item (had -1 to estimate the last character)
                    i += search.Length - 1;
                }
                else
                {
                    // build string
                    sb.Append(subject[i]);
                }
            }

            // return the new stringbuilder as a string
            return sb.ToString();
        }
        // Ignoring case
        private static int IndexOf(string subject, string search, string butNot, int startIndex = 0)
        {
            // if the search string is longer than butNot, butNot can never be matched at the found location
            if (search.Length > butNot.Length)
            {
                // A butNot shorter than search cannot cover the hit, so a plain case-insensitive
                // search is enough.
                return subject.IndexOf(search, startIndex, StringComparison.OrdinalIgnoreCase);
            }

            int i = startIndex;

            // Iterate until location found or obvious no more cases
            while (i < subject.Length && (i = subject.IndexOf(search, i, System.StringComparison.OrdinalIgnoreCase)) != -1)
            {
                // if it is at the end of the string, there is no way any followup search can fail
                if (i + butNot.Length > subject.Length)
                {
                    // If butNot cannot fit after i, it cannot match there, so the hit counts.
                    return i;
                }

                // case sensitive comparison with butNot at this location
                bool matching = true;

                // The butNot check is case-sensitive, while the search itself ignores case.
                for (int j = 0; j < butNot.Length && (matching = subject[i + j] == butNot[j]); j++)
                {
                }

                // This location does not match the not location, so it can be picked.
                if (!matching)
                {
                    return i;
                }

                // next iteration of the loop, this makes sure we go forward
                i++;
            }

            // no matching occasion found
            return -1;
        }

        // Ignoring case
        private static int LastIndexOf(string subject, string search, string butNot)
        {
            if (search.Length > butNot.Length)
            {
                return subject.LastIndexOf(search, System.StringComparison.OrdinalIgnoreCase);
            }

            // Searches backward. LastIndexOf(search, i) looks for a match that starts at or before
            // i.
            int i = subject.Length - 1;

            // Iterate until location found or obvious no more cases
            while (i >= 0 && (i = subject.LastIndexOf(search, i, System.StringComparison.OrdinalIgnoreCase)) != -1)
            {
                // if it is at the end of the string, there is no way any followup search can fail
                if (i + butNot.Length > subject.Length)
                {
                    return i;
                }

                // case sensitive comparison with butNot at this location
                bool matching = true;

                for (int j = 0; j < butNot.Length && (matching = subject[i + j] == butNot[j]); j++)
                {
                }

                // This location does not match the not location, so it can be picked.
                if (!matching)
                {
                    return i;
                }

                // next iteration of the loop, this makes sure we go backward
                i--;
            }

            // no matching occasion found
            return -1;
        }
        /// <summary>
        /// A SmartObject counts as SmartBox when one of its service instance references inherits
        /// from the SmartBox service type. A null argument throws.
        /// </summary>
        private static bool IsSmartBoxSmartObject(ComplexType smoComplexType)
        {
            if (smoComplexType == null)
            {
                throw new ArgumentNullException("smoComplexType");
            }

            foreach (var smoReference in smoComplexType.References.OfType<TypeRef>().Where(r => r.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects")))
            {
                if (smoReference.IsInheritedFrom("SourceCode.SmartObjects.Services.SmartBox.SBService", "urn:SourceCode/SmartObjects/Service"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets which side of a deployment conflict may be chosen. A null type, or any type that is
        /// not a SmartObject, allows both sides.
        /// </summary>
        private static void DetermineAllowUseStates(ComplexType complexType, out bool allowUseSource, out bool allowUseTarget)
        {
            allowUseSource = true;
            allowUseTarget = true;

            if (complexType != null)
            {
                // prevent deploying of multiedit types, since we cannot proper deal with them.
                if (complexType != null && complexType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects") && complexType.Flags.Contains(ComplexTypeFlags.Synthetic))
                {
                    // Synthetic SmartObjects can only keep the target.
                    allowUseSource = false;
                    allowUseTarget = true;
                    return;
                }

                // SmartBox SmartObjects are not restricted here
                if (complexType != null && complexType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects") && !Execute.IsSmartBoxSmartObject(complexType))
                {
                    // A system-scope SmartObject can only take the source. A site-scope one can
                    // only keep the target. SmartBox SmartObjects bypass both rules.
                    if (complexType.Scope == MemberScope.System)
                    {
                        allowUseTarget = false;
                        return;
                    }

                    if (complexType.Scope == MemberScope.Site) // Site
                    {
                        allowUseSource = false;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Builds a single-row table from three lookups that run in parallel. Each task writes its
        /// own columns of the shared row.
        /// </summary>
        internal DataTable GetDesignerData(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance service)
        {
            // Reads service object 0 only, and expects these properties to be present and
            // non-null.
            var siteUrl = service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
            var listId = service.ServiceObjects[0].Properties["K2_Int_ListId"].Value.ToString();
            var categoryId = service.ServiceObjects[0].Properties["CategoryId"].Value.ToString();

            //Build Designer Data Table
            DataTable dtReturn = new DataTable();
            dtReturn.Locale = System.Globalization.CultureInfo.InvariantCulture;
            dtReturn.Columns.Add("SiteName", typeof(string));
            dtReturn.Columns.Add("ListDefaultDisplayFormUrl", typeof(string));
            dtReturn.Columns.Add("ListDefaultEditFormUrl", typeof(string));
            dtReturn.Columns.Add("K2_Int_EditFormUrl", typeof(string));
            dtReturn.Columns.Add("K2_Int_DisplayFormUrl", typeof(string));
            dtReturn.Columns.Add(Execute.K24SPAppSettings.ApplicationFullControlColumnName, typeof(bool));
            dtReturn.Columns.Add(Execute.K24SPAppSettings.FormsBaseURLColumnName, typeof(string));
            dtReturn.Columns.Add("FieldName", typeof(string));
            dtReturn.Columns.Add("FieldValue", typeof(string));
            dtReturn.Columns.Add("EditFormGuid", typeof(string));
            dtReturn.Columns.Add("EditFormName", typeof(string));
            dtReturn.Columns.Add("AnyFormInCategory", typeof(bool));

            DataRow row = dtReturn.NewRow();

            Task taskSPList = Task.Factory.StartNew(() =>
            {
                string displayFormUrl;
                string editFormUrl;
                K2List designerDataList = GetDesignerDataForSPList(siteUrl, listId, out displayFormUrl, out editFormUrl) as K2List;

                // A missing list leaves these columns null, but the form URLs from the content
                // type are still written.
                row["SiteName"] = designerDataList?.ParentWeb.GetProperty<string>("Title");
                row["ListDefaultDisplayFormUrl"] = designerDataList?.GetProperty<string>("DefaultDisplayFormUrl");
                row["ListDefaultEditFormUrl"] = designerDataList?.GetProperty<string>("DefaultEditFormUrl");
                row["K2_Int_EditFormUrl"] = editFormUrl;
                row["K2_Int_DisplayFormUrl"] = displayFormUrl;
            });

            Task taskKsAppForSP = Task.Factory.StartNew(() =>
            {
                string spAppUrl = service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString();
                Tuple<string, string, string, string> designerData = GetDesignerDataForSPApp(spAppUrl, siteUrl);
                row[Execute.K24SPAppSettings.ApplicationFullControlColumnName] = designerData.Item1;
                row[Execute.K24SPAppSettings.FormsBaseURLColumnName] = designerData.Item2;
                row["FieldName"] = designerData.Item3;
                row["FieldValue"] = designerData.Item4;
            });

            Task taskSmartForms = Task.Factory.StartNew(() =>
            {
                Tuple<string, string, bool> form = GetDesignerDataForSmartForms(categoryId);
                row["EditFormGuid"] = form.Item1;
                row["EditFormName"] = form.Item2;
                row["AnyFormInCategory"] = form.Item3;
            });

            // The row is added only after all three tasks finish. A failure in any of them comes
            // out of WaitAll as an AggregateException, and then no table is returned.
            Task.WaitAll(taskSPList, taskKsAppForSP, taskSmartForms);

            dtReturn.Rows.Add(row);
            return dtReturn;
        }

        private IK2List GetDesignerDataForSPList(string siteUrl, string listId, out string displayFormUrl, out string editFormUrl)
        {
            // Impersonate(IntPtr.Zero) reverts to the process identity while the using block runs.
            // The thread principal is restored in finally whatever the outcome.
            IPrincipal currentIPrincipal = Thread.CurrentPrincipal;
            try
            {
                using (var context = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    displayFormUrl = string.Empty;
                    editFormUrl = string.Empty;
                    var siteUrlHelper = new SiteUrlManager(siteUrl);
                    string specifiedProperties = "ParentWeb/Title;RootFolder/ContentTypeOrder;DefaultDisplayFormUrl;DefaultEditFormUrl;ContentTypes/Id;ContentTypes/EditFormUrl;ContentTypes/DisplayFormUrl";
                    //we want to only get the data we need
                    K2List k2List = K2List.CreateNew(ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlHelper.InstanceSiteUrl, ManagmentSmartObjectType.List),
                                                                                   "GetListWithSpecifiedProperties",
                                                                                   new Dictionary<string, string>() { { "SpecifiedPropertiesByIdOrTitle", "Id" }, { "SpecifiedPropertiesByIdOrTitleValue", listId }, { "SpecifiedProperties", specifiedProperties }, { "K2_Int_SubSiteRelativeUrl", siteUrlHelper.SubSiteRelativeUrl } }, true)["SpecifiedReturnProperties"].Value);
                    // The form URLs come from the default content type, not from the list's own
                    // default form URLs.
                    IK2ContentType contentType = K2List.GetDefaultContentType(k2List);
                    displayFormUrl = contentType.GetProperty<string>("DisplayFormUrl");
                    editFormUrl = contentType.GetProperty<string>("EditFormUrl");

                    return k2List;
                }
            }
            finally
            {
                if (currentIPrincipal != null)
                {
                    Thread.CurrentPrincipal = currentIPrincipal;
                }
            }
        }

        private Tuple<string, string, string, string> GetDesignerDataForSPApp(string spAppUrl, string siteUrl)
        {
            IPrincipal currentIPrincipal = Thread.CurrentPrincipal;
            try
            {
                using (var context = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // The settings lookup runs under the process identity, so the thread principal
                    // is set to match the impersonation until finally restores the caller's
                    // principal.
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                    using (K24SPAppSettings settings = new K24SPAppSettings(spAppUrl, this, siteUrl, K2SPVersion, true, true))
                    {
                        return new Tuple<string, string, string, string>(settings.ApplicationFullControl,
                                                              settings.FormsBaseURL,
                                                              settings.EnvLibSmartFormsRuntimeFieldName,
                                                              settings.SmartFormsRuntimeURL);
                    }
                }
            }
            finally
            {
                if (currentIPrincipal != null)
                {
                    Thread.CurrentPrincipal = currentIPrincipal;
                    currentIPrincipal = null;
                }
            }
        }
    }
}
