/*
 * Runs the context-menu tasks of the object explorer tree. Each handler reads the selected node's
 * Tag, or the clicked MenuItem's text, to decide what to act on. It then calls a component
 * repository, opens a dialog, or drives the Visual Studio automation object held in the
 * application field. Repository handlers use a local repository when the enclosing server node's
 * name matches this machine's host name, and a remote coordinator instance otherwise. Template
 * metadata is stored under ComponentRepository/<parent guid>/<generator guid>, the same folder in
 * which AddInterfaceToProject places the generated DLL. The handlers report failures in a message
 * box instead of letting them escape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Schema;
using SourceCode.ServiceObjectModel.Core;
using SourceCode.ServiceObjectModel.Core.Platform;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.ServiceObjectModel.Core.CodeGenerator;
using SourceCode.ServiceObjectModel.UI.Shared;
using SourceCode.ServiceObjectModel.UI.Shared.Wizard.Generator;
using SourceCode.ServiceObjectModel.UI.Shared.Wizard.MessageGenerator;
using SourceCode.ServiceObjectModel.Server.Repository;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Server.Repository.Helper;
using SourceCode.ServiceObjectModel.Server.UI.Admin;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;
using SourceCode.ServiceObjectModel.Server.Runtime.Service.Parser;
using SourceCode.ServiceObjectModel.Server.Proxy.Local;
using SourceCode.ServiceObjectModel.Developer.UI.Contract;
using SourceCode.ServiceObjectModel.Developer.Designer;
using Vsip.ServiceObjectModelComposer.UI;
using Vsip.ServiceObjectModelComposer.Helper;
using XPTable.Models;
using XPTable.Editors;
using QWhale.Editor;
using EnvDTE;
using VSLangProj;
using Microsoft.VisualStudio.Shell.Interop;

namespace ServiceObjectModelObjectExplorer
{
    /// <summary>
    /// Summary description for ServiceObjectModelExplorer.
    /// </summary>
    public partial class ServiceObjectModelExplorer : UserControl
    {
        #region "Tasks"

        #region "Service Account"

        /// <summary>
        /// Switches the destination of the selected application node to the one named by the
        /// clicked menu item. The menu text holds three '|'-separated parts: connector, system
        /// class and destination name, for example "ConnA|ClassB|DestC". A menu item that is
        /// already checked is ignored, so picking the current destination does nothing.
        /// </summary>
        private void onChangeDestination(object sender, EventArgs e)
        {
            try
            {
                MenuItem item = (MenuItem)sender;
                if (item.Checked == false)
                {
                    // With fewer than three parts, the indexing below throws
                    // IndexOutOfRangeException, and the catch at the end reports it.
                    string[] destination = item.Text.Split('|');

                    TreeNode node = this.objectTree.SelectedNode;
                    // Walks up from the selected node to the server node, whose connectors, name,
                    // port and credentials drive the rest of the method.
                    ServiceObjectModelServerInformation serverinfo = (ServiceObjectModelServerInformation)TreeViewHelper.GetTagTypeNode(node, typeof(ServiceObjectModelServerInformation));
                    ServiceObjectModelComponentRepository repository = null;

                    //initialize repository
                    if (serverinfo.Name.ToLower() == Win32Api.GetHostIpAndName().HostName.ToLower())
                        repository = new ServiceObjectModelComponentRepository();
                    else
                        repository = ServiceObjectModelComponentRepository.GetCoordinatorInstance(serverinfo.Name, serverinfo.Port, serverinfo.NetworkCredentials);

                    //get connector from specific destination
                    if (repository.IsAlive())
                    {
                        // Finds the destination by trimmed-name matches at each level, so stray
                        // spaces around the '|' separators still match.
                        foreach (Connector connector in serverinfo.Connectors)
                        {
                            if(connector.Name.Trim() == destination[0].Trim())
                            {
                                foreach(Systemclass systemclass in connector.DestinationClasses)
                                {
                                    if(systemclass.Name.Trim() == destination[1].Trim())
                                    {
                                        foreach (Destination dest in systemclass.Destinations)
                                        {
                                            if (dest.Name.Trim() == destination[2].Trim())
                                            {
                                                // The login dialog is bound to the chosen connector,
                                                // system class, destination name and database id.
                                                // Its DestinationDetails are used only after the
                                                // user confirms with OK.
                                                frmLoginToDestination logondest = new frmLoginToDestination();
                                                logondest.LoadDestinations(serverinfo.Name, serverinfo.Port);
                                                logondest.BindDestination(connector.Name, systemclass.Name, dest.Name, dest.SqlId);
                                                if (logondest.ShowDialog() == DialogResult.OK)
                                                {
                                                    this.Refresh();

                                                    // The answer becomes the flag handed to
                                                    // ChangeDestination: it is true when the user
                                                    // answers No and false when the user answers Yes.
                                                    bool isCheckDelta = MessageBox.Show("Do you want to check Deltas for Application Business Entities?", Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No;
                                                    // A single service node is changed directly.
                                                    if (node.Tag is ApplicationBaseService)
                                                    {
                                                        ApplicationBaseService applicationBaseService = node.Tag as ApplicationBaseService;
                                                        ChangeDestination(repository, applicationBaseService, logondest.DestinationDetails, node, isCheckDelta);
                                                    }
                                                    // For an application instance, every direct child
                                                    // tagged as ApplicationBaseService is changed with
                                                    // the same login details and flag. Deeper
                                                    // descendants are not visited.
                                                    if (node.Tag is ApplicationInstance)
                                                    {
                                                        foreach (TreeNode currentNode in node.Nodes)
                                                        {
                                                            if (currentNode.Tag is ApplicationBaseService)
                                                            {
                                                                ApplicationBaseService applicationBaseService = currentNode.Tag as ApplicationBaseService;
                                                                ChangeDestination(repository, applicationBaseService, logondest.DestinationDetails, currentNode, isCheckDelta);
                                                            }
                                                        }
                                                    }
                                                }
                                                // Leaves only the destination loop; the system class
                                                // and connector loops keep iterating over their
                                                // remaining entries.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region "iNet Test Cockpit"
        /// <summary>
        /// Pulls the function name out of a tree label. Everything from the first '(' onward is
        /// kept, then all parentheses are removed and the result is trimmed. For example, "Label
        /// (FUNC_A)" becomes "(FUNC_A)" and then "FUNC_A". A label without '(' is only trimmed.
        /// </summary>
        private string getAbapName(string _nodeText)
        {
            try
            {
                string orgName = _nodeText;
                if (_nodeText.IndexOf("(") > -1)
                {
                    orgName = orgName.Substring(orgName.IndexOf("("));
                }
                return orgName.Replace("(", "").Replace(")", "").Trim();
            }
            catch
            {
                // Any failure, such as a null label, is rethrown as a generic exception with a
                // fixed message, so callers never see the underlying error.
                throw new Exception("The original Function name could not be retrieved.");
            }
        }

        /// <summary>
        /// Opens a test window for the selected node. It fills a TestCockpitCredentials object from
        /// the node's tag type and opens the query test form when a query is known, otherwise the
        /// function test form. The tag checks are independent ifs, and at most one matches a given
        /// tag.
        /// </summary>
        private void miStartTestCockpit(object sender, EventArgs e)
        {
            try
            {
                DestinationDetails destinationDetails = null;
                TestCockpitCredentials credentials = new TestCockpitCredentials();

                var node = this.objectTree.SelectedNode;
                // A query node supplies both the query and the user's destination credentials.
                if (node.Tag is QueryInformation)
                {
                    credentials.QueryInformation = node.Tag as QueryInformation;
                    destinationDetails = this.getUserCredentials(this.objectTree.SelectedNode);
                }
                if (node.Tag is ReflectedModule)
                {
                    var module = node.Tag as ReflectedModule;
                    // For a module, the first reflected query is used and no destination details
                    // are collected. An empty query list throws here and is reported by the catch.
                    credentials.QueryInformation = ((ArrayList)module.ReflectedQueries)[0] as QueryInformation;
                }
                if (node.Tag is ReflectedFunction)
                {
                    // A reflected function only supplies its name as the single method to test.
                    var module = node.Tag as ReflectedFunction;
                    if (module != null)
                    {
                        credentials.Methodnames = new string[1];
                        credentials.Methodnames[0] = module.Name;
                    }
                }
                // Enum-tagged nodes look up stored credentials first and fall back to the
                // destination id of the enclosing module.
                if (node.Tag is eTagInformation)
                {
                    destinationDetails = this.getUserCredentials(this.objectTree.SelectedNode);
                    if (destinationDetails == null)
                    {
                        ServiceObjectModelServerInformation serverTag = (ServiceObjectModelServerInformation)TreeViewHelper.GetTagTypeNode(node, typeof(ServiceObjectModelServerInformation));
                        SourceCode.ServiceObjectModel.Server.Repository.Information.Module moduleTag = (SourceCode.ServiceObjectModel.Server.Repository.Information.Module)TreeViewHelper.GetTagTypeNode(node, typeof(SourceCode.ServiceObjectModel.Server.Repository.Information.Module));

                        if (moduleTag != null)
                        {
                            destinationDetails = new DestinationDetails();
                            // The module's destination id is used only when the server name equals
                            // the host name exactly; this comparison is case-sensitive, unlike the
                            // ones in onChangeDestination. Otherwise the id is 0. When no module
                            // node is found, destinationDetails stays null and no method names are
                            // set.
                            destinationDetails.SqlId = (serverTag.Name == Win32Api.GetHostIpAndName().HostName) ? ((BaseInfo)moduleTag).DestinationId : 0;
                        }
                    }

                    if (destinationDetails != null)
                    {
                        // For a test table node, each child label contributes one method name. For
                        // example, three children give a three-element Methodnames array in tree
                        // order.
                        if (((int)node.Tag) == (int)eTagInformation.testRFCTable)
                        {
                            int iCountNodes = node.Nodes.Count;

                            if (iCountNodes > 0)
                            {
                                credentials.Methodnames = new string[iCountNodes];
                                // The counter is reused as the write index for the loop.
                                iCountNodes = 0;

                                foreach (TreeNode currentNode in node.Nodes)
                                {
                                    credentials.Methodnames[iCountNodes] = getAbapName(currentNode.Text);
                                    iCountNodes++;
                                }
                            }
                        }
                        // A single method node contributes its own label as the only method name.
                        if ((eTagInformation)node.Tag == eTagInformation.isMethod)
                        {
                            credentials.Methodnames = new string[1];
                            credentials.Methodnames[0] = getAbapName(node.Text);
                        }
                    }
                }

                // Copies destination id, language, user, password and the without-credentials
                // flag. When destinationDetails is null, these stay at their defaults.
                if (destinationDetails != null)
                {
                    credentials.DestinationId = destinationDetails.SqlId;
                    credentials.UserLanguage = destinationDetails.Language;
                    credentials.UserName = destinationDetails.Username;
                    credentials.UserPassword = destinationDetails.Password;
                    credentials.WithoutCredentials = destinationDetails.WithoutUserCredentials;
                }

                // Both forms are shown modeless, so this handler returns while the form stays
                // open.
                if (credentials.QueryInformation != null)
                {
                    cydaNia.frmTestQuery frmTestQuery = new cydaNia.frmTestQuery();
                    frmTestQuery.SetCredentials(credentials);
                    frmTestQuery.Show();

                }
                else
                {
                    cydaNia.frmTestBapi frmTestBapi = new cydaNia.frmTestBapi();
                    frmTestBapi.SetCredentials(credentials);
                    frmTestBapi.Show();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Developer Wizard
        /// <summary>
        /// Builds the service DLL for a template and references it from a Visual Studio project.
        /// For a repository root R, parent guid P, generator guid G and file "Orders.svd", the DLL
        /// path is R\P\G\Orders.dll.
        /// </summary>
        private void AddInterfaceToProject(ComponentTemplate compInfo, EnvDTE.Project Project)
        {
            try
            {
                #region "Generate Framework DLL if not exists"
                // The generator is created for the VB project type whatever the template's own
                // ProjectType is.
                Generator generator = new Generator(ProjectType.VB);

                string dllFile = Path.Combine(Registry.ComponentRepository(), compInfo.Metadata.ParentGuid.ToString());
                dllFile = Path.Combine(dllFile, compInfo.Metadata.GeneratorInformation.Guid.ToString());
                dllFile = Path.Combine(dllFile, Path.GetFileNameWithoutExtension(compInfo.Filename) + ".dll");

                // An empty return string means success; any other text is the generator's error
                // message and aborts before the project is touched.
                string sError = generator.GenerateService(false, compInfo.Metadata, dllFile, false);

                if (sError != string.Empty)
                {
                    throw new Exception(sError);
                }
                #endregion

                #region "Add interface to project"
                // Failures while changing references or registering the entity are swallowed by
                // the empty catch, so they produce no message.
                try
                {
                    if (Project.Object is VSProject)
                    {
                        VSLangProj.VSProject vsProject = (VSLangProj.VSProject)Project.Object;
                        // The core assembly is referenced so the generated DLL's types resolve in
                        // the project.
                        vsProject.References.Add(Path.Combine(Registry.CoreAssemblies(), "SourceCode.ServiceObjectModel.Core.dll"));
                        // An existing reference with the DLL's assembly name is removed first, so
                        // the freshly generated file replaces it instead of being skipped as a
                        // duplicate.
                        Reference existingReference = vsProject.References.Find(Path.GetFileNameWithoutExtension(dllFile));
                        if (existingReference != null)
                        {
                            existingReference.Remove();
                        }
                        vsProject.References.Add(dllFile);
                    }

                    // Runs even when the project is not a VSProject, in which case no references
                    // were changed.
                    AddEntityToApplicationServer(Project, compInfo);
                }
                catch { }
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Adds a SolutionItems section to the open solution by editing the .sln text directly, and
        /// returns the solution-items project. All open documents are saved, and the solution is
        /// closed before the file is rewritten and reopened afterwards.
        /// </summary>
        private EnvDTE.Project CreateNewSolutionItems()
        {
            char c = '\t';
            // "EndGlobal\W" needs a non-word character after EndGlobal, so "EndGlobalSection"
            // (followed by 'S') never matches. Only the closing EndGlobal line, followed by a line
            // break, does.
            string SolutionItemPattern = "EndGlobal\\W";
            // The replacement puts an empty tab-indented GlobalSection(SolutionItems) block in
            // front of EndGlobal. The matched non-word character is consumed, so for
            // "EndGlobal\r\n" only the "\n" remains after the new text.
            string SolutionItemReplace = c.ToString() + "GlobalSection(SolutionItems) = postSolution" + Environment.NewLine + c.ToString() + "EndGlobalSection" + Environment.NewLine + "EndGlobal";

            string fileContent;
            EnvDTE._DTE dte = (EnvDTE._DTE)application;
            dte.ExecuteCommand("File.SaveAll", "");

            string filename = dte.Solution.FullName;
            // Closing with true saves the solution first, so the file read below holds its latest
            // state.
            dte.Solution.Close(true);

            try
            {
                Regex sRegex = new Regex(SolutionItemPattern);
                StreamReader o_Stream = File.OpenText(filename);
                fileContent = o_Stream.ReadToEnd();
                o_Stream.Close();

                // Regex.Replace rewrites every match, although a well-formed solution file has one
                // EndGlobal.
                fileContent = sRegex.Replace(fileContent, SolutionItemReplace);
                File.Delete(filename);
                StreamWriter w_Stream = File.CreateText(filename);
                w_Stream.Write(fileContent);
                w_Stream.Flush();
                w_Stream.Close();
            }
            finally
            {
                // Reopening sits in finally, so the solution is loaded again even when reading or
                // writing the file fails.
                dte.Solution.Open(filename);
            }
            // The project item named "<SolnItems>" is looked up after reopening; the section
            // written above makes it available.
            return dte.Solution.Item("<SolnItems>");
        }

        #endregion;

        #region "IIS Publishing"
        /// <summary>
        /// Publishes the selected template through the IIS dialog. The tree is reloaded only when
        /// the dialog returns OK; other tag types do nothing.
        /// </summary>
        private void onPublishToIIS(object sender, EventArgs e)
        {
            try
            {
                frmPublishToIIS publish2iis = new frmPublishToIIS();

                ComponentTemplate compTemplate = this.objectTree.SelectedNode.Tag as ComponentTemplate;
                if (compTemplate != null)
                {
                    publish2iis.BindBusinessEntity(compTemplate);
                    if (publish2iis.ShowDialog() == DialogResult.OK)
                        this.loadFrameworkComponents(true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("The Service Object could not be published to IIS.\n" + ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region "System Authentication"
        /// <summary>
        /// Republishes the selected template by its guid; nodes whose tag is not a
        /// ComponentTemplate are ignored.
        /// </summary>
        private void onPublishAsServiceObject(object sender, EventArgs e)
        {
            try
            {
                ComponentTemplate compTemplate = this.objectTree.SelectedNode.Tag as ComponentTemplate;

                if (compTemplate != null)
                    this.RefreshAndPublish(compTemplate.Guid);
            }
            catch (Exception ex)
            {
                MessageBox.Show("The Service Object could not be published.\n" + ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region "Framework Components"
        /// <summary>
        /// Editing a template goes through the same path as adding it to the solution, which writes
        /// its metadata file and opens it in the IDE.
        /// </summary>
        private void onEditComponentTemplate(object sender, EventArgs e)
        {
            this.onAddToSolution(sender, e);
        }

        /// <summary>
        /// Generates PDF documentation from the template metadata and opens the file with the
        /// shell's default handler. It does so only when the generator reports a path that exists.
        /// </summary>
        private void onShowTemplateDocumentation(object sender, EventArgs e)
        {
            try
            {
                if (this.objectTree.SelectedNode.Tag is ComponentTemplate)
                {
                    ComponentTemplate compTemplate = (ComponentTemplate)this.objectTree.SelectedNode.Tag;
                    string docName = null;
                    SourceCode.ServiceObjectModel.Core.Documentation.PdfDocumentation.GetInstance().CreateDocumentation(compTemplate.Metadata, out docName);
                    if (File.Exists(docName))
                    {
                        System.Diagnostics.Process.Start(docName);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Can not start the pdf Documentation.\n" + ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Runs a delta check of the selected template against a destination chosen in the login
        /// dialog. It uses the local repository only.
        /// </summary>
        private void onConsistencyCheck(object sender, EventArgs e)
        {
            try
            {
                // A direct cast, so a tag of another type throws InvalidCastException and is
                // reported by the catch.
                ComponentTemplate compTemplate = (ComponentTemplate)this.objectTree.SelectedNode.Tag;
                if (compTemplate != null)
                {
                    ServiceObjectModelComponentRepository repository = new ServiceObjectModelComponentRepository();
                    if (repository.IsAlive())
                    {
                        frmLoginToDestination logondest = new frmLoginToDestination();
                        logondest.LoadDestinations();
                        // -1 is passed as the destination to bind, and the dialog is loaded with
                        // its parameterless LoadDestinations.
                        logondest.BindDestination(-1);
                        if (logondest.ShowDialog() == DialogResult.OK)
                        {
                            this.Refresh();
                            // The progress bar is created before the check runs and is stopped in
                            // every path below.
                            GeneralProgressBar gen = new GeneralProgressBar("Processing Delta Check. Please wait...");
                            this.Refresh();

                            try
                            {
                                // The template's metadata is wrapped in an ApplicationComponent
                                // because CheckConsistency takes a component.
                                ApplicationComponent comp = new ApplicationComponent();
                                comp.Metadata = compTemplate.Metadata;

                                string sXml;
                                // A false result means findings exist; sXml then holds them for
                                // the results dialog, and the handler returns without the success
                                // message.
                                if (!repository.CheckConsistency(comp, logondest.DestinationDetails, out sXml))
                                {
                                    //Close Progress bar
                                    gen.StopThread();

                                    frmConsistencyCheck frmCheck = new frmConsistencyCheck();
                                    frmCheck.BindXml(sXml, false);
                                    frmCheck.ShowDialog();
                                    return;
                                }
                            }
                            finally
                            {
                                //Close Progress bar
                                gen.StopThread();
                            }

                            // Pauses 200 ms after the progress bar stops, then repaints and brings
                            // this control to the front before the success message.
                            System.Threading.Thread.Sleep(200);

                            //Refresh Main Window
                            this.Refresh();
                            this.BringToFront();

                            MessageBox.Show("Delta Check returned no Errors/Warnings.", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Toggles bit 2 of the template's LockIndicator, stores it in the database and updates the
        /// node image.
        /// </summary>
        private void onSetLockState(object sender, EventArgs e)
        {
            try
            {
                ComponentTemplate compTemplate = this.objectTree.SelectedNode.Tag as ComponentTemplate;
                if (compTemplate != null)
                {
                    ServiceObjectModelComponentRepository repository = new ServiceObjectModelComponentRepository();

                    // The old value is kept so the in-memory flag can be restored if the database
                    // update fails.
                    int iTmp = compTemplate.LockIndicator;
                    if ((compTemplate.LockIndicator & 2) == 2)
                        compTemplate.LockIndicator = compTemplate.LockIndicator & ~2;
                    else
                        compTemplate.LockIndicator = compTemplate.LockIndicator | 2;

                    if (!repository.SetLockIndicator(compTemplate.Guid, compTemplate.LockIndicator))
                    {
                        compTemplate.LockIndicator = iTmp;
                        throw new Exception("The Service Object could not be locked on Database.");
                    }

                    // Image index from the whole indicator value: 0 gives 18, only bit 2 gives 46,
                    // only bit 4 gives 47, and anything else gives 48. For example, 4 toggled with
                    // bit 2 becomes 6, which falls to the default 48.
                    int index = 18;
                    switch (compTemplate.LockIndicator)
                    {
                        case 0: index = 18; break;
                        case 2: index = 46; break;
                        case 4: index = 47; break;
                        default: index = 48; break;
                    }

                    // Both image indexes are set, so the icon stays the same when the node is
                    // selected.
                    this.objectTree.SelectedNode.ImageIndex = this.objectTree.SelectedNode.SelectedImageIndex = index;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Toggles bit 4 of LockIndicator, stores it and updates the node image with the same
        /// mapping as onSetLockState.
        /// </summary>
        private void onSetBlockState(object sender, EventArgs e)
        {
            try
            {
                ComponentTemplate compTemplate = this.objectTree.SelectedNode.Tag as ComponentTemplate;
                if (compTemplate != null)
                {
                    ServiceObjectModelComponentRepository repository = new ServiceObjectModelComponentRepository();

                    if ((compTemplate.LockIndicator & 4) == 4)
                        compTemplate.LockIndicator = compTemplate.LockIndicator & ~4;
                    else
                        compTemplate.LockIndicator = compTemplate.LockIndicator | 4;

                    // When the database update fails, the toggled value is not rolled back, unlike
                    // onSetLockState; the exception goes to the catch.
                    if (!repository.SetLockIndicator(compTemplate.Guid, compTemplate.LockIndicator))
                        throw new Exception("The Service Object could not be marked as private on Database.");

                    // Same value-to-image mapping: for example, 2 with bit 4 toggled on becomes 6,
                    // which maps to 48.
                    int index = 18;
                    switch (compTemplate.LockIndicator)
                    {
                        case 0: index = 18; break;
                        case 2: index = 46; break;
                        case 4: index = 47; break;
                        default: index = 48; break;
                    }

                    this.objectTree.SelectedNode.ImageIndex = this.objectTree.SelectedNode.SelectedImageIndex = index;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Copies the selected template as a new business template under a user-chosen name. The
        /// copy is uploaded to the repository and then written to the local component repository
        /// folder.
        /// </summary>
        private void onDuplicateComponentTemplate(object sender, EventArgs e)
        {
            try
            {
                // A direct cast; a non-template tag throws and is reported by the catch.
                ComponentTemplate compTemplate = (ComponentTemplate)objectTree.SelectedNode.Tag;
                if (compTemplate != null)
                {
                    ServiceObjectModelServerInformation serverinfo = (ServiceObjectModelServerInformation)TreeViewHelper.GetTagTypeNode(this.objectTree.SelectedNode, typeof(ServiceObjectModelServerInformation));
                    ServiceObjectModelComponentRepository repository = null;
                    //initialize repository
                    if (serverinfo.Name.ToLower() == Win32Api.GetHostIpAndName().HostName.ToLower())
                        repository = new ServiceObjectModelComponentRepository();
                    else
                        repository = ServiceObjectModelComponentRepository.GetCoordinatorInstance(serverinfo.Name, serverinfo.Port, serverinfo.NetworkCredentials);

                    if (repository.IsAlive())
                    {
                        frmAddApplicationInstance appInstance = new frmAddApplicationInstance();
                        // The name field is prefilled with "CopyOf" followed by the source
                        // template's name.
                        appInstance.AppicationName = "CopyOf" + compTemplate.Metadata.GeneratorInformation.Name;
                        if (appInstance.ShowDialog() == DialogResult.OK)
                        {
                            string error;
                            // The copy is built by writing the metadata to XML and parsing it
                            // back. It then gets the new name, the business template as parent,
                            // and fresh version and generator guids, so it does not collide with
                            // the source.
                            ComponentInformation compInfo = ComponentInformation.SetXml(compTemplate.Metadata.GetXml());
                            compInfo.GeneratorInformation.Name = appInstance.AppicationName;
                            compInfo.ParentGuid = ComponentTemplate.BusinessTemplateGUID;
                            compInfo.VersionGuid = Guid.NewGuid();
                            compInfo.GeneratorInformation.Guid = Guid.NewGuid();

                            //Enable Delta Check, when it is exist a same item
                            ConfirmationRecognizerClient onUploadConformationRecognizer = new ConfirmationRecognizerClient();
                            // The handler is attached before the upload so the repository can ask
                            // the user through UploadTemplateConfirmation during UploadTemplate.
                            onUploadConformationRecognizer.OnConfirmationByUser += new OnUserConfirmation(UploadTemplateConfirmation);
                            repository.OnConfirmationByUser = onUploadConformationRecognizer;

                            // Any extension typed by the user is dropped before ".svd" is
                            // appended, so "Orders.v2" is uploaded as "Orders.svd".
                            repository.UploadTemplate(Path.GetFileNameWithoutExtension(appInstance.AppicationName) + ".svd", compInfo, Win32Api.GetCurrentUser(), out error);
                            // An empty error string means the upload succeeded; only then is the
                            // local copy written and the tree reloaded.
                            if (error == string.Empty)
                            {
                                // Path is ComponentRepository/<parent guid>/<new generator guid>,
                                // matching the folder AddInterfaceToProject later reads the DLL
                                // from.
                                string templatePath = Path.Combine(Path.Combine(Registry.ComponentRepository(), compInfo.ParentGuid.ToString()), compInfo.GeneratorInformation.Guid.ToString());
                                Directory.CreateDirectory(templatePath);
                                ComponentInformation.SetMetadata(Path.Combine(templatePath, Path.GetFileNameWithoutExtension(appInstance.AppicationName) + ".svd"), System.Text.Encoding.UTF8.GetBytes(compInfo.GetXml()));

                                this.loadFrameworkComponents(true);
                            }
                            else
                                MessageBox.Show(error, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region "Developer Wizard"
        /// <summary>
        /// Writes the selected template's metadata to the component repository folder and adds that
        /// file to the open solution, then opens it in an editor window.
        /// </summary>
        private void onAddToSolution(object sender, EventArgs e)
        {
            try
            {
                if (this.objectTree.SelectedNode.Tag is ComponentTemplate)
                {
                    ComponentTemplate compTemplate = (ComponentTemplate)this.objectTree.SelectedNode.Tag;
                    if (compTemplate != null)
                    {
                        _DTE _dte = (_DTE)this.application;

                        //Check if it exists an opened Solution
                        if (!TreeViewHelper.CheckOpenedSolutions(_dte))
                        {
                            MessageBox.Show("You cannot add the template to the Solution explorer without an existing solution.", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        ComponentInformation compInfo = compTemplate.Metadata;
                        // Selecting the business template itself starts a new component instead of
                        // editing the template.
                        if (compTemplate.Metadata.GeneratorInformation.Guid == ComponentTemplate.BusinessTemplateGUID)
                        {
                            ServiceObjectModelServerInformation serverinfo = this.getLocalServerInfo();

                            // The new component's parent is the business template and it gets
                            // fresh generator and version guids. Namespace and name beautifying
                            // come from the local server's developer settings, and the project
                            // type is copied from the template.
                            compInfo = new ComponentInformation();
                            compInfo.ParentGuid = compTemplate.Metadata.GeneratorInformation.Guid;
                            compInfo.GeneratorInformation.Guid = Guid.NewGuid();
                            compInfo.VersionGuid = Guid.NewGuid();
                            compInfo.GeneratorInformation.Name = "NewBusinessComponent1";
                            compInfo.GeneratorInformation.Namespace = serverinfo.DeveloperInfo.Customnamespace;
                            compInfo.GeneratorInformation.BeautifyNames = serverinfo.DeveloperInfo.BeautifyNames;
                            compInfo.GeneratorInformation.ProjectType = compTemplate.Metadata.GeneratorInformation.ProjectType;
                        }

                        string templatePath = Path.Combine(Registry.ComponentRepository(), compInfo.ParentGuid.ToString());
                        templatePath = Path.Combine(templatePath, compInfo.GeneratorInformation.Guid.ToString());
                        // The folder is created before the name dialog, so cancelling below leaves
                        // an empty folder behind.
                        Directory.CreateDirectory(templatePath);

                        if (compTemplate.Metadata.GeneratorInformation.Guid == ComponentTemplate.BusinessTemplateGUID)
                        {
                            frmAddApplicationInstance appInstance = new frmAddApplicationInstance();
                            appInstance.AppicationName = "Service Object";
                            if (appInstance.ShowDialog() == DialogResult.OK)
                            {
                                compInfo.GeneratorInformation.Name = appInstance.AppicationName;
                                // The file name is the trimmed name with any extension removed,
                                // plus ".svd". For example, "Orders" gives ...\<guid>\Orders.svd.
                                templatePath = Path.Combine(templatePath, Path.GetFileNameWithoutExtension(appInstance.AppicationName.Trim()));
                                templatePath += ".svd";
                            }
                            else
                                return;
                        }
                        else
                            templatePath = Path.Combine(templatePath, compTemplate.Filename);

                        // The metadata XML is written as UTF-8 bytes, overwriting the template's
                        // own file when an existing template is edited.
                        ComponentInformation.SetMetadata(templatePath, System.Text.Encoding.UTF8.GetBytes(compInfo.GetXml()));

                        // AddExistingItem adds the file to the solution; a returned item is opened
                        // in the IDE and its window activated.
                        EnvDTE.ProjectItem newProjectItem = _dte.ItemOperations.AddExistingItem(templatePath);
                        if (newProjectItem != null)
                        {
                            Window _wind = newProjectItem.Open(null);
                            if (_wind != null)
                                _wind.Activate();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Adds the selected template's interface to the project whose name equals the clicked menu
        /// item's text. Only VSProject projects qualify, and the first match ends the search.
        /// </summary>
        private void onAddToProject(object sender, EventArgs e)
        {
            try
            {
                MenuItem menuItem = (MenuItem)sender;
                foreach (EnvDTE.Project Project in ((EnvDTE._DTE)this.application).Solution.Projects)
                {
                    //Check if Project is a VSProject Object
                    if (Project.Object is VSProject && Project.Name.Equals(menuItem.Text))
                    {
                        this.AddInterfaceToProject((ComponentTemplate)this.objectTree.SelectedNode.Tag, Project);
                        break;
                    }
                }
            }
            catch
            {
                // Any failure here shows a fixed message without the exception text. Errors inside
                // AddInterfaceToProject are already handled there.
                MessageBox.Show("The component could not be added to the choosen project.", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #endregion

    }
}
