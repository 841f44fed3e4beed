/*
 * Looks up activity instance destinations through SmartObjects in two ways. The criteria-based Get
 * overloads all reach the list overload, which merges every criterion into one parameter list. It
 * then queries Workflow_Participant's List method for active rows and three distinct columns, and
 * wraps each row as an ActivityInstanceDestinationSmartObjectProxy. The serial-number Get splits
 * {InstanceId}_{Id} and queries Activity_Instance_Destination through the client's own
 * ExecuteList, giving rows whose Name comes from Destination.
 */
namespace SourceCode.Client.SmartObjects
{
    using SourceCode.Client.AssignedTo;
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using SourceCode.Client.Workflow;
    using SourceCode.Data.SmartObjectsClient;
    using SourceCode.Client.SmartObjects.Model;
    using SourceCode.SmartObjects.Client;

    /// <summary>
    /// Repository of <see cref="IActivityInstanceDestination"/> instances based off SmartObjects.
    /// </summary>
    public class SmartObjectActivityInstanceDestinationRepository : IActivityInstanceDestinationRepository
    {
        #region Private Fields

        private ISmartObjectServer _server;

        #endregion Private Fields

        #region Public Constructors

        public SmartObjectActivityInstanceDestinationRepository(ISmartObjectServer smartObjectServer)
        {
            _server = smartObjectServer;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <inheritdoc />
        public IEnumerable<IActivityInstanceDestination> Get(int processInstanceId, int activityInstanceId)
        {
            List<IAssignedToSearchCriteria> searchCriteria = new List<IAssignedToSearchCriteria>();
            searchCriteria.Add(
                new AssignedToSearchCriteria()
                {
                    ProcessInstanceId = processInstanceId,
                    ActivityInstanceId = activityInstanceId
                });

            return Get(searchCriteria);
        }

        /// <summary>
        /// Adding the destination id narrows the query further, with an
        /// ActivityInstanceDestinationID IN clause.
        /// </summary>
        public IEnumerable<IActivityInstanceDestination> Get(int processInstanceId, int activityInstanceId, int activityInstanceDestinationId)
        {
            List<IAssignedToSearchCriteria> searchCriteria = new List<IAssignedToSearchCriteria>();
            searchCriteria.Add(
                new AssignedToSearchCriteria()
                {
                    ProcessInstanceId = processInstanceId,
                    ActivityInstanceId = activityInstanceId,
                    ActivityInstanceDestinationId = activityInstanceDestinationId
                });

            return Get(searchCriteria);
        }

        /// <inheritdoc />
        public IEnumerable<IActivityInstanceDestination> Get(List<IAssignedToSearchCriteria> searchCriteria)
        {
            List<IActivityInstanceDestination> destinations = new List<IActivityInstanceDestination>();
            var parameters = new List<ISmartProperty>();

            // Every Get here is an iterator, so this lookup and the query run only once the caller
            // starts enumerating.
            var sobj = _server.GetSmartObject("Workflow_Participant");

            // Parameters accumulate across criteria and are not cleared, so the builder groups
            // them by name into IN lists joined by AND. For example, criteria (5,3) and (7,4) give
            // ProcessInstanceId IN (5,7) AND ActivityInstanceID IN (3,4).
            foreach (var searchCrit in searchCriteria)
            {
                // ProcessInstanceID
                var pidProp = new SmartPropertyProxy(((IWrap<SmartObject>)sobj).WrappedObject.Properties["ProcessInstanceId"].Clone());
                // This is added for every criterion with no repeat check, so two criteria for
                // process instance 5 put 5 twice in its IN list.
                pidProp.Name = "ProcessInstanceId";
                pidProp.Value = searchCrit.ProcessInstanceId.ToString();
                parameters.Add(pidProp);

                // ActivityInstanceId (Optional)
                if (searchCrit.ActivityInstanceId.HasValue
                    && !parameters.Exists(obj => obj.Name == "ActivityInstanceID" && obj.Value == searchCrit.ActivityInstanceId.ToString()))
                {
                    var aidProp = new SmartPropertyProxy(((IWrap<SmartObject>)sobj).WrappedObject.Properties["ActivityInstanceID"].Clone());
                    aidProp.Name = "ActivityInstanceID";
                    aidProp.Value = searchCrit.ActivityInstanceId.ToString();
                    parameters.Add(aidProp);
                }

                // ActivityInstanceDestinationId (Optional)					
                if (searchCrit.ActivityInstanceDestinationId.HasValue)
                {
                    // The clone is taken before the duplicate check, so it is simply discarded
                    // when that destination id is already present.
                    var aidsProp = ((IWrap<SmartObject>)sobj).WrappedObject.Properties["ActivityInstanceDestinationID"].Clone();
                    if (!parameters.Exists(obj => obj.Name == "ActivityInstanceDestinationID" && obj.Value == searchCrit.ActivityInstanceDestinationId.ToString()))
                    {
                        var aidsProxy = new SmartPropertyProxy(aidsProp);
                        aidsProxy.Name = "ActivityInstanceDestinationID";
                        aidsProxy.Value = searchCrit.ActivityInstanceDestinationId.Value.ToString();
                        parameters.Add(aidsProxy);
                    }
                }
            }

            // This is set after the parameters are built; ExecuteList turns it into
            // [Workflow_Participant].[List] in the FROM clause.
            sobj.MethodToExecute = "List";

            // A non-empty column list makes the builder emit SELECT distinct over these columns,
            // so rows that repeat all three values come back once.
            var columns = new List<string> { "ProcessInstanceID", "ActivityInstanceID", "DestinationUser" };

            // The Status filter is appended as its own parameterised clause after the IN clauses,
            // so only rows whose Status compares Equal to Active are returned.
            var getList = _server.ExecuteList(sobj, parameters, new List<AdoFilter>() {
                new AdoFilter() { Column="Status", Comparison=AdoComparisonOperator.Equal, Value="Active" },
            }, 
            columns);

            foreach (var item in getList.SmartObjectsList)
            {
                yield return new ActivityInstanceDestinationSmartObjectProxy(item);
            }
        }

        public IEnumerable<IActivityInstanceDestination> Get(string serialNumber)
        {
            // A serial without exactly one underscore, such as 1_2_3 or 123, yields nothing. A
            // non-numeric part makes int.Parse throw a FormatException once enumeration reaches
            // it.
            var splitSerial = serialNumber.Split('_');

            // Check that serial number is of the form {InstanceId}_{Id}
            if (splitSerial.Count() == 2)
            {
                // For 123_45, instanceId is 123 and id is 45.
                var instanceId = int.Parse(splitSerial[0]);
                var id = int.Parse(splitSerial[1]);

                // Find activity instance destination by process instance id and instance destination id
                var sobj = _server.GetSmartObject("Activity_Instance_Destination");
                sobj.MethodToExecute = "List";
                // The property proxies write through to the wrapped SmartObject's properties, so
                // sobj carries these values into the single-argument ExecuteList, which hands that
                // SmartObject to the client server.
                sobj.Properties["ProcessInstanceId"].Value = instanceId.ToString();
                sobj.Properties["ActivityInstanceDestinationID"].Value = id.ToString();

                var output = _server.ExecuteList(sobj);

                // Transform result into model
                foreach (var item in output.SmartObjectsList)
                {
                    yield return new ActivityInstanceDestinationLegacySmartObjectProxy(item);
                }
            }
        }

        #endregion Public Methods

        #region Internal Classes

        /// <summary>
        /// Row proxy for Activity_Instance_Destination results; it keeps the base behaviour except
        /// that Name is read from the Destination property.
        /// </summary>
        internal class ActivityInstanceDestinationLegacySmartObjectProxy : ActivityInstanceDestinationSmartObjectProxy
        {
            #region Private Fields

            private ISmartObject _smartObject;

            #endregion Private Fields

            #region Public Constructors

            public ActivityInstanceDestinationLegacySmartObjectProxy(ISmartObject smartObject)
                : base(smartObject)
            {
                _smartObject = smartObject;
            }

            #endregion Public Constructors

            #region Public Properties

            /// <inheritdoc />
            public override string Name
            {
                get { return _smartObject.Properties["Destination"].Value; }
            }

            #endregion Public Properties
        }

        #endregion Internal Classes
    }
}
