/*
 * Builds and saves deployment packages for custom events, and forwards event queries and deploy
 * calls to the event bus server. CreateDeploymentPackage first fetches the chosen events with
 * their mappings from the server, then wraps that text as a content resource of a single task
 * inside a single target. It adds a "Default" environment carrying the target server connection
 * string, and lists assemblies from the local install folder as package dependencies. It also
 * registers an MSBuild toolset before saving.
 */
using System;
using System.Collections.Generic;
using Microsoft.Build.BuildEngine;
using SourceCode.Framework.Deployment;
using SourceCode.EventBus.Authoring;
using System.IO;

namespace SourceCode.EventBus.ClientAPI
{
    public class Deployment : SourceCode.Hosting.Client.BaseAPI.BaseAPI
    {
        const string EVENTBUSSERVER = "SourceCode.EventBus.Server.ClientServerImplimentation";
        /// <summary>
        /// Registry key read for InstallDir, the folder that all dependency and task assembly paths
        /// are built from.
        /// </summary>
        const string RegistryRootKey = @"SOFTWARE\SourceCode\BelbeRa\BelbeRa Core";

        public string GetDistinctEventingProcesses(string processFullName)
        {
            return (string)RemoteSessionCall(EVENTBUSSERVER, "GetDistinctEventingProcesses", new object[] { processFullName });
        }

        public string GetCustomEventsByProcessFullName(string processFullName)
        {
            return (string)RemoteSessionCall(EVENTBUSSERVER, "GetCustomEventsByProcessFullName", new object[] { processFullName });
        }

        public string GetCustomEventsWithMappings(List<int> customEventIDs)
        {
            return (string)RemoteSessionCall(EVENTBUSSERVER, "GetCustomEventsWithMappings", new object[] { customEventIDs });
        }

        /// <summary>
        /// Returns true whenever the save succeeds; any failure is raised as an exception, never
        /// returned as false.
        /// </summary>
        public bool CreateDeploymentPackage(string targetEventBusServerConnectionString, List<int> customEventIDs, string packagePath)
        {
            //retrieve the custom events and mappings
            string customEvents = GetCustomEventsWithMappings(customEventIDs);

            DeploymentPackage DeploymentPackage = new DeploymentPackage();
            DeploymentTarget t = new DeploymentTarget(null);

            DeploymentTask It = new DeploymentTask();

            // The environment name must match SelectedEnvironment set below, and its property name
            // must match the one named in the SmartObject connection string.
            DeploymentEnvironment env = DeploymentPackage.AddEnvironment("Default");
            env.Properties["EventBusServerConnectionString"] = targetEventBusServerConnectionString;

            // Refers by field name to the EventBusServerConnectionString property set on the
            // environment above.
            DeploymentPackage.SmartObjectConnectionString = "$Field=EventBusServerConnectionString";
            DeploymentPackage.WorkflowManagementConnectionString = ""; //Not needed
            DeploymentPackage.DeploymentLabelDescription = "";
            DeploymentPackage.DeploymentLabelName = "";
            DeploymentPackage.SelectedEnvironment = "Default";

            DeploymentPackage.TestOnly = false;

            //Add the dependencies
            string InstallDir = SourceCode.EventBus.Utils.Registry.GetRegistrySetting(RegistryRootKey, "InstallDir");

            DeploymentPackage.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(InstallDir, "bin\\SourceCode.EventBus.Deployment.dll")));
            DeploymentPackage.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(InstallDir, "bin\\SourceCode.EventBus.Utils.dll")));
            DeploymentPackage.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(InstallDir, "bin\\SourceCode.DeploymentTasks.dll")));
            DeploymentPackage.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(InstallDir, "bin\\SourceCode.EventBus.Authoring.dll")));
            DeploymentPackage.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(InstallDir, "bin\\SourceCode.EventBus.ClientAPI.dll")));
            DeploymentPackage.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(InstallDir, "bin\\SourceCode.HostClientAPI.dll")));

            t.Text = "CustomEvents DeployTarget";
            It.Text = "CustomEvents DeployTask";
            DeploymentTaskResource r = new DeploymentTaskResource("CustomEventData", SourceCode.Framework.Deployment.ResourceValueTypes.Content, customEvents);
            It.Resources.Add(r);
            // This is the same Deployment assembly listed first among the dependencies, and Type
            // must name a class inside it.
            It.AssemblyFile = Path.Combine(InstallDir, "bin\\SourceCode.EventBus.Deployment.dll");
            It.Type = "SourceCode.EventBus.Deployment.DeployCustomEventTask";
            t.Tasks.Add(It);
            DeploymentPackage.Targets.Add(t);

            // Registers a toolset whose tools path is packagePath and makes it the default on the
            // process-wide MSBuild engine, so the change persists after this method returns.
            Engine.GlobalEngine.Toolsets.Add(new Microsoft.Build.BuildEngine.Toolset("CustomEventsToolSet", packagePath));
            Engine.GlobalEngine.DefaultToolsVersion = "CustomEventsToolSet";

            try
            {
                DeploymentPackage.Save(packagePath, "CustomEventsPackage");
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception that carries only the message; the original
                // exception type and stack trace are not kept.
                throw new Exception(ex.Message);
            }

            bool returnValue = true;

            // Disposal is reached only after a successful save; an exception from Save leaves this
            // point unreached.
            if (r != null) r.Dispose();
            if (It != null) It.Dispose();
            if (DeploymentPackage != null) DeploymentPackage.Dispose();

            return returnValue;
        }

        public bool DeployCustomEvents(string data)
        {
            return (bool)RemoteSessionCall(EVENTBUSSERVER, "DeployCustomEvents", new object[] { data });
        }

        /// <summary>
        /// Private; it returns the server's int reply, and unboxing throws if that reply is null or
        /// not an int.
        /// </summary>
        int DeployCustomEvent(CustomEvent customEvent)
        {
            return (int)RemoteSessionCall(EVENTBUSSERVER, "DeployCustomEvent", new object[] { customEvent });
        }		
    }
}
