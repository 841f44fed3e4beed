/*
 * Converts between SharePoint managed-metadata field values and plain GUID text. The two readers
 * pull the term GUID out of a stored value's label and GUID text, falling back to the raw string
 * when the value is not a taxonomy value. The two writers take GUID text, possibly several GUIDs
 * separated by '|' or ';', and look each one up through a TaxonomySession. SetTaxonomyValues then
 * sets the item field, and GetTaxonomyValidatedString returns the string the field would store. In
 * multi-value mode unresolved or malformed entries are gathered by AppendGUID: if none resolve an
 * ApplicationException is thrown, otherwise a warning is written; in single-value mode any bad
 * entry throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using SourceCode.SharePoint.WebServices.K2SPObjects;
using SourceCode.SharePoint.Utilities;
using SourceCode.SharePoint.WebServices.K2SPFunctions.Resources;
using SourceCode.SharePoint.Common;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions.SharedClasses
{
    /// <summary>
    /// Contains methods that can get and set values of <see cref="TaxonomyFieldValue"/>.
    /// </summary>
    public static class TaxonomyHelper
    {
        /// <summary>
        /// Returns the string GUID value of a <see cref="SPListItem"/> object that is of type <see cref="TaxonomyFieldValue"/>.  
        /// Returns a string.Empty if no GUID is found.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="field">The field.</param>
        /// <returns>string</returns>
        public static string GetTaxonomyFieldTypeListItemValue(SPListItem listItem, SPField field)
        {
            // A field not holding a single term value falls through to the string form of the raw
            // item value, which is empty if that value is null.
            TaxonomyFieldValue tmpFieldValue = listItem[field.Id] as TaxonomyFieldValue;
            // Only a single TaxonomyFieldValue is parsed here; a multi-value collection or any
            // other type goes to the raw-string fallback at the end.
            if (tmpFieldValue != null)
            {
                // The text is trimmed so surrounding spaces do not fail the GUID check; text
                // containing a pipe is read as label and GUID, and text without one as a bare
                // GUID.
                string tmpString = tmpFieldValue.ToString().Trim();
                if (tmpString.Contains("|"))
                {
                    // Element [1] is the text between the first and second pipe, so "Sales|g|x"
                    // gives "g"; "Sales|" gives an empty element, which returns string.Empty
                    // instead of throwing.
                    string tmpGuid = tmpString.Split('|')[1];
                    if (!string.IsNullOrEmpty(tmpGuid) && Validation.IsGuid(tmpGuid))
                    {
                        // Passing the text through Guid normalizes it, because Guid.ToString()
                        // gives the lowercase hyphenated form without braces, so differently
                        // formatted input compares equal to other stored GUIDs.
                        Guid tmpNewGUID = new Guid(tmpGuid);
                        return tmpNewGUID.ToString();
                    }
                    else
                        return string.Empty;
                }
                else
                {
                    // Without a pipe the whole text must itself be a GUID; a bare label or any
                    // other text yields string.Empty rather than an exception.
                    if (!string.IsNullOrEmpty(tmpString) && Validation.IsGuid(tmpString))
                    {
                        Guid tmpNewGUID = new Guid(tmpString);
                        return tmpNewGUID.ToString();
                    }
                    else
                        return string.Empty;
                }

            }
            else
                return Convert.ToString(listItem[field.Id]);
        }


        /// <summary>
        /// Returns the string GUID value, semicolon seperated, of a <see cref="SPListItem"/> object that is of type <see cref="TaxonomyFieldValueCollection"/>.  
        /// Returns a string.Empty if no GUID is found.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="field">The field.</param>
        /// <returns>string</returns>
        public static string GetTaxonomyFieldTypeMultiListItemValue(SPListItem listItem, SPField field)
        {
            // Multi-value counterpart of the reader above; a value that is not a
            // TaxonomyFieldValueCollection, null included, falls back to Convert.ToString, which
            // gives an empty string for null.
            TaxonomyFieldValueCollection tmpFieldValue = listItem[field.Id] as TaxonomyFieldValueCollection;
            if (tmpFieldValue != null)
            {
                StringBuilder sbReturnValue = new StringBuilder();
                string tmpCurrentString = string.Empty;

                // Each term is reduced to its GUID; entries whose GUID part fails validation are
                // skipped silently, so the result can be empty even when the collection holds
                // terms.
                foreach (TaxonomyFieldValue item in tmpFieldValue)
                {
                    tmpCurrentString = item.ToString().Trim();
                    if (tmpCurrentString.Contains("|"))
                    {
                        // Same label and GUID split as the single reader, with each GUID followed
                        // by '|': terms "A|g1" and "B|g2" give "g1|g2|". The writers split on '|'
                        // with RemoveEmptyEntries, so this text can be passed back to them.
                        string tmpGuid = tmpCurrentString.Split('|')[1];
                        if (!string.IsNullOrEmpty(tmpGuid) && Validation.IsGuid(tmpGuid))
                        {
                            Guid tmpNewGUID = new Guid(tmpGuid);
                            sbReturnValue.Append(tmpNewGUID.ToString() + "|");
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(tmpCurrentString) && Validation.IsGuid(tmpCurrentString))
                        {
                            Guid tmpNewGUID = new Guid(tmpCurrentString);
                            sbReturnValue.Append(tmpNewGUID.ToString());
                        }
                    }
                }
                // An empty collection gives an empty string.
                return sbReturnValue.ToString();

            }
            else
                return Convert.ToString(listItem[field.Id]);
        }

        /// <summary>
        /// Sets the item values of taxonomy fields.
        /// </summary>
        /// <param name="IsMultiItems">if set to <c>true</c> [is multi items].</param>
        /// <param name="listItem">The list item.</param>
        /// <param name="item">The item.</param>
        public static void SetTaxonomyValues(bool IsMultiItems, SPListItem listItem, K2SPField item)
        {
            // The field is resolved from the K2SPField's Title, and its Value is passed on as the
            // GUID text to the overload that does the work.
            SPField field = listItem.Fields.GetField(item.Title);

            SetTaxonomyValues(IsMultiItems, listItem, field, item.Value);
        }

        /// <summary>
        /// Sets the item values of taxonomy fields.
        /// </summary>
        /// <param name="IsMultiItems">if set to <c>true</c> [is multi items].</param>
        /// <param name="listItem">The list item.</param>
        /// <param name="item">The item.</param>
        /// <param name="itemValue">The item value.</param>
        internal static void SetTaxonomyValues(bool IsMultiItems, SPListItem listItem, SPField item, string itemValue)
        {
            // For a field that is not a TaxonomyField the method returns without changing the item
            // or raising an error.
            TaxonomyField tmpField = item as TaxonomyField;
            if (tmpField != null)
            {
                // A separate SPSite is opened from the item's web URL and disposed by the using
                // block; the TaxonomySession and all GetTerm lookups live inside this scope.
                using (SPSite spSite = new SPSite(listItem.Web.Url))
                {
                    TaxonomySession tmpTS = new TaxonomySession(spSite);
                    if (IsMultiItems)
                    {
                        // sbInvalidGUIDs collects quoted bad entries for the error or warning
                        // text, and validGUIDCount decides whether anything is written at all.
                        StringBuilder sbInvalidGUIDs = new StringBuilder();
                        Int32 validGUIDCount = 0;
                        List<Term> terms = new List<Term>();
                        // With a pipe present the text is split on both '|' and ';', so mixed
                        // input works: "g1|g2;g3" gives three entries, and reader output "g1|g2|"
                        // gives two.
                        if (itemValue.Contains("|"))
                        {
                            //We need to validate each guid                                                                            
                            foreach (string item1 in itemValue.Split(new char[] { '|', ';' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                if (!string.IsNullOrEmpty(item1))
                                {
                                    if (Validation.IsGuid(item1))
                                    {
                                        // A null term counts as not found; in multi-value mode
                                        // that entry is reported in sbInvalidGUIDs instead of
                                        // aborting the whole value.
                                        Term templateItemTerm = tmpTS.GetTerm(new Guid(item1));

                                        if (templateItemTerm == null)
                                        {
                                            AppendGUID(sbInvalidGUIDs, item1);
                                        }
                                        else
                                        {
                                            validGUIDCount++;

                                            terms.Add(templateItemTerm);
                                        }
                                    }
                                    else
                                    {
                                        AppendGUID(sbInvalidGUIDs, item1);
                                    }
                                }
                            }
                        }
                        else if (itemValue.Contains(";"))
                        {
                            // Only ';' separates here and empty entries are not removed by Split,
                            // so "g1;;g2" yields an empty middle entry that the IsNullOrEmpty
                            // check skips.
                            foreach (string item1 in itemValue.Split(';'))
                            {
                                if (!string.IsNullOrEmpty(item1))
                                {
                                    if (Validation.IsGuid(item1))
                                    {
                                        Term templateItemTerm = tmpTS.GetTerm(new Guid(item1));

                                        if (templateItemTerm == null)
                                        {
                                            AppendGUID(sbInvalidGUIDs, item1);
                                        }
                                        else
                                        {
                                            validGUIDCount++;

                                            terms.Add(templateItemTerm);
                                        }
                                    }
                                    else
                                    {
                                        AppendGUID(sbInvalidGUIDs, item1);
                                    }
                                }
                            }
                        }
                        else if (Validation.IsGuid(itemValue))
                        {
                            // A single bare GUID in multi-value mode is looked up like one entry
                            // of a list.
                            Term templateItemTerm = tmpTS.GetTerm(new Guid(itemValue));

                            if (templateItemTerm == null)
                            {
                                AppendGUID(sbInvalidGUIDs, itemValue);
                            }
                            else
                                validGUIDCount++;

                            terms.Add(templateItemTerm);
                        }
                        else if (string.IsNullOrEmpty(itemValue))
                        {
                            // An empty value is counted as valid so the exception below is not
                            // raised, and SetFieldValue then receives the empty terms list.
                            validGUIDCount = 1;
                        }
                        else
                        {
                            // Any other text, neither a GUID nor containing a separator, is
                            // recorded as invalid and leaves the count at zero, so the method
                            // throws below.
                            AppendGUID(sbInvalidGUIDs, itemValue);
                        }


                        // The throw comes before SetFieldValue, so when nothing resolved the item
                        // field is left as it was; for "x;y" the message lists 'x','y'.
                        if (validGUIDCount == 0)
                        {
                            throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, sbInvalidGUIDs.ToString(), item.Title));
                        }

                        // Only the value on the in-memory list item is set; the item is not saved
                        // in this method.
                        tmpField.SetFieldValue(listItem, terms);


                        // Partial success: the resolved terms have already been written, and the
                        // unresolved ones are only reported as a warning.
                        if (sbInvalidGUIDs.Length != 0)
                        {
                            Shared.WriteWarning("SetTaxonomyValues", string.Format(TaxonomyHelperResources.warningNotAllValuesUpdated, item.Title, sbInvalidGUIDs.ToString()));
                        }


                    }
                    else
                    {
                        // In single-value mode an empty value sets an empty TaxonomyFieldValue
                        // bound to the field.
                        if (string.IsNullOrEmpty(itemValue))
                        {
                            tmpField.SetFieldValue(listItem, new TaxonomyFieldValue(item));
                        }
                        else if (itemValue.Contains("|"))
                        {
                            // RemoveEmptyEntries lets "g|" or "|g" pass as one entry, while
                            // "g1|g2" gives two and is rejected because the field takes only one
                            // value.
                            string[] splitItems = itemValue.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                            if (splitItems.Length == 1)
                            {
                                string guidValue = splitItems[0];
                                if (Validation.IsGuid(guidValue))
                                {
                                    // Unlike multi-value mode, an unknown GUID throws here, so the
                                    // field is set only to a term that exists.
                                    Term tmpTermItem = tmpTS.GetTerm(new Guid(guidValue));
                                    if (tmpTermItem == null)
                                        throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, "'" + guidValue + "'", item.Title));

                                    tmpField.SetFieldValue(listItem, tmpTermItem);

                                    return;
                                }
                                else
                                {
                                    throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, "'" + guidValue + "'", item.Title));
                                }
                            }
                            else
                            {
                                throw new ApplicationException(string.Format(TaxonomyHelperResources.errorFieldDoesNotAcceptMultiValues, item.Title));
                            }
                        }
                        else if (itemValue.Contains(";"))
                        {
                            // Same single-entry rule as the pipe branch, with ';' as the
                            // separator.
                            string[] splitItems = itemValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            if (splitItems.Length == 1)
                            {
                                string guidValue = splitItems[0];
                                if (Validation.IsGuid(guidValue))
                                {
                                    Term tmpTermItem = tmpTS.GetTerm(new Guid(guidValue));
                                    if (tmpTermItem == null)
                                        throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, "'" + guidValue + "'", item.Title));

                                    tmpField.SetFieldValue(listItem, tmpTermItem);
                                    return;
                                }
                                else
                                {
                                    throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, "'" + guidValue + "'", item.Title));
                                }
                            }
                            else
                            {
                                throw new ApplicationException(string.Format(TaxonomyHelperResources.errorFieldDoesNotAcceptMultiValues, item.Title));
                            }
                        }
                        else
                        {
                            // A value with no separator must be a GUID of an existing term;
                            // anything else throws.
                            if (Validation.IsGuid(itemValue))
                            {
                                Term tmpTermItem = tmpTS.GetTerm(new Guid(itemValue));
                                if (tmpTermItem == null)
                                    throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, "'" + itemValue + "'", item.Title));

                                tmpField.SetFieldValue(listItem, tmpTermItem);
                            }
                            else
                            {
                                throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, "'" + itemValue + "'", item.Title));
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Gets the taxonomy validated string.
        /// </summary>
        /// <param name="IsMultiItems">if set to <c>true</c> [is multi items].</param>
        /// <param name="spObject">The sp object.</param>
        /// <param name="field">The field.</param>
        /// <param name="itemValue">The item value.</param>
        internal static string GetTaxonomyValidatedString(bool IsMultiItems, SPObject spObject, SPField field, string itemValue)
        {

            // Produces the string the field would store for the given GUID text without touching
            // any list item; a field that is not a TaxonomyField falls through to the empty return
            // at the end.
            TaxonomyField tmpField = field as TaxonomyField;

            StringBuilder sbTaxonomyString = new StringBuilder();

            if (tmpField != null)
            {
                // All term lookups use the site exposed by spObject instead of opening a new
                // SPSite.
                TaxonomySession tmpTS = new TaxonomySession(spObject.SPSite);

                //If this is a MultiFieldValue, then handle it accordingly, else we need to handle it as it was previously
                if (IsMultiItems)
                {
                    StringBuilder sbInvalidGUIDs = new StringBuilder();
                    Int32 validGUIDCount = 0;

                    // Input rules match the multi-value branch of SetTaxonomyValues, but each
                    // resolved term is written as a label and GUID pair for the field's value
                    // collection.
                    if (itemValue.Contains("|"))
                    {
                        //We need to validate each guid                        
                        TaxonomyFieldValueCollection tmpTermValues = new TaxonomyFieldValueCollection(tmpField);
                        foreach (string item1 in itemValue.Split(new char[] { '|', ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (!string.IsNullOrEmpty(item1))
                            {
                                if (Validation.IsGuid(item1))
                                {
                                    Term templateItemTerm = tmpTS.GetTerm(new Guid(item1));

                                    if (templateItemTerm == null)
                                    {
                                        AppendGUID(sbInvalidGUIDs, item1);
                                    }
                                    else
                                    {
                                        validGUIDCount++;

                                        // Pairs are built as Name, then
                                        // TaxonomyGuidLabelDelimiter, then Id, and joined by
                                        // TaxonomyMultipleTermDelimiter; the delimiter is added
                                        // only before the second and later pairs, so there is no
                                        // leading separator.
                                        if (sbTaxonomyString.Length > 0)
                                            sbTaxonomyString.Append(TaxonomyField.TaxonomyMultipleTermDelimiter);

                                        sbTaxonomyString.Append(templateItemTerm.Name);
                                        sbTaxonomyString.Append(TaxonomyField.TaxonomyGuidLabelDelimiter);
                                        sbTaxonomyString.Append(templateItemTerm.Id);

                                    }
                                }
                                else
                                {
                                    AppendGUID(sbInvalidGUIDs, item1);
                                }
                            }
                        }

                        // The collection is filled before the count check, so with no valid terms
                        // it is populated from an empty string just before the throw.
                        tmpTermValues.PopulateFromLabelGuidPairs(sbTaxonomyString.ToString());

                        // An exception is raised when no entry resolved to a term; the message
                        // lists the quoted invalid entries and the field title.
                        if (validGUIDCount == 0)
                        {
                            //Throw error since no items were validated
                            throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, sbInvalidGUIDs.ToString(), field.Title));
                        }
                        if (sbInvalidGUIDs.Length != 0)
                        {
                            Shared.WriteWarning("SetTaxonomyValues", string.Format(TaxonomyHelperResources.warningNotAllValuesUpdated, field.Title, sbInvalidGUIDs.ToString()));
                        }



                        // GetValidatedString turns the populated collection into the field's
                        // stored string form, which is the method's result.
                        return tmpField.GetValidatedString(tmpTermValues);

                    }
                    else if (itemValue.Contains(";"))
                    {
                        //We need to validate each guid                        
                        TaxonomyFieldValueCollection tmpTermValues = new TaxonomyFieldValueCollection(tmpField);
                        // The ';'-only variant does not remove empty entries in Split, so the
                        // IsNullOrEmpty check is what skips blanks such as in "g1;;g2".
                        foreach (string item1 in itemValue.Split(';'))
                        {
                            if (!string.IsNullOrEmpty(item1))
                            {
                                if (Validation.IsGuid(item1))
                                {
                                    Term templateItemTerm = tmpTS.GetTerm(new Guid(item1));

                                    if (templateItemTerm == null)
                                    {
                                        AppendGUID(sbInvalidGUIDs, item1);
                                    }
                                    else
                                    {
                                        validGUIDCount++;
                                        if (sbTaxonomyString.Length > 0)
                                            sbTaxonomyString.Append(TaxonomyField.TaxonomyMultipleTermDelimiter);

                                        sbTaxonomyString.Append(templateItemTerm.Name);
                                        sbTaxonomyString.Append(TaxonomyField.TaxonomyGuidLabelDelimiter);
                                        sbTaxonomyString.Append(templateItemTerm.Id);

                                    }

                                }
                                else
                                {
                                    AppendGUID(sbInvalidGUIDs, item1);
                                }
                            }
                        }

                        tmpTermValues.PopulateFromLabelGuidPairs(sbTaxonomyString.ToString());

                        if (validGUIDCount == 0)
                        {
                            //Throw error since no items were validated
                            throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, sbInvalidGUIDs.ToString(), field.Title));
                        }
                        if (sbInvalidGUIDs.Length != 0)
                        {
                            Shared.WriteWarning("SetTaxonomyValues", string.Format(TaxonomyHelperResources.warningNotAllValuesUpdated, field.Title, sbInvalidGUIDs.ToString()));
                        }
                        return tmpField.GetValidatedString(tmpTermValues);

                    }
                    else if (Validation.IsGuid(itemValue))
                    {
                        //Only one GUID submitted, which will need to be converted to a list of GUIDs
                        TaxonomyFieldValueCollection tmpTermValues = new TaxonomyFieldValueCollection(tmpField);
                        // A lone GUID in multi-value mode must resolve; unlike the list branches,
                        // an unknown GUID throws instead of producing a warning.
                        Term templateItemTerm = tmpTS.GetTerm(new Guid(itemValue));

                        if (templateItemTerm == null)
                        {
                            throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, "'" + itemValue + "'", field.Title));
                        }
                        else
                        {
                            sbTaxonomyString.Append(templateItemTerm.Name);
                            sbTaxonomyString.Append(TaxonomyField.TaxonomyGuidLabelDelimiter);
                            sbTaxonomyString.Append(templateItemTerm.Id);

                            tmpTermValues.PopulateFromLabelGuidPairs(sbTaxonomyString.ToString());

                            return tmpField.GetValidatedString(tmpTermValues);
                        }

                    }
                    else if (string.IsNullOrEmpty(itemValue))
                    {
                        // Empty input gives an empty string without any term lookup.
                        return string.Empty;
                    }
                    else
                    {
                        // Text that is neither a GUID nor separated by '|' or ';' throws.
                        throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, "'" + itemValue + "'", field.Title));
                    }

                }
                else
                {
                    //We need to make sure only a single GUID is passed in.
                    if (!string.IsNullOrEmpty(itemValue))
                    {
                        // Single-value mode accepts exactly one entry after removing empty pieces,
                        // so "g|" passes and "g1|g2" throws the multi-value error.
                        if (itemValue.Contains("|"))
                        {
                            string[] splitItems = itemValue.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                            if (splitItems.Length == 1)
                            {
                                // The loop body runs once, because the length is 1 and
                                // RemoveEmptyEntries leaves no empty entries; each path inside
                                // either returns or throws.
                                foreach (string item in splitItems)
                                {
                                    if (!string.IsNullOrEmpty(item))
                                    {
                                        if (Validation.IsGuid(item))
                                        {
                                            Term tmpTermItem = tmpTS.GetTerm(new Guid(item));
                                            if (tmpTermItem == null)
                                                throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, "'" + item + "'", field.Title));

                                            // A single label and GUID pair is built from the
                                            // term's Name and Id and parsed into a value bound to
                                            // this field.
                                            TaxonomyFieldValue tmpTermValue = new TaxonomyFieldValue(tmpField);
                                            string tmpNewTermValue = tmpTermItem.Name + TaxonomyField.TaxonomyGuidLabelDelimiter + tmpTermItem.Id.ToString();
                                            tmpTermValue.PopulateFromLabelGuidPair(tmpNewTermValue);

                                            return tmpField.GetValidatedString(tmpTermValue);
                                        }
                                        else
                                        {
                                            throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, "'" + item + "'", field.Title));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                throw new ApplicationException(string.Format(TaxonomyHelperResources.errorFieldDoesNotAcceptMultiValues, field.Title));
                            }


                        }
                        else if (itemValue.Contains(";"))
                        {
                            // Mirror of the pipe branch with ';' as the only separator.
                            string[] splitItems = itemValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            if (splitItems.Length == 1)
                            {
                                foreach (string item in splitItems)
                                {
                                    if (!string.IsNullOrEmpty(item))
                                    {
                                        if (Validation.IsGuid(item))
                                        {
                                            Term tmpTermItem = tmpTS.GetTerm(new Guid(item));
                                            if (tmpTermItem == null)
                                                throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, "'" + item + "'", field.Title));

                                            TaxonomyFieldValue tmpTermValue = new TaxonomyFieldValue(tmpField);
                                            string tmpNewTermValue = tmpTermItem.Name + TaxonomyField.TaxonomyGuidLabelDelimiter + tmpTermItem.Id.ToString();
                                            tmpTermValue.PopulateFromLabelGuidPair(tmpNewTermValue);

                                            return tmpField.GetValidatedString(tmpTermValue);
                                        }
                                        else
                                        {
                                            throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, "'" + item + "'", field.Title));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                throw new ApplicationException(string.Format(TaxonomyHelperResources.errorFieldDoesNotAcceptMultiValues, field.Title));
                            }

                        }
                        else
                        {
                            // Without a separator the value must be a GUID of an existing term;
                            // otherwise an exception names the value and the field.
                            if (Validation.IsGuid(itemValue))
                            {
                                Term tmpTermItem = tmpTS.GetTerm(new Guid(itemValue));
                                if (tmpTermItem == null)
                                    throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, "'" + itemValue + "'", field.Title));

                                TaxonomyFieldValue tmpTermValue = new TaxonomyFieldValue(tmpField);
                                string tmpNewTermValue = tmpTermItem.Name + TaxonomyField.TaxonomyGuidLabelDelimiter + tmpTermItem.Id.ToString();
                                tmpTermValue.PopulateFromLabelGuidPair(tmpNewTermValue);

                                return tmpField.GetValidatedString(tmpTermValue);
                            }
                            else
                            {
                                throw new ApplicationException(string.Format(TaxonomyHelperResources.errorGuidCouldNotBeFound, "'" + itemValue + "'", field.Title));
                            }
                        }
                    }

                }
            }
            // Reached for a field that is not a TaxonomyField, or in single-value mode when
            // itemValue is null or empty.
            return string.Empty;
        }

        /// <summary>
        /// Appends the GUID to build a list of failing or invalid GUID values.
        /// </summary>
        /// <param name="sb">The sb.</param>
        /// <param name="newGUID">The new GUID.</param>
        private static void AppendGUID(StringBuilder sb, string newGUID)
        {
            // Entries are separated by commas and each is quoted: appending "a" then "b" gives
            // 'a','b'.
            if (sb.Length != 0)
                sb.Append(",");

            sb.Append("'");
            sb.Append(newGUID);
            sb.Append("'");
        }
    }
}
