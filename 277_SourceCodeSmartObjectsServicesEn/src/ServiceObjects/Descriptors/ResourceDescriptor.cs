/*
 * Base for descriptors that add service objects to a broker's service instance. It keeps the
 * broker and a value converter for subclasses, and each subclass implements AddServiceObjects.
 */
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Converters;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Descriptors
{
    internal abstract class ResourceDescriptor
    {
        private readonly Broker _salesforceBroker;
        private readonly SalesforceValueConverter _salesforceValueConverter;

        public ResourceDescriptor(Broker salesforceBroker)
        {
            // A null broker is rejected here at construction, before anything is stored.
            salesforceBroker.ThrowIfNull("salesforceBroker");
            _salesforceBroker = salesforceBroker;
            // Each descriptor creates and keeps its own converter instance.
            _salesforceValueConverter = new SalesforceValueConverter();
        }
        abstract internal void AddServiceObjects();

        public Broker SalesforceBroker
        {
            get { return _salesforceBroker; }
        }

        public SalesforceValueConverter ValueConverter
        {
            get { return _salesforceValueConverter; }
        }
    }
}
