/*
 * String names that route framework method calls: the nested classes supply the Id, ClassId,
 * Method and Host values of IFrameworkMethodInfo. Each value equals its field name. For example, a
 * custom step save sends Host "SmartForms", Id "Config", ClassId "CustomSteps" and Method
 * "SaveCustomStep". A caller picks one value from each nested class for every call.
 */
#region Using Directives


#endregion

namespace SourceCode.Designer.Client
{
    public static class FrameworkMethodInfoConstants
    {
        /// <summary>
        /// Values for IFrameworkMethodInfo.Id; all custom step calls use Config.
        /// </summary>
        public static class Id
        {
            public static string Deployment = "Deployment";
            public static string Process = "Process";
            public static string Config = "Config";
        }

        /// <summary>
        /// Values for IFrameworkMethodInfo.ClassId; "Deployment" is also an Id value, and the two
        /// are set independently.
        /// </summary>
        public static class ClassId
        {
            public static string Deployment = "Deployment";
            public static string Processdataservice = "Processdataservice";
            public static string SmartObjectPlugin = "SmartObjectPlugin";
            public static string Wizards = "Wizards";
            public static string CustomSteps = "CustomSteps";
            public static string EventManager = "EventManager";
         }

        /// <summary>
        /// Operation names for IFrameworkMethodInfo.Method. Unlike Hosts these are writable static
        /// fields, not constants, so they are read at run time and assigning one changes every
        /// later call that uses it.
        /// </summary>
        public static class Method
        {
            public static string Deploy = "Deploy";
            public static string GetUserProcessJson = "GetUserProcessJson";
            public static string LinkProcessToCategory = "LinkProcessToCategory";
            public static string LoadKprx = "LoadKprx";
            public static string SaveKprx = "SaveKprx";

            public static string GetSmartObjectDetails = "GetSmartObjectDetails";
            public static string GetSmartObjectMethodDetails = "GetSmartObjectMethodDetails";
            public static string GetServiceInstanceNameBySmartObjectName = "GetServiceInstanceNameBySmartObjectName";
            public static string GetServiceInstanceNameBySmoNameAndServiceType = "GetServiceInstanceNameBySmoNameAndServiceType";
            public static string GetProcessLayoutView = "GetProcessLayoutView";
            public static string GetProcessInstanceView = "GetProcessInstanceView";
            public static string GetProcessInstanceCountByName = "GetProcessInstanceCountByName";
            public static string UpdateStepActivationStatusPerCategory = "UpdateStepActivationStatusPerCategory";
            public static string UnlockProcess = "UnlockProcess";
            public static string UnlockProcessAsAdministrator = "UnlockProcessAsAdministrator";
            public static string GetProcessesPerIds = "GetProcessesPerIds";
            public static string GetProcessHistoryPerIds = "GetProcessHistoryPerIds";
            public static string GetProcessHistoryPerId = "GetProcessHistoryPerId";
            public static string GetProcessHistoryByHistoryId = "GetProcessHistoryByHistoryId";
            public static string GetProcessesPerLimit = "GetProcessesPerLimit";
            public static string GetProcessesPerUser = "GetProcessesPerUser";
            public static string GetProcessesPerNames = "GetProcessesPerNames";
            public static string ProcessExistsByName = "ProcessExistsByName";
            public static string DeleteProcessById = "DeleteProcessById";
            public static string DeleteProcessByName = "DeleteProcessByName";
            public static string DeleteProcessHistoryByVersion = "DeleteProcessHistoryByVersion";
            public static string CheckProcessKprx = "CheckProcessKprx";
            public static string GetCategoryIdByDataId = "GetCategoryIdByDataId";
            public static string CheckKprx = "CheckKprx";
			public static string GetProcessId = "GetProcessId";
            public static string GetProcessNameById = "GetProcessNameById";
            public static string GetUserProcessKprx = "GetUserProcessKprx";
            public static string SaveProcessData = "SaveProcessData";
            public static string GetWizardStepInfo = "GetWizardStepInfo";
            public static string GetEnvironmentWizardsConfig = "GetEnvironmentWizardsConfig";

			public static string FindProcessesByName = "FindProcessesByName";
			public static string GetProcessInfo = "GetProcessInfo";
			public static string LoadAndLockProcess = "LoadAndLockProcess";
			public static string GetWizardStepUrlInfo = "GetWizardStepUrlInfo";
			public static string SaveUserFavorites = "SaveUserFavorites";
            public static string GetUserFavorites = "GetUserFavorites";
            public static string RemoveUserFavorite = "RemoveUserFavorite";

            /// <summary>
            /// The four operations CustomStepManager sends, one per method.
            /// </summary>
            public static string SaveCustomStep = "SaveCustomStep";
            public static string GetCustomStep = "GetCustomStep";
            public static string DeleteCustomStep = "DeleteCustomStep";
            public static string GetCustomSteps = "GetCustomSteps";

            /// <summary>
            /// Names for reading event objects and for creating, deleting or reading subscriptions.
            /// </summary>
            public static string GetEventsObjects = "GetEventsObjects";
            public static string CreateSubscription = "CreateSubscription";
            public static string DeleteSubscription = "DeleteSubscription";
            public static string GetSubscription = "GetSubscription";
        }

        /// <summary>
        /// Compile-time constants, so their values are copied into calling assemblies when those
        /// are compiled; changing one needs those callers rebuilt.
        /// </summary>
        public static class Hosts
        {
            public const string SmartForms = "SmartForms";
            public const string StandAlone = "StandAlone";
            public const string SharePoint = "SharePoint";
        }
    }
}
