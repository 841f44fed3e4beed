using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using static SourceCode.Categories.Client.CategoryServer;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Management;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;

namespace SourceCode.Designer.Client
{
    /// <summary>
    /// Client for the hosted designer server. Every call goes through RemoteSessionCall to the type
    /// in SERVERQUALIFIEDNAME. Framework-method calls pass through ExecuteFrameworkMethod, which
    /// checks the host first. Direct calls pass a method name and an argument array and involve no
    /// host check.
    /// </summary>
    public class BeltaTiaManagementClient : BaseAPI, IDesignerClient, IFrameworkConfig, IDisposable
    {
        /// <summary>
        /// Every remote call in this class targets this server-side type name, so changing it
        /// redirects all of them at once.
        /// </summary>
        private const string SERVERQUALIFIEDNAME = "SourceCode.Designer.Runtime.BeltaTiaHostedServer";
        /// <summary>
        /// This remote entry point receives host, id, class id, method and culture as its first
        /// five arguments. The caller's parameters arrive as one sixth argument.
        /// </summary>
        private const string SERVERFRAMEWORKMETHOD = "ExecuteMethod";

        private bool _isDisposed;

        /// <summary>
        /// Executes the framework method.
        /// </summary>
        /// <param name="frameworkMethodInfo">The framework method information.</param>
        /// <returns>Result object</returns>
        /// <exception cref="ArgumentNullException">frameworkMethodInfo</exception>
        /// <exception cref="InvalidOperationException">Failed to execute FrameworkConfig method '{0}' because: {1}.</exception>
        public object ExecuteFrameworkMethod(IFrameworkMethodInfo frameworkMethodInfo)
        {
            if (frameworkMethodInfo == null)
            {
                throw new ArgumentNullException("frameworkMethodInfo");
            }

            // Unpacks the info object into the overload below, so host validation applies to both
            // entry points.
            return ExecuteFrameworkMethod(frameworkMethodInfo.Host, frameworkMethodInfo.Id, frameworkMethodInfo.ClassId, frameworkMethodInfo.Method, frameworkMethodInfo.UICulture, frameworkMethodInfo.GetParameters());
        }

        /// <summary>
        /// Executes the framework method.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="classId">The class identifier.</param>
        /// <param name="method">The method.</param>
        /// <param name="uiCulture">The UI culture.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>Result object</returns>
        /// <exception cref="InvalidOperationException">HostParameterError</exception>
        public object ExecuteFrameworkMethod(string host, string id, string classId, string method, string uiCulture, params object[] parameters)
        {
            // An unrecognised host throws here before any server round trip is made.
            ValidateHost(host);
            // The parameters array is nested as a single element rather than spread out. The
            // server therefore always gets six arguments, whatever the parameter count.
            return RemoteSessionCall(SERVERQUALIFIEDNAME, SERVERFRAMEWORKMETHOD, new object[] { host, id, classId, method, uiCulture, parameters });
        }

        /// <summary>
        /// Gets the environment wizards configuration.
        /// </summary>
        /// <returns>Collection of solution steps</returns>
        public string GetEnvironmentWizardsConfig()
        {
            // The calling thread's UI culture name is the first argument. A worker thread whose
            // culture differs sends a different name.
            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, FrameworkMethodInfoConstants.Method.GetEnvironmentWizardsConfig, new object[] { Thread.CurrentThread.CurrentUICulture.Name });
        }

        /// <summary>
        /// Gets the wizard step information.
        /// </summary>
        /// <param name="dataIds">The data ids.</param>
        /// <returns>A list of the ids found in the dataIds parameter and the parameters for each.</returns>
        public IEnumerable<IWizardStepInfo> GetWizardStepInfo(IEnumerable<Guid> dataIds)
        {
            if (dataIds == null)
            {
                throw new ArgumentNullException("dataIds");
            }

            // The reply must be a JSON string. A non-string reply fails the cast, and a null reply
            // makes DeserializeObject throw.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<WizardStepInfo>>((string)RemoteSessionCall(SERVERQUALIFIEDNAME, FrameworkMethodInfoConstants.Method.GetWizardStepInfo, new object[] { Thread.CurrentThread.CurrentUICulture.Name, dataIds }));
        }

