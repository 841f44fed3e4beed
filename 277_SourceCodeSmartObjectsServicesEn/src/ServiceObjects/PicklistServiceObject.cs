/*
 * Wraps a picklist descriptor and a picklist executer built over the same broker. Description
 * calls go to the descriptor and execution goes to the executer.
 */
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Descriptors;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Executers;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects
{
    internal class PicklistServiceObject : ISalesforceServiceObject
    {
        private readonly PicklistDescriptor _picklistDescriptor;
        private readonly PicklistExecuter _picklistExecuter;

        internal PicklistServiceObject(Broker salesforceBroker)
        {
            // Checked first so that a null broker fails here rather than inside the descriptor or
            // executer.
            salesforceBroker.ThrowIfNull(nameof(salesforceBroker));
            _picklistDescriptor = new PicklistDescriptor(salesforceBroker);
            _picklistExecuter = new PicklistExecuter(salesforceBroker);
        }

        internal enum MethodType
        {
            /// <summary>
            /// PicklistExecuter.Execute switches on this value, which it reads from the method
            /// metadata.
            /// </summary>
            List = 0
        }

        /// <summary>
        /// PicklistExecuter uses these member names through nameof as the result column names when
        /// it fills rows.
        /// </summary>
        internal enum PropertyType
        {
            Value = 0,
            Active,
            DefaultValue,
            Label
        }

        #region Implementation of ISalesforceServiceObject

        public void AddServiceObjects()
        {
            _picklistDescriptor.AddServiceObjects();
        }

        public System.Data.DataTable Execute()
        {
            return _picklistExecuter.Execute();
        }

        #endregion Implementation of ISalesforceServiceObject
    }
}
