namespace SourceCode.DeploymentTasks.Deployment.SharePoint.Events {
    /// <summary>
    ///   The messages of the SharePoint events deployment task.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class EventsResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal EventsResources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.DeploymentTasks.Deployment.SharePoint.Events.EventsResources", typeof(EventsResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The K2 server name is empty: the SharePoint events cannot be added..
        /// </summary>
        internal static string errorK2SeverEmtpy {
            get {
                return ResourceManager.GetString("errorK2SeverEmtpy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The SharePoint events deployment task completed..
        /// </summary>
        internal static string logCompletedDeploymentTask {
            get {
                return ResourceManager.GetString("logCompletedDeploymentTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reading the SharePoint events settings..
        /// </summary>
        internal static string logRetrieveData {
            get {
                return ResourceManager.GetString("logRetrieveData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adding the events to the SharePoint lists and content types..
        /// </summary>
        internal static string logRetrieving {
            get {
                return ResourceManager.GetString("logRetrieving", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starting the SharePoint events deployment task..
        /// </summary>
        internal static string logStartDeploymentTask {
            get {
                return ResourceManager.GetString("logStartDeploymentTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The SharePoint events deployment task failed: {0}.
        /// </summary>
        internal static string logTaskError {
            get {
                return ResourceManager.GetString("logTaskError", resourceCulture);
            }
        }
    }
}