        /// <summary>
        /// Gets the wizard step URL information.
        /// </summary>
        /// <param name="wizardGuids">The wizard guid collection of wizards user wants to run.</param>
        /// <returns>
        /// A list of the ids found in the dataIds parameter and the parameters for each.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">wizardGuids</exception>
        public Dictionary<int, string> GetWizardStepUrlInfo(List<Guid> wizardGuids)
        {
            if (wizardGuids == null)
            {
                throw new ArgumentNullException("wizardGuids");
            }

            var result = new Dictionary<int, string>();

            // An empty list returns an empty dictionary without calling the server.
            if (wizardGuids.Count > 0)
            {
                result = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<int, string>>((string)RemoteSessionCall(SERVERQUALIFIEDNAME, FrameworkMethodInfoConstants.Method.GetWizardStepUrlInfo, new object[] { Thread.CurrentThread.CurrentUICulture.Name, wizardGuids }));
            }

            return result;
        }

        /// <summary>
        /// Saves the process data.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="processId">The designer process id.</param>
        /// <param name="jsonId">The process json id.</param>
        /// <param name="processName">Name of the process.</param>
        /// <param name="processJson">The process json.</param>
        /// <param name="status">The status.</param>
        /// <param name="designerVersion">The designer version.</param>
        /// <param name="procID">The runtime Process ID.</param>
        /// <param name="procVersionNumber">The runtime version number.</param>
        /// <param name="comment">The comment.</param>
        /// <param name="unlock">if set to <c>true</c> unlock process.</param>
        /// <param name="clientIdentifier">The client identifier.</param>
        /// <param name="shouldUpdateHistory">if set to <c>true</c> true will save the json to Process History otherwise false.</param>
        /// <param name="shouldSaveSnapshot">if set to <c>true</c> will save a snapshot image of the process.</param>
        /// <returns>The process ID</returns>
        public int SaveProcessData(string host, string userName, int processId, string jsonId, string processName, string processJson, int status, int designerVersion, int procID, int procVersionNumber, string comment, bool unlock = false, Guid clientIdentifier = new Guid(), bool shouldUpdateHistory = false, bool shouldSaveSnapshot = false)
        {
            // The order of this array is the contract with the server's SaveProcessData, so
            // inserting or reordering an entry shifts every later argument. Host goes only in the
            // Host property here.
            var methodInfo = new FrameworkMethodInfo(new object[] { userName, processId, jsonId, processName, processJson, status, designerVersion, procID, procVersionNumber, comment, unlock, clientIdentifier, shouldUpdateHistory, shouldSaveSnapshot })
            {
                Host = host,
                Id = FrameworkMethodInfoConstants.Id.Process,
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Method = FrameworkMethodInfoConstants.Method.SaveProcessData
            };

            // Unboxing cast: the server must return a boxed int, and a null reply throws.
            return (int)ExecuteFrameworkMethod(methodInfo);
        }

        /// <summary>
        /// Saves the KPRX.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="processId">The designer process id.</param>
        /// <param name="jsonId">The process json id.</param>
        /// <param name="processName">Name of the process.</param>
        /// <param name="json">The process json.</param>
        /// <param name="categoryId">The category id.</param>
        /// <param name="includeExceptionDetails">if set to <c>true</c> throws exceptions containing detailed information if failed.</param>
        /// <param name="comment">The comment.</param>
        /// <param name="deploy">if set to <c>true</c> deploys the process.</param>
        /// <param name="close">if set to <c>true</c> closes the process.</param>
        /// <param name="clientIdentifier">The client identifier.</param>
        /// <param name="shouldUpdateHistory">if set to <c>true</c> add this JSON to the Process history.</param>
        /// <param name="shouldSaveSnapshot">if set to <c>true</c> save a snapshot image of the process.</param>
        /// <returns>
        /// The process ID
        /// </returns>
        public string SaveKprx(string host, string userName, int processId, string jsonId, string processName, string json, string categoryId, bool includeExceptionDetails = false, string comment = null, bool deploy = false, bool close = true, Guid clientIdentifier = new Guid(), bool shouldUpdateHistory = false, bool shouldSaveSnapshot = false)
        {
            // Unlike SaveProcessData, host is also sent as the first array element.
            IFrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { host, userName, processId, jsonId, processName, json, categoryId, includeExceptionDetails, comment, deploy, close, clientIdentifier, shouldUpdateHistory, shouldSaveSnapshot })
            {
                Host = host,
                Id = FrameworkMethodInfoConstants.Id.Deployment,
                ClassId = FrameworkMethodInfoConstants.ClassId.Deployment,
                Method = FrameworkMethodInfoConstants.Method.SaveKprx
            };

