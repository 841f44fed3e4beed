/*
 * Builds the one list method that a taxonomy field service object exposes. Create wraps
 * CreateGetAllTermsInTermSetMethod in a new list on every call, so callers never share Method
 * objects. The method's inputs and returns all use shared PropertyDefinitions entries, the same
 * ones that TaxonomyFieldServiceObjectBuilder adds to the service object.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;


namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomyField.Builders
{
    internal class TaxonomyFieldServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        public IList<Method> Create()
        {
            return new List<Method>
            {
                CreateGetAllTermsInTermSetMethod(),
            };
        }

        internal Method CreateGetAllTermsInTermSetMethod()
        {
            // The method is registered under the name "GetAllChildTermsInTermSet", while its
            // display name comes from the GetTermsInTermSet resource. MethodType.List marks it as
            // a method that returns multiple rows.
            var getAllTermsInTermSetMethod = new Method("GetAllChildTermsInTermSet")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Resources.GetTermsInTermSet,
                },
            };

            // There are six inputs: term store name, term set name, term id, label, default term
            // and has-child flag. TermStoreId, TermSetId, the parent fields and Path are not
            // inputs and appear only among the returns.
            getAllTermsInTermSetMethod.AddInputProperty(PropertyDefinitions.K2InternalTermStoreName);
            getAllTermsInTermSetMethod.AddInputProperty(PropertyDefinitions.K2InternalTermSetName);
            getAllTermsInTermSetMethod.AddInputProperty(PropertyDefinitions.K2InternalTermId);
            getAllTermsInTermSetMethod.AddInputProperty(PropertyDefinitions.K2InternalLabel);
            getAllTermsInTermSetMethod.AddInputProperty(PropertyDefinitions.K2InternalDefaultTerm);
            getAllTermsInTermSetMethod.AddInputProperty(PropertyDefinitions.K2InternalHasChildTerms);

            // The return list repeats all six inputs and adds TermStoreId, TermSetId,
            // ParentTermId, ParentTermLabel and Path, eleven properties in all.
            getAllTermsInTermSetMethod.AddReturnProperty(PropertyDefinitions.K2InternalTermStoreId);
            getAllTermsInTermSetMethod.AddReturnProperty(PropertyDefinitions.K2InternalTermStoreName);
            getAllTermsInTermSetMethod.AddReturnProperty(PropertyDefinitions.K2InternalTermSetName);
            getAllTermsInTermSetMethod.AddReturnProperty(PropertyDefinitions.K2InternalTermId);
            getAllTermsInTermSetMethod.AddReturnProperty(PropertyDefinitions.K2InternalTermSetId);
            getAllTermsInTermSetMethod.AddReturnProperty(PropertyDefinitions.K2InternalLabel);
            getAllTermsInTermSetMethod.AddReturnProperty(PropertyDefinitions.K2InternalDefaultTerm);
            getAllTermsInTermSetMethod.AddReturnProperty(PropertyDefinitions.K2InternalHasChildTerms);
            getAllTermsInTermSetMethod.AddReturnProperty(PropertyDefinitions.K2InternalParentTermId);
            getAllTermsInTermSetMethod.AddReturnProperty(PropertyDefinitions.K2InternalParentTermLabel);
            getAllTermsInTermSetMethod.AddReturnProperty(PropertyDefinitions.K2InternalPath);

            return getAllTermsInTermSetMethod;
        }
    }
}
