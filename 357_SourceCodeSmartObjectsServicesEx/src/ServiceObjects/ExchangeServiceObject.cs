using System;
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.Exchange.WebServices.Data;
using SourceCode.SmartObjects.Services.Exchange.Client;
using SourceCode.SmartObjects.Services.Exchange.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using ServiceObject = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject;
using SourceCode.SmartObjects.Services.Common;
using Resources = SourceCode.SmartObjects.Services.Exchange.Resources;

namespace SourceCode.SmartObjects.Services.Exchange.ServiceObjects
{
    /// <summary>
    /// base class for the Exchange service object
    /// contains the common members, etc.
    /// </summary>
    /// <typeparam name="TMethod">An enum that can be parsed to the Method name</typeparam>
    /// <remarks>
    /// All Stubs MUST specify their type of method with a TMethod so that
    /// the base implementation of Execute can properly parse the incoming 
    /// type to the actual Enum type.
    /// </remarks>
    internal abstract class ExchangeServiceObject<TMethod> : BaseServiceObject
        where TMethod : struct
    {
        /// <summary>
        /// Both clients start null and are built lazily by the getters below, so a value assigned
        /// through a setter is kept and never replaced.
        /// </summary>
        private IExchangeClient _exchangeClient;
        private IMSGraphClient _msgraphClient;

        public ExchangeServiceObject(ExchangeServiceSettings serviceSettings)
            : base(serviceSettings)
        {
        }

        protected IExchangeClient ExchangeClient
        {
            // NOTE:  the exchange client isn't constructed until first use
            // do this because settings are helper by members of the base class that may
            // not be set until the server sends in the text of the service config
            // If this update isn't acceptable then each derived class will need to
            // pass a TExchangeClient into the construction.
            get
            {
                // The client reads ServiceSettings when it is constructed, so it must not be
                // touched before the service config has been applied to the base class. After the
                // first call the same instance is reused for the life of this object.
                return _exchangeClient
                        ?? (_exchangeClient = new ExchangeClient(this.ServiceSettings));
            }

            // to support unit tests
            set
            {
                this._exchangeClient = value;
            }
        }

        protected IMSGraphClient MSGraphClient
        {
            // NOTE:  the graph client isn't constructed until first use
            // do this because settings are helper by members of the base class that may
            // not be set until the server sends in the text of the service config
            get
            {
                // Same lazy rule as the Exchange client: the graph client captures ServiceSettings
                // on first access and is reused afterwards.
                return _msgraphClient
                        ?? (_msgraphClient = new MSGraphClient(this.ServiceSettings));
            }

            // to support unit tests
            set
            {
                this._msgraphClient = value;
            }
        }


        /// <summary>
        /// Gets the Method being executed
        /// </summary>
        /// 
        internal TMethod ExecutingMethod { get; private set; }

        /// <summary>
        /// Gets the Service Object being executed
        /// </summary>
        /// 
        protected ServiceObject ExecutingServiceObject { get; private set; }

        /// <summary>
        /// Method for derived SO's to implement thier logic.  
        /// In base class, the ExecutingMethod MUST be set.
        /// </summary>
        /// <param name="serviceObject"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public override System.Data.DataTable Execute(ServiceObject serviceObject)
        {
            // The base call runs first and supplies the result table, and ExecutingServiceObject
            // and ExecutingMethod are set only after it returns. Nothing that relies on them can
            // run inside base.Execute.
            System.Data.DataTable dt = base.Execute(serviceObject);

            this.ExecutingServiceObject = serviceObject;

            // Only the first method on the service object is looked at. Every helper below also
            // reads Methods[0], so a request is assumed to carry exactly one method.
            string methodName = serviceObject.Methods[0].Name;

            TMethod enumMethod;
            // Matching ignores case, so "list" and "List" both resolve to the same TMethod member.
            // A name that matches nothing throws instead of leaving ExecutingMethod at its
            // previous or default value.
            if (!EnumHelper<TMethod>.TryParse(methodName, true, out enumMethod))
            {
                string message = String.Format(
                            System.Globalization.CultureInfo.InvariantCulture,
                            ExceptionMessage.MethodNotFoundException,
                            serviceObject.Name, methodName);

                throw new BrokerException(message);
            }
            ExecutingMethod = enumMethod; // set the executing method

            return dt;
        }


        // helpers
        protected List<PropertyDefinitionBase> GetPropertyDefinitionsFromReturns(string prefix)
        {
            Requires.NotNullOrWhiteSpace(prefix, "prefix");

            List<PropertyDefinitionBase> props = new List<PropertyDefinitionBase>();

            // Return properties with no entry under prefix + name in the property map are skipped
            // without error. The list can therefore be empty even when returns were requested.
            foreach (string property in this.ExecutingServiceObject.Methods[0].ReturnProperties)
            {
                PropertyMapInfo pmi;
                if (this._mapper.PropertyMap.TryGetValue(prefix + property, out pmi))
                {
                    props.Add(pmi.PropertyDefinition);
                }
            }

            return props;
        }


        /// <summary>
        /// Creates a SearchFilterCollection with "anded" collection of searchfilters build from input paramters of the method
        /// </summary>
        protected SearchFilter.SearchFilterCollection CreateSearchFilterFromInputs(string prefix)
        {
            // build the search filter from the inputs of the method
            return this.CreateSearchFilterFromInputs(
                prefix, 
                inputName => {
                    // determine the input exists on the service object
                    PropertyMapInfo pmi;
                    // Properties[inputName].Value.ToString() throws if Value is null, so this
                    // builder expects every input it is given to carry a non-null value.
                    if (!string.IsNullOrEmpty(this.ExecutingServiceObject.Properties[inputName].Value.ToString()) && this._mapper.PropertyMap.TryGetValue((prefix + inputName), out pmi))
                    {
                        return new SearchFilter.IsEqualTo(pmi.PropertyDefinition, this.ExecutingServiceObject.Properties[inputName].Value);
                    }
                    else
                    {
                        return null;
                    }
            });
        }

        /// <summary>
        /// Creates a SearchFilterCollection with "anded" collection of searchfilters build from input paramters of the method
        /// </summary>
        protected SearchFilter.SearchFilterCollection CreateSearchFilterFromInputs(string prefix, Func<string, SearchFilter> filterBuilder)
        {
            // The result stays null when no input has a value and a mapped filter. Callers must
            // handle a null collection, not just an empty one.
            SearchFilter.SearchFilterCollection collection = null;

            foreach (string input in this.ExecutingServiceObject.Methods[0].InputProperties)
            {
                // Inputs that are null or empty are left out of the filter, so a blank input means
                // "no constraint" rather than "match empty".
                if (!String.IsNullOrEmpty(this.ExecutingServiceObject.GetValue<string>(input)))
                {
                    PropertyMapInfo pmi;
                    if (this._mapper.PropertyMap.TryGetValue(prefix + input, out pmi))
                    {
                        SearchFilter newfilter = filterBuilder(input);
                        // An input for which the filter builder returns null contributes nothing. A property
                        // can therefore be mapped for returns yet ignored as a filter.
                        if (newfilter != null)
                        {
                            if (collection == null)
                            {
                                // The collection is created only once the first real filter
                                // exists, and all filters are combined with And, so every supplied
                                // input has to match.
                                collection = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
                            }
                            collection.Add(newfilter);
                        }
                    }
                }
            }

            return collection;
        }
    }
}
