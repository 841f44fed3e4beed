/*
 * Handles event bus administration on the server: custom events, policy mappings, worklist
 * notifications, reflection lookups, error-queue retries, and export and import. Init stores the
 * marshaling objects and security manager in static fields that every instance shares.
 * RegisterSession gives each instance the session cookie that all later identity and marshal calls
 * use. Many methods read the caller's name, switch from the session user to the server identity,
 * call Admin, ReflectionUtils or EventQueueProcessing, and restore impersonation in a finally
 * block. Policy mappings go through GetMappingDataInternal, which resolves source parts and
 * serializes a Mapper into MappingData, and setMappingData turns that data back into input
 * mappings when events are read.
 */
namespace SourceCode.EventBus.Server
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Security.Cryptography;
    using System.Security.Permissions;
    using System.Security.Principal;
    using System.Text;
    using System.Xml;

    using SourceCode.Data;
    using SourceCode.Utilities.HostingService;
    using SourceCode.EventBus.Authoring;
    using SourceCode.EventBus.ClientRecorder;
    using SourceCode.EventBus.Common;
    using SourceCode.EventBus.Configuration;
    using SourceCode.EventBus.EventAdmin;
    using SourceCode.EventBus.Interfaces;
    using static SourceCode.EventBus.Utils.Config;
    using SourceCode.EventBus.Utils.Reflection;
    using SourceCode.EventBus.Mapping;
    using SourceCode.EventBus.Mapping.Common;
    using SourceCode.Framework.Data;
    using SourceCode.HostClientAPI;
    using SourceCode.Hosting.Client;
    using SourceCode.Hosting.Common;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.Logging;
    using SourceCode.MessageBus.Configuration;
    using CustomEvent = SourceCode.EventBus.Authoring.CustomEvent;
    using MethodInfo = System.Reflection.MethodInfo;
    using Return = SourceCode.EventBus.Mapping.Common.Return;

    /// <summary>
    /// Participant server flow implementation file.
    /// </summary>

    public class ClientServerImplimentation : IHostableServer
    {
        #region Public IHostableServer Members

        /// <summary>
        /// This field is static, so every instance shares it. Init sets it, Unload clears it, and
        /// GetProcRunningEvents uses it for session-bound calls to another hosted component.
        /// </summary>
        internal static IServerMarshaling ServerMarshalling;
        /// <summary>
        /// Static. Init sets it to the hosted logger when the lookup returns one, and otherwise to
        /// a new local Logger.
        /// </summary>
        public static ILogger _logger;
        /// <summary>
        /// Static, and set only by Init. Every revert and re-impersonate step below calls it, so
        /// any data method called before Init dereferences null.
        /// </summary>
        private static ISecurityManager _securityManager = null;

        /// <summary>
        /// Init gives it the same object as ServerMarshalling, but Unload does not clear it.
        /// ValidateAdminRights(string) makes its singleton call through this field.
        /// </summary>
        private static IServerMarshaling _serviceMarshalling = null;
        /// <summary>
        /// Register the server with an RSA Key
        /// </summary>
        private RSACryptoServiceProvider _RSACSP = null;
        /// <summary>
        /// Per-instance session identifier, empty until RegisterSession runs. It is passed to every
        /// security manager and marshal call, so those calls see an empty cookie until then.
        /// </summary>
        private string _sessionCookie = "";
        /// <summary>
        /// Imports the XML key pair into a new RSA provider of the given key size, replacing any
        /// provider an earlier call left in _RSACSP. Malformed key XML makes FromXmlString throw
        /// CryptographicException.
        /// </summary>
        public void RegisterRSAKeyPair(string XMLKeyPair, int KeySize)
        {
            CspParameters CP = new CspParameters();
            // UseMachineKeyStore puts the key container in the machine key store rather than the
            // calling user's profile.
            CP.Flags = CspProviderFlags.UseMachineKeyStore;
            _RSACSP = new RSACryptoServiceProvider(KeySize, CP);
            _RSACSP.FromXmlString(XMLKeyPair);

            SHA256 sha256 = SHA256.Create();
            byte[] signatureBytes = UTF8Encoding.ASCII.GetBytes(XMLKeyPair);
            sha256.ComputeHash(signatureBytes);

        }

        /// <summary>
        /// Register the session data passed in
        /// </summary>
        public void RegisterSession(string SessionCookie)
        {
            // Later calls pass this cookie to the security manager to read credentials and switch
            // identity, which ties this instance to a single session.
            _sessionCookie = SessionCookie;
        }

        /// <summary>
        /// Determines if this server context requires authentication or can be anonymous
        /// </summary>
        public bool RequiresAuthenticaton()
        {
            // The host is told that authentication is always required for this server.
            return true;
        }

        /// <summary>
        /// Separator inside notification keys. For example, folder Sales, process Order, activity
        /// Approve and event Mail give 'Sales\Order|.|.|Approve|.|.|Mail'. The same string is also
        /// passed when asking for running process events.
        /// </summary>
        private static string Delemiter = "|.|.|";

        public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
        {
	  // Stored in a static field, so a later Init on any instance replaces the value that all
	  // instances see.
	  ServerMarshalling = ServerMarshaling;

	  if (ServiceMarshalling.IsServiceHosted(typeof(Logger).ToString()))
	  {
	    _logger = (ILogger)ServiceMarshalling.GetHostedService(typeof(ILogger).ToString());
	  }
            
	  // Falls back to a local Logger when no hosted logger was found or the hosted lookup returned
	  // null.
	  if (_logger == null)
	  {
	    _logger = new Logger();
	  }            

	  _serviceMarshalling = ServerMarshaling;
	  // Fetched once and shared by all instances. Every revert and impersonate pair in the data
	  // methods goes through it.
	  _securityManager = ServerMarshaling.GetSecurityManagerContext();

            //Reflection.Assembly.Load engine depends on the fact that the assembly be in the bin directory of the worker process
            //If assembly cached in the GAC as there is no need for assembly file to be in the bin folder, 
            //Assembly.Load will fail with file/assembly not found exception

            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                // Runs inside the context opened by impersonating IntPtr.Zero, which reverts to
                // the process token, so the loads use the process identity instead of the
                // caller's. The previous identity comes back when the using block ends.
                foreach (AssemblyName assemblyName in this.GetType().Assembly.GetReferencedAssemblies())
                {
                    // Each referenced assembly is loaded on every Init. A referenced assembly that
                    // cannot be found makes Init throw.
                    Assembly.Load(assemblyName);
                }
            }
        }

        public void Unload()
        {
            // Only this field is cleared. _serviceMarshalling, _securityManager and _logger keep
            // their values after Unload.
            ServerMarshalling = null;
        }
        #endregion
        #region Public Admin functions



        /// <summary>
        /// Returns the filter's matches for the calling user. The name is read while the session
        /// user is still impersonated, and the query then runs under the server identity.
        /// </summary>
        public string GetCustomEventsPerFilter(string filter)
        {
            string userName = GetUserName();
            // The finally restores impersonation even when the Admin query throws.
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                string result = SourceCode.EventBus.EventAdmin.Admin.GetCustomEventsPerFilter(filter, userName);
                return result;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }

        /// <summary>
        /// Same query as GetCustomEventsPerFilter, but it passes null in place of a user name.
        /// </summary>
        public string GetCustomEventsPerFilterAllUsers(string filter)
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                string result = SourceCode.EventBus.EventAdmin.Admin.GetCustomEventsPerFilter(filter, null);
                return result;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }

        public string GetCustomEventsWithIDs(string ids, string filter)
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                // Pass-through: ids and filter reach Admin unchanged, under the server identity.
                string result = SourceCode.EventBus.EventAdmin.Admin.GetCustomEventsWithIDs(ids, filter);
                return result;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }

        public void QueueMessage(object contextData, string providerID, string eventName, string data)
        {
            // Throws before anything is raised when the session's fully qualified name fails the
            // admin check.
            ValidateAdminRights();
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                // The event is raised inside a process-identity context rather than through the
                // security manager, so session impersonation is not touched. That context ends
                // with the using block.
                Event _event = new Event();
                _event.RaiseEvent(contextData, providerID, eventName, data);
            }
        }
        #endregion
        #region Public Custom Event region
        /// <summary>
        /// Loads an event and rebuilds each policy mapping's InputMappings from its stored
        /// serialized Mapper, plus Return for conditional mappings, so callers get mapping objects
        /// rather than raw bytes.
        /// </summary>
        public CustomEvent GetCustomEventWithMappings(int id)
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                CustomEvent customEvent = SourceCode.EventBus.EventAdmin.Admin.GetCustomEventWithMappings(id);
                Mapper mapper;
                PolicyMapping policyMapping = null;
                for (int i = 0; i < customEvent.ConditionalPolicyMappings.Count; i++)
                {
                    policyMapping = customEvent.ConditionalPolicyMappings[i];
                    // Conditional mappings are deserialized exactly as stored, with no substitute
                    // for missing data.
                    mapper = Serialization.DeSerialize(policyMapping.MappingData);
                    setMappingData(ref policyMapping, mapper, (int)PolicyTypeID.ConditionalPolicy);
                    customEvent.ConditionalPolicyMappings[i] = policyMapping;
                }
                mapper = null;
                for (int i = 0; i < customEvent.ActionPolicyMappings.Count; i++)
                {
                    policyMapping = customEvent.ActionPolicyMappings[i];
                    // UpdateCustomEventForNotification stores null MappingData when an action
                    // mapping has no inputs. In that case the default mail notification mapping is
                    // serialized on the spot, and its inputs are attached instead.
                    if (policyMapping.MappingData == null)
                    {
                        PolicyMapping defaultMailPolicyMapping = Event.GetDefaultMailNotificationPolicyMapping(MessageBusConfigurationSectionGroup.Instance.System.EnableListeners);
                        // GetMappingDataInternal fills RuntimeData on the default mapping's parts
                        // and returns serialized bytes, which are then read straight back into a
                        // Mapper.
                        defaultMailPolicyMapping.MappingData = GetMappingDataInternal(defaultMailPolicyMapping, new Mapper());
                        mapper = Serialization.DeSerialize(defaultMailPolicyMapping.MappingData);
                    }
                    else
                        mapper = Serialization.DeSerialize(policyMapping.MappingData);
                    // Appends the Mapper's inputs to the mapping's InputMappings. Action policies
                    // never take a Return.
                    setMappingData(ref policyMapping, mapper, (int)PolicyTypeID.ActionPolicy);
                    customEvent.ActionPolicyMappings[i] = policyMapping;
                }
                mapper = null;
                // The finally restores impersonation after the return value is computed.
                return customEvent;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }

        /// <summary>
        /// Routes by EventTypeID. Default, user-defined and user-defined notification events share
        /// one path and scheduled events take another. Any other ID saves nothing and returns 0.
        /// </summary>
        public int UpdateCustomEventWithMappings(CustomEvent customEvent)
        {
            int customEventID = 0;
            switch (customEvent.EventTypeID)
            {
                case (int)EventTypes.DefaultEvent:
                    customEventID = UpdateCustomEventForDefaultEvent(customEvent);
                    break;
                case (int)EventTypes.UserDefined:
                    customEventID = UpdateCustomEventForDefaultEvent(customEvent);
                    break;
                case (int)EventTypes.Scheduled:
                    customEventID = UpdateCustomEventForScheduledEvent(customEvent);
                    break;
                case (int)EventTypes.UserDefinedNotification:
                    customEventID = UpdateCustomEventForDefaultEvent(customEvent);
                    break;
            };
            return customEventID;
        }

        #region Private Update folder : Common Method
        /// <summary>
        /// Saves a scheduled event. It fixes SystemID and EventData, resolves relative assembly
        /// names, serializes each mapping, and stores the event through Admin under the caller's
        /// name.
        /// </summary>
        private int UpdateCustomEventForScheduledEvent(CustomEvent customEvent)
        {
            string userName = GetUserName();
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            Admin adminManager = null;
            Mapper mapper = null;
            try
            {
                // Overwrites whatever SystemID and EventData the client sent, so every scheduled
                // event is stored with these fixed values.
                customEvent.SystemID = "927D90EA-EEB8-40D5-9BE1-AE4D9E2D7DA4";
                customEvent.EventData = "OnScheduleExecute";
                byte[] mappingData;
                int counter = 0;
                foreach (PolicyMapping policyMapping in customEvent.ConditionalPolicyMappings)
                {
                    // A non-rooted AssemblyFullName, such as a display name, is replaced by the
                    // configured full name when configuration knows it. Otherwise it is kept as
                    // sent.
                    if (!Path.IsPathRooted(policyMapping.AssemblyFullName))
                    {
                        AssemblyInfo assemblyInfo = GetAssemblyPathFromConfiguration(policyMapping.AssemblyFullName);
                        if (assemblyInfo != null)
                        {
                            policyMapping.AssemblyFullName = assemblyInfo.FullName;
                        }
                    }
                    // A fresh Mapper for each mapping keeps inputs from earlier mappings out of
                    // this one's serialized data.
                    mapper = new Mapper();
                    mappingData = getMappingData(policyMapping, mapper);
                    // counter follows the foreach position so the bytes land on the same list
                    // entry. This relies on the list staying unchanged during the loop.
                    customEvent.ConditionalPolicyMappings[counter].MappingData = mappingData;
                    counter++;
                }
                counter = 0;
                foreach (PolicyMapping policyMapping in customEvent.ActionPolicyMappings)
                {
                    if (!Path.IsPathRooted(policyMapping.AssemblyFullName))
                    {
                        AssemblyInfo assemblyInfo = GetAssemblyPathFromConfiguration(policyMapping.AssemblyFullName);
                        if (assemblyInfo != null)
                        {
                            policyMapping.AssemblyFullName = assemblyInfo.FullName;
                        }
                    }
                    mapper = new Mapper();
                    mappingData = getMappingData(policyMapping, mapper);
                    customEvent.ActionPolicyMappings[counter].MappingData = mappingData;
                    counter++;
                }
                counter = 0;
                adminManager = new Admin();
                int customEventID;
                // The name captured before the revert is recorded as the user who made the change.
                customEventID = adminManager.UpdateCustomEventWithMappings(customEvent, userName);
                return customEventID;
            }
            finally
            {
                // Runs after the try whether the save succeeds or throws, so impersonation is
                // restored and Admin is disposed in both cases.
                _securityManager.ImpersonateSessionUser(_sessionCookie);
                mapper = null;
                if (adminManager != null)
                {
                    adminManager.Dispose();
                    adminManager = null;
                }
            }
        }

        /// <summary>
        /// Saves non-scheduled events. It works like the scheduled path but keeps SystemID and
        /// EventData as sent. For default and notification events it points every action mapping at
        /// the mail method.
        /// </summary>
        private int UpdateCustomEventForDefaultEvent(CustomEvent customEvent)
        {
            Admin adminManager = null;
            string userName = GetUserName();
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            Mapper mapper = null;
            try
            {
                byte[] mappingData;
                int counter = 0;
                foreach (PolicyMapping policyMapping in customEvent.ConditionalPolicyMappings)
                {
                    if (!Path.IsPathRooted(policyMapping.AssemblyFullName))
                    {
                        AssemblyInfo assemblyInfo = GetAssemblyPathFromConfiguration(policyMapping.AssemblyFullName);
                        if (assemblyInfo != null)
                        {
                            policyMapping.AssemblyFullName = assemblyInfo.FullName;
                        }
                    }
                    mapper = new Mapper();
                    mappingData = getMappingData(policyMapping, mapper);
                    customEvent.ConditionalPolicyMappings[counter].MappingData = mappingData;
                    counter++;
                }
                counter = 0;
                foreach (PolicyMapping policyMapping in customEvent.ActionPolicyMappings)
                {
                    mapper = new Mapper();
                    // For DefaultEvent and UserDefinedNotification, each action mapping is bound
                    // to the configured mail assembly, type and signature, replacing the client's
                    // choice. UserDefined events keep their own method.
                    if (customEvent.EventTypeID == (int)EventTypes.DefaultEvent || customEvent.EventTypeID == (int)EventTypes.UserDefinedNotification)
                    {
                        policyMapping.AssemblyFullName = EventBusConfiguration.MailAssembly;
                        policyMapping.AssemblyTypeName = EventBusConfiguration.MailAssemblyType;
                        policyMapping.MethodSignature = EventBusConfiguration.MailMethodSignature;
                        policyMapping.ExecutableTypeID = (int)MethodExecutableType.Mail;
                    }
                    // Resolution runs after the mail override, so a mail assembly configured as a
                    // display name is resolved too.
                    if (!Path.IsPathRooted(policyMapping.AssemblyFullName))
                    {
                        AssemblyInfo assemblyInfo = GetAssemblyPathFromConfiguration(policyMapping.AssemblyFullName);
                        if (assemblyInfo != null)
                        {
                            policyMapping.AssemblyFullName = assemblyInfo.FullName;
                        }
                    }
                    mappingData = getMappingData(policyMapping, mapper);
                    customEvent.ActionPolicyMappings[counter].MappingData = mappingData;
                    counter++;
                }
                counter = 0;
                adminManager = new Admin();
                // The ID comes straight from Admin, and the finally still disposes the Admin
                // instance.
                int customEventID = adminManager.UpdateCustomEventWithMappings(customEvent, userName);
                return customEventID;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
                mapper = null;
                if (adminManager != null)
                {
                    adminManager.Dispose();
                    adminManager = null;
                }
            }
        }
        #endregion

        #region UpdateEventPolicyMapping
        /// <summary>
        /// Serializes one mapping with a fresh Mapper and saves it against an existing event. Its
        /// assembly name is sent as given, without configuration lookup.
        /// </summary>
        public int UpdateEventPolicyMapping(int customEventID, PolicyMapping policyMapping, int policyTypeID)
        {
            Admin adminManager = null;
            Mapper mapper = null;
            string userName = GetUserName();
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                mapper = new Mapper();
                byte[] mappingData = getMappingData(policyMapping, mapper);
                policyMapping.MappingData = mappingData;
                adminManager = new Admin();
                // policyTypeID tells Admin whether this is a conditional or an action mapping. The
                // return value is Admin's ID for the saved mapping.
                int policyMappingID = adminManager.UpdateEventPolicyMapping(customEventID, policyMapping, policyTypeID);
                return policyMappingID;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
                if (adminManager != null)
                {
                    adminManager.Dispose();
                    adminManager = null;
                }
            }
        }
        #endregion
        #region Public Delete Methodsd
        /// <summary>
        /// Deletes an event together with its mappings, under the server identity. The Admin
        /// instance is disposed in the finally.
        /// </summary>
        public void DeleteCustomEventWithMappings(int id)
        {
            Admin adminManager = null;
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                adminManager = new Admin();
                adminManager.DeleteCustomEventWithMappings(id);
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
                if (adminManager != null)
                {
                    adminManager.Dispose();
                    adminManager = null;
                }
            }
        }
        /// <summary>
        /// Removes one policy mapping by ID under the server identity. The Admin instance is
        /// disposed afterwards whether or not the delete throws.
        /// </summary>
        public void DeleteEventPolicyMapping(int id)
        {
            Admin adminManager = null;
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                adminManager = new Admin();
                adminManager.DeleteEventPolicyMapping(id);
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
                if (adminManager != null)
                {
                    adminManager.Dispose();
                    adminManager = null;
                }
            }
        }
        #endregion
        #region UpdateWorklistItemNotification
        /// <summary>
        /// Copies the Common identifiers field by field into the Authoring type and delegates.
        /// MailPolicyMapping is not set here, so these items get the default mail mapping unless
        /// the Authoring constructor supplies one.
        /// </summary>
        public bool UpdateWorklistItemNotification(List<SourceCode.EventBus.Common.WorklistItemIdentifier> worklistItemIdentifiers)
        {
            List<SourceCode.EventBus.Authoring.WorklistItemIdentifier> worklistItemIdentifierList = new List<SourceCode.EventBus.Authoring.WorklistItemIdentifier>();
            foreach (SourceCode.EventBus.Common.WorklistItemIdentifier item in worklistItemIdentifiers)
            {
                SourceCode.EventBus.Authoring.WorklistItemIdentifier temp = new SourceCode.EventBus.Authoring.WorklistItemIdentifier();
                temp.ActivityName = item.ActivityName;
                temp.Add = item.Add;
                temp.Data = item.Data;
                temp.EventName = item.EventName;
                temp.ProcessName = item.ProcessName;
                temp.ProcessServerFolderPath = item.ProcessServerFolderPath;
                worklistItemIdentifierList.Add(temp);
            }
            return UpdateWorklistItemNotification(worklistItemIdentifierList);
        }

        /// <summary>
        /// Syncs notification events with a batch. Items with Add create two events each, and the
        /// other items delete theirs. Then any stored notification event for a touched process that
        /// was neither requested nor is running is removed.
        /// </summary>
        public bool UpdateWorklistItemNotification(List<SourceCode.EventBus.Authoring.WorklistItemIdentifier> worklistItemIdentifiers)
        {
            List<string> runningNotificationEvents = null;
            List<string> notificationEvents = null;
            List<string> procs = null;
            Dictionary<int, string> eventNames;
            PolicyMapping defaultPolicyMapping = null;
            try
            {

                // A null or empty batch changes nothing and reports success.
                if (worklistItemIdentifiers == null || worklistItemIdentifiers.Count < 1)
                    return true;
                procs = new List<string>();
                notificationEvents = new List<string>();

                // Fetched once for the batch and shared by every item that brings no mail mapping
                // of its own.
                defaultPolicyMapping = GetPolicyMappingForNotification();

                //refine events data, fix assemby data and add/remove notificatin events
                foreach (SourceCode.EventBus.Authoring.WorklistItemIdentifier worklistItemIdentifier in worklistItemIdentifiers)
                {
                    if (worklistItemIdentifier.MailPolicyMapping != null)
                    {
                        // A client-supplied mail mapping keeps its inputs but is always bound to
                        // the configured mail method.
                        worklistItemIdentifier.MailPolicyMapping.AssemblyFullName = EventBusConfiguration.MailAssembly;
                        worklistItemIdentifier.MailPolicyMapping.AssemblyTypeName = EventBusConfiguration.MailAssemblyType;
                        worklistItemIdentifier.MailPolicyMapping.MethodSignature = EventBusConfiguration.MailMethodSignature;
                        worklistItemIdentifier.MailPolicyMapping.ExecutableTypeID = (int)MethodExecutableType.Mail;
                        foreach (InputMapping inputMapping in worklistItemIdentifier.MailPolicyMapping.InputMappings)
                        {
                            // Only the first input named 'from' changes, and it must have at least
                            // one source field and part. That part's data is replaced with the
                            // configured sender, overriding any client value.
                            if (inputMapping.PolicyField.Name == "from")
                            {
                                inputMapping.SourceFields[0].SourceFieldParts[0].DataProviderData = EventBusConfiguration.SendMailFrom;
                                break;
                            }
                        }
                    }
                    // procs holds each process once, as 'Process:folder\name'. The 8-character
                    // 'Process:' prefix is stripped again before running events are requested.
                    if (!procs.Contains(String.Format("Process:{0}\\{1}", worklistItemIdentifier.ProcessServerFolderPath, worklistItemIdentifier.ProcessName)))
                        procs.Add(String.Format("Process:{0}\\{1}", worklistItemIdentifier.ProcessServerFolderPath, worklistItemIdentifier.ProcessName));
                    if (worklistItemIdentifier.Add)
                    {
                        // Records the key of every event this batch keeps, in the same delimited
                        // form AddWorklistItemNotification stores, so the clean-up below leaves
                        // those events alone.
                        notificationEvents.Add(String.Format("{0}\\{1}{4}{2}{4}{3}", worklistItemIdentifier.ProcessServerFolderPath, worklistItemIdentifier.ProcessName,
                            worklistItemIdentifier.ActivityName, worklistItemIdentifier.EventName, Delemiter));
                        // Creates one event for each of the two event data values. Without a
                        // client mapping, the shared default is used and the event is marked
                        // ExternalOwned.
                        AddWorklistItemNotification(worklistItemIdentifier, "OnWorklistItemAdded", worklistItemIdentifier.MailPolicyMapping == null ? defaultPolicyMapping : worklistItemIdentifier.MailPolicyMapping, worklistItemIdentifier.MailPolicyMapping == null ? true : false);
                        AddWorklistItemNotification(worklistItemIdentifier, "OnActionInstanceRightsAdded", worklistItemIdentifier.MailPolicyMapping == null ? defaultPolicyMapping : worklistItemIdentifier.MailPolicyMapping, worklistItemIdentifier.MailPolicyMapping == null ? true : false);
                    }
                    else
                    {
                        //delete
                        DeleteWorklistItemNotification(worklistItemIdentifier, "OnWorklistItemAdded");
                        // DeleteWorklistItemNotification returns false rather than throwing, so
                        // one failed delete does not stop the batch.
                        DeleteWorklistItemNotification(worklistItemIdentifier, "OnActionInstanceRightsAdded");
                    }
                }

                // The clean-up queries and deletes run under the server identity, and the inner
                // finally restores impersonation.
                _securityManager.RevertSessionUserToSelf(_sessionCookie);
                try
                {
                    foreach (string procFullName in procs)
                    {
                        //remove unnecessary custom event
                        eventNames = Admin.GetNotificationEventsFromDescription(procFullName);
                        // For example, 'Process:Sales\Order' becomes 'Sales\Order'.
                        runningNotificationEvents = GetProcRunningEvents(procFullName.Substring(8));
                        if (eventNames != null)
                        {
                            foreach (KeyValuePair<int, string> eventPair in eventNames)
                            {
                                // A stored event survives if this batch requested it or a running
                                // instance reports it. With requested key K1 and running key K2, a
                                // stored K3 for the same process is deleted.
                                if (!notificationEvents.Contains(eventPair.Value) && !runningNotificationEvents.Contains(eventPair.Value))
                                    new Admin().DeleteCustomEventWithMappings(eventPair.Key);
                            }
                        }
                    }
                }
                finally
                {
                    _securityManager.ImpersonateSessionUser(_sessionCookie);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message is the original's
                // full ToString text, so callers do not see the original exception type.
                throw new Exception(ex.ToString());
            }
        }
        private PolicyMapping GetPolicyMappingForNotification()
        {
            try
            {
                // The configured listeners flag is passed through. The surrounding catch only
                // rethrows.
                return Event.GetDefaultMailNotificationPolicyMapping(MessageBusConfigurationSectionGroup.Instance.System.EnableListeners);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
            }
        }
        /// <summary>
        /// Builds one notification event for an item and saves it with a fixed SystemID.
        /// DeleteWorklistItemNotification finds it again by that SystemID, the item's delimited key
        /// and the same event data.
        /// </summary>
        private bool AddWorklistItemNotification(SourceCode.EventBus.Authoring.WorklistItemIdentifier worklistItemIdentifier, string eventData, PolicyMapping policyMapping, bool externalOwned)
        {
            CustomEvent customEvent = null;
            try
            {
                // Produces a description such as '<process label>:Sales\Order <activity
                // label>:Approve', where the two labels come from resources.
                string eventDescription = String.Format("{2}:{0} {3}:{1}",
                    String.Format("{0}\\{1}", worklistItemIdentifier.ProcessServerFolderPath, worklistItemIdentifier.ProcessName),
                    worklistItemIdentifier.ActivityName,
                    SourceCode_EventBus_Server.Process,
                    SourceCode_EventBus_Server.Activity);
                customEvent = new CustomEvent(0, worklistItemIdentifier.EventName, eventDescription,
                String.Format("{0}\\{1}{4}{2}{4}{3}", worklistItemIdentifier.ProcessServerFolderPath,
                    worklistItemIdentifier.ProcessName, worklistItemIdentifier.ActivityName, worklistItemIdentifier.EventName, Delemiter),
                    eventData, (int)ApplicationIDs.MobileNotification);
                customEvent.SystemID = "bc76ec99-6acd-4e9a-8dd8-db05b6be30ee";

                // The event holds exactly one action mapping, and UpdateCustomEventForNotification
                // reads it at index 0.
                customEvent.ActionPolicyMappings.Add(policyMapping);
                customEvent.ExternalOwned = externalOwned;
                // Saved under the literal user name 'System' instead of the caller's name.
                UpdateCustomEventForNotification(customEvent, "System");
                return true;
            }
            catch (Exception ex) { throw new Exception(ex.ToString()); }
            finally
            {
                customEvent = null;
            }
        }
        /// <summary>
        /// Deletes the event that matches the fixed SystemID, the item's delimited key and the
        /// event data. It returns false instead of throwing on any failure.
        /// </summary>
        private bool DeleteWorklistItemNotification(SourceCode.EventBus.Authoring.WorklistItemIdentifier worklistItemIdentifier, string eventData)
        {
            Admin admin = null;
            try
            {
                _securityManager.RevertSessionUserToSelf(_sessionCookie);
                try
                {
                    admin = new Admin();
                    admin.DeleteCustomEventForNotification("bc76ec99-6acd-4e9a-8dd8-db05b6be30ee",
                        String.Format("{0}\\{1}{4}{2}{4}{3}", worklistItemIdentifier.ProcessServerFolderPath,
                        worklistItemIdentifier.ProcessName, worklistItemIdentifier.ActivityName, worklistItemIdentifier.EventName, Delemiter),
                        eventData);
                }
                finally
                {
                    _securityManager.ImpersonateSessionUser(_sessionCookie);
                }
                if (admin != null)
                {
                    admin.Dispose();
                    admin = null;
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                admin = null;
            }
        }
        /// <summary>
        /// Serializes the single action mapping and saves the event under the given user name.
        /// </summary>
        private int UpdateCustomEventForNotification(CustomEvent customEvent, string userName)
        {
            Admin adminManager = null;
            Mapper mapper = null;
            try
            {
                // The revert is followed at once by re-impersonation, so mapping serialization
                // runs as the session user. The save below reverts again.
                _securityManager.RevertSessionUserToSelf(_sessionCookie);
                _securityManager.ImpersonateSessionUser(_sessionCookie);
                byte[] mappingData;
                // With no input mappings, MappingData is stored as null.
                // GetCustomEventWithMappings and the export then substitute the default mail
                // mapping.
                if (customEvent.ActionPolicyMappings[0].InputMappings.Count > 0)
                {
                    mapper = new Mapper();
                    mappingData = getMappingData(customEvent.ActionPolicyMappings[0], mapper);
                }
                else
                    mappingData = null;
                customEvent.ActionPolicyMappings[0].MappingData = mappingData;
                _securityManager.RevertSessionUserToSelf(_sessionCookie);
                try
                {
                    adminManager = new Admin();
                    int customEventID = adminManager.UpdateCustomEventWithMappings(customEvent, userName);
                    return customEventID;
                }
                finally
                {
                    _securityManager.ImpersonateSessionUser(_sessionCookie);
                }
            }
            catch
            {
                // Rethrown unchanged, and the finally still disposes Admin.
                throw;
            }
            finally
            {
                mapper = null;
                if (adminManager != null)
                {
                    adminManager.Dispose();
                    adminManager = null;
                }
            }
        }
        /// <summary>
        /// Calls the named hosted component through the session-bound marshal, passing the process
        /// name and the delimiter. The result is cast to List&lt;string&gt;, so any other non-null
        /// reply throws InvalidCastException.
        /// </summary>
        internal List<string> GetProcRunningEvents(string procFullName)
        {
            string _assemblyName = "SourceCode.Workflow.Runtime.Management.WorkflowManagementHostServer";
            string _methodName = "GetProcessInstanceEventWithName";
            var args = new object[] { procFullName, Delemiter };
            List<string> procEvents = (List<string>)ServerMarshalling.SessionMarshal(_assemblyName, _methodName, args, _sessionCookie);
            return procEvents;
        }
        #endregion
        #region reflection functions
        /// <summary>
        /// Delegates to ReflectionUtils with no identity switch, so it runs under whatever identity
        /// is current. The update paths call it while reverted.
        /// </summary>
        public AssemblyInfo GetAssemblyPathFromConfiguration(string assemblyDisplayName)
        {
            return ReflectionUtils.GetAssemblyPathFromConfiguration(assemblyDisplayName);
        }

        /// <summary>
        /// Passes an empty filter to the filtered overload, which reverts and restores on its own
        /// as well.
        /// </summary>
        public AssembliesInfo GetAssemblies()
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            AssembliesInfo result = GetAssemblies("");
            _securityManager.ImpersonateSessionUser(_sessionCookie);
            return result;
        }

        /// <summary>
        /// Lists the assemblies matching the filter, under the server identity.
        /// </summary>
        public AssembliesInfo GetAssemblies(string filter)
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                AssembliesInfo result = ReflectionUtils.GetAssemblies(filter);
                return result;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }

        /// <summary>
        /// Passes an empty filter to the three-argument overload, which does its own revert and
        /// restore.
        /// </summary>
        public TypesInfo GetAssemblyClasses(string assemblyFullName, bool publicOnly)
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            TypesInfo result = GetAssemblyClasses(assemblyFullName, publicOnly, "");
            _securityManager.ImpersonateSessionUser(_sessionCookie);
            return result;
        }

        /// <summary>
        /// publicOnly and filter reach ReflectionUtils unchanged.
        /// </summary>
        public TypesInfo GetAssemblyClasses(string assemblyFullName, bool publicOnly, string filter)
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                TypesInfo result = ReflectionUtils.GetAssemblyClasses(assemblyFullName, publicOnly, filter);
                return result;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }

        /// <summary>
        /// Passes an empty filter to the five-argument overload, which does its own revert and
        /// restore.
        /// </summary>
        public MethodsInfo GetMethods(string assemblyFullName, string typeFullName, bool publicOnly, bool staticOnly)
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            MethodsInfo result = GetMethods(assemblyFullName, typeFullName, publicOnly, staticOnly, "");
            _securityManager.ImpersonateSessionUser(_sessionCookie);
            return result;
        }

        public MethodsInfo GetMethods(string assemblyFullName, string typeFullName, bool publicOnly, bool staticOnly, string filter)
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                MethodsInfo result = ReflectionUtils.GetMethods(assemblyFullName, typeFullName, publicOnly, staticOnly, filter);
                return result;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }

        /// <summary>
        /// Resolves the parameters of the method named by methodSignature, under the server
        /// identity.
        /// </summary>
        public ParametersInfo GetParameters(string assemblyFullName, string typeFullName, string methodSignature)
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                ParametersInfo result = ReflectionUtils.GetParameters(assemblyFullName, typeFullName, methodSignature);
                return result;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }

        /// <summary>
        /// Returns a System.Reflection MethodInfo through the alias declared at the top.
        /// </summary>
        public MethodInfo GetMethodBySignature(string assemblyFullName, string typeFullName, string methodSignature)
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                MethodInfo result = ReflectionUtils.GetMethodBySignature(assemblyFullName, typeFullName, methodSignature);
                return result;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }

        /// <summary>
        /// Same lookup as above, but narrowed by publicOnly and staticOnly.
        /// </summary>
        public MethodInfo GetMethodBySignature(string assemblyFullName, string typeFullName, string methodSignature, bool publicOnly, bool staticOnly)
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                MethodInfo result = ReflectionUtils.GetMethodBySignature(assemblyFullName, typeFullName, methodSignature, publicOnly, staticOnly);
                return result;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }

        #endregion
        #region Queue Processing
        /// <summary>
        /// Retries a logged custom event instance by its ID, under the server identity.
        /// </summary>
        public void RetryLogCustomEventInstance(int logCustomEventInstanceID)
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                EventQueueProcessing.RetryItem(logCustomEventInstanceID);
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }
        /// <summary>
        /// Returns the error queue contents as a string from EventQueueProcessing.
        /// </summary>
        public string GetCustomEventsInErrorQueue()
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                string resultStr = EventQueueProcessing.GetCustomEventsInErrorQueue();
                return resultStr;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }
        /// <summary>
        /// Retries one error queue message by its ID and returns EventQueueProcessing's result.
        /// </summary>
        public bool RetryQueueErrorItem(string messageID)
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                bool result = EventQueueProcessing.RetryQueueErrorItem(messageID);
                return result;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }
        #endregion 
        #region Custom Event History

        /// <summary>
        /// Switches the event to the logged version through a disposable Admin instance, passing
        /// the session user's name.
        /// </summary>
        public bool ChangeCustomEventVersion(int logCustomEventID)
        {
            Admin adminManager = null;
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                adminManager = new Admin();
                bool result = adminManager.ChangeCustomEventVersion(logCustomEventID, GetUserName());
                return result;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
                if (adminManager != null)
                {
                    adminManager.Dispose();
                    adminManager = null;
                }
            }
        }


        #endregion
        #region Distinct Eventing Processes
        /// <summary>
        /// Gets all event eventing processes
        /// </summary>
        /// <param name="processFullName">Process full name.</param>
        /// <returns>Data that needs to be deserialized into an array of CustomEvents</returns>
        public string GetDistinctEventingProcesses(string processFullName)
        {
            // Static Admin call, so no Admin instance needs disposing here.
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                string result = Admin.GetDistinctEventingProcesses(processFullName);
                return result;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }


        #endregion
        #region Export / Import Functions

        /// <summary>
        /// Gets all custom events with a given process name filter
        /// </summary>
        /// <param name="processFullName">Process full name.</param>
        /// <returns>Data that needs to be deserialized into an array of CustomEvents</returns>
        public string GetCustomEventsByProcessFullName(string processFullName)
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                // Static Admin query under the server identity. The returned string is passed
                // through unchanged.
                string result = Admin.GetCustomEventsByProcessFullName(processFullName);
                return result;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }


        /// <summary>
        /// Gets all custom events with their respective mappings
        /// </summary>
        /// <param name="customEventIDs">List of the ids of the custom events to retrieve</param>
        /// <returns>Data that needs to be deserialized into an array of CustomEvents</returns>
        public string GetCustomEventsWithMappings(List<int> customEventIDs)
        {
            // Builds <data><item length="N">base64</item>...</data>, where N is the raw byte
            // count. For example, a 300-byte event gives length="300" and 400 base64 characters.
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                CustomEvent customEvent = null;
                StringWriter sw = new StringWriter();
                XmlTextWriter xtw = new XmlTextWriter(sw);
                xtw.WriteStartElement("data");

                foreach (int id in customEventIDs)
                {
                    customEvent = Admin.GetCustomEventWithMappings(id);
                    // Action mappings with null MappingData get the default mail mapping's
                    // serialized bytes, so each exported event carries mapping data.
                    foreach (PolicyMapping policyMapping in customEvent.ActionPolicyMappings)
                        if (policyMapping.MappingData == null)
                        {
                            PolicyMapping tempDefaultMapping = null;
                            tempDefaultMapping = Event.GetDefaultMailNotificationPolicyMapping(MessageBusConfigurationSectionGroup.Instance.System.EnableListeners);
                            tempDefaultMapping.MappingData = GetMappingDataInternal(tempDefaultMapping, new Mapper());
                            Serialization.DeSerialize(tempDefaultMapping.MappingData);
                            policyMapping.MappingData = tempDefaultMapping.MappingData;
                        }
                    // Binary-formats the whole CustomEvent, mappings included.
                    byte[] rawData = SerializeCustomEvent(customEvent);
                    xtw.WriteStartElement("item");
                    xtw.WriteAttributeString("length", rawData.Length.ToString());
                    xtw.WriteBase64(rawData, 0, rawData.Length);
                    xtw.WriteEndElement();
                }
                xtw.WriteEndElement();
                string result = sw.ToString();
                return result;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }


        /// <summary>
        /// Reverses the export. Each item's length attribute sizes the buffer, and the item's
        /// base64 content is decoded and deserialized through the restricting binder.
        /// </summary>
        public List<CustomEvent> GetCustomEventsWithMappings(string data)
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                List<CustomEvent> customEvents = new List<CustomEvent>();

                CustomEvent customEvent = null;
                StringReader sr = new StringReader(data);
                XmlTextReader xtr = new XmlTextReader(sr);
                // A DTD in the input makes the reader throw instead of processing it.
                xtr.DtdProcessing = DtdProcessing.Prohibit;
                // Read positions the reader on the first node. ReadStartElement then moves to
                // content and throws XmlException unless the root is <data>.
                xtr.Read();
                xtr.ReadStartElement("data");
                while (xtr.IsStartElement("item"))
                {
                    xtr.MoveToAttribute("length");
                    // A missing length attribute makes GetAttribute return null and ToString
                    // throw. A non-numeric value makes int.Parse throw.
                    int length = int.Parse(xtr.GetAttribute("length").ToString());
                    xtr.MoveToElement();
                    byte[] rawData = new byte[length];
                    // Decodes up to length bytes. If the content is shorter, the rest of the
                    // buffer stays zero.
                    xtr.ReadBase64(rawData, 0, length);
                    customEvent = DeserializeCustomEvent(rawData);
                    customEvents.Add(customEvent);
                    rawData = null;
                    customEvent = null;
                    // Moves to the next <item> sibling. The loop ends once the reader is no longer
                    // on an item start element.
                    xtr.ReadToNextSibling("item");
                }
                return customEvents;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }


        /// <summary>
        /// Deploys the custom events.
        /// </summary>
        /// <param name="data">The custom events array to deploy. Needs to be deserialized from the data passed from client</param>
        /// <returns>True if succeeded</returns>
        public bool DeployCustomEvents(string data)
        {

            try
            {
                // Every item is decoded before any is deployed, so a malformed item stops the
                // import before Admin is called.
                List<CustomEvent> customEvents = GetCustomEventsWithMappings(data);
                foreach (CustomEvent customEvent in customEvents)
                {                    
                    // Deploys one event at a time. If one throws, events already deployed are not
                    // undone here and the method does not return true.
                    DeployCustomEvent(customEvent);
                }

                return true;
            }
            finally
            {                
            }
        }


        /// <summary>
        /// Deploys one event under the server identity, recording the caller's name captured before
        /// the revert.
        /// </summary>
        public int DeployCustomEvent(CustomEvent customEvent)
        {
            Admin adminManager = null;
            string userName = GetUserName();
            _securityManager.RevertSessionUserToSelf(_sessionCookie);

            try
            {
                adminManager = new Admin();
                int id = adminManager.DeployCustomEvent(customEvent, userName);
                return id;
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
                if (adminManager != null)
                {
                    adminManager.Dispose();
                    adminManager = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets a value indicating whether Message Bus listeners are enabled on server
        /// </summary>
        /// <returns>True if enabled or configured, false if not</returns>
        public bool IsMessageBusListenersEnabled()
        {
            // Reads the same configuration flag that the default mail notification mapping is
            // built from.
            return MessageBusConfigurationSectionGroup.Instance.System.EnableListeners;
        }
        /// <summary>
        /// Calls a hosted singleton's VerifyAdminUser through the session-bound marshal. The reply
        /// is cast to bool, so a null or non-bool reply throws.
        /// </summary>
        public bool ValidateAdminRights(string user)
        {
            return (bool)_serviceMarshalling.SingletonMarshal("K2Server", "VerifyAdminUser", new object[] { user }, _sessionCookie);
        }

        //
        // private helper methods
        // 
        #region Private Helpers
        /// <summary>
        /// the server needs to make sure that the submitting user has administrative rights.  This process
        /// ensures that only a valid user is submitting administration requests.
        /// </summary>
        private void ValidateAdminRights()
        {
            // Uses the fully qualified FQN, not the FullName that GetUserName returns.
            string fqn = _securityManager.GetSessionPrimaryCredentials(_sessionCookie).FullyQualifiedName.FQN;

            if (!ValidateAdminRights(fqn))
            {
                // The resource message is formatted with the rejected name.
                throw new Exception(String.Format(Resources.ErrorNoAdminRights, fqn));
            }
        }

        /// <summary>
        /// Splits the configured template at the [UrlWithSN] token. Because the token is 11
        /// characters, part two starts just after it: 'Hi [UrlWithSN] bye' gives 'Hi ' and ' bye'.
        /// </summary>
        private void getNotificationTemplate(ref string notificationPart1, ref string notificationPart2)
        {
            _securityManager.RevertSessionUserToSelf(_sessionCookie);
            try
            {
                StreamReader reader = File.OpenText(EventBusConfiguration.NotificationTemplatePath);
                string template = reader.ReadToEnd();
                // If the token is absent, IndexOf returns -1 and Substring throws
                // ArgumentOutOfRangeException.
                notificationPart1 = template.Substring(0, template.IndexOf("[UrlWithSN]"));
                notificationPart2 = template.Substring(template.IndexOf("[UrlWithSN]") + 11);
                reader.Close();
                reader.Dispose();
            }
            finally
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }

        #region Mapper functions
        // Processes the policy mapping adn serializes the mappper object for the policy mapping 
        private byte[] getMappingData(PolicyMapping policyMapping, Mapper mapper)
        {
            // Instance wrapper over the static version, which GetCustomEventWithMappings and the
            // export also call directly.
            return GetMappingDataInternal(policyMapping, mapper);
        }
        /// <summary>
        /// Fills RuntimeData on each source field part that lacks it, adds every input mapping and
        /// the optional Return to the Mapper, and serializes it. The parts are changed in place, so
        /// a second call skips parts already resolved.
        /// </summary>
        private static byte[] GetMappingDataInternal(PolicyMapping policyMapping, Mapper mapper)
        {
            string scope = "";
            string fieldName = "";
            string runtimeData = "";
            foreach (InputMapping inputMapping in policyMapping.InputMappings)
            {
                foreach (SourceField sourceField in inputMapping.SourceFields)
                    foreach (SourceFieldPart sourceFieldPart in sourceField.SourceFieldParts)
                    {
                        // Parts that already carry RuntimeData are left unchanged.
                        if ((sourceFieldPart.RuntimeData == null) || (sourceFieldPart.RuntimeData == ""))
                        {
                            // A ValueTypeDataProvider part is always treated as a value type.
                            if ((sourceFieldPart.DataProvider == "SourceCode.EventBus.Mapping.ValueTypeDataProvider") && (!sourceFieldPart.IsValueType))
                                sourceFieldPart.IsValueType = true;
                            // Picks the configured mapping whose AssemblyTypeProvider equals the
                            // part's DataProvider. If none matches, someMapping is null and the
                            // next line throws NullReferenceException.
                            var someMapping = EventBusConfiguration.Mappings.Cast<MappingConfigurationElement>().Where(elm => elm.AssemblyTypeProvider.Equals(sourceFieldPart.DataProvider)).FirstOrDefault();
                            object instance = SourceCode.EventBus.Utils.Reflection.ReflectionUtils.GetAssemblyTypeInstance(someMapping.AssemblyFullName, someMapping.AssemblyTypeProvider);
                            // Splits at the first comma: 'Process,Folio' gives scope 'Process' and
                            // field name 'Folio'. Value-type data keeps its commas, so '1,5' stays
                            // the whole value.
                            if ((sourceFieldPart.DataProviderData.IndexOf(",") != -1) &&
                                (sourceFieldPart.DataProvider != "SourceCode.EventBus.Mapping.ValueTypeDataProvider"))
                            {
                                scope = sourceFieldPart.DataProviderData.Substring(0, sourceFieldPart.DataProviderData.IndexOf(","));
                                fieldName = sourceFieldPart.DataProviderData.Substring(sourceFieldPart.DataProviderData.IndexOf(",") + 1);
                            }
                            else
                            {
                                scope = "";
                                fieldName = sourceFieldPart.DataProviderData;
                            }
                            // these are data providers coming off the client and are not of the server type
                            Type DataProvider = null;
                            DataProvider = instance.GetType();
                            // The provider decides which property gets the field name. Value types
                            // set Value, workflow context parts set WfProps, and XML and data
                            // field parts also receive Scope.
                            if (sourceFieldPart.IsValueType == true)
                            {
                                DataProvider.GetProperty("Value").SetValue(instance, fieldName, null);
                            }
                            else if (sourceFieldPart.DataProvider == "SourceCode.Workflow.Design.WorkflowContextFieldPart")
                            {
                                DataProvider.GetProperty("WfProps").SetValue(instance, fieldName, null);
                            }

                            // NOTE THESE PROPERTIES MAY BE DIFFERENT ON A DIFFERENT FIELD PART
                            else if (sourceFieldPart.DataProvider == "SourceCode.EventBus.Mapping.StringDataProvider")
                            {
                            }
                            else if (sourceFieldPart.DataProvider == "SourceCode.Workflow.Design.XmlFieldPart")
                            {
                                DataProvider.GetProperty("XmlFieldName").SetValue(instance, fieldName, null);
                                DataProvider.GetProperty("Scope").SetValue(instance, scope, null);
                            }
                            else if (sourceFieldPart.DataProvider == "SourceCode.Workflow.Design.DataFieldPart")
                            {
                                DataProvider.GetProperty("DataFieldName").SetValue(instance, fieldName, null);
                                DataProvider.GetProperty("Scope").SetValue(instance, scope, null);
                            }
                            else
                            {
                                // Any other provider must expose a DataFieldName property.
                                // Otherwise GetProperty returns null and SetValue throws.
                                DataProvider.GetProperty("DataFieldName").SetValue(instance, fieldName, null);
                            }
                            // The provider converts its set properties into the runtime string
                            // stored on the part. An instance that does not implement
                            // IRuntimeDataProvider makes the cast yield null, and the call throws.
                            runtimeData = (instance as IRuntimeDataProvider).GetGetRuntimeData();
                            DataProvider = null;
                            sourceFieldPart.RuntimeData = runtimeData;
                        }
                    }
                // Added whether or not any of its parts needed resolving.
                mapper.Inputs.Add(inputMapping);
            }

            // Load in a single return if it exists
            if (policyMapping.Return != "")
                mapper.Returns.Add(new Return(policyMapping.Return));

            // Produces the bytes stored in MappingData. Serialization.DeSerialize turns them back
            // into a Mapper when events are read.
            return Serialization.Serialize(mapper);
        }
        /// <summary>
        /// Copies a deserialized Mapper onto a policy mapping. For conditional policies the first
        /// Return becomes Return, and every input is appended after any InputMappings already
        /// present.
        /// </summary>
        private static void setMappingData(ref PolicyMapping policyMapping, Mapper mapper, int policyTypeID)
        {
            // Load return for condition policy
            if ((policyTypeID == (int)PolicyTypeID.ConditionalPolicy) && (mapper.Returns.Count > 0))
                policyMapping.Return = mapper.Returns[0].Name;

            foreach (InputMapping inputMapping in mapper.Inputs)
                policyMapping.InputMappings.Add(inputMapping);

        }
        #endregion
        #region Security 
        private string GetUserName()
        {
            // Returns the display FullName, which is passed to Admin as the user. Admin checks use
            // the FQN instead.
            return _securityManager.GetSessionPrimaryCredentials(_sessionCookie).FullyQualifiedName.FullName;
        }
        #endregion
        #region CustomEvent serialization
        /// <summary>
        /// Returns the BinaryFormatter output for the whole event. ToArray copies the bytes out
        /// before the stream is closed.
        /// </summary>
        private byte[] SerializeCustomEvent(CustomEvent customEvent)
        {
            MemoryStream rawData = null;
            try
            {

                BinaryFormatter serializer = new BinaryFormatter();
                rawData = new MemoryStream();
                serializer.Serialize(rawData, customEvent);
                return rawData.ToArray();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (rawData != null)
                {
                    rawData.Close();
                    rawData = null;
                }
            }
        }
        private CustomEvent DeserializeCustomEvent(byte[] data)
        {
            MemoryStream rawData = null;

            try
            {
                BinaryFormatter serializer = new BinaryFormatter();
                // The binder limits which types can be created while reading.
                serializer.Binder = new CustomEventSerializationBinder();
                rawData = new MemoryStream();
                rawData.Write(data, 0, data.Length);
                // Rewinds after the write. Otherwise the stream would sit at its end and
                // Deserialize would find no data.
                rawData.Seek(0, SeekOrigin.Begin);
                // Throws InvalidCastException if the root object is not a CustomEvent.
                return (CustomEvent)serializer.Deserialize(rawData);
            }
            finally
            {
                if (rawData != null)
                {
                    rawData.Close();
                    rawData.Dispose();
                    rawData = null;
                }
            }
        }

        // Only lets the program's own types and plain framework data types through when importing custom events
        private sealed class CustomEventSerializationBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false, names that cannot be resolved give null. Both null and
                // disallowed types become a SerializationException naming the type.
                Type type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName), false);
                if (type == null || !IsAllowed(type))
                    throw new System.Runtime.Serialization.SerializationException(String.Format("Type '{0}' is not allowed.", typeName));
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type: string[] by string, and int[][] by int
                // after two steps.
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                // Any type from an assembly whose simple name starts with 'SourceCode.' is
                // accepted. The comparison is ordinal, so case must match.
                if (type.Assembly.GetName().Name.StartsWith("SourceCode.", StringComparison.Ordinal))
                    return true;
                // Types from any assembly other than the core library are refused, for example
                // those from the System.Xml assembly.
                if (type.Assembly != typeof(object).Assembly)
                    return false;
                // From the core library only primitives, enums, string, Guid, DateTime, TimeSpan,
                // decimal and System.Collections.Generic types pass. List<int> passes;
                // System.Exception does not.
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid)
                    || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(decimal)
                    || type.Namespace == "System.Collections.Generic";
            }
        }
        #endregion
        #endregion
        #endregion


    }
}