            return (string)ExecuteFrameworkMethod(methodInfo);
        }

        /// <summary>
        /// Check Process name
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="existingId">The existing identifier.</param>
        /// <param name="systemName">Name of the system.</param>
        /// <returns>Integer number telling status of KPRX</returns>
        /// <exception cref="InvalidOperationException">Failed to execute FrameworkConfig method 'CheckKprx' because: {1}.</exception>
        public int CheckKprx(string host, int? existingId, string systemName)
        {
            // A null existingId is sent as a null array element.
            FrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { existingId, systemName })
            {
                Host = host,
                Id = FrameworkMethodInfoConstants.Id.Process,
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Method = FrameworkMethodInfoConstants.Method.CheckKprx
            };

            return (int)ExecuteFrameworkMethod(methodInfo);
        }

        /// <summary>
        /// Check if a process exists with a given name in a category.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="username">User login name.</param>
        /// <param name="existingId">Process Id of process currently in designer</param>
        /// <param name="systemName">Process name as full systemname (above category)</param>
        /// <param name="clientIdentifier">Client unique identifier</param>
        /// <returns>
        /// Int with value of 0, 1 or -1.
        /// </returns>
        public int? CheckProcessKprx(string host, string username, int? existingId, string systemName, Guid? clientIdentifier)
        {
            FrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { host, username, existingId, systemName, clientIdentifier })
            {
                Host = host,
                Id = FrameworkMethodInfoConstants.Id.Deployment,
                ClassId = FrameworkMethodInfoConstants.ClassId.Deployment,
                Method = FrameworkMethodInfoConstants.Method.CheckProcessKprx
            };

            // The nullable cast lets a null reply through as null, where the int casts elsewhere
            // would throw.
            return (int?)ExecuteFrameworkMethod(methodInfo);
        }

        /// <summary>
        /// Gets the process identifier.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="systemName">Name of the system.</param>
        /// <returns>Process Id for given process name</returns>
        /// <exception cref="InvalidOperationException">Failed to execute FrameworkConfig method 'GetProcessId' because: {1}.</exception>
        public int? GetProcessId(string host, string systemName)
        {
            FrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { systemName })
            {
                Host = host,
                Id = FrameworkMethodInfoConstants.Id.Process,
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Method = FrameworkMethodInfoConstants.Method.GetProcessId
            };

            return (int?)ExecuteFrameworkMethod(methodInfo);
        }

        /// <summary>
        /// Gets the name of the process by ID.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="processId">The process ID.</param>
        /// <returns>
        /// Process name
        /// </returns>
        /// <exception cref="InvalidOperationException">Failed to execute FrameworkConfig method 'GetProcessNameById' because: {1}.</exception>
        public string GetProcessNameById(string host, int processId)
        {
            FrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { processId })
            {
                Host = host,
                Id = FrameworkMethodInfoConstants.Id.Process,
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Method = FrameworkMethodInfoConstants.Method.GetProcessNameById
            };

            return (string)ExecuteFrameworkMethod(methodInfo);
        }

        /// <summary>
        /// Returns the saved history for a process as the server's unparsed string.
        /// </summary>
        public string GetProcessHistoryPerId(string host, int processId)
        {
            FrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { processId })
            {
                Host = host,
                Id = "process",
                ClassId = "processdataservice",
                Method = FrameworkMethodInfoConstants.Method.GetProcessHistoryPerId
            };

            return (string)ExecuteFrameworkMethod(methodInfo);
        }

        /// <summary>
        /// Returns one history entry, which both the process id and the history id identify.
        /// </summary>
        public string GetProcessHistoryByHistoryId(string host, int processId, int historyId)
        {
            FrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { processId, historyId })
            {
                Host = host,
                Id = "process",
                ClassId = "processdataservice",
                Method = FrameworkMethodInfoConstants.Method.GetProcessHistoryByHistoryId
            };

            return (string)ExecuteFrameworkMethod(methodInfo);
        }

        /// <summary>
        /// Gets the user process kprx.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="processId">The process id.</param>
        /// <param name="userName">Name of the user.</param>
        /// <returns>
        /// Process Package stream for given process
        /// </returns>
        /// <exception cref="InvalidOperationException">Failed to execute FrameworkConfig method 'GetUserProcessKprx' because: {1}.</exception>
        public string GetUserProcessKprx(string host, int processId, string userName)
        {
            FrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { processId, userName })
            {
                Host = host,
                Id = FrameworkMethodInfoConstants.Id.Process,
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Method = FrameworkMethodInfoConstants.Method.GetUserProcessKprx
            };

            return (string)ExecuteFrameworkMethod(methodInfo);
        }

        /// <summary>
        /// Gets the category identifier by the data id.
        /// Potential values for dataType: 0 - Unknown, 1 - SmartObject, 2 - Process, 3 - Role, 4 - ServiceObject, 5 - Event, 6 - eventType, 7 - eventObject, 8 - CrmForm, 9 - modifier
        /// </summary>
        /// <param name="dataId">The data id.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <returns>Category Id for a given process</returns>
        /// <exception cref="ArgumentNullException">dataId</exception>
        public int GetCategoryIdByDataId(string dataId, dataType dataType)
        {
            // Whitespace-only ids are rejected along with null and empty ones.
            if (string.IsNullOrWhiteSpace(dataId))
            {
                throw new ArgumentNullException("dataId");
            }

            // Direct call by literal method name. No host is involved, so ValidateHost is not run.
            // dataType is sent as a boxed enum.
            return (int)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetCategoryIdByDataId", new object[] { dataId, dataType });
        }

        /// <summary>
        /// Links a process to a category.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="categoryId">The category identifier.</param>
        /// <param name="processDataId">The process data identifier (This is the process GUID).</param>
        /// <param name="processName">Name of the process.</param>
        /// <exception cref="InvalidOperationException">Failed to execute FrameworkConfig method 'LinkProcessToCategory' because: {1}.</exception>
        public void LinkProcessToCategory(string host, string categoryId, string processDataId, string processName)
        {
            var methodInfo = new FrameworkMethodInfo(new object[] { categoryId, processDataId, processName })
            {
                Host = host,
                Id = FrameworkMethodInfoConstants.Id.Process,
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Method = FrameworkMethodInfoConstants.Method.LinkProcessToCategory
            };

            // The server result is discarded, so failures show up only as exceptions from the
            // remote call.
            ExecuteFrameworkMethod(methodInfo);
        }

        /// <summary>
        /// Finds the processes by process name.
        /// </summary>
        /// <param name="processName">partial or complete name of the process.</param>
        /// <returns>List of processes containing the search string</returns>
        /// <exception cref="ArgumentNullException">nameof(processName)</exception>
        public IEnumerable<SourceCode.WebDesigner.Management.ProcessInfo> FindProcessesByName(string processName)
        {
            // Only null is rejected; an empty search string goes to the server.
            if (processName == null)
            {
                throw new ArgumentNullException(nameof(processName));
            }

            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<SourceCode.WebDesigner.Management.ProcessInfo>>((string)RemoteSessionCall(SERVERQUALIFIEDNAME, FrameworkMethodInfoConstants.Method.FindProcessesByName, new object[] { processName }));
        }

        /// <summary>
        /// Gets the user process json.
        /// </summary>
        /// <param name="processId">The process identifier.</param>
        /// <returns>Process JSON for given processId number</returns>
        /// <exception cref="ArgumentOutOfRangeException">processId</exception>
        public string GetUserProcessJson(int processId)
        {
            // Zero and negative ids are refused before any call.
            if (processId <= 0)
            {
                throw new ArgumentOutOfRangeException("processId");
            }

            return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, FrameworkMethodInfoConstants.Method.GetUserProcessJson, new object[] { Thread.CurrentThread.CurrentUICulture.Name, processId });
        }

        /// <summary>
        /// Gets the process information.
        /// </summary>
        /// <param name="jsonId">The json id.</param>
        /// <returns>Process Info flattened for given JSON</returns>
        /// <exception cref="System.ArgumentNullException">jsonId</exception>
        public IProcessInfo GetProcessInfo(string jsonId)
        {
            if (string.IsNullOrEmpty(jsonId))
            {
                throw new ArgumentNullException("jsonId");
            }

            // This overload sends the UI culture and the json id. The integer overload sends only
            // the id.
            return (IProcessInfo)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessInfo", new object[] { Thread.CurrentThread.CurrentUICulture.Name, jsonId });
        }

        /// <summary>
        /// Loads the and lock.
        /// </summary>
        /// <param name="processId">The process identifier.</param>
        /// <param name="systemName">Name of the system.</param>
        /// <param name="username">The username of the user.</param>
        /// <param name="clientIdentifier">The client identifier.</param>
        /// <returns>
        /// Process Info flattened for given JSON
        /// </returns>
        public IProcessInfo LoadAndLockProcess(int processId, string systemName, string username, Guid clientIdentifier)
        {
            // Throws only when both identifiers are missing. A positive id with no name passes,
            // and so does a name with id zero.
            if (processId <= 0 && string.IsNullOrEmpty(systemName))
            {
                throw new ArgumentNullException("Either processId or systemname must be specified");
            }

            var processInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<ProcessInfo>((string)RemoteSessionCall(SERVERQUALIFIEDNAME, FrameworkMethodInfoConstants.Method.LoadAndLockProcess, new object[] { processId, systemName, username, clientIdentifier }));

            // A null result, such as a JSON "null" reply, becomes a placeholder whose ProcessID is
            // -1. Callers never receive null and must test for -1 instead.
            if (processInfo == null)
            {
                processInfo = new ProcessInfo();
                processInfo.ProcessID = -1;
            }

            return processInfo;
        }

        /// <summary>
        /// Copies a process data (kprx and the designer sqlite files).
        /// </summary>
        /// <param name="sourceSystemName">Source process systemName.</param>
        /// <param name="processName">New process systemName.</param>
        /// <param name="destinationCategoryId">The targeted categoryId.</param>
        /// <param name="siteName">Name of site.</param>
        /// <returns>New processId on sucessful copy. On failure zero or negative values are returned.</returns>
        /// <exception cref="ArgumentNullException">
        /// sourceSystemName
        /// or
        /// processName
        /// or
        /// siteName
        /// </exception>
        public int CopyProcessData(string sourceSystemName, string processName, int destinationCategoryId, string siteName)
        {
            if (string.IsNullOrWhiteSpace(sourceSystemName))
            {
                throw new ArgumentNullException("sourceSystemName");
            }

            if (string.IsNullOrWhiteSpace(processName))
            {
                throw new ArgumentNullException("processName");
            }

            // siteName may be empty or whitespace; only null is rejected, unlike the two names
            // above.
            if (siteName == null)
            {
                throw new ArgumentNullException("siteName");
            }

            // Per its documentation, failure comes back as zero or a negative value rather than an
            // exception.
            return (int)RemoteSessionCall(SERVERQUALIFIEDNAME, "CopyProcessData", new object[] { sourceSystemName, processName, destinationCategoryId, siteName });
        }

        /// <summary>
        /// Deletes the process by identifier.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="processId">The process id.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="catId">Category id, which is necessary to remove the linked smartobject.</param>
        /// <returns>Result</returns>
        /// <exception cref="InvalidOperationException">Failed to execute FrameworkConfig method 'DeleteProcessById' because: {1}.</exception>
        public string DeleteProcessById(string host, int processId, string userName, int catId)
        {
            FrameworkMethodInfo methodInfo = new FrameworkMethodInfo(new object[] { processId, userName, catId })
            {
                Host = host,
                Id = FrameworkMethodInfoConstants.Id.Process,
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Method = FrameworkMethodInfoConstants.Method.DeleteProcessById
            };

            return (string)ExecuteFrameworkMethod(methodInfo);
        }

        /// <summary>
        /// Gets the process information.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns>
        /// Process Info flattened for given JSON
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">processId</exception>
        public IProcessInfo GetProcessInfo(int processId)
        {
            // Zero and negative ids are refused before any call.
            if (processId <= 0)
            {
                throw new ArgumentOutOfRangeException("processId");
            }

            return (IProcessInfo)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessInfo", new object[] { processId });
        }

        /// <summary>
        /// Gets the file information model.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns>File Info flattened for given JSON</returns>
        public IFileInfoModel GetFileInfoModel(int processId)
        {
            // Zero and negative ids are refused before any call.
            if (processId <= 0)
            {
                throw new ArgumentOutOfRangeException("processId");
            }

            return (IFileInfoModel)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetFileInfoModel", new object[] { processId });
        }

        /// <summary>
        /// Gets the file information model.
        /// </summary>
        /// <param name="jsonId">The json id.</param>
        /// <returns>File Info flattened for given JSON</returns>
        /// <exception cref="System.ArgumentNullException">jsonId</exception>
        public IFileInfoModel GetFileInfoModel(string jsonId)
        {
            // Whitespace-only ids are rejected as well as null and empty ones.
            if (string.IsNullOrWhiteSpace(jsonId))
            {
                throw new ArgumentNullException("jsonId");
            }

            return (IFileInfoModel)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetFileInfoModel", new object[] { jsonId });
        }

        /// <summary>
        /// Gets the process JSON based on the process ID.
        /// </summary>
        /// <param name="processId">The process ID.</param>
        /// <returns>Process Json</returns>
        /// <exception cref="ArgumentOutOfRangeException">processId</exception>
        public IProcessInfo GetProcessJson(int processId)
        {
            if (processId <= 0)
            {
                throw new ArgumentOutOfRangeException("processId");
            }

            return (IProcessInfo)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessJson", new object[] { processId });
        }

        /// <summary>
        /// Gets the process definition per version.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="processVersion">The process version.</param>
        /// <returns>Process definition for a given version</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// processId
        /// or
        /// processVersion
        /// </exception>
        public IProcessInfo GetProcessDefinitionPerVersion(int processId, string processVersion)
        {
            if (processId <= 0)
            {
                throw new ArgumentOutOfRangeException("processId");
            }

            // An empty version is reported as out of range, not as a null argument.
            if (string.IsNullOrEmpty(processVersion))
            {
                throw new ArgumentOutOfRangeException("processVersion");
            }

            return (IProcessInfo)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetProcessDefinitionPerVersion", new object[] { processId, processVersion });
        }

        /// <summary>
        /// Retrieves a serialized version of the users favourites.
        /// </summary>
        /// <returns>List of favourites</returns>
        public IEnumerable<string> GetUserFavorites()
        {
            // Sends an empty argument array. The option calls below send a null array.
            return (IEnumerable<string>)RemoteSessionCall(SERVERQUALIFIEDNAME, FrameworkMethodInfoConstants.Method.GetUserFavorites, new object[0]);
        }

        /// <summary>
        /// Saves a serialized version of the users favourites.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <exception cref="ArgumentNullException">configuration</exception>
        public void SaveUserFavorites(string configuration)
        {
            // Empty strings are rejected as well as null.
            if (string.IsNullOrEmpty(configuration))
            {
                throw new ArgumentNullException("configuration");
            }

            RemoteSessionCall(SERVERQUALIFIEDNAME, FrameworkMethodInfoConstants.Method.SaveUserFavorites, new object[] { configuration });
        }

        /// <summary>
        /// Removes the user favorite.
        /// </summary>
        /// <param name="stepId">The step id.</param>
        /// <exception cref="ArgumentOutOfRangeException">stepId</exception>
        public void RemoveUserFavorite(int stepId)
        {
            // Step ids must be positive.
            if (stepId <= 0)
            {
                throw new ArgumentOutOfRangeException("stepId");
            }

            RemoteSessionCall(SERVERQUALIFIEDNAME, FrameworkMethodInfoConstants.Method.RemoveUserFavorite, new object[] { stepId });
        }

        /// <summary>
        /// Resets the user option tips.
        /// </summary>
        public void SetAllUserOptionsTips()
        {
            // The cast gives the null argument the object[] type.
            RemoteSessionCall(SERVERQUALIFIEDNAME, "SetAllUserOptionsTips", (object[])null);
        }

        /// <summary>
        /// Sets the user options tips.
        /// </summary>
        /// <param name="tipType">Type of the tip.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public void SetUserOptionsTips(UserOptionsTipTypes tipType, bool value)
        {
            RemoteSessionCall(SERVERQUALIFIEDNAME, "SetUserOptionsTips", new object[] { tipType, value });
        }

        /// <summary>
        /// Gets all settings for the designer options.
        /// </summary>
        /// <returns>User preferences</returns>
        public UserPreferences GetUserOptions()
        {
            return (UserPreferences)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetUserOptions", (object[])null);
        }

        /// <summary>
        /// Sets the user preferences.
        /// </summary>
        /// <param name="canvasSectionInverted">if set to <c>true</c> [canvas section inverted].</param>
        public void SetUserOptions(bool canvasSectionInverted)
        {
            RemoteSessionCall(SERVERQUALIFIEDNAME, "SetUserOptions", new object[] { canvasSectionInverted });
        }

        /// <summary>
        /// Gets the user options tips.
        /// </summary>
        /// <returns>IEnumerable of Designer Options tip</returns>
        /// <exception cref="System.Exception">Could not find user options.</exception>
        public IEnumerable<UserOptionsTip> GetUserOptionsTips()
        {
            return (IEnumerable<UserOptionsTip>)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetUserOptionsTips", (object[])null);
        }

        /// <summary>
        /// Validates the host parameter to keep runtime security intact - Add proper host name to list and continue working
        /// </summary>
        /// <param name="host">The host parameter to validate</param>
        /// <exception cref="InvalidOperationException">HostParameterError</exception>
        public static void ValidateHost(string host)
        {
            HostEnvironment value;

            // Case is ignored, so "smartforms" and "SmartForms" both pass. The parsed value is
            // discarded; only whether parsing succeeds matters.
            if (!Enum.TryParse(host, true, out value))
            {
                throw new InvalidOperationException(Properties.Resources.HostParameterError);
            }
        }

        /// <summary>
        /// Parses a json string
        /// </summary>
        /// <param name="jsonString">Sring value for json</param>
        /// <returns>JSON object</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public static Newtonsoft.Json.Linq.JObject ParseJSON(string jsonString)
        {
            // The argument is passed through unchecked, and the suppression attribute covers that
            // missing check.
            return (Newtonsoft.Json.Linq.JObject)ComponentController.ParseJSON(jsonString);
        }

        #region IDisposable Support
        /// <summary>
        /// _isDisposed makes repeat calls no-ops. The connection is disposed only when disposing is
        /// true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    Connection?.Dispose();
                }

                _isDisposed = true;
            }
        }

        // IDisposable implementation
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose, this stops any finalizer a derived class adds from
            // running.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
