/*
 * Builds the explorer's tree view from server repository data. One root lists the development-kit
 * connectors, system classes and destinations with their supported technologies; the other lists
 * the component repository and the application servers. LoadAllItems adds the two roots in a fixed
 * order, and loadDevelopmentKit and loadFrameworkComponents then fill objectTree.Nodes[0] and
 * Nodes[1] by position. Repository data flows down through showRepository, insertComponent and
 * insertModule. Each node's Tag holds the object it shows, and DUMMY_TAG children mark nodes whose
 * content is not built here.
 */
namespace ServiceObjectModelObjectExplorer
{
    using System;
    using System.ComponentModel;
    using Microsoft.VisualStudio.Shell;
    using System.Windows.Forms;
    using Vsip.ServiceObjectModelComposer.Helper;
    using Microsoft.VisualStudio.Shell.Interop;
    using System.Drawing.Design;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Timers;
    using EnvDTE;
    using SourceCode.ServiceObjectModel.Server;
    using SourceCode.ServiceObjectModel.Server.Runtime.Backend;
    using SourceCode.ServiceObjectModel.Server.Runtime.Service;
    using SourceCode.ServiceObjectModel.Server.Repository;
    using SourceCode.ServiceObjectModel.Server.Repository.Information;
    using SourceCode.ServiceObjectModel.Server.UI.Admin;
    using SourceCode.ServiceObjectModel.Server.UI.Wizards;
    using SourceCode.ServiceObjectModel.Development.UI.Shared;
    using SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects;
    using SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types;
    using SourceCode.ServiceObjectModel.Development.SDK.BaseCode;
    using SourceCode.UI.XPExplorerBar;

    using VSLangProj;
    using SourceCode.ServiceObjectModel.Core;
    using SourceCode.ServiceObjectModel.Core.Configuration;
    using SourceCode.ServiceObjectModel.Core.Metadata;
    using System.Security.Principal;
    using ServiceObjectModelWizard;


    public partial class ServiceObjectModelExplorer : System.Windows.Forms.UserControl
    {
        #region Repository

        /// <summary>
        /// Adds one node for a reflected module under its component node and builds the module's
        /// types, selection fields and methods beneath it. Each leaf's Tag is the metadata object
        /// it shows, so selection handlers can read it back. Sub-groups appear only when their
        /// source collection has entries, so a module with no structures, no selected query fields
        /// and no functions ends up as a bare node.
        /// </summary>
        private void insertModule(System.Windows.Forms.TreeNode compNode, SourceCode.ServiceObjectModel.Core.Metadata.ReflectedModule module)
        {
            // Computed first so the module's icon can be chosen at the end, once all children are
            // in place.
            bool isWizard = module.PackageType == SupportedPackages.Wizards;

            System.Windows.Forms.TreeNode moduleNode = compNode.Nodes.Add(module.GeneratorInformation.Name);
            moduleNode.Tag = module;
            System.Windows.Forms.TreeNode typesNode = null;

            // The "Types" group is created only when there is at least one structure. typesNode
            // stays null otherwise, and both blocks below skip on that null.
            if (module.Structures.Count > 0)
            {
                typesNode = moduleNode.Nodes.Add("Types");
                typesNode.ImageIndex = 27;
                typesNode.SelectedImageIndex = 27;
            }
            if (typesNode != null)
            {
                // Every structure is listed here under "Structures" and again under "Tables", so
                // the same ReflectedStructure object ends up as the Tag of two different nodes.
                System.Windows.Forms.TreeNode structuresNode = typesNode.Nodes.Add("Structures");
                structuresNode.ImageIndex = 28;
                structuresNode.SelectedImageIndex = 28;
                foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedStructure structure in module.Structures)
                {
                    System.Windows.Forms.TreeNode structureNode = new TreeNode(structure.FriendlyName);
                    structureNode.ImageIndex = 31;
                    structureNode.SelectedImageIndex = 31;
                    structureNode.Tag = structure;
                    structuresNode.Nodes.Add(structureNode);
                }
            }

            if (typesNode != null)
            {
                System.Windows.Forms.TreeNode tablesNode = typesNode.Nodes.Add("Tables");
                tablesNode.ImageIndex = 29;
                tablesNode.SelectedImageIndex = 29;
                foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedStructure collection in module.Structures)
                {
                    // The table entry reuses the structure's friendly name with "Collection"
                    // prepended and no separator. For example, a structure named "Order" shows as
                    // "CollectionOrder".
                    System.Windows.Forms.TreeNode collectionNode = new TreeNode("Collection" + collection.FriendlyName);
                    collectionNode.ImageIndex = 30;
                    collectionNode.SelectedImageIndex = 30;
                    collectionNode.Tag = collection;
                    tablesNode.Nodes.Add(collectionNode);
                }
            }

