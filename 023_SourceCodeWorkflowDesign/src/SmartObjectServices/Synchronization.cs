namespace SourceCode.Workflow.Design.SmartObjectServices
{
    using SourceCode.EnvironmentSettings.Client;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices;
    using SourceCode.Workflow.Common.HostedServers;
    using SourceCode.Workflow.Design.Associations;
    using SourceCode.Workflow.Design.EnvironmentSettings;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides methods to Synchronize a process's internal guids between Design Time and Run Time.
    /// </summary>
    public class Synchronization : IDisposable
    {
        // note: we dont use a process => serviceobject type conversion, as we dont know the process => SourceCode.SmartObjects.Authoring.ServiceObject mappings
        // note: ONLY NAME, GUID and method, property guids are used for synchronization, all others are ignored

        /// <summary>
        /// We hope this is not used very often, because its "we dont know" default. When possible, always use the service item object, but it may not be available.
        /// Alternatively, just use the process item.
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        public string UpdateSmartObjectServicesDesignerMappingGUIDwithDefaultServer(Authoring.Process process, PersistableObjectList<Association> association, SmartObjectServicesDesignerMappingCollection mappings, bool useSmartObjectServicesDesignerMapping)
        {
            string retVal = string.Empty;
            IEnvironmentLibraryService els = null;

            try
            {
                // Returns null when the process offers no such service, and the overload then
                // falls back to creating its own environment instance.
                els = process.GetService(typeof(IEnvironmentLibraryService)) as IEnvironmentLibraryService;
                retVal = UpdateSmartObjectServicesDesignerMappingGUIDwithDefaultServer(process, association, mappings, useSmartObjectServicesDesignerMapping, els);

            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// We hope this is not used very often, because its "we dont know" default. When possible, always use the service item object, but it may not be available.
        /// Alternatively, just use the process item.
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        public string UpdateSmartObjectServicesDesignerMappingGUIDwithDefaultServer(Authoring.Process process, PersistableObjectList<Association> association, SmartObjectServicesDesignerMappingCollection mappings, bool useSmartObjectServicesDesignerMapping, IEnvironmentLibraryService environmentLibraryService)
        {
            // use the CALRELIO SmartObject Server

            string retVal = string.Empty;
            string connStr = string.Empty;
            EnvironmentSettingsManager envMan = null;

            try
            {

                if (environmentLibraryService != null)
                {
                    envMan = environmentLibraryService.EnvironmentSettingsManager;
                }
                else
                {
                    try
                    {
                        // Failure to create the environment instance is swallowed; connStr then
                        // stays empty and the server overload throws for the missing connection
                        // string.
                        envMan = EnvironmentLibraryService.CreateEnvironmentLibraryInstance();
                    }
                    catch { } // do nothing
                }

                if (envMan != null && envMan.CurrentEnvironment != null)
                {
                    // Uses the default SmartObject server field of the current environment as the
                    // connection string.
                    connStr = envMan.CurrentEnvironment.GetDefaultField(typeof(SmartObjectField)).Value;
                }

                retVal = UpdateSmartObjectServicesDesignerMappingGUIDwithServer(process, association, mappings, useSmartObjectServicesDesignerMapping, connStr);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                connStr = string.Empty;
                connStr = null;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the workflow smartobject guid list from the server (smartobjectService), and updates the corresponding process item. Use the Guid Field to reference the serviceobject to the processitem for multiple updates.
        /// </summary>
        /// <param name="process">The process item, to update the guids for.</param>
        /// <param name="serverConnectionString">A serverconnection string, this represents the server to get a list of guids from.</param>
        /// <returns>A multi-line results string, detaling the guids before and after process item update from the serverConnectionString.</returns>
        public string UpdateSmartObjectServicesDesignerMappingGUIDwithServer(Authoring.Process process, PersistableObjectList<Association> association, SmartObjectServicesDesignerMappingCollection mappings, bool useSmartObjectServicesDesignerMapping, string serverConnectionString)
        {
            string strworkflow = string.Empty;
            string strreport = string.Empty;

            // Refreshing first makes sure every process, activity and event has a mapping before
            // the service items below are built and indexed.
            mappings.Refresh(process);
            // An empty connection string throws NullReferenceException in the else branch below
            // rather than returning a report.
            if (!string.IsNullOrEmpty(serverConnectionString))
            {
                ServiceItem localservice1 = null;
                ServiceItem localservice2 = null;

                using (WorkflowService ws = new WorkflowService())
                {
                    // Only basic info is needed, because the items serve just to collect
                    // SmartObject names and guids.
                    ws.BasicSmartObjectInfoOnly = true;
                    // Passing null for creation preferences means CreateSmartObject allows every
                    // type, so no SmartObject is left out of the name list.
                    localservice1 = ws.BuildServiceItemObject(process, association, mappings, useSmartObjectServicesDesignerMapping, null);
                }
                using (WorkflowReportingService wrs = new WorkflowReportingService())
                {
                    wrs.BasicSmartObjectInfoOnly = true;
                    localservice2 = wrs.BuildServiceItemObject(process, association, mappings, useSmartObjectServicesDesignerMapping, null);
                }

                // these we need to get server metadata guids, which is now used for the smartobject name
                List<string> sonames = new List<string>();
                foreach (SmartObjectItem soi in localservice1.SmartObjects)
                {
                    sonames.Add(soi.Name);
                }
                foreach (SmartObjectItem soi in localservice2.SmartObjects)
                {
                    sonames.Add(soi.Name);
                }

                // Names from both services are queried in one call, and each result is then looked
                // up in both local items, since one name may belong to either service.
                using (Workflow.Common.HostedServers.SmartObjects sos = new Workflow.Common.HostedServers.SmartObjects(serverConnectionString))
                {
                    foreach (SourceCode.SmartObjects.Management.SmartObjectInfo soinfo in sos.GetSmartObjectCollection(sonames.ToArray()))
                    {
                        SmartObjectItem soi = localservice1.SmartObjects[soinfo.Name];
                        if (soi != null)
                        {
                            // Found by generated guid, so this relies on the mapping holding the
                            // same guid the service item was built with; a missing match makes som
                            // null.
                            SmartObjectServicesDesignerMapping som = mappings[soi.Guid, SmartObjectServicesDesignerMappingCollection.GuidType.WorkflowSmartObject];
                            if (som.WorkflowSmartObjectGuid != soinfo.Guid)
                            {
                                strworkflow += string.Format("\nSynchronization Required\nDisplayName:\n{0}\nName:\n{1}\nDesigner Guid(Before):\n{2}\nServer Guid:\n{3}\n", soinfo.Metadata.DisplayName, soinfo.Name, som.WorkflowSmartObjectGuid, soinfo.Guid);
                                // The server guid replaces the designer guid, so later builds
                                // reuse the ID already registered on the server.
                                som.WorkflowSmartObjectGuid = soinfo.Guid;
                                strworkflow += string.Format("Designer Guid(After):\n{0}\n", som.WorkflowSmartObjectGuid);
                            }
                            else
                            {
                                strworkflow += string.Format("\nNo Synchronization Required\nDisplayName:\n{0}\nName:\n{1}\nDesigner Guid(Current):\n{2}\nServer Guid:\n{3}\n", soinfo.Metadata.DisplayName, soinfo.Name, som.WorkflowSmartObjectGuid, soinfo.Guid);
                            }
                        }

                        soi = localservice2.SmartObjects[soinfo.Name];
                        if (soi != null)
                        {
                            // Same as above but for the reporting SmartObject guid.
                            SmartObjectServicesDesignerMapping wrsom = mappings[soi.Guid, SmartObjectServicesDesignerMappingCollection.GuidType.WorkflowReportingSmartObject];
                            if (wrsom.WorkflowReportingSmartObjectGuid != soinfo.Guid)
                            {
                                strreport += string.Format("\nSynchronization Required\nDisplayName:\n{0}\nName:\n{1}\nDesigner Guid(Before):\n{2}\nServer Guid:\n{3}\n", soinfo.Metadata.DisplayName, soinfo.Name, wrsom.WorkflowReportingSmartObjectGuid, soinfo.Guid);
                                wrsom.WorkflowReportingSmartObjectGuid = soinfo.Guid;
                                strreport += string.Format("Designer Guid(After):\n{0}\n", wrsom.WorkflowReportingSmartObjectGuid);
                            }
                            else
                            {
                                strreport += string.Format("\nNo Synchronization Required\nDisplayName:\n{0}\nName:\n{1}\nDesigner Guid(Current):\n{2}\nServer Guid:\n{3}\n", soinfo.Metadata.DisplayName, soinfo.Name, wrsom.WorkflowReportingSmartObjectGuid, soinfo.Guid);
                            }
                        }
                    }
                }

                // Disposed explicitly because these items live outside the using blocks that built
                // them.
                if (localservice1 != null)
                {
                    localservice1.Dispose();
                    localservice1 = null;
                }
                if (localservice2 != null)
                {
                    localservice2.Dispose();
                    localservice2 = null;
                }
            }
            else
            {
                throw new System.NullReferenceException("Connection String.");
            }

            // Each section reports no synchronization when nothing matched, so the result always
            // has both headings.
            if (string.IsNullOrEmpty(strworkflow)) strworkflow = "\nNo Synchronization required.\n";
            if (string.IsNullOrEmpty(strreport)) strreport = "\nNo Synchronization required.\n";
            return string.Format("Workflow SmartObjects:\n{0}\nWorkflow Reporting SmartObjects:\n{1}\n", strworkflow, strreport);
        }

        #region Dispose

        /// <summary>
        /// Releases the object when it is finalized.
        /// </summary>
        ~Synchronization()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Releases the object.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;
            Dispose(true);
            System.GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Releases the object.
        /// </summary>
        /// <param name="disposing">A boolean defining whether to dispose or not.</param>
        protected virtual void Dispose(bool disposing)
        {

        }

        private bool _isDisposed;

        /// <summary>
        /// Gets a value indicating whether this object has been disposed.
        /// </summary>
        /// <value>A boolean value indicating whether this object has been releases, or not.</value>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion
    }
}
