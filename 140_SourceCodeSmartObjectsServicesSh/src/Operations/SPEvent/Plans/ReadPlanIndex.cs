/*
 * Builds execution plans for reading and registering a list's event receivers. Each plan checks
 * its required input properties and parses the list id as a GUID. It then writes retrievals and
 * other values into the context's shared PlanData and adds two commands in order: get the list by
 * id, then the event command. The command builders receive that same context, so PlanData is
 * filled before they are created.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent.Plans
{
    using Properties = SourceCode.SmartObjects.Services.SharePoint.Properties;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.SharePoint.Client;
    using ServiceSDK.Objects;
    using SourceCode.SharePoint15.Client;
    using SmartObjects.Services.SharePoint.Operations.SPList.Plans;
    using SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
    using SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

    public class ReadPlanIndex
    {
        #region Attributes

        /// <summary>
        /// Both fields are set once by the constructor. The context is shared with the command
        /// builders, and each plan method overwrites parts of its PlanData.
        /// </summary>
        private IList<Property> _inputProperties;
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        #endregion

        /// <summary>
        /// ReadPlanIndex Constructor
        /// </summary>
        /// <param name="clientExecutionPlanContext">ClientExecutionPlanContext</param>
        /// <param name="inputProperties">IList Property</param>
        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
        }

        /// <summary>
        /// Generate GetEventReceivers Execution Plan
        /// </summary>
        /// <returns>IExecutionPlan</returns>
        public IExecutionPlan GetEventReceiversExecutionPlan()
        {
            var listId = _inputProperties.GetPropertyStringValue(PropertyDefinitions.ListId.Name);
            // A missing or empty ListId fails with ArgumentException that names the property's
            // display name.
            if (string.IsNullOrEmpty(listId))
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, PropertyDefinitions.ListId.DisplayName));

            // Only emptiness is checked above, so text that is not a GUID, such as "abc", makes
            // the Guid constructor throw FormatException.
            var guidListId = new Guid(listId);
            var retrievals = new System.Linq.Expressions.Expression<System.Func<List, object>>[] {li => li.EventReceivers};
            var sPExecutionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            // Set before the commands are built so that GetEventReceiversCommand finds
            // ListRetrievals present and keeps this array instead of its own default.
            _clientExecutionPlanContext.PlanData.ListRetrievals = retrievals;
            // Only the second command is built with the terminal flag set.
            var getListByIdCommand = SPList.Plans.ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, guidListId, false, false);
            var getEventReceiversCommand = ReadCommands.GetEventReceiversCommand(_clientExecutionPlanContext, true);

            // The list is fetched first, and its event receivers are queried after it.
            sPExecutionPlan.Commands.Add(getListByIdCommand);
            sPExecutionPlan.Commands.Add(getEventReceiversCommand);

            return sPExecutionPlan;
        }

        /// <summary>
        /// Generate RegisterEvent Execution Plan
        /// </summary>
        /// <returns>IExecutionPlan</returns>
        public IExecutionPlan RegisterEventExecutionPlan()
        {
            var listId = _inputProperties.GetPropertyStringValue(PropertyDefinitions.ListId.Name);
            // ListId, RemoteReceiverTypes and RemoteEventReceiverUrl are required, and each fails
            // with ArgumentException when missing or empty.
            if (string.IsNullOrEmpty(listId))
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, PropertyDefinitions.ListId.DisplayName));

            var receiverTypes = _inputProperties.GetPropertyStringValue(PropertyDefinitions.RemoteReceiverTypes.Name);
            if (string.IsNullOrEmpty(receiverTypes))
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, PropertyDefinitions.RemoteReceiverTypes.DisplayName));
            
            var remoteEventReceiverUrl = _inputProperties.GetPropertyStringValue(PropertyDefinitions.RemoteEventReceiverUrl.Name);
            if (string.IsNullOrEmpty(remoteEventReceiverUrl))
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, PropertyDefinitions.RemoteEventReceiverUrl.DisplayName));

            // ExtraData is optional and is stored as read, even when null or empty.
            var extraData = _inputProperties.GetPropertyStringValue(PropertyDefinitions.ExtraData.Name);
            var guidListId = new Guid(listId);

            var retrievals = new System.Linq.Expressions.Expression<System.Func<List, object>>[]
            {
                li => li.EventReceivers
            };
            var execPlan1 = new SPExecutionPlan(_clientExecutionPlanContext);
            _clientExecutionPlanContext.PlanData.ListRetrievals = retrievals;
            var getListByIdCommand = SPList.Plans.ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, guidListId, false, false);
            // For "1;2;;10001" the split drops the empty entry and yields [1, 2, 10001]. An input
            // of only separators such as ";;" passes the check above but gives an empty list. A
            // part like "a" makes int.Parse throw FormatException.
            var receiverTypesArray = receiverTypes.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            _clientExecutionPlanContext.PlanData.EventReceiverTypes = receiverTypesArray.ToList().Select(int.Parse).ToList();
            // The URL and extra data reach the register command through the shared PlanData rather
            // than as arguments.
            _clientExecutionPlanContext.PlanData.RemoteEventReceiverUrl = remoteEventReceiverUrl;
            _clientExecutionPlanContext.PlanData.ExtraData = extraData;
            // The register command is the terminal one, added after the list lookup it depends on.
            var registerEventCommand = CreateCommands.RegisterEventCommand(_clientExecutionPlanContext, true);
            execPlan1.Commands.Add(getListByIdCommand);
            execPlan1.Commands.Add(registerEventCommand);
            return execPlan1;
        }
    }
}
