/*
 * Deploys a process under a lock: it creates a unique temp folder, checks the process's target
 * framework against the server maximum, splits the process name into folders, and writes the kprx
 * through the caller's delegate. Deploy then runs DeployWorker on the same thread. DeployWorker
 * builds and saves a project around the kprx, reloads it, compiles it, saves a deployment package
 * with environment settings into a Deployment folder, and executes it as the session user. Any
 * failure is stored on a DeployInfo, wrapped as a TargetInvocationException and rethrown by
 * Deploy. The temp folder is deleted and the current directory restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Globalization;
using System.Text;
using System.Threading;
using SourceCode.ComponentModel;
using Property = SourceCode.ComponentModel.Property;
using SC = SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Framework.Deployment;
using SourceCode.PersistableObjects.Dom;
using SourceCode.ProjectSystem;
using SourceCode.EnvironmentSettings.Client;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.Runtime.Services.Workflow
{
	/// <summary>Contains methods for deploying processes.</summary>
	/// <remarks><note>This type is an internal part of the Runtime.Services.Proc.Autoregistration feature.</note></remarks>
	public class IsolatedDeploymentController : MarshalByRefObject
	{
		/// <summary>
		/// Carries the inputs into DeployWorker, which takes an object parameter, and carries its
		/// failure back in Exception, which Deploy rethrows.
		/// </summary>
		private class DeployInfo
		{
			public string[] Parts;
			public string KProjDir;
			public string KProjName;
			public string KPrxDir;
			public string KPrxName;
			public string TargetFramework;
			public IEnumerable<AssemblyReferenceInfo> References;
			public string ProcFolder;
			public Exception Exception;
		}

		/// <summary>
		/// Qualifies the element names read from the saved .msbuild file; without it the Elements
		/// lookups in DeployWorker would match nothing.
		/// </summary>
		private static readonly XNamespace MSBuild = XNamespace.Get("http://schemas.microsoft.com/developer/msbuild/2003");
		/// <summary>
		/// Captured once by the static constructor and restored after each deployment, but only if
		/// the folder still exists.
		/// </summary>
		private static readonly string _originalDirectory;
		/// <summary>
		/// Static, so one deployment at a time runs per AppDomain, whichever instance or thread
		/// calls.
		/// </summary>
		private static readonly object _syncLock;
		/// <summary>
		/// These three are set by IsolatedDeploy's object initializer: the security manager
		/// impersonates the session user, the marshalling service supplies the session cookie and
		/// owner, and the environment hosts the loaded project.
		/// </summary>
		internal ISecurityManager _securityManager;
		internal IServiceMarshalling _serviceMarshalling;
		internal SourceCode.Framework.IEnvironment _environment;

		static IsolatedDeploymentController()
		{
			_syncLock = new object();
			_originalDirectory = Environment.CurrentDirectory;
		}

		/// <summary>
		/// Drops the last part, the process name, and joins the rest: Folder, Sub, Proc gives
		/// Folder\Sub. A null array gives an empty string.
		/// </summary>
		internal static string GetProcFolder(string[] parts)
		{
			return parts == null ? string.Empty : Path.Combine(parts.Take(parts.Length - 1).ToArray());
		}

		/// <summary>
		/// Uses the text before the first backslash: Folder\Sub gives Folder.k2proj, and an empty
		/// folder gives .k2proj.
		/// </summary>
		internal static string GetProjectName(string procFolder)
		{
			return procFolder.Split('\\')[0] + ".k2proj";
		}

		/// <summary>
		/// The separator appended to the base stops C:\T\abc from matching C:\T\abcd\x. A path that
		/// resolves outside the folder, for example through .., throws UnauthorizedAccessException,
		/// and so does the folder itself.
		/// </summary>
		private static string GetPathWithinFolder(string baseFolder, string path)
		{
			string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);

			if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
				throw new UnauthorizedAccessException(string.Format(CultureInfo.InvariantCulture, "The path '{0}' is outside of the folder '{1}'.", path, baseFolder));

			return fullPath;
		}

		#region Static Methods

		/// <summary>Performs an isolated deployment.</summary>
		/// <param name="data">The delegate which will get the contents of the generated kprx file.</param>
		/// <param name="ct">The dynamic control type converted from a process.</param>
		/// <param name="refs">The file references to send to the deployment assembly.</param>
		/// <param name="securityManager">The security manager.</param>
		/// <param name="serviceMarshalling">The service marshalling.</param>
		/// <param name="environment">The environment.</param>
		/// <exception cref="NotSupportedException">The target framework version of the process is not supported by the server, or the name of the process does not contain at least one folder.</exception>
		/// <exception cref="System.Reflection.TargetInvocationException">The project could not be compiled or deployed.</exception>
		public static void IsolatedDeploy(Action<Stream> data, ComplexType ct, IEnumerable<AssemblyReferenceInfo> refs, ISecurityManager securityManager, IServiceMarshalling serviceMarshalling, SourceCode.Framework.IEnvironment environment)
		{
			lock (_syncLock) // lock isolates all thread-based changes with the currentpath
			{
				// Each call gets its own CommonApplicationData\Temp\<guid> folder, which the
				// finally block deletes.
				string tempPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
				tempPath = Path.Combine(Path.Combine(tempPath, "Temp"), Guid.NewGuid().ToString("N"));

				Directory.CreateDirectory(tempPath);

				// get targetframework
				var targetFrameworkProperty = ct.GetMember<Property>("TargetFrameworkVersion");
				// With no TargetFrameworkVersion property, the server maximum is used in
				// v-prefixed form, so the check below always passes.
				var version = targetFrameworkProperty != null && targetFrameworkProperty.Value != null
					? (string)((ValueRef)targetFrameworkProperty.Value).Value
					: Runtime.Services.Workflow.MSBuild.MaximumSupportedFrameworkVersion.FormatedString();

				try
				{
					// target framework check
					var currentVersion = Runtime.Services.Workflow.MSBuild.MaximumSupportedFrameworkVersion;
					// Trim removes the v from both ends, so v4.5 parses as 4.5.
					var processVersion = new Version(version.Trim('v'));

					// Only major and minor are compared: with a server at 4.5, a process at 4.6 is
					// rejected and 4.5.2 is accepted.
					if (currentVersion.Major < processVersion.Major || (currentVersion.Major == processVersion.Major && currentVersion.Minor < processVersion.Minor))
						throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.Deployment_ServerVersionCannotDeploy, processVersion.ToString(2), currentVersion.ToString(2)));

					// Empty entries are dropped, so a leading or doubled backslash adds no part:
					// \Folder\Proc gives two parts.
					var parts = ct.Name.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

					// A folder part and a process name are both required.
					if (parts.Length < 2)
						throw new NotSupportedException(Properties.Resources.ProcessNameWithoutAtLeastOneFolder);

					var procFolder = GetProcFolder(parts);
					// The project file name is a fresh GUID, not derived from the process name.
					var kprojName = Path.Combine(tempPath, Guid.NewGuid().ToString("N") + ".k2proj");
					var popStackOfDirectories = tempPath;

					// Skips the first part, the project folder, and the last part, the process
					// name: Folder\Sub\Proc puts the kprx at temp\Sub\Proc.kprx, and a two-part
					// name puts it directly in temp.
					for (int i = 1; i < parts.Length - 1; i++)
						popStackOfDirectories = Path.Combine(popStackOfDirectories, parts[i]);

					// Rejects process names whose parts would climb out of the temp folder.
					var kprxName = GetPathWithinFolder(tempPath, Path.Combine(popStackOfDirectories, parts[parts.Length - 1] + ".kprx"));

					Directory.CreateDirectory(popStackOfDirectories);

					// The delegate writes the process content into the new file, which closes
					// before Deploy reads it.
					using (FileStream fs = File.OpenWrite(kprxName))
						data(fs);

					// A fresh instance holds the services for this call only; Deploy runs
					// synchronously while the lock is held.
					new IsolatedDeploymentController
					{
						_securityManager = securityManager,
						_serviceMarshalling = serviceMarshalling,
						_environment = environment
					}.Deploy(parts, tempPath, kprojName, popStackOfDirectories, kprxName, version, refs, procFolder);
				}
				finally
				{
					// Impersonate(IntPtr.Zero) switches to the process identity for the delete.
					// Delete errors are swallowed so that they cannot replace an exception already
					// in flight.
					using (WindowsIdentity.Impersonate(IntPtr.Zero))
					{
						try
						{
							Directory.Delete(tempPath, true);
						}
						catch
						{
						}
					}

					if (Directory.Exists(_originalDirectory))
						Environment.CurrentDirectory = _originalDirectory;
				}
			}
		}

		#endregion

		/// <summary>Deploys a package.</summary>
		/// <param name="parts">The parts in the name.</param>
		/// <param name="kprojDir">The path of the project.</param>
		/// <param name="kprojName">The name of the project.</param>
		/// <param name="kprxDir">The path of the kprx file.</param>
		/// <param name="kprxName">The name of the kprx file.</param>
		/// <param name="targetFramework">The target framework value in the process dictionary.</param>
		/// <param name="refs">The code file references to send to the deployment assembly.</param>
		/// <param name="procFolder">The path of the project folder.</param>
		public void Deploy(string[] parts, string kprojDir, string kprojName, string kprxDir, string kprxName, string targetFramework, IEnumerable<AssemblyReferenceInfo> refs, string procFolder)
		{
			// A null target framework falls back to the server maximum.
			var deployInfo = new DeployInfo
			{
				Parts = parts,
				KProjDir = kprojDir,
				KProjName = kprojName,
				KPrxDir = kprxDir,
				KPrxName = kprxName,
				TargetFramework = targetFramework ?? Runtime.Services.Workflow.MSBuild.MaximumSupportedFrameworkVersion.FormatedString(),
				References = refs,
				ProcFolder = procFolder
			};

			DeployWorker(deployInfo);

			if (deployInfo.Exception != null)
			{
				// The original failure stays available as the inner exception of the wrapped one.
				throw deployInfo.Exception;
			}
		}

		private void DeployWorker(object param)
		{
			// Read before any identity switch, so it reflects the calling session.
			var sessionCookie = _serviceMarshalling.GetSessionManagerContext().CurrentSessionCookie;
			var info = (DeployInfo)param;
			// The trimmed version is used only in the compile error message; the project property
			// keeps the v.
			var targetFramework = info.TargetFramework.TrimStart('v');
			DeploymentPackage package;
			string deployDirectory;
			bool impersonated = false;
			IPrincipal currentThreadPrincipal = null;

			try
			{
				currentThreadPrincipal = System.Threading.Thread.CurrentPrincipal;
				// Also used in the deployment label.
				var username = WindowsIdentity.GetCurrent().Name; // this will give us the UAccount user name for the app pool.

				// File and project work runs as the process identity; disposing restores the
				// caller's identity before the session user is impersonated for execution.
				using (var op = WindowsIdentity.Impersonate(IntPtr.Zero))
				{
					try
					{
						// Temporarily to allow loading project file
						Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

						// Project and Deployment folders sit beside the generated project name
						// inside the temp folder.
						string tempProjectPath = Path.Combine(Path.GetDirectoryName(info.KProjName), "Project");
						Directory.CreateDirectory(tempProjectPath);

						// create project
						using (var project = new ProjectSystem.Project(Path.GetFileNameWithoutExtension(info.KProjName), tempProjectPath))
						{
							// Each reference is written at its OriginalPath under the Project
							// folder, with intermediate folders created; paths that escape the
							// folder throw.
							foreach (AssemblyReferenceInfo reference in info.References)
							{
								// Write out any file references the rule may need
								string referenceFilename = GetPathWithinFolder(tempProjectPath, Path.Combine(tempProjectPath, reference.OriginalPath));
								Directory.CreateDirectory(Path.GetDirectoryName(referenceFilename));

								using (FileStream stream = File.OpenWrite(referenceFilename))
								{
									stream.Write(reference.Source, 0, reference.Source.Length);
								}
							}

							project.SetMSBuildProperty("TargetFrameworkVersion", info.TargetFramework);

							using (var projectFile = project.CreateNewFile())
							{
								// insert new file into project
								projectFile.FileName = Path.GetFileName(info.KPrxName);
								SourceCode.Framework.IProjectFoldersContainer foldersContainer = project;

								// Builds the same folder chain as the disk layout in
								// IsolatedDeploy, nesting each new folder in the previous one, and
								// then adds the file to the innermost folder.
								for (int i = 1; i < info.Parts.Length - 1; i++)
								{
									var folderItem = project.CreateNewFolder();
									folderItem.Name = info.Parts[i];
									foldersContainer.Folders.Add(folderItem);
									foldersContainer = folderItem;
								}

								((SourceCode.Framework.IProjectFilesContainer)foldersContainer).Files.Add(projectFile);

								// copy file default location to new project file location
								File.Copy(info.KPrxName, projectFile.FullFileName, true);
								// The first project only writes the files to disk; it is unloaded
								// so that a second instance can load it.
								project.SaveAll();
								project.Unload();
							}
						}

						// open new project for deployment
						using (var b = new ProjectSystem.Project())
						{
							// The project is registered with the environment while it is compiled
							// and packaged, and removed after the package is saved.
							_environment.Projects.Add(b);

							// load project
							b.Load(Path.Combine(tempProjectPath, Path.GetFileName(info.KProjName)));

							// needed to create the deployment package correctly
							b.LongFileName = GetProjectName(info.ProcFolder);

							// update processes with custom rule information
							foreach (SC.Process proc in b.GetAllFiles(true)
														.OfType<ProjectFile>()
														.Select(file =>
														{
															// Files are opened on demand so that their Content
															// can be read; only Process contents are updated.
															if (!file.IsOpen)
																file.Open();
															return file.Content;
														})
														.OfType<SC.Process>())
							{
								proc.UpdateCustomContextCode();
								// Gives the process the folder path, for example Folder\Sub.
								proc.ProcSetFolderName = info.ProcFolder;
								proc.Save();
							}

							// compile project
							HandleDeploymentResults(b.Compile(), string.Format(CultureInfo.InvariantCulture, Properties.Resources.Deployment_CompileErrorWithVersion, targetFramework));
							b.Save();

							// deploy project
							IDeploymentProperties properties = b;
							package = b.CreateDeploymentPackage();

							// A package with no resources is treated as a failure.
							if (package.Resources.Count == 0)
								throw new Exception(Properties.Resources.Deployment_PackageInvalid);

							// Throws when the project offers no environment library service.
							AddEnvironment(b.GetService<IEnvironmentLibraryService>(), package);
							deployDirectory = Path.Combine(Path.GetDirectoryName(info.KProjName), "Deployment");
							Directory.CreateDirectory(deployDirectory);
							package.DeploymentLabelName = string.Format(CultureInfo.InvariantCulture, "{0} - {1} {2} (Package and Deployment)", username, DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString());

							// Set the properties
							if (!string.IsNullOrEmpty(package.WorkflowManagementConnectionString))
								properties.SetProperty("WorkflowManagementConnectionStringProperty", package.WorkflowManagementConnectionString);

							if (!string.IsNullOrEmpty(package.SmartObjectConnectionString))
								properties.SetProperty("SmartObjectConnectionStringProperty", package.SmartObjectConnectionString);

							if (!string.IsNullOrEmpty(package.DeploymentLabelName))
								properties.SetProperty("DeploymentLabelName", package.DeploymentLabelName);

							if (!string.IsNullOrEmpty(package.DeploymentLabelDescription))
								properties.SetProperty("DeploymentLabelDescription", package.DeploymentLabelDescription);

							if (!string.IsNullOrEmpty(package.SelectedEnvironment))
								properties.SetProperty("SelectedEnvironment", package.SelectedEnvironment);

							// Save the package
							package.Save(deployDirectory, Path.GetFileNameWithoutExtension(info.KProjName));
							b.Unload();
							_environment.Projects.Remove(b);
						}

						string buildFile = Path.Combine(deployDirectory, Path.GetFileNameWithoutExtension(info.KProjName) + ".msbuild");
						XDocument buildDoc = XDocument.Load(buildFile);
						// Takes the first matching deployment-task property and sets it to False.
						// When it is absent, the file is saved unchanged.
						XElement runDeploy = buildDoc.Elements(MSBuild + "Project").Elements(MSBuild + "PropertyGroup").Elements(MSBuild + "Sharepoint15_Process_DeploymentTask").FirstOrDefault();

						if (runDeploy != null)
						{
							runDeploy.Value = "False";
						}

						buildDoc.Save(buildFile);
					}
					finally
					{
						// Restores the principal even when project work fails.
						if (currentThreadPrincipal != null)
							Thread.CurrentPrincipal = currentThreadPrincipal;
					}
				}

				// Only package execution runs as the session user. With no cookie it runs as the
				// current identity, and the flag makes sure only a successful impersonation is
				// reverted.
				if (!string.IsNullOrEmpty(sessionCookie))
				{
					impersonated = _securityManager.ImpersonateSessionUser(sessionCookie);
				}

				// deploy package
				HandleDeploymentResults(package.Execute(), Properties.Resources.Deployment_DeployError);
			}
			catch (Exception ex)
			{
				// Every failure, including argument and compile errors, becomes a
				// TargetInvocationException with a trimmed message and the original as its inner
				// exception.
				info.Exception = new System.Reflection.TargetInvocationException(ex.Message.Trim(), ex);
			}
			finally
			{
				if (impersonated)
					_securityManager.RevertSessionUserToSelf(sessionCookie);
			}
		}

		/// <summary>
		/// Builds the message from the given header, then one line per compiler error, or the
		/// unknown-error text when the list is empty, and throws a plain Exception that
		/// DeployWorker wraps.
		/// </summary>
		private void HandleDeploymentResults(SourceCode.Framework.Deployment.DeploymentResults results, string error)
		{
			if (!results.Successful)
			{
				StringBuilder sb = new StringBuilder(error);

				if (results.Errors.Count > 0)
				{
					foreach (System.CodeDom.Compiler.CompilerError errorResults in results.Errors)
					{
						sb.AppendLine();
						sb.Append(errorResults.ToString());
					}
				}
				else
				{
					sb.AppendLine();
					sb.Append(Runtime.Services.Workflow.Properties.Resources.Deployment_UnknownError);
				}

				throw new Exception(sb.ToString());
			}
		}

		/// <summary>
		/// Adds one package environment for each environment in the current template and copies
		/// every field into it. ImpersonateUser is set to the session owner's FQN, or null when
		/// there is no owner. The current environment is selected, and both connection strings
		/// become $Field= plus the name of the matching default field.
		/// </summary>
		private void AddEnvironment(IEnvironmentLibraryService envService, DeploymentPackage package)
		{
			if (envService == null)
				throw new ArgumentNullException("envService");

			foreach (EnvironmentInstance env in envService.EnvironmentSettingsManager.CurrentTemplate.Environments)
			{
				DeploymentEnvironment environment = package.AddEnvironment(env.EnvironmentName);
				environment.Properties["ImpersonateUser"] = _serviceMarshalling.GetSessionManagerContext().CurrentSessionOwner?.FQN;

				foreach (EnvironmentField environmentField in env.EnvironmentFields)
				{
					environment.Properties[environmentField.FieldName] = environmentField.Value;
				}
			}

			package.SelectedEnvironment = envService.EnvironmentSettingsManager.CurrentEnvironment.EnvironmentName;

			var smoField = envService.EnvironmentSettingsManager.CurrentEnvironment.GetDefaultField(typeof(SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField));
			package.SmartObjectConnectionString = "$Field=" + smoField.FieldName;

			var wfsField = envService.EnvironmentSettingsManager.CurrentEnvironment.GetDefaultField(typeof(SourceCode.Workflow.Design.EnvironmentSettings.WorkflowManagementServerField));
			package.WorkflowManagementConnectionString = "$Field=" + wfsField.FieldName;
		}
	}
}
