/*
 * Builds the list of workflow participants for one or more process instances from two smart object
 * lists. Workflow_Participant rows whose Status is not Expired are expanded: each DestinationUser
 * is tried as a queue, then as a group from the groups repository, then as a single user.
 * Workflow_Activity_Destination rows are then added as single users. Per-instance dictionaries
 * cache user and queue lookups, and HasDuplicateFqn keeps each user at most once per instance,
 * comparing Fqn ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SourceCode.Client.Identities;
using SourceCode.Client.SmartObjects;
using SourceCode.Client.SmartObjects.Model;

namespace SourceCode.Client.Participants
{
    public class SmartObjectParticipantsRepository : IParticipantsRepository
    {
        private readonly IUserRoleManagerServer _urmServer;
        private ISmartObjectServer _proxy;
        /// <summary>
        /// Keyed by the raw destination name with the default case-sensitive comparer; null lookups
        /// are stored too, so a failed name is not retried on this instance.
        /// </summary>
        private Dictionary<string, IUser> _userColl = new Dictionary<string, IUser>();
        private Dictionary<string, IGroup> _groupColl = new Dictionary<string, IGroup>();
        private IGroupsRepository _groups;

        public SmartObjectParticipantsRepository(ISmartObjectServer proxy,
                                                IGroupsRepository groups,
                                                IUserRoleManagerServer urmServer)
        {
            _proxy = proxy;
            _groups = groups;
            _urmServer = urmServer;
        }

        /// <summary>
        /// Asks the server once per name; later calls return the stored result, including null.
        /// </summary>
        private IUser GetUserFromCache(string userName)
        {
            IUser retVal = null;

            if (!_userColl.ContainsKey(userName))
            {
                retVal = _urmServer.GetUser(userName, null);
                _userColl.Add(userName, retVal);
            }
            else
            {
                retVal = _userColl[userName];
            }

            return retVal;
        }

        /// <summary>
        /// Resolves the name as a queue; a null result, cached like any other, sends
        /// GetParticipants on to the group and user fallbacks.
        /// </summary>
        private IGroup GetGroupFromCache(string groupName)
        {
            IGroup retVal = null;

            if (!_groupColl.ContainsKey(groupName))
            {
                retVal = _urmServer.ResolveQueue(groupName);
                _groupColl.Add(groupName, retVal);
            }
            else
            {
                retVal = _groupColl[groupName];
            }

            return retVal;
        }


        /// <summary>
        /// Both list queries share propList, one ProcessInstanceID property per requested id, and
        /// request only the ProcessInstanceID and DestinationUser fields. Participant rows are
        /// appended first, so the duplicate check in the second pass also sees entries added by the
        /// first.
        /// </summary>
        public IEnumerable<IWorkflowParticipant> GetParticipants(List<int> instanceId)
        {
            List<WorkflowParticipant> retVal = new List<WorkflowParticipant>();

            ISmartObject destSmoMethod = this._proxy.GetSmartObject("Workflow_Participant");
            destSmoMethod.MethodToExecute = "List";
           
            var propList = new List<ISmartProperty>();
            foreach(var id in instanceId)
            {
                // Each id gets its own cloned property so the values stay distinct; an empty id
                // list passes no instance properties.
                ISmartProperty prop = destSmoMethod.Properties["ProcessInstanceID"].Clone() as ISmartProperty;
                prop.Name = "ProcessInstanceID";
                prop.Value = id.ToString();

                propList.Add(prop);
            }
            

            List<SourceCode.Client.SmartObjects.Model.AdoFilter> adoFilterList = new List<SourceCode.Client.SmartObjects.Model.AdoFilter>();

            
                    var fieldNameList = new List<string> {
                        "ProcessInstanceID",
                        "DestinationUser"
                    };

                    // Expired participant rows are excluded, so only destinations with another
                    // Status are resolved.
                    AdoFilter filter = new AdoFilter()
                    {
                        Column = "Status",
                        Comparison = AdoComparisonOperator.NotEqual,
                        Value = "Expired"
                    };

                    adoFilterList.Add(filter);

                    var smoList = _proxy.ExecuteList(destSmoMethod, propList, adoFilterList, fieldNameList);

                    if (smoList != null)
                    {
                        foreach (ISmartObject destObject in smoList.SmartObjectsList)
                        {
                            // A null ProcessInstanceID becomes instance 0.
                            int procInstanceId = (destObject.Properties["ProcessInstanceID"].Value != null) ?
                                                    int.Parse(destObject.Properties["ProcessInstanceID"].Value) : 0;

                            string userName = destObject.Properties["DestinationUser"].Value;

                            // Queues are tried first; a hit adds every user in the queue, skipping
                            // users already listed for the same instance.
                            IGroup grp = GetGroupFromCache(userName);

                            if (grp != null)
                            {
                                foreach (var user in grp.Users)
                                {
                                    //If the user is one of the same user already appended to the participants list for the
                                    //same process instance then skip it.
                                    if (HasDuplicateFqn(user.Fqn, procInstanceId, retVal))
                                        continue;

                                    WorkflowParticipant wfPart = MapUserToWorkflowParticipant(user);
                                    wfPart.InstanceId = procInstanceId;
                                    retVal.Add(wfPart);
                                }
                            }
                            else
                            {
                                // Falls back to the groups repository; a group counts only when
                                // its Name property is non-empty.
                                grp = _groups.GetGroup(userName);
                                if((grp != null) && (string.IsNullOrEmpty(grp.Properties["Name"].ToString()) == false))
                                {
                                    foreach (var user in grp.Users)
                                    {
                                        //If the user is one of the same user already appended to the participants list for the
                                        //same process instance then skip it.
                                        if (HasDuplicateFqn(user.Fqn, procInstanceId, retVal))
                                            continue;

                                        WorkflowParticipant wfPart = MapUserToWorkflowParticipant(user);
                                        wfPart.InstanceId = procInstanceId;
                                        retVal.Add(wfPart);
                                    }
                                }
                                else
                                {
                                    // Last resort treats the name as a single user; an unknown
                                    // name adds nothing.
                                    IUser user = GetUserFromCache(userName);
                                    if (user != null)
                                    {
                                        //If the user is one of the same user already appended to the participants list for the
                                        //same process instance then skip it.
                                        if (HasDuplicateFqn(user.Fqn, procInstanceId, retVal) == false)
                                        {
                                            WorkflowParticipant wfPart = MapUserToWorkflowParticipant(user);
                                            wfPart.InstanceId = procInstanceId;
                                            retVal.Add(wfPart);
                                        }
                                    }
                                }
                            }

                        }//end foreach (ISmartObject
                    }//end if (smoList != null)

            fieldNameList = new List<string> {
                "ProcessInstanceID",
                "DestinationUser"
            };

            // Second pass over activity destinations treats every name as a single user, with no
            // queue or group expansion.
            ISmartObject destSmoMethodWithFilters = this._proxy.GetSmartObject("Workflow_Activity_Destination");
            destSmoMethodWithFilters.MethodToExecute = "List";

            List<SourceCode.Client.SmartObjects.Model.AdoFilter> adoFilterListForDestUser = new List<SourceCode.Client.SmartObjects.Model.AdoFilter>();

            //Filter out known system users which should not be going through the resolve queue
            filter = new AdoFilter()
            {
                Column = "DestinationUser",
                Comparison = AdoComparisonOperator.NotEqual,
                Value = "K2Server"
            };

            adoFilterListForDestUser.Add(filter);

            var destSmoList = _proxy.ExecuteList(destSmoMethodWithFilters, propList, adoFilterListForDestUser, fieldNameList);

            if (destSmoList != null)
            {
                foreach (ISmartObject destObject in destSmoList.SmartObjectsList)
                {
                    IUser user = GetUserFromCache(destObject.Properties["DestinationUser"].Value);

                    if (user != null)
                    {
                        int procInstanceId = int.Parse(destObject.Properties["ProcessInstanceID"].Value);

                        //If the user is one of the same user already appended to the participants list for the
                        //same process instance then skip it.
                        if (HasDuplicateFqn(user.Fqn, procInstanceId, retVal) == false)
                        {
                            WorkflowParticipant wfPart = MapUserToWorkflowParticipant(user);
                            wfPart.InstanceId = procInstanceId;
                            retVal.Add(wfPart);
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Wraps the single id in a list and delegates to the list overload.
        /// </summary>
        public IEnumerable<IWorkflowParticipant> GetParticipants(int instanceId)
        {
            List<int> intArr = new List<int>();
            intArr.Add(instanceId);
            return GetParticipants(intArr);
        }


        /// <summary>
        /// Copies the user's contact and identity fields; InstanceId is left at 0 for the caller to
        /// set.
        /// </summary>
        private WorkflowParticipant MapUserToWorkflowParticipant(IUser user)
        {
            return new WorkflowParticipant
            {
                Email         = user.Email,
                DisplayName   = user.DisplayName,
                Manager       = user.Manager,
                Username      = user.Username,
                Fqn           = user.Fqn
            };
        }

        /// <summary>
        /// Linear scan over the participants so far: true when one has the same instance and the
        /// same Fqn ignoring case, so "L:Dom\Jo" matches "l:dom\jo" for instance 5 but not for
        /// instance 6.
        /// </summary>
        private bool HasDuplicateFqn(string userFqn, int instanceId, List<WorkflowParticipant> participants)
        {
            bool  retVal = false;

            foreach(var p in participants)
            {
                if(p.Fqn.ToLower() == userFqn.ToLower() && p.InstanceId == instanceId)
                {
                    retVal = true;
                    break;
                }
            }

            return retVal;
        }
    }
}
