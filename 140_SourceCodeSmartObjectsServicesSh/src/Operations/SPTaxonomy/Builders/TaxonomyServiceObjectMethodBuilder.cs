/*
 * Builds the definitions of eight taxonomy SmartObject methods and hands them back as one list
 * from Create. Each private factory makes a new Method with a name, a List or Read type and a
 * display name from the resource strings, then adds input and return properties from the shared
 * property definitions. Every factory that Create calls, except the single-term one, also adds a
 * site URL parameter when the service configuration is dynamic. That flag is read while Create
 * runs, so the result depends on the configuration at that moment.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Parameters;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomy.Builders
{
    /// <summary>
    /// Class responsible for building taxonomy SmartObject methods.
    /// </summary>
    internal class TaxonomyServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        /// <summary>
        /// Builds the service object from the created methods.
        /// </summary>
        /// <returns>An instance of <see cref="IList{T}"/>.</returns>
        public IList<Method> Create()
        {
            // Each factory call makes new Method instances, so changing the returned list or its
            // methods does not change what a later call returns. The list follows the order of
            // this initializer, not the order in which the factories are declared below.
            return new List<Method>
            {
                CreateGetTermSetMethod(),
                CreateGetTermStoresMethod(),
                CreateGetTermsInTermSetMethod(),
                CreateGetAllTermsInTermSetMethod(),
                CreateGetTermsInTermMethod(),
                CreateGetTermMethod(),
                CreateGetTermStoreMethod(),
                CreateGetTermSetsMethod()
            };
        }

        #region Methods

        /// <summary>
        /// Creates the method to get term stores.
        /// </summary>
        /// <returns>The term store method.</returns>
        private Method CreateGetTermStoresMethod()
        {
            // List method over term stores. Its only input property, TermStoreName, is optional,
            // so a call can supply no input at all.
            var method = new Method("GetTermStores")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.GetTermStores }
            };

            // Content parameters and properties go on before anything else. Of the factories that
            // Create calls, only the two term store ones and the single-term one add them.
            method.AddContentParameters();
            method.AddContentProperties();

            // The flag is checked as the method is built. The site URL parameter exists only on
            // definitions built while Dynamic is true, and a definition built earlier is not
            // updated if the flag changes later.
            if (SharePointService.Configuration.Dynamic)
            {
                method.AddParameter(ParameterDefinitions.SiteUrl, true);
            }

            method.AddInputProperty(PropertyDefinitions.TermStoreName);

            // Name and id are returned together. The id returned here is the value that the term
            // set and term methods below require as their TermStoreId input.
            method.AddReturnProperty(PropertyDefinitions.TermStoreName);
            method.AddReturnProperty(PropertyDefinitions.TermStoreId);

            return method;
        }

        /// <summary>
        /// Read counterpart of CreateGetTermStoresMethod, with the same parameters and return
        /// properties. It differs only in that the store name input is required, so a Read call
        /// must name a store.
        /// </summary>
        private Method CreateGetTermStoreMethod()
        {
            var method = new Method("GetTermStore")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.GetTermStore }
            };

            method.AddContentParameters();
            method.AddContentProperties();

            if (SharePointService.Configuration.Dynamic)
            {
                method.AddParameter(ParameterDefinitions.SiteUrl, true);
            }

            // The named argument is the same flag that the other factories pass positionally as
            // true.
            method.AddInputProperty(PropertyDefinitions.TermStoreName, required: true);

            method.AddReturnProperty(PropertyDefinitions.TermStoreName);
            method.AddReturnProperty(PropertyDefinitions.TermStoreId);
            return method;
        }

        /// <summary>
        /// Creates the method to get term sets.
        /// </summary>
        /// <returns>The term sets method.</returns>
        private Method CreateGetTermSetsMethod()
        {
            // List method over term sets. It adds no content parameters or properties, unlike the
            // term store factories above.
            var method = new Method("GetTermSets")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetTermSets }
            };

            if (SharePointService.Configuration.Dynamic)
            {
                method.AddParameter(ParameterDefinitions.SiteUrl, true);
            }

            // TermStoreId is the one required input. The term set name and id and the term group
            // id and name are optional inputs.
            method.AddInputProperty(PropertyDefinitions.TermStoreId, true);
            method.AddInputProperty(PropertyDefinitions.TermSetName);
            method.AddInputProperty(PropertyDefinitions.TermSetId);
            method.AddInputProperty(PropertyDefinitions.TermGroupId);
            method.AddInputProperty(PropertyDefinitions.TermGroupName);

            // These eight return properties match CreateGetTermSetMethod in content and order, so
            // list and read results have the same shape. The set's own name comes back as Name,
            // not as TermSetName.
            method.AddReturnProperty(PropertyDefinitions.TermStoreId);
            method.AddReturnProperty(PropertyDefinitions.TermStoreName);
            method.AddReturnProperty(PropertyDefinitions.TermSetId);
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.SubmissionPolicy);
            method.AddReturnProperty(PropertyDefinitions.Tagging);
            method.AddReturnProperty(PropertyDefinitions.Contact);
            return method;
        }

        /// <summary>
        /// Creates the method to get term set.
        /// </summary>
        /// <returns>The term set method.</returns>
        private Method CreateGetTermSetMethod()
        {
            // Read method for one term set. It has only two inputs, both required: the store id
            // and the set id.
            var method = new Method("GetTermSet")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.label_GetTermSet }
            };

            if (SharePointService.Configuration.Dynamic)
            {
                method.AddParameter(ParameterDefinitions.SiteUrl, true);
            }

            // Both ids are required, so a Read call needs the store id (for example from
            // GetTermStores) and the set id (for example from GetTermSets).
            method.AddInputProperty(PropertyDefinitions.TermStoreId, true);
            method.AddInputProperty(PropertyDefinitions.TermSetId, true);


            method.AddReturnProperty(PropertyDefinitions.TermStoreId);
            method.AddReturnProperty(PropertyDefinitions.TermStoreName);
            method.AddReturnProperty(PropertyDefinitions.TermSetId);
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.SubmissionPolicy);
            method.AddReturnProperty(PropertyDefinitions.Tagging);
            method.AddReturnProperty(PropertyDefinitions.Contact);

            return method;
        }

        /// <summary>
        /// Creates the method to get terms in a term set.
        /// </summary>
        /// <returns>The method to get terms in a term set.</returns>
        private Method CreateGetTermsMethod()
        {
            var method = new Method("GetTermSet")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.GetTerms }
            };

            method.AddContentParameters();
            method.AddContentProperties();

            method.AddReturnProperty(PropertyDefinitions.TermStoreId);
            method.AddReturnProperty(PropertyDefinitions.TermStoreName);
            method.AddReturnProperty(PropertyDefinitions.TermSetName);
            method.AddReturnProperty(PropertyDefinitions.TermId);
            method.AddReturnProperty(PropertyDefinitions.TermSetId);
            method.AddReturnProperty(PropertyDefinitions.Label);
            method.AddReturnProperty(PropertyDefinitions.DefaultTerm);
            method.AddReturnProperty(PropertyDefinitions.HasChildTerms);
            method.AddReturnProperty(PropertyDefinitions.ParentTermId);
            method.AddReturnProperty(PropertyDefinitions.ParentTermLabel);
            method.AddReturnProperty(PropertyDefinitions.Path);

            return method;
        }

        /// <summary>
        /// Creates the methods to get first level of terms in term set.
        /// </summary>
        /// <returns>The method to get terms in a term set.</returns>
        private Method CreateGetTermsInTermSetMethod()
        {
            // First of three term listing factories that share the same eight base input
            // properties. Here only TermStoreId and TermSetId are required.
            var method = new Method("GetChildTermsInTermSet")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.GetTermsInTermSet }
            };

            if (SharePointService.Configuration.Dynamic)
            {
                method.AddParameter(ParameterDefinitions.SiteUrl, true);
            }

            // The store id and set id are the required inputs. The store and set names, term id,
            // label, default term and child-term flag are optional.
            method.AddInputProperty(PropertyDefinitions.TermStoreId, true);
            method.AddInputProperty(PropertyDefinitions.TermStoreName);
            method.AddInputProperty(PropertyDefinitions.TermSetName);
            method.AddInputProperty(PropertyDefinitions.TermId);
            method.AddInputProperty(PropertyDefinitions.TermSetId, true);
            method.AddInputProperty(PropertyDefinitions.Label);
            method.AddInputProperty(PropertyDefinitions.DefaultTerm);
            method.AddInputProperty(PropertyDefinitions.HasChildTerms);

            // Returns the same eight properties it takes as inputs, without the parent term id,
            // parent label or path that the all-levels variant adds.
            method.AddReturnProperty(PropertyDefinitions.TermStoreId);
            method.AddReturnProperty(PropertyDefinitions.TermStoreName);
            method.AddReturnProperty(PropertyDefinitions.TermSetName);
            method.AddReturnProperty(PropertyDefinitions.TermId);
            method.AddReturnProperty(PropertyDefinitions.TermSetId);
            method.AddReturnProperty(PropertyDefinitions.Label);
            method.AddReturnProperty(PropertyDefinitions.DefaultTerm);
            method.AddReturnProperty(PropertyDefinitions.HasChildTerms);

            return method;
        }

        /// <summary>
        /// Creates the methods to get all levels of terms in term set.
        /// </summary>
        /// <returns>The method to get all terms in a term set at all levels.</returns>
        private Method CreateGetAllTermsInTermSetMethod()
        {
            // Same inputs and returns as CreateGetTermsInTermSetMethod, plus parent term id,
            // parent label and path as both optional inputs and extra return properties. That
            // gives eleven properties on each side.
            var method = new Method("GetAllChildTermsInTermSet")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.GetAllTermsInTermSet }
            };

            if (SharePointService.Configuration.Dynamic)
            {
                method.AddParameter(ParameterDefinitions.SiteUrl, true);
            }

            method.AddInputProperty(PropertyDefinitions.TermStoreId, true);
            method.AddInputProperty(PropertyDefinitions.TermStoreName);
            method.AddInputProperty(PropertyDefinitions.TermSetName);
            method.AddInputProperty(PropertyDefinitions.TermId);
            method.AddInputProperty(PropertyDefinitions.TermSetId, true);
            method.AddInputProperty(PropertyDefinitions.Label);
            method.AddInputProperty(PropertyDefinitions.DefaultTerm);
            method.AddInputProperty(PropertyDefinitions.HasChildTerms);

            // These three inputs are optional. The only required inputs are still the store id and
            // the set id.
            method.AddInputProperty(PropertyDefinitions.ParentTermId);
            method.AddInputProperty(PropertyDefinitions.ParentTermLabel);
            method.AddInputProperty(PropertyDefinitions.Path);

            method.AddReturnProperty(PropertyDefinitions.TermStoreId);
            method.AddReturnProperty(PropertyDefinitions.TermStoreName);
            method.AddReturnProperty(PropertyDefinitions.TermSetName);
            method.AddReturnProperty(PropertyDefinitions.TermId);
            method.AddReturnProperty(PropertyDefinitions.TermSetId);
            method.AddReturnProperty(PropertyDefinitions.Label);
            method.AddReturnProperty(PropertyDefinitions.DefaultTerm);
            method.AddReturnProperty(PropertyDefinitions.HasChildTerms);
            method.AddReturnProperty(PropertyDefinitions.ParentTermId);
            method.AddReturnProperty(PropertyDefinitions.ParentTermLabel);
            method.AddReturnProperty(PropertyDefinitions.Path);

            return method;
        }

        /// <summary>
        /// Creates the method to get all terms in a term.
        /// </summary>
        /// <returns>The method to get all the terms in a term - first level.</returns>
        private Method CreateGetTermsInTermMethod()
        {
            // Same eleven input and eleven return properties as CreateGetAllTermsInTermSetMethod,
            // in the same order. The difference is that ParentTermId is required here.
            var method = new Method("GetChildTermsInTerm")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.GetTermsInTerm }
            };

            if (SharePointService.Configuration.Dynamic)
            {
                method.AddParameter(ParameterDefinitions.SiteUrl, true);
            }

            method.AddInputProperty(PropertyDefinitions.TermStoreId, true);
            method.AddInputProperty(PropertyDefinitions.TermStoreName);
            method.AddInputProperty(PropertyDefinitions.TermSetName);
            method.AddInputProperty(PropertyDefinitions.TermId);
            method.AddInputProperty(PropertyDefinitions.TermSetId, true);
            method.AddInputProperty(PropertyDefinitions.Label);
            method.AddInputProperty(PropertyDefinitions.DefaultTerm);
            method.AddInputProperty(PropertyDefinitions.HasChildTerms);
            // This is the only difference from the all-levels factory: with this flag, a call
            // needs three required values, namely the store id, the set id and the parent term id.
            method.AddInputProperty(PropertyDefinitions.ParentTermId, true);
            method.AddInputProperty(PropertyDefinitions.ParentTermLabel);
            method.AddInputProperty(PropertyDefinitions.Path);

            method.AddReturnProperty(PropertyDefinitions.TermStoreId);
            method.AddReturnProperty(PropertyDefinitions.TermStoreName);
            method.AddReturnProperty(PropertyDefinitions.TermSetName);
            method.AddReturnProperty(PropertyDefinitions.TermId);
            method.AddReturnProperty(PropertyDefinitions.TermSetId);
            method.AddReturnProperty(PropertyDefinitions.Label);
            method.AddReturnProperty(PropertyDefinitions.DefaultTerm);
            method.AddReturnProperty(PropertyDefinitions.HasChildTerms);
            method.AddReturnProperty(PropertyDefinitions.ParentTermId);
            method.AddReturnProperty(PropertyDefinitions.ParentTermLabel);
            method.AddReturnProperty(PropertyDefinitions.Path);

            return method;
        }

        /// <summary>
        /// Creates the method to get single term.
        /// </summary>
        /// <returns>The method for getting a single term.</returns>
        private Method CreateGetTermMethod()
        {
            // Read method for one term. It adds content parameters and properties but never a site
            // URL parameter, whatever the Dynamic setting.
            var method = new Method("GetTerm")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.GetTerm }
            };

            method.AddContentParameters();
            method.AddContentProperties();

            // TermId is the only input property, and it is required, so a Read call needs nothing
            // but the term id.
            method.AddInputProperty(PropertyDefinitions.TermId, true);

            // Eight return properties, starting with TermId. It does not return the parent term
            // id, parent label or path that the child-term list methods return.
            method.AddReturnProperty(PropertyDefinitions.TermId);
            method.AddReturnProperty(PropertyDefinitions.TermStoreId);
            method.AddReturnProperty(PropertyDefinitions.TermStoreName);
            method.AddReturnProperty(PropertyDefinitions.TermSetName);
            method.AddReturnProperty(PropertyDefinitions.TermSetId);
            method.AddReturnProperty(PropertyDefinitions.Label);
            method.AddReturnProperty(PropertyDefinitions.DefaultTerm);
            method.AddReturnProperty(PropertyDefinitions.HasChildTerms);
            return method;
        }
        #endregion
    }
}
