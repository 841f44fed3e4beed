/*
 * Publishes InfoPath form templates described in the "InfoPathFormTemplates" string resource,
 * either to a network location or to a SharePoint form library. Execute parses that XML, and
 * GetFormTemplates turns each formTemplate element into a FormTemplateObject after pointing its
 * xsn path at the project's bin folder and substituting environment values through
 * ReplaceEnviromentFields. When orphan processing is on, GetFormTemplates also opens each xsn and
 * merges SmartObject methods found there but missing from the description. It caches the editor it
 * opened in a dictionary that DeployFormTemplate reuses. DeployFormTemplate updates and publishes
 * each template, and for SharePoint targets finally rewrites the matching XmlField entries in the
 * environment's process resources.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Net;
using System.Collections.Generic;
using SourceCode.DeploymentTasks;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Design.InfoPath.FormTemplate;
using SourceCode.Workflow.Common.InfoPath;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.Validation;
using SourceCode.Framework;
using SourceCode.Workflow.Design;

namespace SourceCode.DeploymentTasks.InfoPath {
	using Resources = SourceCode.DeploymentTasks.Deployment.InfoPath.Resources;

	/// <summary>
	/// Publishes &lt;formTemplate&gt; elements to a network location or a SharePoint form library from a copy of the InfoPath Form Template (*.xsn) file.
	/// </summary>
	public sealed class PublishFormTemplateTask : DeploymentTask {

		/// <summary>
		/// Editors opened during orphan checks, keyed by template name, so DeployFormTemplate can
		/// skip a second slow InitializeXsn. An entry is added only when no orphan was found; Add
		/// throws if two templates share a name, which ends the task through Execute's catch.
		/// </summary>
		private readonly Dictionary<string, WorkflowFormTemplateEditor> _loadedWorkflowFormTemplateEditorObjects =
			new Dictionary<string, WorkflowFormTemplateEditor>();

		private bool _processOrphanSmartObjectDataConnections;
		/// <summary>
		/// Exposed as a string for task parameters; Convert.ToBoolean accepts "true"/"false" in any
		/// case, treats null as false and throws FormatException on other text.
		/// </summary>
		public string ProcessOrphanSmartObjectDataConnections {
			get { return _processOrphanSmartObjectDataConnections.ToString(); }
			set { _processOrphanSmartObjectDataConnections = Convert.ToBoolean(value); }
		}

		public override bool Execute() {
			Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, "---- " + Resources.Infopath.info_InfopathTaskStarted + " ----");
			// Set on the process environment before any form template editor is created, so every
			// later step in this run sees the current environment's SmartObject connection string.
			Environment.SetEnvironmentVariable("K2_HOSTSERVERCONNECTIONSTRING", CurrentEnvironment.SmartObjectConnectionString);
			if (_processOrphanSmartObjectDataConnections) {
				Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, "     Processing orphan SmartObject data connections found in form templates");
			}
			try {
				// One try covers all templates: the first exception stops the loop and the task
				// returns false, while templates already deployed stay deployed.
				foreach (XmlNode formTemplatesNode in GetFormTemplatesNodes(GetStringResource("InfoPathFormTemplates"))) {
					foreach (FormTemplateObject ftObj in GetFormTemplates(formTemplatesNode)) {
						DeployFormTemplate(ftObj);
					}
				}
			} catch (Exception ex) {
				Log.LogErrorFromException(ex, false);
				Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Low, "Stack Trace:");
				Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Low, ex.StackTrace);
				return false;
			}
			Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, "---- " + Resources.Infopath.info_InfopathTaskCompleted + " ----");
			return true;
		}

		#region Helper Methods

		/// <summary>
		/// Selects the formTemplates children of the root, ignoring namespaces. Unparsable input
		/// gets a placeholder root, so the caller receives an empty list instead of an exception.
		/// </summary>
		static XmlNodeList GetFormTemplatesNodes(string infoPathFormTemplatesString) {
			XmlDocument doc = new XmlDocument();
			string query = "*[local-name()='formTemplates']";
			try {
				doc.LoadXml(infoPathFormTemplatesString);
			} catch {
				doc.AppendChild(doc.CreateElement("noValues"));
			}
			return doc.DocumentElement.SelectNodes(query);
		}

		/// <summary>
		/// Returns an empty list for a null node; non-element children such as comments are
		/// skipped.
		/// </summary>
		List<FormTemplateObject> GetFormTemplates(XmlNode formTemplatesNode) {
			SerializationInfoProvider sip = null;
			List<FormTemplateObject> templates = new List<FormTemplateObject>();
			if (formTemplatesNode == null) return templates;
			XmlNodeList nodes = formTemplatesNode.SelectNodes("*[local-name()='formTemplate']");
			if (_processOrphanSmartObjectDataConnections) {
				sip = new SerializationInfoProvider();
			}
			foreach (XmlNode node in nodes) {
				if (node is XmlElement) {//we need this to change the relative xsn path
					// Example: a project file in C:\proj gives C:\proj\bin; a second child holding
					// "forms\Order.xsn" becomes C:\proj\bin\Order.xsn. Only the file name is kept,
					// and the xsn path is expected in the element's second child node.
					string publishingFolder = System.IO.Path.GetDirectoryName(BuildEngine.ProjectFileOfTaskNode);
					publishingFolder = System.IO.Path.Combine(publishingFolder, "bin");
					node.ChildNodes[1].InnerText = System.IO.Path.Combine(publishingFolder, System.IO.Path.GetFileName(node.ChildNodes[1].InnerText)); ;
					// Substitution must precede construction so the FormTemplateObject is built
					// from resolved server and site values.
					ReplaceEnviromentFields(node as XmlElement);
					FormTemplateObject fto = new FormTemplateObject(node as XmlElement, new CredentialCache());
					if (_processOrphanSmartObjectDataConnections) {
						bool foundOrphan = false;
						// Opening the xsn is what fills CurrentSOMethods with the methods the form
						// actually uses.
						WorkflowFormTemplateEditor ftEditor = new WorkflowFormTemplateEditor(fto);
						ftEditor.InitializeXsn(true);
						// A key present in the form but absent from SOMethods is an orphan; it is
						// copied in so it is deployed too.
						foreach (string key in fto.CurrentSOMethods.Dictionary.Keys) {
							if (!fto.SOMethods.Dictionary.ContainsKey(key)) {
								foundOrphan = true;
								fto.SOMethods.Dictionary.Add(key, fto.CurrentSOMethods.Dictionary[key]);
								Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, "     Found orphan SmartObject method " + fto.CurrentSOMethods.Dictionary[key].MethodDisplayName + " for " + fto.CurrentSOMethods.Dictionary[key].DisplayName + " smartobject.");
							}
						}
						// With orphans, the merged SOMethods is serialized back into the soMethods
						// element and the object rebuilt from the XML; this editor is not cached,
						// so DeployFormTemplate opens a fresh one.
						if (foundOrphan) {
							string newSoMethods;
							using (MemoryStream stream = new MemoryStream()) {
								using (StreamWriter tW = new StreamWriter(stream)) {
									// UTF-8 with indentation; the text is then read back into a
									// string and stored as the element's inner text.
									XmlWriterSettings settings = new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true };
									using (XmlWriter buffWriter = XmlWriter.Create(tW, settings)) {
										sip.Save(fto.SOMethods, buffWriter);
										buffWriter.Flush();
										buffWriter.Close();
									}
								}
								// The reader is created after the writer block has closed, and
								// closing that writer also closes the shared MemoryStream, so the
								// reader works on a copy of the buffer returned after close.
								using (StreamReader tR = new StreamReader(new MemoryStream(stream.ToArray()))) {
									newSoMethods = tR.ReadToEnd();
									tR.Close();
								}
							}
							(node as XmlElement).GetElementsByTagName("soMethods")[0].InnerText = newSoMethods;
							// Run again because the newly added entries may carry their own Server
							// descriptions that still need environment values.
							ReplaceEnviromentFields(node as XmlElement);
							fto = new FormTemplateObject(node as XmlElement, new CredentialCache());
						}
						else {
							_loadedWorkflowFormTemplateEditorObjects.Add(fto.Name, ftEditor);
						}
					}
					templates.Add(fto);
				}
			}
			if (sip != null) sip.Dispose();
			return templates;
		}

		/// <summary>
		/// Resolves the three top-level fields first, then each Server field inside the soMethods
		/// payload. That payload is text that must parse as an XML document. The order matters:
		/// deploymentSPSiteUrl is already resolved when infoPathWebServiceSiteUrl reads it.
		/// </summary>
		void ReplaceEnviromentFields(XmlElement formTemplateXml) {
			ReplaceEnviromentField("k2Server", "k2ServerDescription", formTemplateXml);
			ReplaceEnviromentField("deploymentSPSiteUrl", "deploymentSPSiteUrlDescription", formTemplateXml);
			ReplaceEnviromentField("infoPathWebServiceSiteUrl", "infoPathWebServiceSiteUrlDescription", formTemplateXml);
			XmlDocument soaMethodsDoc = new XmlDocument();
			soaMethodsDoc.LoadXml(formTemplateXml.GetElementsByTagName("soMethods")[0].InnerText);
			foreach (XmlNode xn in soaMethodsDoc.GetElementsByTagName("PersistableObjectDictionaryEntry")) {
				ReplaceEnviromentField("Server", "ServerEnviromentFieldDescription", xn as XmlElement);
			}
			// The edited payload is written back as text, replacing the original soMethods
			// content.
			formTemplateXml.GetElementsByTagName("soMethods")[0].InnerText = soaMethodsDoc.InnerXml;
		}

		/// <summary>
		/// The description node decides the value: an empty description leaves the field untouched.
		/// An XML description is a K2Field made of parts, and plain text is an environment property
		/// name. For SharePoint form libraries, infoPathWebServiceSiteUrl is derived from the
		/// deployment site URL plus "/_layouts/K2" instead.
		/// </summary>
		void ReplaceEnviromentField(string fieldToReplace, string fieldDescriptionNode, XmlElement inputXml) {
			string deploymentLocation = string.Empty;
			// SelectSingleNode with a bare name matches only a direct child element; without one
			// the location stays empty and no special case applies.
			if (inputXml.SelectSingleNode("deploymentLocation") != null) deploymentLocation = inputXml.SelectSingleNode("deploymentLocation").InnerText;

			string Value = GetEnviromentFieldDescription(fieldDescriptionNode, inputXml);
			if (Value.Equals(string.Empty)) return;

			if (InfoPathHelper.IsWellFormedXmlString(Value)) {
				foreach (XmlNode xNode in inputXml.GetElementsByTagName(fieldToReplace)) {
					string replaceValue = string.Empty;
					if (deploymentLocation.Equals("SPFormLibrary") && fieldToReplace.Equals("infoPathWebServiceSiteUrl")) {
						string deploymentSPSiteUrlDescription = GetEnviromentFieldDescription("deploymentSPSiteUrlDescription", inputXml)
							;
						// Uses the resolved value of the site URL's own description, not the
						// current element text.
						replaceValue = GetEnviromentFieldValue(deploymentSPSiteUrlDescription) + "/_layouts/K2";
					}
					else {
						replaceValue = GetEnviromentFieldValue(Value);
					}

					// An empty result keeps the existing text, so an unresolved value never blanks
					// a field.
					xNode.InnerText = string.IsNullOrEmpty(replaceValue) ? xNode.InnerText : replaceValue;
				}
			}
			else {
				foreach (XmlNode xn in inputXml.GetElementsByTagName(fieldToReplace)) {
					string replaceValue = string.Empty;
					if (deploymentLocation.Equals("SPFormLibrary") && fieldDescriptionNode.Equals("infoPathWebServiceSiteUrlDescription")) {
						string deploymentSPSiteUrl = string.Empty;
						// Reads the already substituted deploymentSPSiteUrl element, relying on
						// ReplaceEnviromentFields handling that field earlier.
						if (inputXml.SelectSingleNode("deploymentSPSiteUrl") != null) deploymentSPSiteUrl = inputXml.SelectSingleNode("deploymentSPSiteUrl").InnerText;
						replaceValue = deploymentSPSiteUrl + "/_layouts/K2";
					}
					else {
						replaceValue = GetEnviromentFieldValue(GetEnviromentFieldDescription(fieldDescriptionNode, inputXml));
					}

					xn.InnerText = string.IsNullOrEmpty(replaceValue) ? xn.InnerText : replaceValue;
				}
			}
		}

		/// <summary>
		/// For an XML descriptor, each child of the first K2Field contributes its Value.
		/// ArtifactLibraryFieldPart values are property names looked up in the environment, and
		/// other parts are used literally. Example: a literal "Prefix-" and a library part
		/// "SiteName" with property SiteName = "Sales" give "Prefix-Sales".
		/// </summary>
		string GetEnviromentFieldValue(string fieldDescriptor) {
			string ret = string.Empty;

			if (InfoPathHelper.IsWellFormedXmlString(fieldDescriptor)) {
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(fieldDescriptor);

				foreach (XmlNode xn in doc.SelectSingleNode("//K2Field").ChildNodes) {
					string fieldType = xn.SelectSingleNode("Type").InnerText;
					string fieldValue = xn.SelectSingleNode("Value").InnerText;
					if (fieldType.Equals("SourceCode.Workflow.Design.ArtifactLibraryFieldPart", StringComparison.InvariantCultureIgnoreCase)) {
						fieldValue = CurrentEnvironment.Properties[fieldValue];
					}

					ret += fieldValue;
				}
			}
			else {
				ret = CurrentEnvironment.Properties[fieldDescriptor];
			}
			return ret;
		}

		/// <summary>
		/// GetElementsByTagName searches all descendants, so the text is returned only when exactly
		/// one element matches; zero or several matches give an empty string.
		/// </summary>
		static string GetEnviromentFieldDescription(string nodeName, XmlElement imputXml) {
			if (imputXml.GetElementsByTagName(nodeName) != null && imputXml.GetElementsByTagName(nodeName).Count == 1) {
				return imputXml.GetElementsByTagName(nodeName)[0].InnerText;
			}
			return "";
		}

		void DeployFormTemplate(FormTemplateObject ftObj) {
			WorkflowFormTemplateEditor ftEditor = null;
			/// The process information is saved within the InfoPath file. 
			/// If we don't re-open the project it won't save the changes again when calling 
			/// ftEditor.UpdateXsn(ftObj). So we re-initialize the whole process to get the 
			/// information loaded properly.

			if (ftObj == null) return;
			Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, "**** " + Resources.Infopath.info_FormTemplateDescription + " " + ftObj.Name + " ****");
			try {
				// FtEditor takes a long time, so we will save it to a dictionary to reuse later
				// in the case of the submit task
				if (_loadedWorkflowFormTemplateEditorObjects.ContainsKey(ftObj.Name)) {
					ftEditor = _loadedWorkflowFormTemplateEditorObjects[ftObj.Name];
				}
				else {
					ftEditor = new WorkflowFormTemplateEditor(ftObj);
					ftEditor.InitializeXsn(true);
				}

				// Merges form-side SmartObject methods for every template, including those not
				// checked for orphans.
				foreach (string key in ftObj.CurrentSOMethods.Dictionary.Keys) {
					/// Add the process link from the current process with the SO CurrentSOMethods 
					/// when it does not exist in the FormTemplate.
					if (!ftObj.SOMethods.Dictionary.ContainsKey(key)) {
						ftObj.SOMethods.Dictionary.Add(key, ftObj.CurrentSOMethods.Dictionary[key]);
					}
				}
				SPHelper spHelper = new SPHelper(ftObj);
				if (ftObj.OpenAsWebPage) {
					Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, "     " + Resources.Infopath.info_CheckingIfFormsServicesIsInstalled);
				}
				bool ignoreOpenAsWebPage = false;
				// If browser forms are requested but Forms Services is missing, a warning is
				// logged and the data connection upload below is skipped.
				if (ftObj.OpenAsWebPage && !spHelper.IsFormServicesInstalled()) {
					Log.LogMessage(Microsoft.Build.Framework.MessageImportance.High, Resources.Infopath.warning_FormServicesNotInstalled);
					ignoreOpenAsWebPage = true;
				}
				// The xsn is updated with the merged settings and closed before any publishing
				// call.
				ftEditor.UpdateXsn(ftObj);
				ftEditor.CloseXsn();
				Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, "     " + Resources.Infopath.info_SuccessfullyOpenedFormTemplate);
				switch (ftObj.DeploymentLocation) {
					case FormTemplateLocations.NetworkLocation:
						ftEditor.DeployToNetworkLocation();
						Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, "     " + Resources.Infopath.info_SuccessfullyPublishedToNetwork);
						break;
					case FormTemplateLocations.SPFormLibrary:
						// The root site URL from the SharePoint helper is the target for both
						// SharePoint publishing paths.
						K2Uri spUri = new K2Uri(spHelper.GetRootSiteUrl(true));
						string URL = spUri.FormatURI(false);

						string webURL = string.Empty;
						if (ftObj.DeployBrowserEnable && !ignoreOpenAsWebPage) {
							webURL = spHelper.AddDataConnectionFiles(true);
							Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, "     " + Resources.Infopath.info_SuccessfullyUploadedDataConnectionFiles);
						}

						// Content type path: creates the form library, then publishes under a
						// versioned file name and links the template to the library.
						if (ftObj.AddAsContentType) {
							string siteRelativeFormsFolderURL = spHelper.AddXsnLibrary(true);
							// Regenerated before composing the URL so the new
							// DeploymentFileVersion appears in the file name.
							ftObj.RegenerateDeploymentFileVersion();
							string ftDeploymentURL;
							string ftFileName = "template_";
							// Xsn may be null after CloseXsn; it is reopened only to read the file
							// name, and "template_" is kept if that still fails.
							if (ftEditor.Xsn == null) {
								ftEditor.InitializeXsn(true);
							}
							if (ftEditor.Xsn != null) {
								ftFileName = ftEditor.Xsn.FileName;
								// Upon publishing the Xsn.FileName gets "-myXSD" appended on the file 
								// name and we don't want that (we will get two identical types XXXX and XXXX-myXSD)
								if (ftFileName.EndsWith(".xsn", StringComparison.OrdinalIgnoreCase))
									ftFileName = ftFileName.Substring(0, ftFileName.Length - 4);
								// Example: "Order-myXSD.xsn" becomes "Order-myXSD" and then
								// "Order", and with version 3 the URL ends in "/Order3.xsn".
								if (ftFileName.ToLower().Contains("-myxsd"))
									ftFileName = ftFileName.Substring(0, ftFileName.IndexOf("-myXSD", StringComparison.OrdinalIgnoreCase));
							}
							/// In order to make it easier for Content Managers to identify the version
							/// of the XSN they are dealing with we will append the DeploymentFileVersion 
							/// to the file name. 
							ftDeploymentURL = siteRelativeFormsFolderURL + '/' + ftFileName + ftObj.DeploymentFileVersion + ".xsn";
							Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, "     " + Resources.Infopath.info_SuccessfullyCreatedIPFormLibrary);

							ftEditor.DeployAsSPContentType(URL, webURL, ftDeploymentURL);
							Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, "     " + Resources.Infopath.info_SuccessfullyPublishedAsContentType);
							spHelper.AddFormTemplateToFormLibrary(true, ftObj.Name, ftDeploymentURL);
							Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, "     "
								+ Resources.Infopath.info_SuccessfullyPublishedAsContentTypeFormLibrary
								+ ftObj.DeploymentFormLibraryTitle + Environment.NewLine);
						}
						else {
							// Without content types, the first publish error is rethrown. Warnings
							// are logged, with a browser-enable failure replaced by a resource
							// message, and information entries become normal messages.
							ftEditor.DeployToSPFormLibrary(URL, webURL);
							if (ftEditor.Xsn.PublishExceptions.Count > 0) {
								if (ftEditor.Xsn.PublishExceptions.Errors.Count > 0) {
									throw ftEditor.Xsn.PublishExceptions.Errors[0].Exception;
								}
								foreach (PublishException pe in ftEditor.Xsn.PublishExceptions.Warnings) {
									if (pe.PublishAction.Equals(PublishAction.BrowserEnableForms)) {
										Log.LogWarning(string.Empty, string.Empty, string.Empty, string.Empty, 0, 0, 0, 0,
															Resources.Infopath.warning_BrowserEnableFormsFailed);
										continue;
									}
									Log.LogWarning(string.Empty, string.Empty, string.Empty, string.Empty, 0, 0, 0, 0,
															pe.Exception.Message);
								}
								foreach (PublishException pe in ftEditor.Xsn.PublishExceptions.Information) {
									Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, "     " +
															pe.Exception.Message + Environment.NewLine);
								}
							}
							else {
								Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, "     " +
														Resources.Infopath.info_SuccessfullyPublishedToFormLibraryWithoutFormsServices + Environment.NewLine);
							}
						}
						// Runs after either SharePoint path; network deployments leave process
						// resources unchanged.
						UpdateProcessXMLFields(ftEditor);
						break;
				}
			}
			finally {
				// Runs on success and failure, so cached and newly opened editors both release
				// their xsn.
				if (ftEditor != null && ftEditor.Xsn != null) ftEditor.Xsn.Dispose();
			}
		}

		/// <summary>
		/// For each resource in the environment's Processes group, points the XmlField named after
		/// the template's XmlFieldName at the published template XML. It stores the edited XML back
		/// into the resource and writes it to Resources\&lt;name&gt;.res beside the project.
		/// </summary>
		void UpdateProcessXMLFields(WorkflowFormTemplateEditor ftEditor) {
			string publishingFolder = System.IO.Path.GetDirectoryName(BuildEngine.ProjectFileOfTaskNode);
			publishingFolder = System.IO.Path.Combine(publishingFolder, "Resources");
			DeploymentResourceGroup procGroup = CurrentEnvironment.ResourceGroups["Processes"];
			if (procGroup != null) {
				foreach (DeploymentResource res in procGroup.Resources) {
					XmlDocument xmlResource = new XmlDocument();
					xmlResource.LoadXml(res.Content);
					// Because the path begins with //, the search covers the whole document; the
					// Proc lookup only has to return a node for the call to proceed.
					XmlNodeList nodeList = xmlResource.DocumentElement.SelectSingleNode("Proc")
							.SelectNodes(string.Format("//XmlFields/XmlField[@Name='{0}']"
									, ftEditor.FtObj.XmlFieldName));
					foreach (XmlNode node in nodeList) {
						// MetaData is set without a presence check, while Value is updated only
						// when that attribute exists, since the name indexer returns null for a
						// missing attribute.
						node.Attributes["MetaData"].Value = ftEditor.Xsn.PublishedTemplateFile.OuterXml;
						foreach (XmlAttribute attr in node.Attributes) {
							if (attr.Name == "Value") {
								node.Attributes["Value"].Value = ftEditor.Xsn.PublishedTemplateFile.OuterXml;
								break;
							}
						}
					}
					res.Content = xmlResource.OuterXml;
					// The file is written for every resource in the group, even when no XmlField
					// matched.
					xmlResource.Save(System.IO.Path.Combine(publishingFolder, res.Name + ".res"));
				}
			}
		}
		#endregion
	}
}
