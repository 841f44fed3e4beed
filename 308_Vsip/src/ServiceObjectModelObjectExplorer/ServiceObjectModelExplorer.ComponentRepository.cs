/*
 * Registers build output and metadata templates with a component repository, moves templates and
 * application instances between coordinators by drag and drop in the object tree, toggles access
 * and runs delta checks. The registration flows follow one pattern. The user picks a destination
 * in a login dialog and may run CheckConsistency, which lets them accept or reject a delta report.
 * A ConfirmationRecognizerClient routing OnConfirmationByUser to UploadTemplateConfirmation is
 * attached before RegisterAppInstance or UploadTemplate is called. After an application instance
 * is registered, the client remoting catalogue is read, updated and written back with
 * SetClientRemotingCataloque. Successful changes reload the tree with
 * loadFrameworkComponents(true).
 */
#region Namespaces...

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;
using System.IO;
using System.ComponentModel;
using System.Data.SqlClient;
using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.ServiceObjectModel.Server.UI.Admin;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.UI.Shared.SourceView;
using SourceCode.ServiceObjectModel.Core.Platform;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Server.Repository;
using QWhale.Editor;
using QWhale.Editor.Events;
using SourceCode.ServiceObjectModel.Server.UI.Sql;
using Vsip.ServiceObjectModelComposer.Helper;

#endregion
namespace ServiceObjectModelObjectExplorer
{
	#region ServiceObjectModelExplorer
	public partial class ServiceObjectModelExplorer : UserControl
	{
		#region CR Handling

