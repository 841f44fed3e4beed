/*
 * Pairs an object descriptor and an object executer built over one broker and forwards the
 * service-object calls to them. AddServiceObjects goes to the descriptor, Execute goes to the
 * executer, and AddChildAssociations goes to the descriptor's child-association step. The nested
 * enums list the method and property kinds this service object uses.
 */
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Descriptors;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Executers;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Extensions;
using System.Data;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects
{
    internal class SObjectServiceObject : ISalesforceServiceObject
    {
        private readonly SObjectDescriptor _sObjectDescriptor;
        private readonly SObjectExecuter _sObjectExecuter;

        internal SObjectServiceObject(Broker salesforceBroker)
        {
            // A null broker is rejected before either collaborator is created.
            salesforceBroker.ThrowIfNull(nameof(salesforceBroker));
            _sObjectDescriptor = new SObjectDescriptor(salesforceBroker);
            _sObjectExecuter = new SObjectExecuter(salesforceBroker);
        }

        /// <summary>
        /// Members take consecutive values from zero in the order listed, Create being 0 and Merge
        /// 11. Inserting or reordering members shifts the numbers of all those after the change.
        /// </summary>
        internal enum MethodType
        {
            Create = 0,
            Load,
            LoadWithoutContent,
            Update,
            Delete,
            List,
            ListWithoutContent,
            ListDeleted,
            ListUpdated,
            ConvertLead,
            Undelete,
            Merge,
        }

        /// <summary>
        /// These values also run consecutively from zero, IncludedDeleted being 0 and
        /// ContentFileName 17, so the same care applies when editing the list.
        /// </summary>
        internal enum PropertyType
        {
            IncludedDeleted = 0,
            Blob,
            Name,
            StartDate,
            EndDate,
            DeletedDate,
            AccountId,
            ContactId,
            ConvertedStatus,
            CreateOpportunity,
            OpportunityName,
            OverwriteLeadSource,
            SendNotificationEmail,
            OpportunityId,
            MergeId1,
            MergeId2,
            SoqlQuery,
            ContentFileName,
        }

        #region Implementation of ISalesforceServiceObject

        public void AddServiceObjects()
        {
            _sObjectDescriptor.AddServiceObjects();
        }

        public DataTable Execute()
        {
            return _sObjectExecuter.Execute();
        }

        #endregion Implementation of ISalesforceServiceObject

        /// <summary>
        /// Kept apart from AddServiceObjects, so child associations are added only when a caller
        /// asks for them separately.
        /// </summary>
        internal void AddChildAssociations()
        {
            _sObjectDescriptor.AddAssociationsChild();
        }
    }
}
