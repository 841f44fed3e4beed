/*
 * Exposes a service object with two methods. Install writes an uploaded package to disk, runs the
 * Deploy-Package PowerShell cmdlet on it and reports the outcome to the app catalog. CanIInstall
 * checks whether the service user holds the three rights a deployment needs. DescribeSchema
 * registers the properties and methods, and Execute later dispatches each incoming service object
 * by the name of its first method. Install first records an acquisition with the catalog to get an
 * audit id, then saves, deploys and completes the acquisition, and always deletes the temporary
 * package in a finally block. Both methods answer through a one-row ResultTable on
 * broker.ServicePackage.
 */
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.Apps.Catalog.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Workflow.Management;

namespace SourceCode.SmartObjects.Services.Apps.Catalog
{
    /// <summary>
    /// Deployment class is responsible for all functions to deploy a package, package validation and custom errors on .
    /// </summary>
    internal static class Deployment
    {
        /// <summary>
        /// Name for the Deployment Service Object
        /// </summary>
        public const string Name = "AppCatalog.Deployment";

        public const string DisplayName = "Deployment";

        /// <summary>
        /// Describes the schema.
        /// </summary>
        /// <param name="serviceInstance">The service object.</param>
        /// <param name="serviceFolders">The service folders.</param>
        public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
        {
            // The builder is typed on DeploymentMethods because Execute later maps
            // so.Methods[0].Name back to that enum with Enum.TryParse. The method names registered
            // here must therefore match the enum member names exactly.
            var soBuilder = new ServiceObjectBuilder<Deployment.DeploymentMethods>(Name, DisplayName, Resources.SODeploymentDescription);

            // Install requires Id and InstallContent, takes AdditionalInfo as optional input and
            // returns only DeploymentResult. CanIInstall takes no inputs and returns
            // DeploymentResult together with InstallPermissionMessage. Both methods are registered
            // as MethodType.Create.
            soBuilder.WithServiceType(Name)
                .WithProperty("Id", SoType.Guid, typeof(Guid), null, null)
                .WithProperty("InstallContent", SoType.File, typeof(string), null, null)
                .WithProperty("DeploymentResult", SoType.YesNo, typeof(bool), null, null)
                .WithProperty("AdditionalInfo", SoType.Text, typeof(string), null, null)
                .WithProperty("InstallPermissionMessage", SoType.Text, typeof(string), null, null)
                .WithMethodBuilder(Deployment.DeploymentMethods.Install, MethodType.Create, null, null)
                .WithInput(true, "Id")
                .WithInput(true, "InstallContent")
                .WithInput(false, "AdditionalInfo")
                .WithReturn("DeploymentResult")
                .EndMethod()
                .WithMethodBuilder(Deployment.DeploymentMethods.CanIInstall, MethodType.Create, null, null)
                .WithReturn("DeploymentResult", "InstallPermissionMessage")
                .EndMethod();

            soBuilder.Service.Version = "";
            serviceInstance.ServiceObjects.Create(soBuilder.Service);
        }