            // Only the first query in ReflectedQueries is read, and the "as" cast yields null if
            // that entry is not a ReflectedQuery.
            if (module.ReflectedQueries.Count > 0)
            {
                // This node is built detached and attached only after filtering, so a query whose
                // fields are all unselected adds no empty group.
                System.Windows.Forms.TreeNode selectNode = new TreeNode("Selection Fields");
                selectNode.ImageIndex = 30;
                selectNode.SelectedImageIndex = 30;
                foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedSelectionField reflectedSelect in (module.ReflectedQueries[0] as SourceCode.ServiceObjectModel.Core.Metadata.ReflectedQuery).SelectionFields)
                {
                    // Only fields flagged as selected are shown. The Tag keeps the field object
                    // itself.
                    if (reflectedSelect.IsSelected)
                    {
                        System.Windows.Forms.TreeNode structureNode = new TreeNode(reflectedSelect.FriendlyName);
                        structureNode.ImageIndex = 42;
                        structureNode.SelectedImageIndex = 42;
                        structureNode.Tag = reflectedSelect;
                        selectNode.Nodes.Add(structureNode);
                    }
                }
                if (selectNode.Nodes.Count > 0)
                {
                    moduleNode.Nodes.Add(selectNode);
                }
            }

            // CustomFunctions may be null, so it is tested before Count. The group appears if
            // either reflected or custom functions exist.
            if (module.ReflectedFunctions.Count > 0 || (module.CustomFunctions != null && module.CustomFunctions.Count > 0))
            {
                System.Windows.Forms.TreeNode methodsNode = moduleNode.Nodes.Add("Methods");
                methodsNode.ImageIndex = 22;
                methodsNode.SelectedImageIndex = 22;
                foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedFunction function in module.ReflectedFunctions)
                {
                    System.Windows.Forms.TreeNode methodNode = new TreeNode(function.FriendlyName);
                    methodNode.ImageIndex = 23;
                    methodNode.SelectedImageIndex = 23;
                    methodNode.Tag = function;
                    methodsNode.Nodes.Add(methodNode);
                }

                // Custom functions share the "Methods" group with the reflected ones and are told
                // apart only by image 16 versus 23 and by the type of their Tag.
                if (module.CustomFunctions != null)
                {
                    foreach (CustomFunction function in module.CustomFunctions)
                    {
                        System.Windows.Forms.TreeNode methodNode = new TreeNode(function.FriendlyName);
                        methodNode.ImageIndex = 16;
                        methodNode.SelectedImageIndex = 16;
                        methodNode.Tag = function;
                        methodsNode.Nodes.Add(methodNode);
                    }
                }
            }


            // Set last, after the children are built. Wizard-package modules get image 6 and all
            // others get image 19.
            moduleNode.ImageIndex = moduleNode.SelectedImageIndex = isWizard ? 6 : 19;

        }

        /// <summary>
        /// Adds a repository component under tcomponents and groups templates that share a
        /// VersionGuid. On the first duplicate, the existing node becomes a group tagged with the
        /// Guid, and its old content moves into a history child labelled with its version. Later
        /// duplicates find that Guid-tagged group and go inside it. Example: "Orders" v1 is shown
        /// plainly; when v2 with the same guid arrives, the old node becomes a group holding
        /// "Orders (v1)" and "Orders (v2)".
        /// </summary>
        private void insertComponent(System.Windows.Forms.TreeNode tcomponents, SourceCode.ServiceObjectModel.Server.Repository.Information.ComponentTemplate comp)
        {
            bool bIsVersionedGUID = false;
            // The scan stops at the first match. When one is found, tcomponents is redirected to
            // the group node so the new component is added inside it rather than beside it.
            foreach (System.Windows.Forms.TreeNode node in tcomponents.Nodes)
            {
                if (node.Tag is SourceCode.ServiceObjectModel.Server.Repository.Information.ComponentTemplate)
                {
                    SourceCode.ServiceObjectModel.Server.Repository.Information.ComponentTemplate temptemplate = (node.Tag as SourceCode.ServiceObjectModel.Server.Repository.Information.ComponentTemplate);
                    if (temptemplate.Metadata.VersionGuid == comp.Metadata.VersionGuid)
                    {
                        // The history node copies the old node's icon, text plus version, Tag and
                        // cloned children, so nothing visible is lost when the original node is
                        // turned into a group.
                        System.Windows.Forms.TreeNode historyNode = new TreeNode();
                        historyNode.ImageIndex = historyNode.SelectedImageIndex = node.ImageIndex;
                        historyNode.Text = temptemplate.Metadata.GeneratorInformation.Name + " (" + temptemplate.Metadata.ComponentDocumentation.Version + ")";
                        historyNode.Tag = temptemplate;
                        foreach (System.Windows.Forms.TreeNode n in node.Nodes)
                        {
                            historyNode.Nodes.Add(n.Clone() as System.Windows.Forms.TreeNode);
                        }
                        node.ImageIndex = node.SelectedImageIndex = 45;
                        // The group's Tag changes from a ComponentTemplate to the Guid. This is
                        // what lets the second test below recognise the group when later versions
                        // arrive.
                        node.Tag = temptemplate.Metadata.VersionGuid;
                        // Children are cleared only after cloning, because Clear would otherwise
                        // drop the subtree being copied.
                        node.Nodes.Clear();
                        node.Nodes.Add(historyNode);
                        tcomponents = node;
                        bIsVersionedGUID = true;
                        break;
                    }
                }
                // Matches a group node created by an earlier call for the same VersionGuid.
                if(node.Tag is Guid && (Guid)node.Tag == comp.Metadata.VersionGuid)
                {
                    tcomponents = node;
                    bIsVersionedGUID = true;
                    break;
                }
            }
            // The image reflects the lock state. Any value other than 0, 2 or 4 falls to the
            // default branch and gets image 48.
            int imgIndex = 18;
            switch(comp.LockIndicator)
            {
                case 0://Not_Locked = 0
                    imgIndex = 18;
                    break;
                case 2://Checked_Out = 2
                    imgIndex = 46;
                    break;
                case 4://Locked = 4
                    imgIndex = 47;
                    break;
                default://Parent_Locked = 16
                    imgIndex = 48;
                    break;
            }
            // A version suffix is appended only when the component sits in a version group. An
            // unrelated component keeps its plain generator name.
            System.Windows.Forms.TreeNode compNode = tcomponents.Nodes.Add(comp.Metadata.GeneratorInformation.Name + (bIsVersionedGUID ? " (" + comp.Metadata.ComponentDocumentation.Version + ")" : string.Empty));
            compNode.ImageIndex = compNode.SelectedImageIndex = imgIndex;
            compNode.Tag = comp;

            // Each reflected module of the component is expanded by insertModule beneath the new
            // component node.
            foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedModule module in comp.Metadata.ReflectedModules)
            {
                insertModule(compNode, module);
            }
        }

        /// <summary>
        /// Finds the application method with an exact, case-sensitive name match among the
        /// service's methods. If none matches, it returns a new unsaved method (Id -1) that
        /// inherits the service's id, access setting and destination. The new method is not added
        /// to AppService.Methods, so each miss builds a separate object.
        /// </summary>
        private SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationMethod GetAppMethodFromService(string MethodName, SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationService AppService)
        {
            foreach (ApplicationMethod oExistingAppMethod in AppService.Methods)
            {
                if (oExistingAppMethod.MethodName == MethodName)
                {
                    return oExistingAppMethod;
                }
            }
            ApplicationMethod appmethodfresh = new ApplicationMethod();
            appmethodfresh.Id = -1;
            appmethodfresh.MethodName = MethodName;
            appmethodfresh.Description = "";
            appmethodfresh.ParentServiceId = AppService.Id;
            appmethodfresh.AccessEnabled = AppService.AccessEnabled;
            appmethodfresh.DestinationId = AppService.DestinationId;
            return appmethodfresh;
        }

        /// <summary>
        /// Lists a deployed service's methods by finding the component template whose SqlId equals
        /// the component's CodebaseId, and within it the module whose generator name equals the
        /// service's ModuleName. Every function node is tagged with the matching ApplicationMethod,
        /// or with a fresh unsaved one from GetAppMethodFromService. If no template or module
        /// matches, nothing is added.
        /// </summary>
        private void AddFunctionsForService(ServiceObjectModelServerInformation ServerInfo, ApplicationComponent AppComponent, ApplicationService AppService, System.Windows.Forms.TreeNode AppServiceNode)
        {
            foreach (ComponentTemplate template in ServerInfo.ComponentTemplates)
            {
                if (template.SqlId == AppComponent.CodebaseId)
                {
                    foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedModule module in template.Metadata.ReflectedModules)
                    {
                        if (module.GeneratorInformation.Name == AppService.ModuleName)
                        {
                            foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedFunction function in module.ReflectedFunctions)
                            {
                                System.Windows.Forms.TreeNode childnode = AppServiceNode.Nodes.Add(function.FriendlyName);
                                childnode.ImageIndex = childnode.SelectedImageIndex = 23;
                                childnode.Tag = GetAppMethodFromService(function.FriendlyName, AppService);
                            }
                            // The braceless if guards the whole foreach that follows, so a null
                            // CustomFunctions list is skipped.
                            if (module.CustomFunctions != null)
                            foreach (CustomFunction customfunction in module.CustomFunctions)
                            {
                                // Each custom function becomes a folder node tagged with the
                                // method stored under its own friendly name.
                                System.Windows.Forms.TreeNode folder = AppServiceNode.Nodes.Add(customfunction.FriendlyName);
                                folder.ImageIndex = folder.SelectedImageIndex = 23;
                                folder.Tag = GetAppMethodFromService(customfunction.FriendlyName, AppService);
                                foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedFunction function in customfunction.ReflectedFunctions)
                                {
                                    System.Windows.Forms.TreeNode childnode = folder.Nodes.Add(function.FriendlyName);
                                    childnode.ImageIndex = childnode.SelectedImageIndex = 23;
                                    // Functions inside a custom function are looked up under the
                                    // friendly name prefixed with "internal_". A function "Read"
                                    // is therefore matched against a method named "internal_Read",
                                    // not "Read".
                                    childnode.Tag = GetAppMethodFromService("internal_" + function.FriendlyName, AppService);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds a repository server node from the ServiceObjectModelServerInformation in its
        /// Tag. The Tag is cast directly, so a Tag of any other type throws here. The node's
        /// children, including any DUMMY_TAG placeholder, are replaced by a repository group and,
        /// when servers exist, a server, instance, component and service hierarchy.
        /// </summary>
        private void showRepository(System.Windows.Forms.TreeNode tinetserver)
        {
            ServiceObjectModelServerInformation objectmodelInformation = (ServiceObjectModelServerInformation)tinetserver.Tag;
            if (objectmodelInformation != null)
            {
                // The connected flag is set on the shared information object before the tree is
                // filled.
                objectmodelInformation.IsConnected = true;
                tinetserver.Nodes.Clear();

                System.Windows.Forms.TreeNode tcomponents = tinetserver.Nodes.Add("Service Object Repository");
                tcomponents.ImageIndex = tcomponents.SelectedImageIndex = 17;
                foreach (SourceCode.ServiceObjectModel.Server.Repository.Information.ComponentTemplate comp in objectmodelInformation.ComponentTemplates)
                {
                    // Components are inserted one at a time in collection order. insertComponent's
                    // version grouping depends on the nodes already added, so earlier templates
                    // become the history entries of later ones with the same VersionGuid.
                    insertComponent(tcomponents, comp);
                }

                if (objectmodelInformation.ApplicationServers.Count > 0)
                {
                    System.Windows.Forms.TreeNode appTree = tinetserver.Nodes.Add("Application Server");
                    appTree.ImageIndex = appTree.SelectedImageIndex = 0;
                    foreach (SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationServer server in objectmodelInformation.ApplicationServers)
                    {
                        System.Windows.Forms.TreeNode t = appTree.Nodes.Add(server.Name);
                        t.ImageIndex = t.SelectedImageIndex = 20;
                        t.Tag = server;
                        foreach (SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationInstance instance in server.Instances)
                        {
                            System.Windows.Forms.TreeNode newt = t.Nodes.Add(instance.Name);
                            newt.ImageIndex = newt.SelectedImageIndex = 21;
                            newt.Tag = instance;
                            foreach (SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationComponent comp in instance.Components)
                            {
                                // Deployed components always show their version in the label,
                                // unlike repository components, which show it only inside a
                                // version group.
                                System.Windows.Forms.TreeNode componentNode = newt.Nodes.Add(comp.Metadata.GeneratorInformation.Name + " (" + comp.Metadata.ComponentDocumentation.Version + ")");
                                componentNode.ImageIndex = componentNode.SelectedImageIndex = 18;
                                componentNode.Tag = comp;
                                foreach (ApplicationService service in comp.Services)
                                {
                                    System.Windows.Forms.TreeNode newAppService = componentNode.Nodes.Add(service.ModuleName);
                                    newAppService.ImageIndex = newAppService.SelectedImageIndex = 19;
                                    newAppService.Tag = service;
                                    // The server information is passed along so service methods
                                    // can be resolved against the repository's component
                                    // templates.
                                    AddFunctionsForService(objectmodelInformation, comp, service, newAppService);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refills the second root node (objectTree.Nodes[1]) with the default repository and one
        /// header per foreign coordinator. It relies on LoadAllItems having created that root at
        /// index 1. OnStartProcessing and OnEndProcessing are paired through finally, so processing
        /// ends even when loading throws.
        /// </summary>
        public void loadFrameworkComponents(bool bShowAlert)
        {
            OnStartProcessing();
            System.Windows.Forms.TreeNode trepository = this.objectTree.Nodes[1];
            try
            {
                trepository.Nodes.Clear();

                try
                {
                    // false, null and LoadAllTypes request the whole repository. A null result
                    // leaves the root empty without an error.
                    ServiceObjectModelComponentRepository compRepository = new ServiceObjectModelComponentRepository();
                    //Load the repository from the current coordinator...
                    ServiceObjectModelServerInformation objectmodelInformation = compRepository.GetComponentRepository(false, null, ServiceObjectModelComponentRepository.LoadAllTypes);
                    if (objectmodelInformation != null)
                    {
                        objectmodelInformation.IsConnected = true;

                        //Add the repository root into the tree...
                        string sRepositoryName = "";
                        // Clustered servers show both names. For example, cluster "C1" on server
                        // "S1" gives "Default - C1 (S1)", and an unclustered "S1" gives "Default -
                        // S1".
                        if (objectmodelInformation.IsClustered)
                        {
                            sRepositoryName = "Default - " + objectmodelInformation.ClusterName + " (" + objectmodelInformation.Name + ")";
                        }
                        else
                        {
                            sRepositoryName = "Default - " + objectmodelInformation.Name;
                        }

                        System.Windows.Forms.TreeNode standardRepository = this.objectTree.Nodes[1].Nodes.Add(sRepositoryName);
                        standardRepository.SelectedImageIndex = standardRepository.ImageIndex = 26;
                        standardRepository.Tag = objectmodelInformation;
                        // The default repository is filled right away, using the Tag set just
                        // above.
                        showRepository(standardRepository);

                        foreach (ForeignCoordinator foregincoordinator in objectmodelInformation.ForeignCoordinators)
                        {
                            //Create a header node...
                            ServiceObjectModelServerInformation serverInformation = new ServiceObjectModelServerInformation();
                            // Only the port and hostname are copied into a fresh information
                            // object, so the foreign coordinator's Tag carries no repository
                            // content yet.
                            serverInformation.Port = foregincoordinator.Port;
                            serverInformation.Name = foregincoordinator.Hostname;

                            string repositoryName = serverInformation.Name;
                            standardRepository = this.objectTree.Nodes[1].Nodes.Add(repositoryName);
                            standardRepository.SelectedImageIndex = standardRepository.ImageIndex = 26;
                            standardRepository.Tag = serverInformation;
                            // The DUMMY_TAG child gives the node an expand glyph without loading
                            // anything. showRepository clears such placeholders when it rebuilds a
                            // node.
                            standardRepository.Nodes.Add(DUMMY_TAG);

                        }

                        trepository.Expand();
                    }

                }
                catch (Exception ex)
                {
                    //only show exceptions if bShowAlert is set
                    if (bShowAlert == true)
                    {
                        // Errors from repository loading are swallowed when bShowAlert is false,
                        // leaving whatever nodes were added before the failure.
                        MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            finally
            {
                OnEndProcessing();
            }
        }

        /// <summary>
        /// Rebuilds the whole tree. Both roots must be added in this order, because
        /// loadDevelopmentKit writes to Nodes[0] and loadFrameworkComponents to Nodes[1] by
        /// position. Each loader handles its own exceptions, so the outer catch mainly covers
        /// clearing and adding the roots.
        /// </summary>
        private void LoadAllItems(bool bShowAlert)
        {
            try
            {
                this.objectTree.Nodes.Clear();

                System.Windows.Forms.TreeNode toptrepository = null;

                // The root is attached before its loader runs, because the loader reads it back
                // through objectTree.Nodes rather than taking it as an argument.
                toptrepository = new TreeNode("Development Kit", 25, 25);
                this.objectTree.Nodes.Add(toptrepository);

                //Populate Development Kit with dev kit rep info
                loadDevelopmentKit(bShowAlert);

                toptrepository = new TreeNode("Service Object Repositories", 16, 16);
                this.objectTree.Nodes.Add(toptrepository);
                //Populate Service Object Repository node with SOR rep info
                loadFrameworkComponents(bShowAlert);
            }

            catch (Exception ex)
            {
                //only show exceptions if bShowAlert is set
                if (bShowAlert == true)
                {
                    MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Adds a category node under a destination node for each flag set in eSupportedPackages,
        /// tested as bit flags. For example, SAP | Bapi adds exactly two categories. Function
        /// filters are sorted by Filtertype: 2 under the Wizards category, 1 under Bapi, and 3 or 4
        /// under Other. A filter type with no category set in the flags is not shown.
        /// </summary>
        private void addProductTechnology(System.Windows.Forms.TreeNode node, SupportedPackages eSupportedPackages, ServiceObjectModelServerInformation serverInfo)
        {
            System.Windows.Forms.TreeNode supported = null;

            if ((eSupportedPackages & SupportedPackages.SAP) == SupportedPackages.SAP)
            {
                supported = new TreeNode(REPORT_TAG, 3, 3);
                node.Nodes.Add(supported);
            }

            if ((eSupportedPackages & SupportedPackages.Wizards) == SupportedPackages.Wizards)
            {
                supported = new TreeNode(QUERY_TAG);
                supported.ImageIndex = supported.SelectedImageIndex = 5;
                node.Nodes.Add(supported);

                // The standard query workspaces are inserted before the type-2 filters, so they
                // come first under this category.
                this.InsertStandardQueryWorkspaces(supported);

                foreach (FunctionFilter oFilter in serverInfo.FunctionFilterCollection)
                {
                    if (oFilter.Filtertype == 2)
                    {
                        System.Windows.Forms.TreeNode child = new TreeNode(oFilter.Filtername);
                        child.ImageIndex = child.SelectedImageIndex = 39;
                        child.Tag = oFilter;
                        // Each filter node gets a DUMMY_TAG child, so it can be expanded without
                        // its contents being loaded here.
                        child.Nodes.Add(DUMMY_TAG);
                        supported.Nodes.Add(child);
                    }
                }
            }

            if ((eSupportedPackages & SupportedPackages.Bapi) == SupportedPackages.Bapi)
            {
                supported = new TreeNode(RFC_TAG);
                supported.ImageIndex = supported.SelectedImageIndex = 41;
                node.Nodes.Add(supported);

                foreach (FunctionFilter oFilter in serverInfo.FunctionFilterCollection)
                {
                    if (oFilter.Filtertype == 1)
                    {
                        System.Windows.Forms.TreeNode child = new TreeNode(oFilter.Filtername);
                        child.ImageIndex = child.SelectedImageIndex = 39;
                        child.Tag = oFilter;
                        child.Nodes.Add(DUMMY_TAG);
                        supported.Nodes.Add(child);
                    }
                }
            }

            if ((eSupportedPackages & SupportedPackages.Other) == SupportedPackages.Other)
            {
                supported = new TreeNode(WEBMETHODS_TAG);
                supported.ImageIndex = supported.SelectedImageIndex = 51;
                node.Nodes.Add(supported);

                foreach (FunctionFilter oFilter in serverInfo.FunctionFilterCollection)
                {
                    if (oFilter.Filtertype == 3
                        || oFilter.Filtertype == 4)
                    {
                        System.Windows.Forms.TreeNode child = new TreeNode(oFilter.Filtername);
                        // Type 3 filters get image 50 and type 4 filters get image 49 under the
                        // same category.
                        child.ImageIndex = child.SelectedImageIndex = (oFilter.Filtertype == 3 ? 50 : 49);
                        child.Tag = oFilter;
                        child.Nodes.Add(DUMMY_TAG);
                        supported.Nodes.Add(child);
                    }
                }
            }

            if ((eSupportedPackages & SupportedPackages.BOR) == SupportedPackages.BOR)
            {
                supported = new TreeNode(BOR_TAG, 9, 9);
                // The BOR and ABAP categories hold only a placeholder child, so the tree shows
                // them as expandable without loading their contents.
                supported.Nodes.Add(new TreeNode(DUMMY_TAG));
                node.Nodes.Add(supported);
            }

            if ((eSupportedPackages & SupportedPackages.ABAP) == SupportedPackages.ABAP)
            {
                supported = new TreeNode(OBJ_TAG, 14, 14);
                supported.Nodes.Add(new TreeNode(DUMMY_TAG));
                node.Nodes.Add(supported);
            }
        }

        /// <summary>
        /// Refills the first root (objectTree.Nodes[0]) with connectors, their system classes and
        /// their destinations. It decides which repository to query from the registry coordinator,
        /// falls back to a server dialog when no repository is returned, and records the chosen
        /// server as coordinator if none was set. Failures are shown only when bShowAlert is true,
        /// and OnEndProcessing always runs.
        /// </summary>
        private void loadDevelopmentKit(bool bShowAlert)
        {
            OnStartProcessing();
            System.Windows.Forms.TreeNode toptrepository = this.objectTree.Nodes[0];
            try
            {
                toptrepository.Nodes.Clear();

                ServiceObjectModelComponentRepository compRepository = new ServiceObjectModelComponentRepository();

                //Clustered Environment
                ServiceObjectModelServerInformation objectmodelInformation = new ServiceObjectModelServerInformation();
                // With no coordinator in the registry the first argument is true, otherwise false.
                // The load types are the same in both calls.
                if (String.IsNullOrEmpty(Registry.Coordinator()))
                {
                    objectmodelInformation = compRepository.GetComponentRepository(true, null, RepositoryLoadTypes.Connectors | RepositoryLoadTypes.DestinationServers | RepositoryLoadTypes.FunctionFilters);
                }
                else
                {
                    objectmodelInformation = compRepository.GetComponentRepository(false, null, RepositoryLoadTypes.Connectors | RepositoryLoadTypes.DestinationServers | RepositoryLoadTypes.FunctionFilters);
                }

                // If neither call yields information, the user picks a server. Cancelling leaves
                // the value null and skips the whole build below.
                if (objectmodelInformation == null)
                {
                    frmiNetServer serverDialog = new frmiNetServer();
                    if (serverDialog.ShowDialog() == DialogResult.OK)
                    {
                        objectmodelInformation = serverDialog.ServerInfo;
                    }
                }

                if (objectmodelInformation != null)
                {
                    // The coordinator is stored only when none was set, so an existing setting is
                    // never overwritten here.
                    if (String.IsNullOrEmpty(Registry.Coordinator()))
                    {
                        Registry.SetCoordinator(objectmodelInformation.Name);
                    }
                    ServiceObjectModelServerInformation otmpModelInformation = new ServiceObjectModelServerInformation();
                    // A second lookup, always made with true, is used only to search its
                    // connectors for an override proxy path.
                    otmpModelInformation = compRepository.GetComponentRepository(true, null, RepositoryLoadTypes.Connectors | RepositoryLoadTypes.DestinationServers | RepositoryLoadTypes.FunctionFilters);

                    string overridepath = "";

                    if (otmpModelInformation != null)
                    foreach (Connector oConnector in otmpModelInformation.Connectors)
                    {
                        // The file name is compared in lower case against a fixed DLL name, and
                        // the file must exist on disk. If several connectors match, the last one
                        // wins.
                        if (Path.GetFileName(oConnector.Proxypath).ToLower() == "sourcecode.serviceobjectmodel.erp.connect.dll"
                            && File.Exists(oConnector.Proxypath))
                        {
                            overridepath = oConnector.Proxypath;
                        }
                    }

                    foreach (Connector connector in objectmodelInformation.Connectors)
                    {
                        System.Windows.Forms.TreeNode connectorNode = new TreeNode(connector.Name, 34, 34);
                        connectorNode.Tag = connector;

                        //Load all systems...
                        SupportedPackages eSupportedPackages = ProxyAssemblies.GetCommunicationInterface((string.IsNullOrEmpty(overridepath) ? connector.Proxypath : overridepath)).GetSupportedPackages();
                        foreach (Systemclass systemClass in connector.DestinationClasses)
                        {
                            System.Windows.Forms.TreeNode systemNode = new TreeNode(systemClass.Name, 1, 1);
                            systemNode.Tag = systemClass;

                            foreach (Destination server in systemClass.Destinations)
                            {
                                // The destination node's Tag holds only the SqlId and name.
                                // Credentials are filled later by getUserCredentials on this same
                                // object.
                                DestinationDetails details = new DestinationDetails();
                                details.SqlId = server.SqlId;
                                details.Name = server.Name;

                                System.Windows.Forms.TreeNode serverNode = new TreeNode(server.Name, 2, 2);
                                serverNode.Tag = details;
                                systemNode.Nodes.Add(serverNode);

                                // The server information is passed so function filters can be
                                // placed under the matching categories.
                                addProductTechnology(serverNode, eSupportedPackages, objectmodelInformation);
                            }
                            connectorNode.Nodes.Add(systemNode);
                        }
                        toptrepository.Nodes.Add(connectorNode);
                    }
                    toptrepository.Expand();

                    // Tooltips name the cluster when clustered and the server otherwise.
                    string tooltipForRoot = objectmodelInformation.IsClustered ? objectmodelInformation.ClusterName : objectmodelInformation.Name;

                    toolTip1.SetToolTip(this.pbStatusGreen, "Stop CALRELIO connect Server on '" + tooltipForRoot + "'.");
                    toolTip1.SetToolTip(this.pbStatusRed, "Start CALRELIO connect Server on '" + tooltipForRoot + "'.");
                }
            }
            catch (Exception ex)
            {
                //only show exceptions if bShowAlert is set
                if (bShowAlert == true)
                {
                    MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            finally
            {
                OnEndProcessing();
            }

        }

        /// <summary>
        /// True when dd exists and either needs no credentials or has a username and password that
        /// are both non-null and not just whitespace. For example, a username of "  " with any
        /// password gives false, and WithoutUserCredentials = true gives true even with null
        /// fields.
        /// </summary>
        private bool isLoginComplete(DestinationDetails dd)
        {
            // Login if there are no login credentials.
            return
            (dd != null)
            &&
            (
            dd.WithoutUserCredentials
            ||
            (
            (dd.Username != null && dd.Password != null)
            &&
            (dd.Username.Trim() != "" && dd.Password.Trim() != "")
            )
            );
        }

        /// <summary>
        /// Finds the DestinationDetails that TreeViewHelper returns for tn and prompts for
        /// credentials only when no username is set and the destination is not marked as
        /// credential-free. The dialog's answer is written into that same object, so OK makes later
        /// calls skip the prompt, while cancelling clears the fields and the next call prompts
        /// again. Returns null when no DestinationDetails is found.
        /// </summary>
        private DestinationDetails getUserCredentials(System.Windows.Forms.TreeNode tn)
        {
            //check the tag type before re-enumerating the child nodes to reduce the number of calls to win32 api 'CryptUnprotectData' from 'Utilities.DecryptCredentials'
            DestinationDetails destInfo = (DestinationDetails)TreeViewHelper.GetTagTypeNode(tn, typeof(DestinationDetails));

            if (destInfo != null)
            {
                //get the user credentials for the system 
                if (destInfo.Username == null || destInfo.Username == "")
                {
                    // Link to default account if not set!
                    if (destInfo.WithoutUserCredentials == false)
                    {
                        PasswordEntry pwdialog = new PasswordEntry();
                        pwdialog.DestinationId = destInfo.SqlId;
                        // The dialog gets the destination's SqlId and hands back the credentials
                        // and the credential-free flag entered for it.
                        if (pwdialog.ShowDialog() == DialogResult.OK)
                        {
                            destInfo.Username = pwdialog.DestinationInformation.Username;
                            destInfo.Password = pwdialog.DestinationInformation.Password;
                            destInfo.WithoutUserCredentials = pwdialog.DestinationInformation.WithoutUserCredentials;
                        }
                        else
                        {
                            destInfo.Username = null;
                            destInfo.Password = null;
                            destInfo.WithoutUserCredentials = false;
                        }
                    }
                }
            }
            return destInfo;
        }


        /// <summary>
        /// Loads business objects for the parent node only after credentials are complete. A
        /// cancelled or blank login adds nothing.
        /// </summary>
        private void addBusinessRoot(System.Windows.Forms.TreeNode tn)
        {
            DestinationDetails data = getUserCredentials(tn);
            if (isLoginComplete(data))
            {
                addBusinessObjects(data, tn.Parent, null);
            }
        }

        private void addBWCatalogRoot(System.Windows.Forms.TreeNode tn)
        {
        }

        private void addSAPObjectsRoot(System.Windows.Forms.TreeNode tn)
        {
        }

        /// <summary>
        /// Recursively removes leaf nodes tagged with an RPYLBBT whose trimmed Type is "7" or "8".
        /// Children are pruned before their parent is tested, so a folder left empty by the pruning
        /// is removed too. For example, a type "7" folder whose only child is a type "8" leaf loses
        /// the leaf, then is removed itself.
        /// </summary>
        private void deleteEmptyBORFolder(System.Windows.Forms.TreeNode node)
        {
            for (int i = 0; (i < node.Nodes.Count) && (node.Nodes.Count > 0); i++)
            {
                System.Windows.Forms.TreeNode n = node.Nodes[i];
                deleteEmptyBORFolder(n);
                if ((n.Nodes.Count == 0)
                && (n.Tag != null)
                && ((n.Tag.GetType() == typeof(RPYLBBT))))
                {
                    RPYLBBT rl = (RPYLBBT)n.Tag;

                    #region Check the indicators being looked for to distinguish between an empty folder and an object node type

                    switch (rl.Type.Trim())
                    {
                        case "7":
                        case "8":
                            {
                                // Only remove these indicators 
                                n.Remove();
                                // Removing shifts the following siblings down by one, so the index
                                // is stepped back to visit the node that moved into this slot.
                                i--;
                                break;
                            }
                    }

                    #endregion
                }
            }
        }

        /// <summary>
        /// Acts on the currently selected node of objectTree.
        /// </summary>
        private void expandAllNodes(object sender, System.EventArgs e)
        {
            expandNode(this.objectTree.SelectedNode);
        }

        /// <summary>
        /// Walks the whole subtree and expands only nodes with image 10 that have children. Other
        /// nodes are left as they are, but their descendants are still visited.
        /// </summary>
        private void expandNode(TreeNode node)
        {
            if (node.ImageIndex == 10 && node.Nodes.Count > 0)
            {
                node.Expand();
            }

            int index = 0;

            foreach (TreeNode child in node.Nodes)
            {
                if (child.ImageIndex == 10 && child.Nodes.Count > 0)
                {
                    child.Expand();
                }

                expandNode(child);
                index++;
            }
        }

        /// <summary>
        /// Only the selected node is collapsed here; collapseNode is not called.
        /// </summary>
        private void collapseAllNodes(object sender, System.EventArgs e)
        {
            this.objectTree.SelectedNode.Collapse();
        }

        /// <summary>
        /// Mirror of expandNode: collapses every image-10 node with children anywhere in the
        /// subtree, whatever its other nodes' state.
        /// </summary>
        private void collapseNode(TreeNode node)
        {
            if (node.ImageIndex == 10 && node.Nodes.Count > 0)
            {
                node.Collapse();
            }

            int index = 0;

            foreach (TreeNode child in node.Nodes)
            {
                if (child.ImageIndex == 10 && child.Nodes.Count > 0)
                {
                    child.Collapse();
                }
                collapseNode(child);
                index++;
            }
        }
        #endregion

    }
}