		/// <summary>
		/// Registers one template as a new application instance. It runs only if the user answers
		/// Yes and the project object is a VSProject. The output directory comes from the project's
		/// FullPath joined with the active configuration's OutputPath. The instance name defaults
		/// to the output file name without its extension.
		/// </summary>
		public void AddEntityToApplicationServer(EnvDTE.Project p, ComponentTemplate Template)
		{
			if (MessageBox.Show("Do you want to register the specified Application to the local Component Repository?", SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader,
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes && p.Object is VSLangProj.VSProject)
			{
				string outputPath = "";
				string outputFileName = "";

				if (p.Object is VSLangProj.VSProject)
				{
					EnvDTE.Property fullPathProperty = p.Properties.Item("FullPath");
					EnvDTE.Property outputPathProperty = p.ConfigurationManager.ActiveConfiguration.Properties.Item("OutputPath");
					EnvDTE.Property outputFileNameProperty = p.Properties.Item("OutputFileName");
					// Example: FullPath "C:\Proj\" and OutputPath "bin\Debug\" give
					// "C:\Proj\bin\Debug\".
					outputPath = System.IO.Path.Combine(fullPathProperty.Value.ToString(), outputPathProperty.Value.ToString());
					outputFileName = outputFileNameProperty.Value.ToString();
				}

				ServiceObjectModelComponentRepository iNetCrApi = new ServiceObjectModelComponentRepository();
				frmLoginToDestination frmDestination = new frmLoginToDestination();

				frmDestination.LoadDestinations(null, 0L);
				frmDestination.BindDestination(-1);

				if (frmDestination.ShowDialog() == DialogResult.OK)
				{
					ApplicationInstance appInstance = new ApplicationInstance();

					// Example: Template.Filename "Orders.svd" turns the path into
					// "C:\Proj\bin\Debug\Orders.dll". Later only GetDirectoryName of this path
					// goes into the catalogue.
					outputPath = System.IO.Path.Combine(outputPath, System.IO.Path.GetFileNameWithoutExtension(Template.Filename) + ".dll");

					frmAddApplicationInstance frmAppInstance = new frmAddApplicationInstance();

					frmAppInstance.AppicationName = System.IO.Path.GetFileNameWithoutExtension(outputFileName);

					if (frmAppInstance.ShowDialog() == DialogResult.OK)
					{
						appInstance.Name = frmAppInstance.AppicationName;
					}
					else
					{
						// Cancelling the name dialog ends the method before anything is
						// registered.
						return;
					}

					// Short-circuit: answering No adds the template without a check. Answering Yes
					// adds it only if CheckConsistency returns true, meaning the data was
					// consistent or the user accepted the delta report.
					if (MessageBox.Show("Do you want to check Deltas for Application Business Entities?", SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader,
						MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No || (CheckConsistency(iNetCrApi, Template.Metadata, frmDestination.DestinationDetails)))
					{
						appInstance.Components.Add(Template);
					}

					// When the user rejects the delta report, Components stays empty and the error
					// below is shown.
					if (outputPath != "" && appInstance.Components.Count > 0)
					{
						ServiceObjectModelServerInformation sci = getLocalServerInfo();
						ConfirmationRecognizerClient conrec = new ConfirmationRecognizerClient();
						// The confirmation handler must be attached before RegisterAppInstance so
						// that the repository can ask the user during registration.
						conrec.OnConfirmationByUser += new OnUserConfirmation(UploadTemplateConfirmation);
						iNetCrApi.OnConfirmationByUser = conrec;
						// appInstance is passed by ref, and the instance it holds afterwards is
						// the one written to the remoting catalogue.
						iNetCrApi.RegisterAppInstance(sci.Name, ref appInstance, Win32Api.GetCurrentUser(), frmDestination.DestinationDetails);

						//Add Client Remoting Cataloque
						ClientRemotingConfiguration cc = ClientRemotingConfiguration.GetClientRemotingCataloque();

						cc.RemotingClients.AddApplicationInstance(System.IO.Path.GetDirectoryName(outputPath), sci.Name, Convert.ToInt32(sci.Port), appInstance);
						cc.SetClientRemotingCataloque();
					}
					else
					{
						MessageBox.Show("The Service Object could not be published to local Repository.", SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader,
							MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}
		}

		/// <summary>
		/// Builds an application instance from the project's copy-local references that are client
		/// interfaces, with one template per assembly. It then registers the instance on the chosen
		/// destination, adds it to the remoting catalogue and reloads the tree.
		/// </summary>
		public void AddSolutionProjectToCR(EnvDTE.Project p)
		{
			if (p != null && p.Object is VSLangProj.VSProject)
			{
				string outputPath = "";
				string outputFileName = "";

				if (p.Object is VSLangProj.VSProject)
				{
					EnvDTE.Property fullPathProperty = p.Properties.Item("FullPath");
					EnvDTE.Property outputPathProperty = p.ConfigurationManager.ActiveConfiguration.Properties.Item("OutputPath");
					EnvDTE.Property outputFileNameProperty = p.Properties.Item("OutputFileName");
					outputPath = System.IO.Path.Combine(fullPathProperty.Value.ToString(), outputPathProperty.Value.ToString());
					outputFileName = outputFileNameProperty.Value.ToString();
				}

				ServiceObjectModelComponentRepository iNetCrApi = new ServiceObjectModelComponentRepository();
				frmLoginToDestination frmDestination = new frmLoginToDestination();

				frmDestination.LoadDestinations(null, 0L);
				frmDestination.BindDestination(-1);

				if (frmDestination.ShowDialog() == DialogResult.OK)
				{
					ApplicationInstance appInstance = new ApplicationInstance();
					ArrayList refAssemblies = new ArrayList();

					if (p.Object is VSLangProj.VSProject)
					{
						foreach (VSLangProj.Reference r in ((VSLangProj.VSProject)p.Object).References)
						{
							// Any exception while reading a reference is swallowed, and that
							// reference is skipped.
							try
							{
								if (r.CopyLocal)
								{
									// Checks the copy in the build output, not the reference's
									// source. Example: r.Path "C:\libs\Orders.Client.dll" is
									// checked as "C:\Proj\bin\Debug\Orders.Client.dll". Without a
									// current build the list stays empty and the error below is
									// shown.
									string local = System.IO.Path.Combine(outputPath, System.IO.Path.GetFileName(r.Path));

									if ((File.Exists(local)) && (Check.IsClientInterface(local)))
									{
										refAssemblies.Add(local);
									}
								}
							}
							catch { }
						}
					}

					if (refAssemblies.Count > 0)
					{
						bool checkDelta = false;

						foreach (string refAssembly in refAssemblies)
						{
							// Name is null only until the first assembly is handled, so the name
							// dialog and the delta question appear once per call. The answer
							// applies to every assembly.
							if (appInstance.Name == null)
							{
								frmAddApplicationInstance frmAppInstance = new frmAddApplicationInstance();

								frmAppInstance.AppicationName = System.IO.Path.GetFileNameWithoutExtension(outputFileName);

								if (frmAppInstance.ShowDialog() == DialogResult.OK)
								{
									appInstance.Name = frmAppInstance.AppicationName;
								}
								else
								{
									return;
								}

								checkDelta = MessageBox.Show("Do you want to check Deltas for Application Business Entities?", SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader,
									MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
							}

							// The template file name is the assembly name with ".svd". Its
							// metadata is read from the assembly's client component resource, and
							// its Guid is the generator Guid held in that metadata.
							ComponentTemplate template = new ComponentTemplate();
							template.Filename = System.IO.Path.GetFileNameWithoutExtension(refAssembly) + ".svd";
							template.Metadata = Framework.GetClientComponentResource(refAssembly);
							template.Guid = template.Metadata.GeneratorInformation.Guid.ToString();

							// With checkDelta false every template is added. Otherwise each
							// template is checked on its own, and rejected ones are left out.
							if ((!checkDelta) || (CheckConsistency(iNetCrApi, template.Metadata, frmDestination.DestinationDetails)))
							{
								appInstance.Components.Add(template);
							}
						}
					}
					else
					{
						MessageBox.Show("The application does not have references to K2 connect interfaces.\n\nThis error can also occur, if there is no current Build.", SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader,
							MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}

					// When no template was added, the method ends without a message.
					if (outputPath != "" && appInstance.Components.Count > 0)
					{
						ServiceObjectModelServerInformation sci = getLocalServerInfo();
						ConfirmationRecognizerClient conrec = new ConfirmationRecognizerClient();
						conrec.OnConfirmationByUser += new OnUserConfirmation(UploadTemplateConfirmation);
						iNetCrApi.OnConfirmationByUser = conrec;
						iNetCrApi.RegisterAppInstance(sci.Name, ref appInstance, Win32Api.GetCurrentUser(), frmDestination.DestinationDetails);

						//Add Client Remoting Cataloque
						ClientRemotingConfiguration cc = ClientRemotingConfiguration.GetClientRemotingCataloque();

						cc.RemotingClients.AddApplicationInstance(System.IO.Path.GetDirectoryName(outputPath), sci.Name, Convert.ToInt32(sci.Port), appInstance);
						cc.SetClientRemotingCataloque();

						loadFrameworkComponents(true);
					}
				}
			}
		}

		/// <summary>
		/// Reads a metadata file, decodes its bytes as UTF-8 XML into a ComponentInformation and
		/// uploads it to the coordinator of the selected node's server. If IsAlive is false,
		/// nothing happens.
		/// </summary>
		private void AddMetadataToRepository(string Filename)
		{
			byte[] repFrameTemplate = SourceCode.ServiceObjectModel.Core.Metadata.ComponentInformation.GetMetadata(Filename);
			SourceCode.ServiceObjectModel.Core.Metadata.ComponentInformation repBase = SourceCode.ServiceObjectModel.Core.Metadata.ComponentInformation.SetXml(System.Text.Encoding.UTF8.GetString(repFrameTemplate));
			ServiceObjectModelServerInformation sci = (ServiceObjectModelServerInformation)TreeViewHelper.GetTagTypeNode(objectTree.SelectedNode, typeof(ServiceObjectModelServerInformation));
			ServiceObjectModelComponentRepository iNetCrApi = null;

			// The comparison ignores case, so "BUILD01" matches "build01". A match uses a locally
			// created repository object, and any other name uses GetCoordinatorInstance with the
			// server's port and credentials.
			if (sci.Name.ToLower() == Win32Api.GetHostIpAndName().HostName.ToLower())
			{
				iNetCrApi = new ServiceObjectModelComponentRepository();
			}
			else
			{
				iNetCrApi = ServiceObjectModelComponentRepository.GetCoordinatorInstance(sci.Name, sci.Port, sci.NetworkCredentials);
			}

			string crMessages = null;

			if (iNetCrApi.IsAlive())
			{
				ConfirmationRecognizerClient conrec = new ConfirmationRecognizerClient();
				conrec.OnConfirmationByUser += new OnUserConfirmation(UploadTemplateConfirmation);
				iNetCrApi.OnConfirmationByUser = conrec;
				iNetCrApi.UploadTemplate(System.IO.Path.GetFileName(Filename), repBase, Win32Api.GetCurrentUser(), ref crMessages);

				// Only an empty message string counts as success and triggers a reload. Any other
				// text is shown as an error.
				if (crMessages == String.Empty)
				{
					loadFrameworkComponents(true);
				}
				else
				{
					MessageBox.Show(crMessages, SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// Handles a drop on the object tree. Three drag formats are tested one after another: a
		/// component template, an application instance and Visual Studio project items. The dragged
		/// object is read from the tree's selected node, not from e.Data. Any exception, including
		/// the ones thrown here on purpose, is shown in a message box. The finally block always
		/// resets the selection and ends processing.
		/// </summary>
		private void objectTree_DragDrop(object sender, DragEventArgs e)
		{
			OnStartProcessing();

			try
			{
				TreeNode sTreeNode = this.objectTree.SelectedNode;

				if (e.Data.GetDataPresent(typeof(ComponentTemplate)) && sTreeNode.Tag != null && sTreeNode.Tag is ComponentTemplate)
				{
					ComponentTemplate template = sTreeNode.Tag as ComponentTemplate;

					// Templates carrying ComponentTemplate.BusinessTemplateGUID are not shared by
					// dragging.
					if (template.Metadata.GeneratorInformation.Guid != ComponentTemplate.BusinessTemplateGUID)
					{
						// Convert the target node back from screen coordinates to client coordinates...
						TreeNode targetNode = this.objectTree.GetNodeAt(this.objectTree.PointToClient(new Point(e.X, e.Y)));


						// If the node under the cursor is not a server node, the related server
						// node is looked up. If there is still no node, the drop falls back to the
						// first child of the tree's second root node.
						if (!(targetNode != null && targetNode.Tag is ServiceObjectModelServerInformation))
						{
							if (targetNode != null)
							{
								targetNode = TreeViewHelper.GetTreeNodeByTagType(targetNode, typeof(ServiceObjectModelServerInformation));
							}

							if (targetNode == null)
							{
								targetNode = objectTree.Nodes[1].Nodes[0];
							}
						}

						ServiceObjectModelServerInformation sci = (ServiceObjectModelServerInformation)TreeViewHelper.GetTagTypeNode(sTreeNode, typeof(ServiceObjectModelServerInformation));

						// A disconnected source server is opened first. Its information is then
						// re-read from the node's Tag after openForeigiNetCoordinator.
						if (!sci.IsConnected)
						{
							TreeNode sTagNode = TreeViewHelper.GetTreeNodeByTagType(sTreeNode, typeof(ServiceObjectModelServerInformation));

							openForeigiNetCoordinator(sTagNode);
							sci = (ServiceObjectModelServerInformation)sTagNode.Tag;
						}

						ServiceObjectModelServerInformation tci = (ServiceObjectModelServerInformation)TreeViewHelper.GetTagTypeNode(targetNode, typeof(ServiceObjectModelServerInformation));

						if (!tci.IsConnected)
						{
							TreeNode tTagNode = TreeViewHelper.GetTreeNodeByTagType(targetNode, typeof(ServiceObjectModelServerInformation));

							openForeigiNetCoordinator(tTagNode);
							tci = (ServiceObjectModelServerInformation)tTagNode.Tag;
						}

						//Check not to share within the same coordinator
						if (sci != tci)
						{
							//Check if the BE is not private
							if ((sci.Name.ToLower() == Win32Api.GetHostIpAndName().HostName.ToLower()) || ((template.LockIndicator & 4) != 4))
							{
								// Reached when the source is the local host or bit 4 of
								// LockIndicator is clear. The upload always goes to the target
								// coordinator.
								ServiceObjectModelComponentRepository iNetCrApi = ServiceObjectModelComponentRepository.GetCoordinatorInstance(tci.Name, tci.Port, tci.NetworkCredentials);
								string crMessages = null;

								if (iNetCrApi.IsAlive())
								{
									ConfirmationRecognizerClient conrec = new ConfirmationRecognizerClient();
									conrec.OnConfirmationByUser += new OnUserConfirmation(UploadTemplateConfirmation);
									iNetCrApi.OnConfirmationByUser = conrec;
									iNetCrApi.UploadTemplate(template.Filename, template.Metadata, Win32Api.GetCurrentUser(), ref crMessages);

									if (crMessages == String.Empty)
									{
										loadFrameworkComponents(true);
									}
									else
									{
										MessageBox.Show(crMessages, SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader,
											MessageBoxButtons.OK, MessageBoxIcon.Error);
									}
								}
							}
							else
							{
								// Caught by the catch below and shown to the user as a message
								// box.
								throw new Exception("The Business Entity is marked as private by the owner. Cannot share this Entity.");
							}
						}
					}
				}

				// Moves an application instance to another coordinator. The move is allowed only
				// when the instance's application server name equals the local host name, ignoring
				// case and surrounding spaces.
				if (e.Data.GetDataPresent(typeof(ApplicationInstance)))
				{
					ApplicationServer sAppServ = (ApplicationServer)TreeViewHelper.GetTagTypeNode(sTreeNode, typeof(ApplicationServer));

					if (sAppServ.Name.Trim().ToLower() == Win32Api.GetHostIpAndName().HostName.Trim().ToLower())
					{

						// Convert the target node back from screen coordinates to client coordinates...
						TreeNode targetNode = this.objectTree.GetNodeAt(this.objectTree.PointToClient(new Point(e.X, e.Y)));


						// Unlike the template branch, the target node is not resolved here.
						// GetTagTypeNode finds the server for whatever node is used.
						if (targetNode == null)
						{
							targetNode = targetNode = objectTree.Nodes[1].Nodes[0];
						}

						ServiceObjectModelServerInformation sCo = (ServiceObjectModelServerInformation)TreeViewHelper.GetTagTypeNode(sTreeNode, typeof(ServiceObjectModelServerInformation));
						ServiceObjectModelServerInformation tCo = (ServiceObjectModelServerInformation)TreeViewHelper.GetTagTypeNode(targetNode, typeof(ServiceObjectModelServerInformation));

						//Check not to share within the same coordinator
						if (sCo.Name != tCo.Name)
						{
							ApplicationInstance appInstance = (ApplicationInstance)sTreeNode.Tag;

							ServiceObjectModelComponentRepository sCr = ServiceObjectModelComponentRepository.GetCoordinatorInstance(sCo.Name, sCo.Port, sCo.NetworkCredentials);

							if (sCr.IsAlive())
							{
								ServiceObjectModelComponentRepository tCr = ServiceObjectModelComponentRepository.GetCoordinatorInstance(tCo.Name, tCo.Port, tCo.NetworkCredentials);

								if (tCr.IsAlive())
								{
									// The old Id is saved so that the catalogue entry holding it
									// can be replaced after the move.
									int AppInstanceId = appInstance.Id;
									// The instance is unregistered from the source before it is
									// registered on the target.
									sCr.UnregisterAppInstance(sAppServ.Name, appInstance, Win32Api.GetCurrentUser());

									ApplicationInstance newAppInstance = new ApplicationInstance();
									newAppInstance.AccessEnabled = appInstance.AccessEnabled;
									newAppInstance.Id = appInstance.Id;
									newAppInstance.Name = appInstance.Name;

									// Each component is rebuilt as a ComponentTemplate. The cast
									// to ApplicationBaseService throws for other component types,
									// and that exception reaches the catch below.
									foreach (ApplicationComponent c in appInstance.Components)
									{
										ComponentTemplate template = new ComponentTemplate();
										template.Filename = c.Filename;
										template.Description = ((ApplicationBaseService)c).Description;
										template.Guid = c.Metadata.GeneratorInformation.Guid.ToString();
										template.Metadata = c.Metadata;

										newAppInstance.Components.Add(template);
									}

									ConfirmationRecognizerClient conrec = new ConfirmationRecognizerClient();
									conrec.OnConfirmationByUser += new OnUserConfirmation(UploadTemplateConfirmation);
									tCr.OnConfirmationByUser = conrec;
									// Passing null destination details registers the instance
									// without choosing a destination.
									tCr.RegisterAppInstance(sAppServ.Name, ref newAppInstance, Win32Api.GetCurrentUser(), null);

									//Add Client Remoting Cataloque
									ClientRemotingConfiguration cc = ClientRemotingConfiguration.GetClientRemotingCataloque();

									// Replaces the catalogue entry for the old Id so that it
									// points at the target coordinator's name and port.
									cc.RemotingClients.ChangeApplicationInstance(AppInstanceId, tCo.Name, Convert.ToInt32(tCo.Port), newAppInstance);
									cc.SetClientRemotingCataloque();

									//Update Framework Components View
									loadFrameworkComponents(true);

								}
							}
						}
					}
					else
					{
						throw new Exception("The Application Server of the Instance must be directed to the local machine.");
					}
				}

				if (e.Data.GetDataPresent("CF_VSREFPROJECTITEMS"))
				{
					// The payload is read as UTF-16 text and split on '|', and the third field
					// becomes the file path with NUL characters removed. Example:
					// "a|b|C:\x.svd\0\0" gives "C:\x.svd". With fewer than three fields an index
					// exception reaches the catch below.
					MemoryStream mem = e.Data.GetData("CF_VSREFPROJECTITEMS") as MemoryStream;
					byte[] bLocalFile = new byte[mem.Length];
					mem.Read(bLocalFile, 0, (int)mem.Length);
					string localfile = System.Text.Encoding.Unicode.GetString(bLocalFile).Split('|')[2].Replace("\0", "");
					AddMetadataToRepository(localfile);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				resetSelectedNode();
				OnEndProcessing();
			}
		}

		#endregion

		#region MenuItemsForAccess

		/// <summary>
		/// Flips the access flag of the selected application node on its server's coordinator. The
		/// local flag and the node Tag are updated only after the remote call returns. If the
		/// coordinator is not alive, nothing changes.
		/// </summary>
		private void onToggleApplicationAccess(Object sender, System.EventArgs e)
		{
			try
			{
				MenuItem item = (MenuItem)sender;

				TreeNode sTreeNode = this.objectTree.SelectedNode;
				ServiceObjectModelServerInformation sci = (ServiceObjectModelServerInformation)TreeViewHelper.GetTagTypeNode(sTreeNode, typeof(ServiceObjectModelServerInformation));
				ServiceObjectModelComponentRepository iNetCrApi = ServiceObjectModelComponentRepository.GetCoordinatorInstance(sci.Name, sci.Port, sci.NetworkCredentials);

				if (iNetCrApi.IsAlive())
				{
					ApplicationBaseService appInstService = sTreeNode.Tag as ApplicationBaseService;
					iNetCrApi.ChangeAccess(appInstService, !appInstService.AccessEnabled);

					appInstService.AccessEnabled = !appInstService.AccessEnabled;
					sTreeNode.Tag = appInstService;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		#endregion

		#region Control Event's

		/// <summary>
		/// Returns true when the repository reports the metadata as consistent with the
		/// destination. Otherwise it shows the delta report and returns whether the user pressed
		/// OK. Exceptions from the repository reach the caller after the progress bar is stopped.
		/// </summary>
		private bool CheckConsistency(ServiceObjectModelComponentRepository iNetCrApi, ComponentInformation BusinessEntity, DestinationDetails DestinationDetails)
		{
			GeneralProgressBar sqlProgressBar = new GeneralProgressBar("Processing Delta Check. Please wait...");
			// Repaints the control before the blocking repository call.
			Refresh();

			string consistencyCheck = null;

			try
			{
				ApplicationComponent aspBaseInfo = new ApplicationComponent();
				aspBaseInfo.Metadata = BusinessEntity;

				if (!(iNetCrApi.CheckConsistency(aspBaseInfo, DestinationDetails, ref consistencyCheck)))
				{
					// The progress bar is stopped before the modal report opens, and the finally
					// block stops it a second time.
					sqlProgressBar.StopThread();

					frmConsistencyCheck frm = new frmConsistencyCheck();
					frm.BindXml(consistencyCheck, true);
					return (frm.ShowDialog() == DialogResult.OK);
				}
			}
			finally
			{
				sqlProgressBar.StopThread();
			}

			return true;
		}

		/// <summary>
		/// Moves a service to another destination after an optional delta check. It then copies the
		/// new DestinationId into the node's Tag and into the tags of the node's ApplicationService
		/// children.
		/// </summary>
		private void ChangeDestination(ServiceObjectModelComponentRepository iNetCrApi, ApplicationBaseService baseInfo, DestinationDetails DestinationDetails, TreeNode Node, bool NoConsistencyCheck)
		{
			GeneralProgressBar sqlProgressBar = new GeneralProgressBar("Processing Delta Check. Please wait...");
			Refresh();

			try
			{
				bool changeDestionation = true;
				string consistencyCheck = String.Empty;

				// The report is shown only when NoConsistencyCheck is false and the check fails.
				// In every other case the destination is changed without asking.
				if (!((NoConsistencyCheck) || (iNetCrApi.CheckConsistency(baseInfo, DestinationDetails, ref consistencyCheck))))
				{
					sqlProgressBar.StopThread();

					frmConsistencyCheck frm = new frmConsistencyCheck();
					frm.BindXml(consistencyCheck, true);
					changeDestionation = (frm.ShowDialog() == DialogResult.OK);
				}

				if (changeDestionation)
				{
					iNetCrApi.ChangeDestination(baseInfo, DestinationDetails.DestinationId);
					baseInfo.DestinationId = DestinationDetails.DestinationId;
					Node.Tag = baseInfo;

					// Only direct children are updated, and child nodes that are not
					// ApplicationService are left unchanged.
					foreach (TreeNode node in Node.Nodes)
					{
						if (node.Tag is ApplicationService)
						{
							ApplicationService aspBaseInfo = node.Tag as ApplicationService;
							aspBaseInfo.DestinationId = DestinationDetails.DestinationId;
							node.Tag = aspBaseInfo;
						}
					}
				}
			}
			finally
			{
				sqlProgressBar.StopThread();
			}
		}

		#endregion
	}
	#endregion
}
