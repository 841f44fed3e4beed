/*
 * Picks a read command for taxonomy field input. It looks for the first input whose field type is
 * taxonomy, single or multi, and whose value holds at least one entry that is not a GUID. For that
 * input it writes the term set and term store ids from the field metadata into the shared dynamic
 * plan data. It then returns the command that loads all terms in that term set; otherwise it
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomy.Plans
{
    //<summary>
    //    Class with all defined READ commands for the SPTaxonomy service objects methods.
    //</summary>
    internal class ReadCommands
    {
        //<summary>
        //    Command to load all terms form TermSet by requested Term filter.
        //</summary>
        public static SPClientCommand GetTermsForStringInputCommand(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            foreach (var input in inputProperties)
            {
                // A missing type entry defaults to an empty string, so the comparisons below fail
                // quietly instead of throwing.
                var typeAsString = input.MetaData.ServiceProperties.GetServicePropertyValue("typeasstring", string.Empty);
                if (typeAsString.Equals("TaxonomyFieldType", StringComparison.OrdinalIgnoreCase) ||
                    typeAsString.Equals("TaxonomyFieldTypeMulti", StringComparison.OrdinalIgnoreCase))
                {
                    var isTermValues = false;
                    // "Red;Blue" splits into "Red" and "Blue"; "Red" is not a GUID, so the flag is
                    // set. A null value gives no entries, and an input made only of GUIDs never
                    // sets the flag.
                    var tagsSplit = input.Value?.ToString().Split(';');
                    foreach (var tag in tagsSplit ?? Enumerable.Empty<string>())
                    {
                        if (!Guid.TryParse(tag, out _))
                        {
                            isTermValues = true;
                            break;
                        }
                    }

                    if (isTermValues)
                    {
                        planData.SearchProps = null;
                        // Guid.Parse throws a FormatException when the metadata entry is absent,
                        // because the default empty string is not a GUID.
                        planData.TermSetId = Guid.Parse(input.MetaData.ServiceProperties.GetServicePropertyValue("termsetid", string.Empty));
                        planData.TermStoreId = Guid.Parse(input.MetaData.ServiceProperties.GetServicePropertyValue("termstoreid", string.Empty));
                        // Returning here ends the scan, so only the first matching input sets the
                        // plan data.
                        return SPTaxonomyField.Plans.ReadCommands.GetAllTermsInTermSetCommand(clientExecutionPlanContext, false);
                    }
                }
            }

            // Reached when no input matches, including an empty input list.
            return null;
        }
    }
}
