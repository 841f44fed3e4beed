/*
 * Reads audit rows for activity instances from the Workflow_Activity_Destination SmartObject,
 * running one list query per process/activity instance pair. The single-pair Get wraps its
 * arguments in a one-item criteria list and passes it to the list overload. That overload fills
 * ProcessInstanceID and ActivityInstanceID parameters from clones of the object's own properties,
 * calls ISmartObjectServer.ExecuteList, and wraps each row as an ActivityInstanceAuditSmartObject.
 */
using SourceCode.Client.AssignedTo;
using SourceCode.SmartObjects.Client;
using System.Collections.Generic;

namespace SourceCode.Client.SmartObjects
{
    public class SmartObjectActivityInstanceAuditRepository : IActivityInstanceAuditRepository
    {
        #region Private Fields

        private ISmartObjectServer _server;

        #endregion Private Fields

        #region Public Constructors

        public SmartObjectActivityInstanceAuditRepository(ISmartObjectServer smartObjectServer)
        {
            _server = smartObjectServer;
        }

        #endregion Public Constructors

        #region Public Methods

        public IEnumerable<IActivityInstanceAudit> Get(int processInstanceId, int activityInstanceId)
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
        /// Results are yielded lazily: nothing runs, not even GetSmartObject, until the caller
        /// enumerates, and each criterion's query runs only when enumeration reaches it.
        /// </summary>
        public IEnumerable<IActivityInstanceAudit> Get(List<IAssignedToSearchCriteria> searchCriteria)
        {
            List<string> destinationIds = new List<string>();
            var parameters = new List<ISmartProperty>();

            ISmartObject sobj = _server.GetSmartObject("Workflow_Activity_Destination");
            // The object's first list method becomes MethodToExecute, which the server's command
            // builder places after the object name in the FROM clause.
            sobj.MethodToExecute = sobj.ListMethods[0].Name;

            foreach (var searchCrit in searchCriteria)
            {
                // One parameter list is reused for every pair. Clearing it keeps the previous
                // pair's values out of this query, and ExecuteList has already read them by the
                // time it returns.
                parameters.Clear();

                var pidProp = new SmartPropertyProxy(((IWrap<SmartObject>)sobj).WrappedObject.Properties["ProcessInstanceID"].Clone());
                pidProp.Name = "ProcessInstanceID";
                pidProp.Value = searchCrit.ProcessInstanceId.ToString();
                parameters.Add(pidProp);

                var aidProp = new SmartPropertyProxy(((IWrap<SmartObject>)sobj).WrappedObject.Properties["ActivityInstanceID"].Clone());
                aidProp.Name = "ActivityInstanceID";
                // If ActivityInstanceId has no value, Nullable ToString yields an empty string,
                // and that empty string is what gets sent.
                aidProp.Value = searchCrit.ActivityInstanceId.ToString();
                parameters.Add(aidProp);

                // Each pair is queried on its own, so only rows for that exact pair are matched.
                var getList = _server.ExecuteList(sobj, parameters);

                foreach (var item in getList.SmartObjectsList)
                {
                    yield return new ActivityInstanceAuditSmartObject(item);
                }
            }
        }

        private bool ShouldAddThisDestination(string destinationId, List<IAssignedToSearchCriteria> searchCriteria)
        {
            foreach (var searchCrit in searchCriteria)
            {
                if (string.Compare(destinationId, searchCrit.ActivityInstanceDestinationId.ToString(), true) < 1)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion Public Methods
    }
}
