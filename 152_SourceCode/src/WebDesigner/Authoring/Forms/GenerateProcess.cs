/*
 * Builds a workflow process from two XML documents, compiles and deploys it, and for client-side
 * activities rewires form events so the workflow submit also runs the form's update call. Generate
 * drives the run: it parses the process and input XML, validates them, creates a project in a
 * random temp folder, fills the process through a chain of builder calls, saves the process XML,
 * compiles, copies environment field values into a single "Default" deployment environment,
 * deploys, and records the deployed state. The build runs under a shared lock, and the
 * project-system steps run inside WindowsIdentity.Impersonate(IntPtr.Zero) with
 * Thread.CurrentPrincipal switched to the resulting identity and restored afterward. SetHostServer
 * supplies the connection that formsManager uses in UpdateForm, and Generate's cleanup closes and
 * clears it again through ClearHostServer.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Activities.Authoring;
using SourceCode.Workflow.Fields.Authoring;
using SourceCode.Workflow.Events.Authoring;
using SourceCode.Workflow.Process.Authoring;
using SourceCode.Workflow.Events.Design;
using SourceCode.Workflow.RulePolicyModel.Authoring;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Deployment;
using SourceCode.Framework.Rules;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Framework.Collections;
using SourceCode.WebDesigner.DynamicEvents;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using FormsFramework = SourceCode.WebDesigner.Framework.Forms;
using SourceCode.WebDesigner.Framework.Forms;
using SourceCode.WebDesigner.UtilsForms;
using SourceCode.Workflow.Management;
using Categories = SourceCode.SmartObjects.Authoring;
using Forms = SourceCode.Forms.Management;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using GenerateProcessForSP15 = SourceCode.WebDesigner.Authoring.Forms.SharePoint15.GenerateProcess;

namespace SourceCode.WebDesigner.Authoring.Forms
{
	[Serializable]
	public partial class GenerateProcess
	{
		/// <summary>
		/// Parsed at the start of each Generate call and set back to null in its finally block, so
		/// they hold data only while a build is running.
		/// </summary>
		private XmlDocument xmlProcess;
		private XmlDocument xmlInputData;
		private bool _isDefaultProcess;
		private ProcessPropertyWizardDefinition procDefSF;
		private FormsFramework.Implementation _formsFramework;
		private K2Field SmartObjectServer;
		private K2Field FormsField;
		private Workflow.Design.ArtifactLibraryFieldPart FormsServerArtifact;
		private K2Field MailServer;
		/// <summary>
		/// Created for each Generate call under the reverted identity, and disposed and cleared in
		/// Generate's finally block.
		/// </summary>
		private DynamicEvents _dynamicEvents;
		private Dictionary<Guid, Guid> ruleIds;

        /// <summary>
        /// Set by SetHostServer, then closed, disposed and set to null by ClearHostServer at the
        /// end of Generate.
        /// </summary>
        private BaseAPIConnection HostServerConnection { get; set; }

	    /// <summary>
	    /// Hands the same connection object to this class and to formsManager, which UpdateForm
	    /// uses to read, check out and deploy forms.
	    /// </summary>
	    public void SetHostServer(BaseAPIConnection hostServerConnection)
	    {
	        HostServerConnection = hostServerConnection;
	        formsManager.Connection = hostServerConnection;

        }

	    /// <summary>
	    /// Each branch checks for null before closing, so calling this again, or before
	    /// SetHostServer was ever called, does nothing for a connection that is already cleared.
	    /// </summary>
	    public void ClearHostServer()
	    {
            if (HostServerConnection != null)
            {
                HostServerConnection.Close();
                HostServerConnection.Dispose();
                HostServerConnection = null;
            }
	        if (formsManager.Connection != null)
	        {
	            formsManager.Connection.Close();
                formsManager.Connection.Dispose();
                formsManager.Connection = null;
	        }
	    }

		/// <summary>
		/// When a framework is set, Generate saves the process XML through it; when it is null,
		/// Generate saves through the SQL connection string instead.
		/// </summary>
		public void SetFramework(FormsFramework.Implementation FormsFramework)
		{
			_formsFramework = FormsFramework;
		}

		/// <summary>
		/// Generates proceses.
		/// </summary>
		/// <param name="UserName">User name.</param>
		/// <param name="ProcessID">Process ID.</param>
		/// <param name="ProcessXML">Process XML.</param>
		/// <param name="HostServerConnectionString">Host server connection string restored on the forms framework after saving.</param>
		/// <returns>A value of <see cref="System.String"/> that contains a message indicating the success or failure of the process generation.</returns>
        public string Generate(string LocalHostConnection, string UserName, int ProcessID, string InputData, string ProcessXML, string SqlConnectionString, string HostServerConnectionString)
		{
			// Holds the result: on a successful deploy it is the saved process id text, otherwise
			// a validation message, joined error texts, or a resource message.
			string strReturn = "";
			string strUserName = "";
			string strComment = "";
			string strProject = "";
			string strProcessName = "";
		    string contextType = "";

            IProject prj = null;
            Process proc = null;
            IPrincipal originalPrincipal = null;
		    string path = null;

			try
			{
				strUserName = "";
				strComment = "";
                strProject = "";

				xmlProcess = new XmlDocument();
				xmlProcess.LoadXml(ProcessXML);

			    xmlInputData = new XmlDocument();
			    xmlInputData.LoadXml(InputData);

			    string projectPrefix = GetXmlValue(xmlInputData, "InputData/Property[Name='ProjectPrefix']/Value");

				strProcessName = GetXmlValue(xmlProcess,"Process/WebWorkflowView/Name");
				strProject = GetXmlValue(xmlProcess,"Process/WebWorkflowView/Project");
				contextType = GetXmlValue(xmlInputData, "InputData/Property[Name='ContextType']/Value");

                // Kept on the instance because the deployment label choice further down reads
                // _ContextType rather than the local contextType.
                _ContextType = GetXmlValue(xmlInputData, "InputData/Property[Name='ContextType']/Value");
                _CurrentEnvironment = GetXmlValue(xmlInputData, "InputData/Property[Name='CurrentEnvironment']/Value");

                // Both targets point at the local host connection, which then serves environment
                // settings, the deployment connection strings, DynamicEvents and category linking.
                exportServer = LocalHostConnection;
                smartObjectServer = LocalHostConnection;

                // The lock is reached through the type name, so it is static and serializes every
                // build in the process, whichever instance runs it.
                lock (SourceCode.WebDesigner.Authoring.Forms.GenerateProcess.BuildLock)
                {
                    var preBuildMessage = "";
                    // Impersonate(IntPtr.Zero) reverts the thread to the process identity until
                    // the returned context is disposed at the end of the using block.
                    using (WindowsIdentity.Impersonate(IntPtr.Zero))
                    {
                        _dynamicEvents = new DynamicEvents(smartObjectServer, this.xmlInputData);

                        if (UserName.IndexOf("\\") != -1)
                        {
                            strUserName = UserName.Split('\\')[1];
                        }
                        else
                        {
                            strUserName = UserName;
                        }

                        //process the data

                        path = Path.GetTempPath();
                        // The dot is removed from the random name so the result serves as a plain
                        // folder name under the temp path; this folder is deleted recursively in
                        // the finally block.
                        var randomFilename = Path.GetRandomFileName();
                        randomFilename = randomFilename.Replace(".", "");
                        path = Path.Combine(path, randomFilename);

                        // With no project name in the process XML, the title-cased short user name
                        // becomes the project name.
                        if (strProject == "")
                        {
                            strProject = ToTitleCase(strUserName);
                        }

                        // A non-empty message from validation skips the whole build and becomes
                        // the return value.
                        preBuildMessage = ProcessValidate(xmlInputData, xmlProcess, strProcessName, strProject);
                    }

                    // Note that WindowsIdentity.Impersonate(IntPtr.Zero) only impersonate short-lived, can't
                    // be used in the project file and should be wraped with using statment
                    originalPrincipal = Thread.CurrentPrincipal;

                    // Holds the DefaultProcess that every builder step below receives by reference
                    // and mutates.
                    var am = (DefaultProcess) null;
                    if (preBuildMessage == "")
                    {
                        using (WindowsIdentity.Impersonate(IntPtr.Zero))
                        {
                            try
                            {
                                // We need to change the principal to impersonated principal so that Fx project code can work
                                Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                                // The project is rooted in the random temp folder; the trailing
                                // backslash marks the path as a directory.
                                prj = new SourceCode.ProjectSystem.Project(strProject, path + "\\");
                                prj.Name = strProject;
                                prj.SaveAll();

                                proc = new DefaultProcess();
                                am = (DefaultProcess)proc;
                                proc.Name = strProcessName;

                                // The new process is added to the project as a file whose content
                                // is the process object, and that file is saved to disk.
                                var procFile = prj.CreateNewFile();
                                procFile.FileName = proc.FileName;
                                procFile.Content = proc;
                                prj.Files.Add(procFile);

                                procFile.Save();

                            }
                            finally
                            {
                                // Restores the caller's principal even when project or file
                                // creation throws, before the exception leaves the impersonated
                                // block.
                                if (originalPrincipal != null)
                                {
                                    Thread.CurrentPrincipal = originalPrincipal;
                                }
                            }
                        }

                        // These builder steps run outside the impersonated block, each changing am
                        // in place; proc is set to am afterward so the finally block unloads and
                        // disposes the built instance.
                        ProcessSetup(ref am, xmlInputData, xmlProcess, strProcessName, strProject, UserName);

                        CreateActivityXMLFields(xmlProcess, ref am);
                        CreateDataFields(xmlProcess, ref am);
                        CreateActivies(xmlInputData, xmlProcess, ref am, UserName);
                        CreateLines(xmlProcess, ref am);
                        CreateWorkingHours(xmlProcess, ref am);
                        ProcessCloseUp(ref am);
                        proc = am;
                        AddReferences(ref prj);

                        using (WindowsIdentity.Impersonate(IntPtr.Zero))
                        {
                            //We need to change the principal to impersonated principal so that Fx project code can work
                            Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                            // Saves the fully built process to disk before the XML is saved and
                            // the project is compiled.
                            prj.SaveAll();

                            // Remove overriding sync events before deploying the process
                            ProcessXML = GenerateProcessForSP15.UpdateOverrideSync(ProcessXML);

                            DeploymentResults results = null;

                            // Either save path yields strComment, the process id text that is
                            // later written into the deployment as ProcessId and parsed with
                            // int.Parse once deployment succeeds.
                            if (_formsFramework == null)
                            {
                                strComment = SaveProcessXml(UserName, ProcessID, strProject, strProcessName, GetXmlValue(xmlInputData, "InputData/Property[Name='PageId']/Value"), Resources.StateSaved, ProcessXML, contextType, SqlConnectionString);
                            }
                            else
                            {
                                string processFullPath = strProject.ToString(CultureInfo.InvariantCulture) + "\\" + strProcessName.ToString(CultureInfo.InvariantCulture);
                                // The framework's connection string points at the local host only
                                // for this save, then is set to the supplied host server
                                // connection string.
                                _formsFramework.HostServerConnectionString = LocalHostConnection;
                                strComment = _formsFramework.SaveProcessXml(UserName, ProcessID, processFullPath, InputData, ProcessXML, Resources.StateSaved);
                                _formsFramework.HostServerConnectionString = HostServerConnectionString;
                            }

                            // A null result or a failed compile leads to the error branch below;
                            // only a successful compile is packaged and deployed.
                            results = prj.Compile();

                            if (results != null && results.Successful)
                            {
                                DeploymentPackage dp = new DeploymentPackage(prj);
                                // The environment is named "Default" so it matches
                                // SelectedEnvironment set below, which the property assignments
                                // then look up.
                                DeploymentEnvironment dev = dp.AddEnvironment("Default");

                                using (var environmentSettingsManager = new EnvironmentSettings.Client.EnvironmentSettingsManager(true, false))
                                {
                                    environmentSettingsManager.ConnectToServer(exportServer);
                                    using (environmentSettingsManager.Connection)
                                    {
                                        environmentSettingsManager.InitializeSettingsManager(true);
                                        environmentSettingsManager.Refresh();
                                        // A missing default template or an unknown current
                                        // environment throws, ending the build; otherwise each
                                        // environment field is copied into the deployment
                                        // environment, overwriting any property with the same
                                        // name.
                                        if (environmentSettingsManager.EnvironmentTemplates.DefaultTemplate == null)
                                        {
                                            throw new Exception(Resources.NoTemplateSelected);
                                        }
                                        else if (environmentSettingsManager.EnvironmentTemplates.DefaultTemplate.Environments.Contains(_CurrentEnvironment))
                                        {
                                            foreach (EnvironmentSettings.Client.EnvironmentField temp in environmentSettingsManager.EnvironmentTemplates.DefaultTemplate.Environments[_CurrentEnvironment].EnvironmentFields)
                                            {
                                                dev.Properties[temp.FieldName] = temp.Value;
                                            }
                                        }
                                        else
                                        {
                                            throw new Exception(
                                                string.Format(
                                                    Resources.EnvironmentNotExists,
                                                    _CurrentEnvironment,
                                                    environmentSettingsManager.EnvironmentTemplates.DefaultTemplate.TemplateName));
                                        }
                                    }
                                }

                                dp.SelectedEnvironment = "Default";
                                dp.WorkflowManagementConnectionString = exportServer;
                                dp.SmartObjectConnectionString = smartObjectServer;
                                // Only the "FormsSP" context type picks the first label; any other
                                // value, including empty, picks the second.
                                dp.DeploymentLabelName = (_ContextType == "FormsSP") ? "SharePoint" : "BeltaTia";
                                dp.DeploymentLabelDescription = "";
                                // ImpersonateUser receives the full user name as passed in,
                                // including any domain part, not the shortened strUserName.
                                dp.Environments[dp.SelectedEnvironment].Properties["ImpersonateUser"] = UserName;
                                dp.Environments[dp.SelectedEnvironment].Properties["ProcessId"] = strComment;
                                prj.SetProperty("PublishWorkflowService", "false");

                                prj.CreateDeploymentPackage(dp);
                                // results is reused here, so the error loop below reads deployment
                                // errors rather than compile errors.
                                results = prj.Deploy(dp);
                                if (results.Successful)
                                {
                                    // int.Parse throws if the saved id is not numeric; the outer
                                    // catch then turns that into a rethrown message.
                                    SaveProcessStatus(int.Parse(strComment), Resources.StateDeployed, SqlConnectionString);

                                    LinkProcessToCategory(strComment, strProcessName, this.xmlInputData, this.xmlProcess, smartObjectServer);

                                    strReturn = strComment;
                                    // Forms are rewired only for the "FormsSP" context and only
                                    // after a successful deploy.
                                    if (contextType == "FormsSP")
                                    {
                                        UpdateForm(xmlProcess);
                                    }
                                }
                                else
                                {
                                    // Error number "24406" replaces everything gathered so far
                                    // with Resources.ExportRights and stops the loop; other texts
                                    // are joined with three spaces, e.g. errors "A" and "B" give
                                    // "A   B   ".
                                    for (int e = 0; e < results.Errors.Count; e++)
                                    {
                                        if (results.Errors[e].ErrorNumber == "24406")
                                        {
                                            strReturn = Resources.ExportRights;
                                            break;
                                        }
                                        else
                                            strReturn = strReturn + results.Errors[e].ErrorText + "   ";
                                    }
                                    if (strReturn == "")
                                        strReturn = Resources.FailedWithNoErrors;
                                }
                            }
                            else
                            {
                                // Compile errors skip warnings and use four-space separators; if
                                // only warnings exist, the text stays empty and the resource
                                // message below is returned.
                                if (results != null)
                                {
                                    for (int e = 0; e < results.Errors.Count; e++)
                                    {
                                        if (!results.Errors[e].IsWarning)
                                        {
                                            if (results.Errors[e].ErrorNumber == "24406")
                                            {
                                                strReturn = Resources.ExportRights;
                                                break;
                                            }
                                            else
                                                strReturn = strReturn + results.Errors[e].ErrorText + "    ";
                                        }
                                    }
                                }
                                if (strReturn == "")
                                    strReturn = Resources.FailedToCompileWithNoErrors;
                            }
                        }
                    }
                    else
                    {
                        strReturn = preBuildMessage;
                    }
                }
				
			}
            catch (System.Net.Sockets.SocketException)
            {
                // A socket failure anywhere in the build reaches the caller only as the resource
                // server message.
                throw new Exception(Resources.K2Server);
            }
            catch (Exception e)
            {
                // The inner exception's message is preferred; otherwise the full ToString,
                // including the stack trace, becomes the message of the new exception.
                if (e.InnerException != null)
                {
                    strReturn = e.InnerException.Message.ToString();
                }
                else
                    strReturn = e.ToString();

                throw new Exception(strReturn);
            }
			finally
			{
                try
                {
                    // We don't need to change the principal before disposing
                    using (WindowsIdentity.Impersonate(IntPtr.Zero))
                    {
                        // Cleanup runs on success and failure alike: the XML fields are cleared,
                        // the process unloads its extender projects and is disposed, and the
                        // project is unloaded and disposed.
                        xmlProcess = null;
                        xmlInputData = null; 
                        if(proc != null)
                        {
                            proc.UnloadExtenderProjects();
                            proc.Dispose();
                        }

                        if(prj != null)
                        {
                            prj.Unload();
                            prj.Dispose();
                        }

                        proc = null;
						prj = null;
						try
						{
							// The temp project folder is deleted recursively; any failure here is
							// ignored so the rest of the cleanup still runs.
							if (Directory.Exists(path))
								Directory.Delete(path, true);
						}
						catch
						{
							//we failed to delete.
						}
                        if(_dynamicEvents != null && !_dynamicEvents.IsDisposed)
                            _dynamicEvents.Dispose();
                        _dynamicEvents = null;

                        // Closes and clears both the host connection and the forms manager
                        // connection at the end of every Generate call.
                        ClearHostServer();
                    }

                    //No problem if originalPrincipal is null
                    if (originalPrincipal != null)
                    {
                        // Puts back the principal captured before the first swap.
                        Thread.CurrentPrincipal = originalPrincipal;
                    }
                }
                catch (Exception e)
                {
                    // An exception during cleanup is rethrown the same way; if one was already
                    // leaving the try block, this new exception is the one the caller receives.
                    if (e.InnerException != null)
                    {
                        strReturn = e.InnerException.Message.ToString();
                    }
                    else
                        strReturn = e.ToString();

                    throw new Exception(strReturn);
                }

			}

			return strReturn;
		}

		/// <summary>
		/// For each client-side activity that has both a form and a state name, loads the form and,
		/// unless it is a Display form, finds the named state's WorkflowSubmit event and the base
		/// state's ribbon OnClick Run event that executes an Update method, then makes the submit
		/// event run that event first and redeploys the form.
		/// </summary>
		private void UpdateForm(XmlDocument processXML)
		{
			XmlNodeList clientSidesList = processXML.SelectNodes("Process/Activities/Activity[@templatetype='ClientSide']");
			if (clientSidesList == null) return;

			foreach (XmlNode clientSideX in clientSidesList)
			{
				if (clientSideX.SelectSingleNode("FormPluginData/FormSettings/Form") != null && clientSideX.SelectSingleNode("FormPluginData/FormSettings/State/Name") != null)
				{

					// The text returned by GetFormGuid must parse as a Guid, or the Guid
					// constructor throws.
					string formId = GetFormGuid(clientSideX.SelectSingleNode("FormPluginData/FormSettings/Form").InnerText);
					var formDefinition = this.formsManager.GetFormDefinition(new Guid(formId));
					if (formDefinition != null)
					{
						Form form = new Form(formDefinition);
						// A form with no SPFormType property is processed; only a value of
						// "Display", in any letter case, is skipped.
						if (!form.Properties.Contains("SPFormType") || !form.Properties["SPFormType"].Equals("Display", StringComparison.OrdinalIgnoreCase))
						{
							string statevalue = clientSideX.SelectSingleNode("FormPluginData/FormSettings/State/Name").InnerText;
							Event sourceEvent = null;
							Event baseEvent = null;

							//Find the Workflow Submit event
							foreach (State state in form.States)
							{
								if (state.Name != null && state.Name.Equals(statevalue, StringComparison.OrdinalIgnoreCase))
								{
									sourceEvent = GetEvent(state, "WorkflowSubmit");
								}

								if (state.IsBase)
								{
									//Find existing execute events which contains the Update smart object method
									//this covers the schema publish service and Generic 
									baseEvent = GetEventByNameAndAction(state, "OnClick", EventType.Run, EventSourceType.Ribbon, "Update");
								}
							}

							// The duplicate check stops a second identical Execute action from
							// being added when the same process is generated again.
							if (sourceEvent != null && baseEvent != null && !EventContainsExecuteAction(sourceEvent, baseEvent.InstanceGuid, baseEvent.DefinitionGuid))
							{
								//Validation
								Handler validationHandler = AddValidationHandler(baseEvent);
								//Update the executable task
								CreateExecuteEvent(sourceEvent, baseEvent.InstanceGuid, baseEvent.DefinitionGuid, validationHandler);
								sourceEvent.Handlers.Insert(0, validationHandler);

								bool insertSkip = false;
								// More than one action means a Validate action was copied in front
								// of the Execute, e.g. validate plus execute gives a count of 2,
								// so an else handler that closes the form is placed at index 1.
								if (validationHandler.Actions.Count > 1)
								{
									insertSkip = true;
								}

								if (insertSkip)
								{
									Handler elseHandler = new Handler
									{ HandlerType = HandlerType.Else };
									elseHandler.Properties.Add("HandlerName", "ElseLogicalHandler");
									elseHandler.Properties.Add("Location", "state");
									Action elseCloseFormAction = new Action()
									{
										ActionType = ActionType.Close,
										ExecutionType = ActionExecutionType.BeforeEvent
									};
									elseCloseFormAction.Properties.Add("Location", "Form");
									elseHandler.Actions.Add(elseCloseFormAction);
									sourceEvent.Handlers.Insert(1, elseHandler);
								}

								//Error
								Handler errorHandler = new Handler
								{ HandlerType = HandlerType.Error };
								errorHandler.Properties.Add("HandlerName", "ErrorHandler");
								errorHandler.Properties.Add("Location", "state");
								Action closeFormAction = new Action()
								{
									ActionType = ActionType.Close,
									ExecutionType = ActionExecutionType.BeforeEvent
								};
								closeFormAction.Properties.Add("Location", "Form");
								errorHandler.Actions.Add(closeFormAction);
								sourceEvent.Handlers.Insert(insertSkip ? 2 : 1, errorHandler);

								// The form is checked out only when it is not already checked out,
								// before the changed form XML is deployed to the category path
								// from the process XML.
								if (!this.formsManager.GetForm(form.Guid).IsCheckedOut)
								{
									this.formsManager.CheckOutForm(form.Guid);
								}

								//Deploy Events
								this.formsManager.DeployForms(form.ToXml(), processXML.SelectSingleNode("/Process/WebWorkflowView/CategoryFullPath").InnerText, true);
							}
						}
					}
				}
			}

			// Runs after the loop even when no form was changed; Generate's cleanup later disposes
			// and clears this connection.
			this.formsManager.Connection.Close();
		}

		/// <summary>
		/// Builds a handler with the "IfLogicalHandler" name and state location, placing a copy of
		/// the event's first Validate action at index 0 when there is one, and leaving it empty
		/// otherwise.
		/// </summary>
		private Handler AddValidationHandler(Event sourceEvent)
		{
			//Validation
			Action validationAction = GetValidationAction(sourceEvent);
			Handler validationHandler = new Handler();
			validationHandler.Properties.Add("HandlerName", "IfLogicalHandler");
			validationHandler.Properties.Add("Location", "state");
			if (validationAction != null)
			{
				validationHandler.Actions.Insert(0, validationAction.NewAction());
			}
			return validationHandler;
		}

		/// <summary>
		/// Flattens the actions of all handlers in order and returns the first Validate action, or
		/// null when the event has none.
		/// </summary>
		private Action GetValidationAction(Event sourceEvent)
		{
			var actions = sourceEvent.Handlers.Cast<Handler>()
				.SelectMany(handler => handler.Actions.Cast<Action>(), (handler, action) => action)
				.Where(action => action.ActionType == ActionType.Validate);

			return actions.FirstOrDefault();
		}

		/// <summary>
		/// Matches the event name without regard to letter case and returns the first match, or
		/// null.
		/// </summary>
		private Event GetEvent(State state, string eventName)
		{
			foreach (Event currentEvent in state.Events)
			{
				if (currentEvent.Name.Equals(eventName, StringComparison.OrdinalIgnoreCase))
					return currentEvent;
			}
			return null;
		}

		/// <summary>
		/// Returns the first event, taking states in order, that has an Execute action whose Method
		/// property contains the given text; null if no state has one.
		/// </summary>
		private Event GetEventByExecuteAction(Form form, string methodName)
		{
			Event existingEvent = null;
			foreach (State state in form.States)
			{
				existingEvent = GetEventByExecuteAction(state, methodName);
				if (existingEvent != null)
					break;
			}
			return existingEvent;
		}

		private Event GetEventByExecuteAction(State state, string methodName)
		{
			foreach (Event currentEvent in state.Events)
			{
				if (EventContainsExecuteAction(currentEvent, methodName))
					return currentEvent;
			}
			return null;
		}

		/// <summary>
		/// An event matches only when its type, its source type, its name ignoring case, and an
		/// Execute action with the method all match.
		/// </summary>
		private Event GetEventByNameAndAction(State state, string eventName, EventType eventType, EventSourceType eventSourceType, string methodName)
		{
			foreach (Event currentEvent in state.Events)
			{
				if (currentEvent.EventType == eventType && currentEvent.Name.Equals(eventName, StringComparison.OrdinalIgnoreCase) && currentEvent.SourceType == eventSourceType
					&& EventContainsExecuteAction(currentEvent, methodName))
					return currentEvent;
			}
			return null;
		}
		/// <summary>
		/// True only for an Execute action with the given instance Guid whose EventID property
		/// equals the event Guid in its default string form.
		/// </summary>
		private bool EventContainsExecuteAction(Event _event, Guid instanceID, Guid eventID)
		{
			foreach (SourceCode.Forms.Authoring.Eventing.Handler handler in _event.Handlers)
			{
				foreach (SourceCode.Forms.Authoring.Eventing.Action action in handler.Actions)
				{
					if (action.ActionType == ActionType.Execute && action.InstanceGuid == instanceID && action.Properties["EventID"] == eventID.ToString())
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// The Method check is a substring match on an exactly named "Method" property, so "Update"
		/// also matches any method name containing it.
		/// </summary>
		private bool EventContainsExecuteAction(Event _event, string methodName)
		{
			foreach (SourceCode.Forms.Authoring.Eventing.Handler handler in _event.Handlers)
			{
				foreach (SourceCode.Forms.Authoring.Eventing.Action action in handler.Actions)
				{
					if (action.ActionType == ActionType.Execute)
					{
						foreach (Property p in action.Properties)
						{
							if (p.Name.Equals("Method") && p.Value.Contains(methodName))
								return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// With no handler supplied, a new "Execute" handler is created; otherwise the action is
		/// appended to the given handler, which UpdateForm keeps its own reference to.
		/// </summary>
		private Handler CreateExecuteEvent(Event sourceEvent, Guid instanceGuid, Guid targetEvent, Handler handler)
		{
			if (handler == null)
			{
				handler = new Handler();
				handler.Properties.Add("HandlerName", "Execute");
				handler.Properties.Add("Location", "state");
			}

			Action action = new Action();
			action.ActionType = ActionType.Execute;
			action.InstanceGuid = instanceGuid;
			action.Properties.Add("Location", "Form");
			action.Properties.Add("EventID", targetEvent);

			handler.Actions.Add(action);
			return handler;
		}
	}
}