        /// <summary>
        /// Entry point of the service
        /// </summary>
        public static void Execute(AppCatalogInstallerService broker, string method)
        {
            // Base URI and Thumbprint are read before the try block, so a failure here is not
            // logged by the handlers below.
            Uri baseUri = new Uri(broker.Service.ServiceConfiguration["Base URI"].ToString());
            string thumbPrint = broker.Service.ServiceConfiguration["Thumbprint"].ToString();

            try
            {
                // Each service object is dispatched only by its first method. A name that does not
                // parse throws NotImplementedException, which the general catch logs and rethrows.
                foreach (ServiceObject so in broker.Service.ServiceObjects)
                {
                    DeploymentMethods m;
                    if (!Enum.TryParse(so.Methods[0].Name, out m))
                    {
                        throw new NotImplementedException($"Method {so.Methods[0].Name} not supported");
                    }

                    switch (m)
                    {
                        case DeploymentMethods.Install:
                            Deploy(broker, baseUri, thumbPrint);
                            break;
                        case DeploymentMethods.CanIInstall:
                            CanIInstall(broker);
                            break;
                    }
                }

                // This is reached only if every dispatched call returned without throwing. A
                // deployment whose cmdlet merely reported errors still gets here, because Deploy
                // signals that case with DeploymentResult false rather than an exception.
                broker.ServicePackage.IsSuccessful = true;
            }
            catch (AggregateException exceptions)
            {
                // Every inner exception is logged under the calling method's name before the base
                // exception alone is rethrown.
                foreach (Exception ex in exceptions.InnerExceptions)
                {
                    broker.Logger.LogErrorMessage(string.Format("SourceCode.SmartObjects.Services.Apps.Catalog.Deployment.{0}", method), ex.ToString());
                }
                throw exceptions.GetBaseException();
            }
            catch (Exception ex)
            {
                // The bare throw rethrows the exception with its original stack after logging it.
                broker.Logger.LogErrorMessage(string.Format("SourceCode.SmartObjects.Services.Apps.Catalog.Deployment.{0}", method), ex.ToString());
                throw;
            }
        }

        #region Helper Functions

        /// <summary>
        /// Any exception raised inside, including the ArgumentException from RecordAcquisition, is
        /// logged by message and replaced with a generic exception carrying Resources.DeployError.
        /// The finally block still removes the saved package and its logs.
        /// </summary>
        private static void Deploy(AppCatalogInstallerService broker, Uri baseUri, string thumbPrint)
        {
            string fileLocation = null;
            try
            {
                // The acquisition is recorded before anything is written to disk, so the audit id
                // exists for CompleteAcquisition on both the success path and the failure path.
                Guid auditId = RecordAcquisition(broker, baseUri, thumbPrint);
                fileLocation = SaveKspx(broker);
                // Old files are pruned from the same folder that SaveKspx just wrote to. The new
                // package survives because its write time is today.
                ClearOldPackages(Path.GetDirectoryName(fileLocation));
                if (fileLocation == null)
                {
                    //Kspx was not saved successfully
                    throw new Exception(Resources.DeployError);
                }

                var rconfig = RunspaceConfiguration.Create();
                PSSnapInException pssException;
                // The deployment cmdlets come from this snap-in, and a load failure is turned into
                // an exception before any runspace is created.
                rconfig.AddPSSnapIn("SourceCode.Deployment.PowerShell", out pssException);
                if (pssException != null)
                {
                    throw new Exception($"Could not load P&D Snapin: {pssException}");
                }

                using (var runspace = RunspaceFactory.CreateRunspace(rconfig))
                {
                    using (var powerShell = PowerShell.Create())
                    {
                        powerShell.Runspace = runspace;

                        var file = fileLocation;
                        var connection = ConfigurationManager.ConnectionStrings["HostServer"];

                        var ps = new PSCommand();
                        ps.AddCommand("Deploy-Package");
                        ps.AddParameter("FileName", file);
                        ps.AddParameter("ConnectionString", connection);
                        // NoAnalyze is passed as a switch with no value.
                        ps.AddParameter("NoAnalyze");
                        powerShell.Commands = ps;

                        PSInvocationStateInfo result = null;
                        PSDataCollection<ErrorRecord> errorMsgs = null;
                        PSDataCollection<WarningRecord> warningMsgs = null;

                        runspace.Open();
                        // The handlers are attached before Invoke, which runs synchronously, so
                        // they capture the stream collections while the cmdlet runs. errorMsgs
                        // stays null if the cmdlet writes no errors.
                        powerShell.Streams.Error.DataAdded += (s, er) => { errorMsgs = (PSDataCollection<ErrorRecord>)s; };
                        powerShell.InvocationStateChanged += (s, ev) => { result = ev.InvocationStateInfo; };
                        powerShell.Streams.Warning.DataAdded += (s, w) => { warningMsgs = (PSDataCollection<WarningRecord>)s; };
                        powerShell.Invoke();

                        powerShell.Runspace.Close();
                        powerShell.Runspace.Dispose();
                        powerShell.Stop();
                        powerShell.Dispose();
                        //check for Error Messages
                        bool NoError = errorMsgs == null || errorMsgs.Count == 0;

                        using (DataTable dt = new DataTable())
                        {
                            dt.Locale = CultureInfo.InvariantCulture;
                            // The result row holds the boolean produced from the error stream, and
                            // its column name matches the DeploymentResult return property
                            // declared in DescribeSchema.
                            dt.Columns.Add("DeploymentResult");

                            DataRow dr = dt.NewRow();
                            dr["DeploymentResult"] = NoError;

                            dt.Rows.Add(dr);

                            broker.ServicePackage.ResultTable = dt;
                        }

                        if (!NoError)
                        {
                            StringBuilder errMsgs = new StringBuilder();
                            // Only error records that carry an Exception are added to the text,
                            // each as its message followed by its stack trace. Records without an
                            // exception are left out of both the log entry and the catalog record.
                            foreach (var errMsg in errorMsgs)
                            {
                                if (errMsg.Exception != null)
                                    errMsgs.AppendLine(errMsg.Exception.Message + " - " + errMsg.Exception.StackTrace);
                            }

                            broker.Logger.LogErrorMessage("SourceCode.SmartObjects.Services.Apps.Catalog.Deployment.Deploy", errMsgs.ToString());

                            CompleteAcquisition(broker, baseUri, thumbPrint, auditId, "Failed", errMsgs.ToString());
                        }
                        else
                        {
                            CompleteAcquisition(broker, baseUri, thumbPrint, auditId, "Succeeded", null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                broker.Logger.LogErrorMessage("SourceCode.SmartObjects.Services.Apps.Catalog.Deployment.Deploy", ex.Message);
                throw new Exception(Resources.DeployError);
            }
            finally
            {
                DeleteKspx(fileLocation, broker);
            }
        }

        /// <summary>
        /// The three permission checks each open their own server connection and all run before the
        /// result is decided. DeploymentResult is true only when all three pass.
        /// </summary>
        private static void CanIInstall(AppCatalogInstallerService broker)
        {
            bool wfExport = CheckWFExportPermissions(broker),
                 smoPub = CheckSmOPublishPermissions(broker),
                 pndRole = CheckPnDRoleMembership(broker);
            bool DeploymentResult;
            string PermissionMessage = string.Empty;

            if (wfExport && smoPub && pndRole)
                DeploymentResult = true;
            else
                DeploymentResult = false;

            // The missing rights are joined in a fixed order. With all three missing, the text
            // builds as "Forms/Views", then "Forms/Views and Workflows", then the " and " is
            // replaced by a comma before the last item is appended, giving "Forms/Views, Workflows
            // and SmartObjects".
            if (!pndRole)
                PermissionMessage = "Forms/Views";
            if (!wfExport)
            {
                if (PermissionMessage.Length == 0) PermissionMessage = "Workflows";
                else PermissionMessage += " and Workflows";
            }
            if (!smoPub)
            {
                if (PermissionMessage.Length == 0) PermissionMessage = "SmartObjects";
                else PermissionMessage = PermissionMessage.Replace(" and ", ", ") + " and SmartObjects";
            }
            // When all checks pass, the message stays empty. Otherwise the list is substituted for
            // the {PermissionSet} token in the resource text.
            if (PermissionMessage.Length > 0)
            {
                PermissionMessage = Resources.sec_MainErrorMessage.Replace("{PermissionSet}", PermissionMessage);
            }

            using (DataTable dt = new DataTable())
            {
                dt.Locale = CultureInfo.InvariantCulture;
                dt.Columns.Add("DeploymentResult");
                dt.Columns.Add("InstallPermissionMessage");

                DataRow dr = dt.NewRow();
                dr["DeploymentResult"] = DeploymentResult;
                dr["InstallPermissionMessage"] = PermissionMessage;

                dt.Rows.Add(dr);

                broker.ServicePackage.ResultTable = dt;
            }
        }

        /// <summary>
        /// The returned Guid is the audit id that CompleteAcquisition needs later. Id is mandatory,
        /// and a missing value throws ArgumentException.
        /// </summary>
        private static Guid RecordAcquisition(AppCatalogInstallerService broker, Uri baseUri, string thumbPrint)
        {
            Guid id;
            if (!broker.Service.ServiceObjects[0].TryGetPropertyValue("Id", out id))
            {
                throw new ArgumentException(string.Format(Resources.ErrorPropertyNotFound, "Id"));
            }
            string additionalInfo;
            // AdditionalInfo is optional input, so the success flag of the lookup is not checked.
            broker.Service.ServiceObjects[0].TryGetPropertyValue("AdditionalInfo", out additionalInfo);

            using (var client = new SourceCode.Apps.Catalog.Client(baseUri, thumbPrint))
            {
                var identifier = Helpers.GetIdentifier(broker);
                var tenantId = Helpers.GetTenantId(broker);

                return client.RecordAcquisition(id, identifier, tenantId, additionalInfo);
            }
        }

        /// <summary>
        /// This closes the audit entry opened by RecordAcquisition. It sends the outcome text
        /// ("Succeeded" or "Failed") and any error details along with the same AdditionalInfo
        /// value.
        /// </summary>
        private static void CompleteAcquisition(AppCatalogInstallerService broker, Uri baseUri, string thumbPrint, Guid auditId, string actionResult, string errorMessage)
        {
            string additionalInfo;
            broker.Service.ServiceObjects[0].TryGetPropertyValue("AdditionalInfo", out additionalInfo);

            using (var client = new SourceCode.Apps.Catalog.Client(baseUri, thumbPrint))
            {
                var identifier = Helpers.GetIdentifier(broker);
                var tenantId = Helpers.GetTenantId(broker);

                client.RecordAcquisitionData(auditId, additionalInfo, actionResult, errorMessage);
            }
        }

        /// <summary>
        /// InstallContent holds XML whose root has a file element with a content child containing
        /// base64 text. That text is decoded and written to a new GUID-named .kspx file in the
        /// package folder under the install directory, and the full path is returned.
        /// </summary>
        private static string SaveKspx(AppCatalogInstallerService broker)
        {
            string InstallDir = Helpers.GetInstallDirectory();
            string KspxFilename = Guid.NewGuid().ToString() + ".kspx";
            // If GetInstallDirectory finds no configured value, it returns an empty string, and
            // this path then resolves relative to the process's working directory.
            string KspxLocation = Path.Combine(InstallDir, Resources.KSPXDirName);

            string encodedContent = (string)XDocument.Parse((string)broker.Service.ServiceObjects[0].Properties["InstallContent"].Value).
                                                      Element("file").Element("content");

            if (!Directory.Exists(KspxLocation))
            {
                Directory.CreateDirectory(KspxLocation);
            }

            // The path is joined with a backslash separator, and the GUID name keeps concurrent
            // uploads from overwriting one another.
            KspxLocation = $@"{KspxLocation}\{KspxFilename}";
            System.IO.File.WriteAllBytes(KspxLocation, Convert.FromBase64String(encodedContent));

            return KspxLocation;
        }

        private static string GetDefaultForm(string fileLocation)
        {
            return "";
        }

        /// <summary>
        /// This removes the log files named after the package, such as "&lt;guid&gt;_*.log" beside
        /// "&lt;guid&gt;.kspx", and then the package itself. Any failure is logged and swallowed,
        /// so cleanup in Deploy's finally block never replaces the deployment's own outcome.
        /// </summary>
        private static void DeleteKspx(string filePath, AppCatalogInstallerService broker)
        {
            try
            {
                foreach (string file in Directory.GetFiles(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + "_*.log"))
                {
                    System.IO.File.Delete(file);
                }

                if (filePath != null && System.IO.File.Exists(filePath))
                    System.IO.File.Delete(filePath);
            }
            catch
            {
                broker.Logger.LogErrorMessage("SourceCode.SmartObjects.Services.Apps.Catalog.Deployment.Deploy", "Unable to delete temporary KSPX file");
            }
        }

        /// <summary>
        /// Every file whose last-write date falls before yesterday is deleted, whatever its
        /// extension. For example, if today is day 10, the cutoff is day 9, so files written on day
        /// 8 or earlier go and those from days 9 and 10 stay. The list is materialised before any
        /// deletion begins.
        /// </summary>
        private static void ClearOldPackages(string KspxLocation)
        {
            DirectoryInfo dir = new DirectoryInfo(KspxLocation);
            foreach (string fileName in dir.GetFiles().Where(x => x.LastWriteTime.Date < DateTime.Today.AddDays(-1)).Select(x => x.FullName).ToList())
                System.IO.File.Delete(fileName);
        }

        private static bool CheckWFExportPermissions(AppCatalogInstallerService broker)
        {
            WorkflowManagementServer server = new WorkflowManagementServer();
            bool bExport;

            using (server.CreateConnection())
            {
                server.Connection.Open(ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString);

                // The answer is the Export flag of the server permissions held by the service's
                // authenticated user.
                bExport = server.GetServerPermissions(broker.Service.ServiceConfiguration.ServiceAuthentication.UserName).Export;

                server.Connection.Close();
            }
            return bExport;
        }

        private static bool CheckSmOPublishPermissions(AppCatalogInstallerService broker)
        {
            var client = new SourceCode.Hosting.Client.SecurityManagementAPI();
            bool canPublish;

            using (client.CreateConnection())
            {
                client.Connection.Open(ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString);

                // The service user is authorised against the publish action, application, domain
                // and action type taken from resources, with empty strings for the other two
                // arguments.
                canPublish =
                    client.Authorize(
                        broker.Service.ServiceConfiguration.ServiceAuthentication.UserName,
                        "",
                        Resources.sec_SmOPublishAction,
                        Resources.sec_SmOPublishAppName,
                        Resources.sec_SmOPublishDomain,
                        Resources.sec_SmOPublishActionType,
                        "");

                client.Connection.Close();
            }
            return canPublish;
        }

        private static bool CheckPnDRoleMembership(AppCatalogInstallerService broker)
        {
            bool roleFound = false;
            var identityService =
                broker.ServiceMarshall.GetHostedService(
                                    typeof(SourceCode.Hosting.Server.Interfaces.IIdentityService)) as SourceCode.Hosting.Server.Interfaces.IIdentityService;
            // This looks up the "Package and Deployment" group and expands it recursively to its
            // users, so membership through nested groups also counts.
            var pndIdentity = identityService.GetIdentityFromName(new SourceCode.Hosting.Server.Interfaces.FQName("Package and Deployment"),
                                                                  SourceCode.Hosting.Server.Interfaces.IdentityType.Group, null);
            var pndMembers = identityService.GetIdentityMembers(pndIdentity, SourceCode.Hosting.Server.Interfaces.IdentitySearchOptions.AllRecursiveUsers);

            if (pndMembers != null)
            {
                // Members are matched by fully qualified name against the service user name,
                // ignoring case. A null member list leaves the result false.
                roleFound = pndMembers.Any(x => string.Equals(x.FullyQualifiedName.FQN, broker.Service.ServiceConfiguration.ServiceAuthentication.UserName, StringComparison.OrdinalIgnoreCase));
            }
            return roleFound;
        }
        #endregion Helper Functions

        /// <summary>
        /// Enum.TryParse in Execute matches method names against these member names
        /// case-sensitively.
        /// </summary>
        private enum DeploymentMethods
        {
            Install = 1,
            CanIInstall = 2
        }
    }
}
