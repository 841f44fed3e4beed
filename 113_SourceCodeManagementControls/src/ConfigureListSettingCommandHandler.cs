/*
 * When one node is selected and it is a missing reference to a list or field, this handler lets
 * the user pick a replacement list in a dialog. It then points the list reference at that list and
 * carries the renames through the package model: service objects, smart objects, forms and views,
 * system artifacts, workflows, associations and field references. OnExecuteCommand resolves the
 * node, shows ConfigureListSetting and queues the work on the async task manager, pumping UI
 * messages until the work ends. It then either analyses the touched items or marks the selection
 * as needing analysis. Refactor drives the package path: ApplyConfigureList first, then the
 * published members are sorted into the RefactorOperation lists that the later steps read, with
 * shared id sets and name maps carrying state between steps. The public static helpers rename
 * custom items, service object namespaces and Guid properties for callers that hold a session.
 */
namespace SourceCode.Management.Controls
{
  using SourceCode.ComponentModel;
  using SourceCode.ComponentModel.Design;
  using SourceCode.ComponentModel.Services;
  using SourceCode.Deployment.Management;
  using SourceCode.Management.Controls.Framework;
  using SourceCode.Management.Controls.Tree;
  using SourceCode.SharePoint15.Utilities;
  using System;
  using System.ComponentModel.Design;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows.Forms;
  using System.Text.RegularExpressions;
  using System.Globalization;
  using System.Text;

  /// <summary>
  /// Handles the refactoring of a List Setting entry.
  /// </summary>
  public class ConfigureListSettingCommandHandler : CommandHandlerBase
  {
    /// <summary>
    /// Creates a new instance of the ConfigureListSettingCommandHandler class.
    /// </summary>
    public ConfigureListSettingCommandHandler()
      : base()
    {
    }

    /// <inheritdoc />
    protected override IEnumerable<DefineCommand> CreateDefinedCommands()
    {
      // One command is defined here, the standard Configure command.
      return new[] { new DefineCommand(StandardCommandId.Configure, 400) };
    }

    /// <inheritdoc />
    protected override void OnQueryCommand(object sender, CommandEventArgs e)
    {
    }

    /// <inheritdoc />
    protected override void OnExecuteCommand(object sender, CommandEventArgs e)
    {
      IServiceProvider serviceProvider = this.ServiceProvider;

      IDialogHostService host = serviceProvider.GetRequiredService<IDialogHostService>();
      // parentPage later supplies the view model, help id, tree view and properties tree, so the
      // host page must be a ModelTreeControl for this command.
      ModelTreeControl parentPage = host.Page as ModelTreeControl;

      // The session is put into every RefactorOperation, and it is synchronized after a successful
      // update.
      var session = serviceProvider.GetService<Session>();

      var modelview = (ModelView)parentPage.ViewModel;
      var queryContext = serviceProvider.GetRequiredService<IQueryContext>();

      var selectionService = serviceProvider.GetRequiredService<ISelectionService>();
      // Only ViewModelNode items in the selection are counted, and the command acts only when
      // exactly one is selected; otherwise e.Handled ends up false.
      IList<ViewModelNode> selectedNodes = selectionService.GetSelectedItemsOfType<ViewModelNode>();

      if (selectedNodes.Count == 1)
      {
        var first = selectedNodes[0];

        // Each item type string is a resource prefix followed by " List" or " Field". Comparing
        // UIModelConstants.GetItemType with them tells a missing list reference from a missing
        // field reference.
        var missingListItemTypeToMatch = $"{Resources.SharePoint} List";
        var fieldItemTypeToMatch = $"{Resources.SharePoint} Field";

        ViewModelNode nodeSelected = null;

        // If this is a missing reference, then get the original node for it
        if (first is PropertyViewMissingRefNode && UIModelConstants.GetItemType(first.UnderlyingItem as IModelItem) == missingListItemTypeToMatch)
        {
          // For a missing list reference, the node linked to the missing one is the reference that
          // will be retargeted.
          nodeSelected = (first as PropertyViewMissingRefNode).LinkedNode;
        }
        else if (first is PropertyViewMissingRefNode && UIModelConstants.GetItemType(first.UnderlyingItem as IModelItem) == fieldItemTypeToMatch && (first as PropertyViewMissingRefNode).LinkedNode.Parent != null)
        {
          // For a missing field reference, the list reference is searched for among the child
          // nodes of the linked node's grandparent. The first MemberRefNode whose item type is the
          // list type is taken. If there is none, nodeSelected stays null and the command is left
          // unhandled.
          var listSettingNode = (first as PropertyViewMissingRefNode).LinkedNode.Parent.Parent.Nodes.Where(x => x is MemberRefNode && UIModelConstants.GetItemType(x.UnderlyingItem as IModelItem) == missingListItemTypeToMatch).FirstOrDefault();
          if (listSettingNode != null)
          {
            nodeSelected = listSettingNode;
          }
        }

        // Check now that if this is a member ref
        if (nodeSelected != null && nodeSelected is MemberRefNode)
        {
          // The underlying item is cast straight to TypeRef. This is the reference that
          // ApplyConfigureList renames and moves to the new namespace.
          TypeRef listRef = (TypeRef)nodeSelected.UnderlyingItem;

          if (listRef != null)
          {
            // Both the dialog host and the ConfigureListSetting page are disposed only when these
            // using blocks end. The wait loop below keeps execution inside them until the queued
            // task has read ListSelected.
            using (IDialogHostService dialogHost = UIManagerService.CreateDialog(serviceProvider))
            {
              using (ConfigureListSetting configureListSetting = new ConfigureListSetting(queryContext))
              {
                dialogHost.Page = configureListSetting;

                // A page without a help id (0) takes the help id of the tree page that opened it.
                if (dialogHost.Page.HelpID == 0)
                {
                  dialogHost.Page.HelpID = parentPage.HelpID;
                }

                // The changesets for the list-level changes are created by the changeset manager
                // service of the selected item's model.
                IChangesetManagerService changeService = nodeSelected.UnderlyingItem.Model.GetRequiredService<IChangesetManagerService>() as IChangesetManagerService;

                // updated, refactored and refactoring are captured by the queued lambda. The
                // lambda writes them, and this method reads them after waiting.
                bool updated = false;
                HashSet<ITypedItem> refactored = new HashSet<ITypedItem>();

                bool refactoring = false;

                // If there is no task manager, or it reports not available, nothing is refactored
                // even after OK. refactoring and updated stay false, so the selected nodes are
                // only marked as requiring analysis.
                IAsyncTaskManagerService asyncTaskManager = serviceProvider.GetService<IAsyncTaskManagerService>();
                                
                if (dialogHost.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                  var uiManagerService = serviceProvider.GetRequiredService<IUIFrameworkService>();

                  // modelTreeControl comes from casting the service provider itself, not the
                  // dialog host page; the spinners are toggled on it.
                  var modelTreeControl = (serviceProvider as ModelTreeControl);

                  if (asyncTaskManager != null && asyncTaskManager.IsAvailable)
                  {
                    refactoring = true;

                    // The refactoring is queued at normal priority, with the
                    // InfoRefactoringPackage resource as its description.
                    asyncTaskManager.Enqueue(
                      QueuePriority.Normal,
                      Resources.InfoRefactoringPackage,
                      () =>
                      {
                        try
                        {
                          // Both spinners are turned on for the duration of the work. The finally
                          // block turns them off and clears refactoring, so the wait loop below
                          // ends even if the work throws.
                          modelTreeControl.SpinnerActive = true;
                          modelTreeControl.PropertiesTreeView.SpinnerActive = true;

                          Model model = (Model)nodeSelected.UnderlyingItem.Model;
                          string currentSiteNameReplaced = string.Empty;
                          string siteUrl = string.Empty;
                          TypeRef serverReference = null;
                          TypeRef siteReference = null;

                          // The ListSetting that owns the chosen list is found by a List-derived
                          // TypeRef with the same name and namespace, both compared ignoring case.
                          // Finding one selects the full package refactor; otherwise only a
                          // reference whose parent is a PropertyRef is updated directly.
                          ComplexType listSetting = model.Members.OfType<ComplexType>().FirstOrDefault(x => x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint")
                            && x.References.OfType<TypeRef>().Any(y => y.IsInheritedFrom("List", "urn:SourceCode/SharePoint")
                              && y.Name.Equals(listRef.Name, StringComparison.OrdinalIgnoreCase)
                              && y.Namespace.Equals(listRef.Namespace, StringComparison.OrdinalIgnoreCase)));

                          if (listSetting != null)
                          {
                            // The full refactor needs four values: the old site name (the
                            // object-name part of the ListSetting's formal namespace), the site
                            // root web URL, and the Server and Site references. It is skipped when
                            // any of the four is missing or empty.
                            currentSiteNameReplaced = FormalNamespace.Parse(listSetting.Namespace).ObjectName;
                            siteUrl = listSetting.GetMember<Property>(Resources.ListSiteRootwebUrlProperty).GetValue();
                            serverReference = listSetting.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("Server", "urn:SourceCode/SharePoint"));
                            siteReference = listSetting.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("Site", "urn:SourceCode/SharePoint"));

                            if (!string.IsNullOrEmpty(currentSiteNameReplaced) && serverReference != null
                            && siteReference != null && !string.IsNullOrEmpty(siteUrl))
                            {
                              using (new ModelViewNodeBase.ChangeScope(nodeSelected as ModelViewNodeBase))
                              {
                                // OldWebUrl carries the list setting's previous site URL. With it,
                                // RefactorListRef and GetSmartObjectNameChanges generate old names
                                // from that URL instead of reading recorded changes.
                                updated = Refactor(model, new RefactorOperation()
                                {
                                  OriginalListName = currentSiteNameReplaced,
                                  ChangesetManager = changeService,
                                  QueryContext = queryContext,
                                  Target = listRef,
                                  SelectedList = configureListSetting.ListSelected,
                                  ServerReference = serverReference,
                                  SiteReference = siteReference,
                                  OldWebUrl = siteUrl,
                                  Session = session

                                }, ref refactored);
                              }
                            }
                          }
                          else if (listRef.ParentItem is PropertyRef)
                          {
                            // This might be a root list setting within the package
                            updated = updated | ApplyConfigureList(new RefactorOperation()
                            {
                              ChangesetManager = changeService,
                              QueryContext = queryContext,
                              Target = listRef,
                              SelectedList = configureListSetting.ListSelected,
                              Session = session
                            });
                          }

                          // On success the session is synchronized inside the task. The UI thread
                          // synchronizes again after analysis when AutoAnalyze is on.
                          if (updated)
                          {
                            session.Synchronize();
                          }
                        }
                        finally
                        {
                          modelTreeControl.SpinnerActive = false;
                          modelTreeControl.PropertiesTreeView.SpinnerActive = false;

                          refactoring = false;
                        }
                      });
                  }
                }

                // The UI thread spins here, pumping Windows messages through Application.DoEvents,
                // until the queued task's finally block clears refactoring.
                while (refactoring)
                {
                  Application.DoEvents();
                }

                // With an update and the AutoAnalyze option set, three kinds of item are analysed:
                // the refactored items, the selected node's linked item and its parent's item. The
                // session is then synchronized and the views refreshed. Otherwise, including after
                // Cancel, the selected tree nodes are marked as requiring analysis.
                if (updated && (bool)session.GetOption("AutoAnalyze"))
                {
                  bool refactoredBase = false;
                  bool refactoredParent = false;

                  // refactored is filled only on the full Refactor path. After the root list
                  // setting update it is empty, so only the linked and parent items are analysed.
                  AnalyseCommandHandler.AnalyseItems(modelview, refactored, null);
                  if (nodeSelected is MemberRefNode && (nodeSelected as MemberRefNode).LinkedNode != null && !refactoredBase)
                  {
                    AnalyseCommandHandler.AnalyseItem(modelview, (ITypedItem)(nodeSelected as MemberRefNode).LinkedNode.UnderlyingItem, null);
                    refactoredBase = true;
                  }
                  if (nodeSelected.Parent != null && !refactoredParent)
                  {
                    AnalyseCommandHandler.AnalyseItem(modelview, (ITypedItem)nodeSelected.Parent.UnderlyingItem, null);
                    refactoredParent = true;
                  }

                  session.Synchronize();

                  // refresh tree version

                  var selectedNode = parentPage.TreeView.SelectedNode;
                  if (selectedNode != null)
                  {
                    // The current tree node's Tag is set again as the selection; when no node is
                    // selected, nothing is set.
                    selectionService.SetSelectedComponents(new[] { selectedNode.Tag });
                  }

                  // Recreate View Version
                  PropertyView propView = parentPage.PropertiesTreeView.Model as PropertyView;
                  if (propView != null && propView.RootNode != null)
                  {
                    // The property view is refreshed only when the properties tree holds a
                    // PropertyView that has a root node.
                    propView.RootNode.Refresh();
                  }
                }
                else
                {
                  foreach (TreeNodeAdv modelNode in parentPage.TreeView.SelectedNodes)
                  {
                    ViewModelNode modelNodeToSetStatus = (ViewModelNode)modelNode.Tag;

                    if (modelNodeToSetStatus is MemberRefNode)
                    {
                      // For a MemberRefNode the status goes on its linked node rather than on the
                      // reference node itself.
                      ViewModelNode.SetStatusToAnalyzeRequired((modelNodeToSetStatus as MemberRefNode).LinkedNode);
                    }
                    else
                    {
                      ViewModelNode.SetStatusToAnalyzeRequired(modelNodeToSetStatus);
                    }
                  }
                }
              }

              // Every path that reaches the dialog marks the event handled, whether the user
              // confirmed or cancelled.
              e.Handled = true;

              return;
            }
          }
        }
      }

      // This is reached when the selection does not resolve to a single list MemberRefNode with a
      // TypeRef, so the command stays unhandled.
      e.Handled = false;
    }

    /// <summary>
    /// Runs the package-wide list retargeting. ApplyConfigureList changes the reference first, then
    /// published members are sorted into op's deployable lists, which every later step reads. Each
    /// optional collection left null gets a new empty instance, so callers can share id sets and
    /// name maps across several calls. updated is already true after ApplyConfigureList, so a call
    /// that returns normally returns true.
    /// </summary>
    internal static bool Refactor(Model model, RefactorOperation op,
                                  ref HashSet<ITypedItem> refactored,
                                  HashSet<uint> refactoredItemsIds = null, Dictionary<uint, ITypedItem> refactoredItems = null, Dictionary<Tuple<string, string>, TypeRef> changedSmartObjectNames = null, HashSet<uint> refactoredWorkflowId = null, HashSet<uint> refactoredSystemArtifactId = null)
    {
      bool updated = false;

      if (refactoredItemsIds == null)
      {
        refactoredItemsIds = new HashSet<uint>();
      }
      if (refactoredItems == null)
      {
        refactoredItems = new Dictionary<uint, ITypedItem>();
      }

      if (changedSmartObjectNames == null)
      {
        changedSmartObjectNames = new Dictionary<Tuple<string, string>, TypeRef>();
      }

      if (refactoredWorkflowId == null)
      {
        refactoredWorkflowId = new HashSet<uint>();
      }

      if (refactoredSystemArtifactId == null)
      {
        refactoredSystemArtifactId = new HashSet<uint>();
      }

      updated |= ApplyConfigureList(op);

      // Published members are sorted by base type. Process, Workflow and WorkflowSetting types all
      // go into DeployableWorkflows, and the else-if chain puts each member into at most one list.
      foreach (ComplexType member in model.Members.OfType<ComplexType>())
      {
        if (member.Flags.Contains(ComplexTypeFlags.Published))
        {
          if (member.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects"))
          {
            op.DeployableServiceObjects.Add(member);
          }
          else if (member.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
          {
            op.DeployableSmartObjects.Add(member);
          }
          else if (member.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
          {
            op.DeployableWorkflows.Add(member);
          }
          else if (member.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow"))
          {
            op.DeployableWorkflows.Add(member);
          }
          else if (member.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint"))
          {
            op.DeployableWorkflows.Add(member);
          }
        }
      }

      // Ordinal comparison orders service objects by raw character code, so "B" sorts before "a"
      // and the renames run in a fixed order.
      op.DeployableServiceObjects.Sort((x, y) => StringComparer.Ordinal.Compare(x.Name, y.Name));


      // List refs of the service objects that are in the selected list's namespace are
      // deduplicated by a (Name, Namespace) tuple. The filter ignores case, but the tuple key is
      // case-sensitive.
      Dictionary<Tuple<string, string>, TypeRef> uniqueSelectedListRefs = new Dictionary<Tuple<string, string>, TypeRef>();

      foreach (TypeRef listRef in op.DeployableServiceObjects.SelectMany(x => x.References).OfType<TypeRef>().Where(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint")).Where(x => x.Namespace.Equals(op.SelectedList.Namespace, StringComparison.OrdinalIgnoreCase)))
      {
        Tuple<string, string> key = new Tuple<string, string>(listRef.Name, listRef.Namespace);

        if (!uniqueSelectedListRefs.ContainsKey(key))
        {
          uniqueSelectedListRefs.Add(key, listRef);
        }
      }

      foreach (TypeRef listRef in uniqueSelectedListRefs.Values)
      {
        // The first recorded Name change gives the list's previous name; without one, the current
        // name is used. This overwrites OriginalListName for each list ref, and the workflow step
        // reads it as the old list name.
        var originalPropertyChange = listRef.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Name")).FirstOrDefault();

        op.OriginalListName = originalPropertyChange != null ? originalPropertyChange.OldValue.ToString() : listRef.Name;

        updated |= RefactorListRef(model, listRef, ref op, refactoredItemsIds, refactoredItems, changedSmartObjectNames, refactoredWorkflowId, refactoredSystemArtifactId);

        // updated is already true here, so each processed list ref is added to refactored.
        if (updated)
        {
          refactored.Add(listRef);
        }

        // Refactor SP field def that is pointing to the old list
        RefactorSpColumnReferences(ref op, listRef);
      }

      return updated;
    }

    /// <summary>
    /// Loads the list behind listRef with pending changes and reads four values: its name, root web
    /// URL, entity type name and server relative URL. It then renames, in order, service objects,
    /// smart objects with their forms and views and system artifacts, workflows, and associations.
    /// Returns false when the list cannot be loaded. Returns true otherwise, including the early
    /// return when one of the four values is empty, in which case nothing is renamed.
    /// </summary>
    private static bool RefactorListRef(Model model, TypeRef listRef, ref RefactorOperation op,
                                        HashSet<uint> refactoredItemsIds, Dictionary<uint, ITypedItem> refactoredItems, Dictionary<Tuple<string, string>, TypeRef> changedSmartObjectNames, HashSet<uint> refactoredWorkflowId, HashSet<uint> refactoredSystemArtifactId)
    {
      ComplexType selectedList = op.QueryContext.GetItem(GetItemOptions.CreateInclude(listRef, GetOptionFlags.IncludeChanges)).Result as ComplexType;

      if (selectedList != null)
      {
        string currentSelectedListName = selectedList.Name;
        string currentSelectedListSiteRootwebUrl = selectedList.GetMember<Property>(Resources.ListSiteRootwebUrlProperty).GetValue();
        string currentSelectedListEntityTypeName = selectedList.GetMember<Property>(Resources.ListEntityTypeNameProperty).GetValue();
        string currentSelectedListServerRelativeUrl = selectedList.GetMember<Property>(Resources.ListRelativeUrlProperty).GetValue();

        if (string.IsNullOrEmpty(currentSelectedListName) || string.IsNullOrEmpty(currentSelectedListSiteRootwebUrl)
            || string.IsNullOrEmpty(currentSelectedListEntityTypeName) || string.IsNullOrEmpty(currentSelectedListServerRelativeUrl))
        {
          return true;
        }

        string currentSiteNameReplaced = string.Empty;

        // With no OldWebUrl, the old service instance name comes from the first deployable service
        // object that references this list. It is the Service Instance ref's previous Name from a
        // change record, or else its current name. The loop stops at that first service object
        // even when it has no Service Instance ref.
        if (!string.IsNullOrEmpty(op.OldWebUrl))
        {
          // use old web url value to get currentSiteNameReplaced
          currentSiteNameReplaced = ServiceInstanceArtifactNaming.GenerateInstanceSystemName(op.OldWebUrl);
        }
        else
        {
          // use already deployable service object instance to get refactored name
          foreach (var so in op.DeployableServiceObjects)
          {
            if (so.References.OfType<TypeRef>().Where(x => x.Name.Equals(listRef.Name, StringComparison.OrdinalIgnoreCase)
               && x.Namespace.Equals(listRef.Namespace, StringComparison.OrdinalIgnoreCase)).Any())
            {
              var ss = so.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects")).FirstOrDefault();

              if (ss == null)
              {
                break;
              }

              var originalPropEvent = ss.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Name")).FirstOrDefault();

              if (originalPropEvent != null)
              {
                currentSiteNameReplaced = originalPropEvent.OldValue.ToString();
                break;
              }
              else
              {
                currentSiteNameReplaced = ss.Name;
                break;
              }
            }
          }
        }

        // The new service instance name is generated from the list's current root web URL.
        // Together with currentSiteNameReplaced, it drives the system artifact pass.
        string newSiteNameReplaced = ServiceInstanceArtifactNaming.GenerateInstanceSystemName(currentSelectedListSiteRootwebUrl);

        // RefactorServiceObjects runs before the smart object names are computed. Its map of old
        // to new service object names is used again by RefactorAssociationSystemNames at the end.
        var dictionary = RefactorServiceObjects(listRef, op, currentSelectedListName, currentSelectedListSiteRootwebUrl, currentSelectedListEntityTypeName, currentSelectedListServerRelativeUrl);

        // Add support here to change any SO that may reference above list names or new name
        // Refactor Smart Object
        var allChangedSmartObjectNames = GetSmartObjectNameChanges(model, listRef, op, currentSelectedListSiteRootwebUrl);

        // Each (old, new) smart object name pair is recorded once in the shared map, pointing at
        // listRef, so that RefactorCustomItemsToAppendSmoName can later trace it back to a list.
        // Each pair gets its own changeset, named after the two names.
        foreach (var names in allChangedSmartObjectNames)
        {
          var currentSobjectName = new Tuple<string, string>(names.Item1, names.Item2);

          if (!changedSmartObjectNames.ContainsKey(currentSobjectName))
          {
            changedSmartObjectNames.Add(currentSobjectName, listRef);
          }

          using (var changeset = op.ChangesetManager.Create($"Change Dependant types from {names.Item1} to {names.Item2}"))
          {
            RefactorAllObjectsToSmoName(model, names.Item1, names.Item2, refactoredItemsIds, refactoredItems);

            // Each system artifact is handled at most once, because refactoredSystemArtifactId is
            // shared across the pairs and across list refs.
            RefactorSystemArtifactsToPrefixServiceInstanceName(model, op, currentSiteNameReplaced, newSiteNameReplaced, refactoredSystemArtifactId);
            changeset.Commit();
          }
        }

        // Refactor Workflow
        RefactorWorkflowNameToPrefixListName(model, currentSelectedListName, op, refactoredWorkflowId, refactoredItemsIds, refactoredItems);

        // Rename these SO system names that are prefix with different SO names                
        if (dictionary.Count > 0 || changedSmartObjectNames.Count > 0)
        {
          // changedSmartObjectNames is the shared map, so pairs recorded for earlier list refs
          // also cause the association pass to run.
          RefactorAssociationSystemNames(model, dictionary, changedSmartObjectNames);
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// Builds a new name for each published SmartObject Association in three passes over a working
    /// copy of its name. The first pass swaps a leading old service object name, the second a
    /// trailing old smart object name, the third an inner occurrence of the entity name's previous
    /// value. The result is written in its own changeset only when it differs from the current name
    /// ignoring case.
    /// </summary>
    private static void RefactorAssociationSystemNames(Model model, Dictionary<string, string> allChangedServiceObjectNames, Dictionary<Tuple<string, string>, TypeRef> allChangedSmartObjectNames)
    {
      foreach (var association in model.Members.OfType<ComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.Published) && x.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects")))
      {
        // Rename all SO prefix first
        string renamedItem = association.Name;
        foreach (var changedServiceObject in allChangedServiceObjectNames.Where(x => renamedItem.StartsWith(x.Key)))
        {
          int startIndex = changedServiceObject.Key.Length;
          // The +1 skips the separator after the old prefix. Example: name "OldSO_Cust" with the
          // map entry OldSO → NewSO; Substring(6) is "Cust", giving "NewSO_Cust". This StartsWith
          // is case-sensitive.
          renamedItem = changedServiceObject.Value + "_" + renamedItem.Substring(startIndex + 1);
        }

        // Rename all dependat SO prefix/suffix
        foreach (var changedSmartObject in allChangedSmartObjectNames.Where(x => renamedItem.EndsWith(x.Key.Item1)))
        {
          int startIndex = changedSmartObject.Key.Item1.Length;

          if (!renamedItem.EndsWith(changedSmartObject.Key.Item2))
          {
            // Example: working name "A_OldSmo" with the pair (OldSmo, NewSmo). The last six
            // characters are cut, leaving "A_", and "NewSmo" is appended to give "A_NewSmo". A
            // name that already ends in the new name is left as it is.
            renamedItem = renamedItem.Substring(0, renamedItem.Length - startIndex) + changedSmartObject.Key.Item2;
          }
        }

        // Rename all list names suffix/prefix that belongs to SO names
        PropertyRef entityNameMember = null;
        // The entity name member is the third reference when there are more than two and the
        // second otherwise, so an association needs at least two references.
        if (association.References.Count > 2)
        {
          entityNameMember = association.References[2] as PropertyRef;
        }
        else
        {
          entityNameMember = association.References[1] as PropertyRef;
        }

        if (entityNameMember != null)
        {
          var originalPropertyChange = entityNameMember.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Name")).FirstOrDefault();

          // The old entity value is replaced only when it occurs inside the name but not at its
          // end; names that end in it are left to the smart object pass. Replace is ordinal and
          // case-sensitive, and it swaps every occurrence.
          if (originalPropertyChange != null && renamedItem.Contains(originalPropertyChange.OldValue.ToString()) && !renamedItem.EndsWith(originalPropertyChange.OldValue.ToString()))
          {
            renamedItem = renamedItem.Replace(originalPropertyChange.OldValue.ToString(), originalPropertyChange.NewValue.ToString());
          }
        }

        // The model changeset is opened only when the name really changes ignoring case, so
        // unchanged associations produce no changeset.
        if (!association.Name.Equals(renamedItem, StringComparison.OrdinalIgnoreCase))
        {
          using (var changeset = model.CreateChangeset("RefactorAssociationSystemNames: " + association.Id))
          {
            association.Name = renamedItem;

            changeset.Commit();
          }
        }
      }
    }

    /// <summary>
    /// For each deployable service object that references listRef, every PropertyRef that targets a
    /// Field gets its value copied from the session's copy of that field. When the value text
    /// changes, properties named after the old value on the matching published SmartObject are
    /// renamed to the new value. Each field ref has its own changeset, and it is committed only
    /// when the session returns a Property.
    /// </summary>
    private static void RefactorSpColumnReferences(ref RefactorOperation op, TypeRef listRef)
    {
      foreach (var so in op.DeployableServiceObjects)
      {
        if (so.References.OfType<TypeRef>().Any(x => x.Name.Equals(listRef.Name, StringComparison.OrdinalIgnoreCase) && x.Namespace.Equals(listRef.Namespace, StringComparison.OrdinalIgnoreCase)))
        {
          // Get all SP column references
          List<PropertyRef> spColumnRefList = so.References.OfType<PropertyRef>().Where(x => x.Target is TypeRef && (x.Target as TypeRef).IsInheritedFrom("Field", "urn:SourceCode/SharePoint")).ToList();

          TypeRef soReference = so.GetReference();

          // soClone is the first published SmartObject holding a TypeRef that matches this service
          // object's reference: name and namespace ignoring case, and an equal base type.
          var soClone = so.Model.Members.OfType<ComplexType>().FirstOrDefault(x => x.Flags.Contains(ComplexTypeFlags.Published) && x.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects") && x.References.OfType<TypeRef>().Any(y => y.Name.Equals(soReference.Name, StringComparison.OrdinalIgnoreCase) && y.Namespace.Equals(soReference.Namespace, StringComparison.OrdinalIgnoreCase) && y.BaseType.IsEqual(soReference.BaseType)));

          foreach (var spColumnRef in spColumnRefList)
          {
            using (var changeset = op.ChangesetManager.Create("RefactorPackageForFieldRefNames: " + so.Id))
            {
              var spField = op.Session.GetItem(GetItemOptions.Create(spColumnRef)).Result as Property;
              if (spField != null)
              {
                // When a Value change was recorded, the old value comes from that change. The
                // comparison is then against the value before earlier edits, and oldValue stays
                // null if the change has no old value.
                var valueChange = spColumnRef.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Value")).FirstOrDefault();
                if (valueChange != null)
                {
                  string oldValue = null;

                  string newValueInPackage = spField.Value.GetValueRefFromReference().Value.ToString();

                  if (valueChange.OldValue != null)
                  {
                    oldValue = ((ValueRef)valueChange.OldValue).GetValueRefFromReference().Value.ToString();
                  }

                  // string.Equals is ordinal and returns false for a null oldValue, so the value
                  // is still copied. The rename then finds nothing, because Equals against a null
                  // name is false.
                  if (!string.Equals(oldValue, newValueInPackage.ToString()))
                  {
                    spColumnRef.Value = spField.Value;

                    if (soClone != null)
                    {
                      foreach (Property prop in soClone.FindItems<Property>(x => x.Name.Equals(oldValue, StringComparison.OrdinalIgnoreCase)))
                      {
                        prop.Name = newValueInPackage;
                      }
                    }
                  }
                }
                else
                {
                  // Without a change record, the ref's own current value counts as the old value.
                  string oldValue = spColumnRef.Value.GetValueRefFromReference().Value.ToString();
                  string newValueInPackage = spField.Value.GetValueRefFromReference().Value.ToString();

                  if (!oldValue.Equals(newValueInPackage.ToString()))
                  {
                    spColumnRef.Value = spField.Value;

                    if (soClone != null)
                    {
                      foreach (Property prop in soClone.FindItems<Property>(x => x.Name.Equals(oldValue, StringComparison.OrdinalIgnoreCase)))
                      {
                        prop.Name = newValueInPackage;
                      }
                    }
                  }
                }

                changeset.Commit();
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Lazily yields (old, new) smart object system name pairs for each deployable service object
    /// that references listRef. The new name is always generated from the current root web URL and
    /// the service object's current name. Because RefactorListRef enumerates this after
    /// RefactorServiceObjects, so.Name is already the new service object name. The old name is
    /// generated from OldWebUrl when it is set. Otherwise it is the matching deployable
    /// SmartObject's recorded previous name or its current name. Empty old names yield nothing.
    /// </summary>
    private static IEnumerable<Tuple<string, string>> GetSmartObjectNameChanges(Model model, TypeRef listRef, RefactorOperation op, string rootWebUrl)
    {
      string oldWebUrl = op.OldWebUrl;
      foreach (ComplexType so in op.DeployableServiceObjects)
      {
        TypeRef sor = so.GetReference();
        if (so.References.OfType<TypeRef>().Any(x => x.Name.Equals(listRef.Name, StringComparison.OrdinalIgnoreCase) && x.Namespace.Equals(listRef.Namespace, StringComparison.OrdinalIgnoreCase)))
        {
          string oldServiceInstanceName = string.Empty;

          PropertyChangeInstruction originalPropertyChange = so.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.TargetItemId == so.Id && x.Property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
          if (originalPropertyChange != null)
          {
            if (string.IsNullOrEmpty(oldWebUrl))
            {
              // Get matching ComplexType of SmoData using this so
              var referenceData = op.DeployableSmartObjects.FirstOrDefault(x => x.References.Contains(sor));

              if (referenceData != null)
              {
                // The SmartObject's earlier name is looked up among the service object's changes
                // by the SmartObject's id.
                PropertyChangeInstruction orginalPropData = so.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.TargetItemId == referenceData.Id && x.Property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                if (orginalPropData != null)
                {
                  oldServiceInstanceName = orginalPropData.OldValue.ToString();
                }
                else
                {
                  oldServiceInstanceName = referenceData.Name;
                }
              }
            }
            else
            {
              oldServiceInstanceName = ServiceInstanceArtifactNaming.GenerateSmartObjectSystemName(oldWebUrl, originalPropertyChange.OldValue.ToString());
            }
          }
          else if (string.IsNullOrEmpty(oldWebUrl))
          {
            // This branch matches the reference with ComparisonComparer.Default, while the branch
            // for a renamed service object uses plain Contains.
            var referenceData = op.DeployableSmartObjects.FirstOrDefault(x => x.References.Contains(sor, ComparisonComparer.Default));

            if (referenceData != null)
            {
              PropertyChangeInstruction orginalPropData = so.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.TargetItemId == referenceData.Id && x.Property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

              if (orginalPropData != null)
              {
                oldServiceInstanceName = orginalPropData.OldValue.ToString();
              }
              else
              {
                oldServiceInstanceName = referenceData.Name;
              }
            }
          }
          else
          {
            oldServiceInstanceName = ServiceInstanceArtifactNaming.GenerateSmartObjectSystemName(oldWebUrl, so.Name);
          }

          // A pair is produced only when an old name was found; with no matching SmartObject, this
          // service object contributes nothing.
          if (!string.IsNullOrEmpty(oldServiceInstanceName))
          {
            string newServiceInstanceName = ServiceInstanceArtifactNaming.GenerateSmartObjectSystemName(rootWebUrl, so.Name);

            yield return new Tuple<string, string>(oldServiceInstanceName, newServiceInstanceName);
          }
        }
      }
    }

    /// <summary>
    /// Renames published SmartObject, SmartObjectData, Form and View members whose names hold the
    /// old smart object name in a spot ContainsStringInIndex accepts. A name equal to the old one
    /// ignoring case becomes the new name; otherwise the first occurrence is swapped in place.
    /// Example: "OldSmo Data" with OldSmo → NewSmo becomes "NewSmo Data".
    /// </summary>
    private static void RefactorAllObjectsToSmoName(Model model, string oldSmoSystemName, string newSmoSystemName, HashSet<uint> refactoredItemsIds, Dictionary<uint, ITypedItem> refactoredItems)
    {
      foreach (ComplexType member in model.Members.OfType<ComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.Published) &&
                                                                                      (x.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects") ||
                                                                                      (x.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects")) ||
                                                                                      (x.IsInheritedFrom("Form", "urn:SourceCode/SmartForms")) ||
                                                                                      (x.IsInheritedFrom("View", "urn:SourceCode/SmartForms")))))
      {
        bool isChangedMember = false;

        if (ContainsStringInIndex(member.Name, oldSmoSystemName, newSmoSystemName) >= 0)
        {
          if (member.Name.Equals(oldSmoSystemName, StringComparison.OrdinalIgnoreCase))
          {
            string refactoredName = newSmoSystemName;
            if (!member.Name.Equals(refactoredName, StringComparison.OrdinalIgnoreCase))
            {
              member.Name = refactoredName;
              isChangedMember = true;
            }
          }
          else
          {
            int prefix = member.Name.IndexOf(oldSmoSystemName, StringComparison.OrdinalIgnoreCase);

            string refactoredName = member.Name.Remove(prefix, oldSmoSystemName.Length).Insert(prefix, newSmoSystemName);
            if (!member.Name.Equals(refactoredName, StringComparison.OrdinalIgnoreCase))
            {
              member.Name = refactoredName;
              isChangedMember = true;
            }
          }
        }

        if (isChangedMember)
        {
          refactoredItemsIds.Add(member.Id);
        }

        // Every scanned member is recorded in refactoredItems whether or not it was renamed.
        // RefactorCustomItemsToAppendSmoName can later receive that map as its input.
        if (!refactoredItems.ContainsKey(member.Id))
        {
          refactoredItems.Add(member.Id, member);
        }
      }
    }

    /// <summary>
    /// Generates the new service object system name once from five inputs: the list's root web URL,
    /// title, server relative URL, entity type name and the deployment manager's connection. Each
    /// deployable service object that references listRef is then renamed in its own changeset. The
    /// returned map is the one from the last RefactorSoSystemNames call.
    /// </summary>
    private static Dictionary<string, string> RefactorServiceObjects(TypeRef listRef, RefactorOperation op, string listTitle, string rootWebUrl, string listEntityTypeName, string listServerRelativeUrl)
    {
#pragma warning disable S3052 // Member variables should not be initialized to the default value
      Dictionary<string, string> renamedServiceObjectSystemNameDictionary = new Dictionary<string, string>();
#pragma warning restore S3052 // Member variables should not be initialized to the default value

      var session = op.Session;
      var packageDeploymentManager = session.GetRequiredService<PackageDeploymentManager>();
      var conn = packageDeploymentManager.Connection;

      string refactoredSoSystemName = ServiceInstanceArtifactNaming.GenerateServiceObjectSystemName(rootWebUrl, listTitle, listServerRelativeUrl, listEntityTypeName, conn);

      bool soNameChanged = false;


      foreach (ComplexType so in op.DeployableServiceObjects)
      {
        if (so.References.OfType<TypeRef>().Any(x => x.Name.Equals(listRef.Name, StringComparison.OrdinalIgnoreCase) && x.Namespace.Equals(listRef.Namespace, StringComparison.OrdinalIgnoreCase)))
        {
          using (IModelChangeset changeset = op.ChangesetManager.Create(string.Format("Change ServiceObject from {0} to {1}", so.Name, refactoredSoSystemName)))
          {
            // soNameChanged makes the first referencing service object always call
            // RefactorSoSystemNames. Later ones call it only when their name does not already
            // contain the new name.
            if (!soNameChanged || so.Name.IndexOf(refactoredSoSystemName, StringComparison.OrdinalIgnoreCase) == -1)
            {
              renamedServiceObjectSystemNameDictionary = RefactorSoSystemNames(op.DeployableServiceObjects.Cast<ITypedItem>(), so.Name, refactoredSoSystemName);
            }

            soNameChanged = true;

            // A service object whose name already starts with the new name plus "_" keeps it; any
            // other referencing service object takes the new name exactly.
            if (so.Name.Equals(so.Name, StringComparison.OrdinalIgnoreCase) && !so.Name.StartsWith(refactoredSoSystemName + "_", StringComparison.OrdinalIgnoreCase))
            {
              so.Name = refactoredSoSystemName;
            }
            changeset.Commit();
          }
        }
      }

      return renamedServiceObjectSystemNameDictionary;
    }

    /// <summary>
    /// Renames every item whose name equals oldSoName ignoring case, or starts with oldSoName + "_"
    /// case-sensitively. The old part is swapped at the position ContainsStringInIndex gives, and
    /// the method returns a map of old name to new name. Example: "OldSO_Attachments" with OldSO →
    /// NewSO becomes "NewSO_Attachments".
    /// </summary>
    private static Dictionary<string, string> RefactorSoSystemNames(IEnumerable<ITypedItem> typedItems, string oldSoName, string newSoName)
    {
      Dictionary<string, string> renamedItemSystemNameDictionary = new Dictionary<string, string>();

      foreach (ITypedItem typedItem in typedItems)
      {
        string currentName = typedItem.Name;

        if (currentName.StartsWith(oldSoName + "_") || currentName.Equals(oldSoName, StringComparison.OrdinalIgnoreCase))
        {
          if (!renamedItemSystemNameDictionary.ContainsKey(currentName))
          {
            renamedItemSystemNameDictionary.Add(currentName, string.Empty);
          }

          // When oldSoName itself contains "_Attachments", matches are kept in the map with an
          // empty new name and nothing is renamed. Matches with no usable position are removed
          // from the map.
          if (!oldSoName.Contains("_Attachments"))
          {
            int indexOf = ContainsStringInIndex(currentName, oldSoName, newSoName);
            if (indexOf >= 0)
            {
              string refactoredName = currentName.Remove(indexOf, oldSoName.Length).Insert(indexOf, newSoName);

              typedItem.Name = refactoredName;

              renamedItemSystemNameDictionary[currentName] = refactoredName;
            }
            else
            {
              renamedItemSystemNameDictionary.Remove(currentName);
            }
          }
        }
      }

      return renamedItemSystemNameDictionary;
    }

    /// <summary>
    /// Returns where search occurs in subject (ignoring case) if that spot should be renamed toward
    /// butNot, or -1. When search is longer than butNot, the first occurrence is returned directly.
    /// Otherwise, a subject that already contains a different butNot gives -1. Else the first
    /// occurrence not followed by butNot exactly (case-sensitive) is returned. Example: subject
    /// "Sales_Orders", search "Sales", butNot "Sales_Data" gives 0, because "Sales_Orde" differs
    /// from "Sales_Data".
    /// </summary>
    private static int ContainsStringInIndex(string subject, string search, string butNot, int startIndex = 0)
    {
      if (search.Length > butNot.Length)
      {
        return subject.IndexOf(search, startIndex, StringComparison.OrdinalIgnoreCase);
      }
      else if (!search.Equals(butNot, StringComparison.OrdinalIgnoreCase) && subject.IndexOf(butNot, startIndex, StringComparison.OrdinalIgnoreCase) > -1)
      {
        return -1;
      }

      // The first lookup scans all of subject. A further lookup happens only while the position
      // after the skipped match is still below search's length.
      while (startIndex < search.Length)
      {
        startIndex = subject.IndexOf(search, startIndex, StringComparison.OrdinalIgnoreCase);
        if (startIndex != -1)
        {
          // A match too near the end to hold all of butNot cannot be butNot, so it is returned.
          if (startIndex + butNot.Length > subject.Length)
          {
            return startIndex;
          }

          for (int j = 0; j < butNot.Length; j++)
          {
            if (subject[startIndex + j] != butNot[j])
            {
              return startIndex;
            }
          }
          // This occurrence spelled butNot exactly, so the search resumes one character later.
          startIndex++;
        }
        else
        {
          break;
        }
      }

      return -1;
    }

    /// <summary>
    /// Looks at the SmartObject-derived targets of member refs. It acts on names that contain
    /// "_Management_" and the old service instance name (given as oldWebUrl) but not the new one
    /// (currentWebUrl), and that have not been handled yet. A name equal to the old one is set to
    /// the new one. For other names, the new name is computed and used to look up an existing
    /// SmartObject, which drives a session comparison.
    /// </summary>
    private static void RefactorSystemArtifactsToPrefixServiceInstanceName(Model model, RefactorOperation op, string oldWebUrl, string currentWebUrl, HashSet<uint> refactoredSystemArtifactId)
    {
      foreach (MemberRefBase systemArtifact in model.OfType<MemberRefBase>().Where(x => x.GetTargetOfType<MemberRefBase>().IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects")).Select(x => x.GetTargetOfType<MemberRefBase>()))
      {
        if (systemArtifact.Name.Contains("_Management_") && systemArtifact.Name.IndexOf(oldWebUrl, 0, StringComparison.OrdinalIgnoreCase) > -1 && systemArtifact.Name.IndexOf(currentWebUrl, 0, StringComparison.OrdinalIgnoreCase) == -1 && !refactoredSystemArtifactId.Contains(systemArtifact.Id))
        {
          if (systemArtifact.Name.Equals(oldWebUrl, StringComparison.OrdinalIgnoreCase))
          {
            string refactoredName = currentWebUrl;
            if (!systemArtifact.Name.Equals(refactoredName, StringComparison.OrdinalIgnoreCase))
            {
              systemArtifact.Name = refactoredName;
            }
          }
          else
          {
            int prefix = systemArtifact.Name.IndexOf(oldWebUrl, StringComparison.OrdinalIgnoreCase);

            string refactoredName = systemArtifact.Name.Remove(prefix, oldWebUrl.Length).Insert(prefix, currentWebUrl);
            if (!systemArtifact.Name.Equals(refactoredName, StringComparison.OrdinalIgnoreCase))
            {
              // The comparison is taken first. If a SmartObject with the computed name exists,
              // UseTarget points the comparison at it. ResolveConflict then applies the comparison
              // whether or not one was found.
              var comparisonResult = op.Session.Compare(systemArtifact);

              TypedItemRefBase smartObjectItem = op.QueryContext.FindItems(QueryItemOptions.Create(new TypeRef(refactoredName, "urn:SourceCode/SmartObjects/SmartObject"))).Result.FirstOrDefault();

              if (smartObjectItem != null)
              {
                comparisonResult.UseTarget(smartObjectItem, true);

                // Refactor any property that uses this ComplexType
                foreach (TypedItemRefBase tir in model.GetItemReferences(smartObjectItem.Name, smartObjectItem.Namespace))
                {
                  // Only references that are the Target of their parent PropertyRef are updated.
                  // Each takes the session's property value, and only when that value is a
                  // ValueRef.
                  if (tir.ParentItem is PropertyRef && ((PropertyRef)tir.ParentItem).Target.Equals(tir))
                  {
                    PropertyRef global = (PropertyRef)tir.ParentItem;
                    Property instanceProp = op.Session.GetItem(GetItemOptions.CreateInclude(global, GetOptionFlags.IncludeChanges)).Result as Property;

                    if (instanceProp != null && instanceProp.Value != null && (instanceProp.Value is ValueRef))
                    {
                      global.Value = instanceProp.Value;
                    }
                  }
                }
              }

              op.Session.ResolveConflict(comparisonResult);
            }
          }

          // The id is recorded even when the rename was a no-op, so later name pairs skip this
          // artifact.
          refactoredSystemArtifactId.Add(systemArtifact.Id);
        }
      }
    }

    /// <summary>
    /// In one changeset, moves op.Target to the selected list's name and namespace. When both the
    /// Server and Site references are set, they are renamed first from the selected list's formal
    /// namespace. Returns true once committed.
    /// </summary>
    internal static bool ApplyConfigureList(RefactorOperation op)
    {
      using (IModelChangeset changeset = op.ChangesetManager.Create(string.Format("Change list setting from {0} to {1}", op.Target.Name, op.SelectedList.Name)))
      {
        if (op.ServerReference != null && op.SiteReference != null)
        {
          // The site takes the object name of the list's namespace, and the server takes the
          // object name of that namespace's root namespace.
          FormalNamespace from = FormalNamespace.Parse(op.SelectedList.Namespace);
          FormalNamespace fromParent = FormalNamespace.Parse(from.RootNamespace);

          op.ServerReference.Name = fromParent.ObjectName;
          op.SiteReference.Name = from.ObjectName;
        }

        op.Target.Name = op.SelectedList.Name;
        op.Target.Namespace = op.SelectedList.Namespace;

        changeset.Commit();

        return true;
      }
    }

    /// <summary>
    /// Renames deployable workflows whose names mention the original list name, putting in the new
    /// list name and the site title. Both names are cleaned two ways: GetWFNameCharCleanUp drops
    /// punctuation and turns dots into spaces, and GetCleanName turns both into spaces. Skipped
    /// workflows: those already handled, a Process that no WorkflowSetting references, and one
    /// whose list setting URL differs from OldWebUrl. Each rename has its own changeset.
    /// </summary>
    private static void RefactorWorkflowNameToPrefixListName(Model model, string listName, RefactorOperation op, HashSet<uint> refactoredWorkflowId, HashSet<uint> refactoredItemsIds, Dictionary<uint, ITypedItem> refactoredItems)
    {
      // nameEquals treats a null name or namespace as a wildcard. A null item passes only when
      // both are null.
      bool nameEquals(ITypedItem itm, string name, string nameSpace) => (name == null || (itm != null && itm.Name.Equals(name, StringComparison.OrdinalIgnoreCase))) && (nameSpace == null || (itm != null ? itm.Namespace.Equals(nameSpace, StringComparison.OrdinalIgnoreCase) : false));
      try
      {
        string wfNameWithSpacesReplaced = GetWFNameCharCleanUp(op.OriginalListName).Trim();
        string listNameWithSpacesReplaced = GetWFNameCharCleanUp(listName).Trim();
        string currentSiteNameReplaced = string.Empty;
        string originalListNameReplacedOld = GetCleanName(op.OriginalListName).Trim();
        string listNameReplacedNew = GetCleanName(listName).Trim();

        if (op.DeployableWorkflows.Any())
        {
          // The site Title is read from the property in the namespace of the site's first member.
          // It is loaded only when there are workflows to process.
          var site = (ComplexType)op.QueryContext.GetItem(GetItemOptions.Create(op.SiteReference)).Result;
          if (site != null)
          {
            string modelObjectName = site.Members[0].Namespace;
            currentSiteNameReplaced = site.GetMember<Property>("Title", modelObjectName).Value.GetValueRefFromReference().Value.ToString();
          }
        }

        foreach (ComplexType workflow in op.DeployableWorkflows.Where(x => !refactoredWorkflowId.Contains(x.Id)))
        {
          ComplexType workflowSetting = null;

          if (!refactoredItems.ContainsKey(workflow.Id))
          {
            refactoredItems.Add(workflow.Id, workflow);
          }

          string refactoredName = string.Empty;
          string refactoredDisplayName = string.Empty;

          if (!workflow.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow") && workflow.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
          {
            // A Process that is not a Workflow is handled only if a deployable WorkflowSetting
            // references it by name and namespace; that setting is then used for the URL check.
            workflowSetting = op.DeployableWorkflows.FirstOrDefault(x => x.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint") && x.References.OfType<TypeRef>().Any(y => y.Name.Equals(workflow.Name, StringComparison.OrdinalIgnoreCase) && y.Namespace.Equals(workflow.Namespace, StringComparison.OrdinalIgnoreCase)));
            if (workflowSetting == null)
            {
              continue;
            }
          }
          else if (workflow.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint"))
          {
            workflowSetting = workflow;
          }

          if (workflowSetting != null)
          {
            var siteRootWebUrl = workflowSetting.References.OfType<TypeRef>().FirstOrDefault(x => nameEquals(x.BaseType, "ListSetting", "urn:SourceCode/SharePoint"));
            if (siteRootWebUrl != null)
            {
              ComplexType listSetting = (ComplexType)model.GetItem(GetItemOptions.Create(siteRootWebUrl)).Result;

              var siteRootWebUrlProperty = listSetting?.GetMember<Property>(Resources.ListSiteRootwebUrlProperty).GetValue();
              // string.Compare ignoring case treats two nulls as equal, so a missing URL on both
              // sides passes; any other mismatch skips the workflow.
              if (string.Compare(siteRootWebUrlProperty, op.OldWebUrl, StringComparison.OrdinalIgnoreCase) != 0)
              {
                continue;
              }
            }
          }

          // The full name is tested with the punctuation-dropped old list name and the
          // space-cleaned old list name, in that order.
          if (IsRefactorableWorkflow(workflow.Name, wfNameWithSpacesReplaced, originalListNameReplacedOld))
          {
            string currentWorkflowNamePrefix = string.Empty;
            if (workflow.Name.IndexOf(originalListNameReplacedOld, StringComparison.OrdinalIgnoreCase) >= 0)
            {
              // Example: for "Site Orders\Approve" with the cleaned old list name "Orders",
              // IndexOf gives 5, so the prefix is Substring(0, 4) = "Site", dropping the
              // separator. A name that starts with the list name has an empty prefix and is not
              // renamed.
              if (!string.IsNullOrEmpty(workflow.Name.Substring(0, workflow.Name.IndexOf(originalListNameReplacedOld, StringComparison.OrdinalIgnoreCase))))
              {
                currentWorkflowNamePrefix = workflow.Name.Substring(0, workflow.Name.IndexOf(originalListNameReplacedOld, StringComparison.OrdinalIgnoreCase) - 1);
                string siteNameReplacedNew = GetWFNameCharCleanUp(currentSiteNameReplaced);

                using (var changeset = model.CreateChangeset("Refactor Workflow and Process Names: " + workflow.Id))
                {
                  // The text before the list name is passed as the current site part, with the
                  // cleaned site title as its replacement. The display name is then computed from
                  // the already renamed Name.
                  refactoredName = GetRefactoredWorkflowName(workflow.Name, wfNameWithSpacesReplaced, listNameWithSpacesReplaced, originalListNameReplacedOld, listNameReplacedNew, currentWorkflowNamePrefix, siteNameReplacedNew);

                  if (!string.IsNullOrEmpty(refactoredName))
                  {
                    workflow.Name = refactoredName;
                  }

                  refactoredDisplayName = GetRefactoredWorkflowDisplayName(workflow.Name, wfNameWithSpacesReplaced, listNameWithSpacesReplaced, originalListNameReplacedOld, listNameReplacedNew, currentWorkflowNamePrefix, siteNameReplacedNew);

                  if (!string.IsNullOrEmpty(refactoredDisplayName))
                  {
                    workflow.DisplayName = refactoredDisplayName;
                  }

                  changeset.Commit();
                }

                // The id goes into both sets, so later list refs skip this workflow and the caller
                // sees it as renamed.
                refactoredWorkflowId.Add(workflow.Id);
                refactoredItemsIds.Add(workflow.Id);
              }
            }
          }
        }
      }
      catch
      {
        throw;
      }
    }

    /// <summary>
    /// Splits the workflow name at backslashes into prefix and postfix, and tests them against
    /// word-bounded patterns built from the two old list name forms. Returns true when the prefix,
    /// the postfix, or the postfix and prefix taken crosswise match both patterns after cleaning.
    /// </summary>
    private static bool IsRefactorableWorkflow(string workflowName, string oldListNameReplaced, string oldListNameReplacedWithSpaces)
    {
      // The \b anchors make "Orders" match in "Site Orders" but not in "SiteOrders2".
      string testPatterOriginalListName = string.Format(@"\b{0}\b", oldListNameReplaced);
      string testPatterOriginalListNameReplacedWithSpaces = string.Format(@"\b{0}\b", oldListNameReplacedWithSpaces);
      // "Site Orders\Approve" gives the prefix "Site Orders" and the postfix "Approve"; a name
      // with no backslash serves as both.
      string workflowNamePrefix = workflowName?.Split('\\') != null ? workflowName.Split('\\')[0] : workflowName;
      string workflowNamePostfix = workflowName?.Split('\\').Length > 1 ? workflowName.Split('\\')[1] : workflowName;
      return
        TestAutoGeneratedWorkflow(testPatterOriginalListName, testPatterOriginalListNameReplacedWithSpaces, workflowNamePrefix, workflowNamePostfix) ||
        TestListPatternAgainstWorkflowPrefix(testPatterOriginalListName, testPatterOriginalListNameReplacedWithSpaces, workflowNamePrefix) ||
        TestListPatterAgainstWorkflowPostfix(testPatterOriginalListName, testPatterOriginalListNameReplacedWithSpaces, workflowNamePostfix);
    }

    /// <summary>
    /// The postfix must match the first pattern after punctuation is dropped, and the second
    /// pattern after punctuation becomes spaces.
    /// </summary>
    private static bool TestListPatterAgainstWorkflowPostfix(string patternList, string patternListReplaceWithSpace, string workflowNamePostfix)
    {
      return
        Regex.IsMatch(GetWFNameCharCleanUp(workflowNamePostfix), patternList, RegexOptions.IgnoreCase) &&
        Regex.IsMatch(GetCleanName(workflowNamePostfix), patternListReplaceWithSpace, RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// This is the same pair of tests as the postfix check, applied to the prefix.
    /// </summary>
    private static bool TestListPatternAgainstWorkflowPrefix(string patternList, string patternListReplaceWithSpace, string workflowNamePrefix)
    {
      return
        Regex.IsMatch(GetWFNameCharCleanUp(workflowNamePrefix), patternList, RegexOptions.IgnoreCase) &&
        Regex.IsMatch(GetCleanName(workflowNamePrefix), patternListReplaceWithSpace, RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// The crosswise case: the punctuation-dropped postfix against the first pattern and the
    /// space-cleaned prefix against the second.
    /// </summary>
    private static bool TestAutoGeneratedWorkflow(string patternList, string patternListReplaceWithSpace, string workflowNamePrefix, string workflowNamePostfix)
    {
      return
        Regex.IsMatch(GetWFNameCharCleanUp(workflowNamePostfix), patternList, RegexOptions.IgnoreCase) &&
        Regex.IsMatch(GetCleanName(workflowNamePrefix), patternListReplaceWithSpace, RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// For a name with two non-empty parts split by a backslash, the first part has the old list
    /// name (either form) replaced by the new spaced form, then the current site part by the new
    /// site part. The second part has the old list name replaced by the new cleaned form. A
    /// one-part name gets only the first-part treatment; anything else returns empty, which the
    /// caller treats as no change. Example: "Site Orders\Orders Approve" with Orders → Sales and
    /// Site → Web gives "Web Sales\Sales Approve".
    /// </summary>
    private static string GetRefactoredWorkflowDisplayName(string workflowDisplayName,
                                                          string oldListNameReplaced,
                                                          string newListNameReplaced,
                                                          string oldListNameReplacedWithSpaces,
                                                          string newListNameReplacedWithSpaces,
                                                          string currentSiteNameReplaced,
                                                          string newSiteNameReplaced)
    {
      var displayNameParts = workflowDisplayName.Split('\\');

      if (displayNameParts.Length == 2 && !string.IsNullOrEmpty(displayNameParts[0]) && !string.IsNullOrEmpty(displayNameParts[1]))
      {
        if (displayNameParts[0].Contains(oldListNameReplaced))
        {
          // The list name is replaced before the site part, so the site replacement also sees the
          // newly inserted list name.
          displayNameParts[0] = displayNameParts[0].Replace(oldListNameReplaced, newListNameReplacedWithSpaces).Replace(currentSiteNameReplaced, newSiteNameReplaced);
        }
        else
        {
          displayNameParts[0] = displayNameParts[0].Replace(oldListNameReplacedWithSpaces, newListNameReplacedWithSpaces).Replace(currentSiteNameReplaced, newSiteNameReplaced);
        }

        if (displayNameParts[1].Contains(oldListNameReplacedWithSpaces))
        {
          displayNameParts[1] = displayNameParts[1].Replace(oldListNameReplacedWithSpaces, newListNameReplaced);
        }
        else
        {
          displayNameParts[1] = displayNameParts[1].Replace(oldListNameReplaced, newListNameReplaced);
        }

        return displayNameParts[0] + @"\" + displayNameParts[1];
      }
      else if (displayNameParts.Length == 1)
      {
        if (displayNameParts[0].Contains(oldListNameReplaced))
        {
          displayNameParts[0] = displayNameParts[0].Replace(oldListNameReplaced, newListNameReplacedWithSpaces).Replace(currentSiteNameReplaced, newSiteNameReplaced);
        }
        else
        {
          displayNameParts[0] = displayNameParts[0].Replace(oldListNameReplacedWithSpaces, newListNameReplacedWithSpaces).Replace(currentSiteNameReplaced, newSiteNameReplaced);
        }

        return displayNameParts[0];
      }

      return string.Empty;
    }

    /// <summary>
    /// Uses the same replacements as the display-name version, but only names with two non-empty
    /// backslash-separated parts are handled. Any other name returns empty, and the caller keeps
    /// the current name.
    /// </summary>
    private static string GetRefactoredWorkflowName(string workflowName,
                                                    string oldListNameReplaced,
                                                    string newListNameReplaced,
                                                    string oldListNameReplacedWithSpaces,
                                                    string newListNameReplacedWithSpaces,
                                                    string currentSiteNameReplaced,
                                                    string newSiteNameReplaced)
    {
      var nameParts = workflowName.Split('\\');

      if (nameParts.Length == 2 && !string.IsNullOrEmpty(nameParts[0]) && !string.IsNullOrEmpty(nameParts[1]))
      {
        if (nameParts[0].Contains(oldListNameReplaced))
        {
          nameParts[0] = nameParts[0].Replace(oldListNameReplaced, newListNameReplacedWithSpaces).Replace(currentSiteNameReplaced, newSiteNameReplaced);
        }
        else
        {
          nameParts[0] = nameParts[0].Replace(oldListNameReplacedWithSpaces, newListNameReplacedWithSpaces).Replace(currentSiteNameReplaced, newSiteNameReplaced);
        }

        if (nameParts[1].Contains(oldListNameReplacedWithSpaces))
        {
          nameParts[1] = nameParts[1].Replace(oldListNameReplacedWithSpaces, newListNameReplaced);
        }
        else
        {
          nameParts[1] = nameParts[1].Replace(oldListNameReplaced, newListNameReplaced);
        }

        return nameParts[0] + @"\" + nameParts[1];
      }

      return string.Empty;
    }

    /// <summary>
    /// Turns each "." into a space and drops every character in the set, whatever the variable is
    /// called; all other characters are kept. Example: "My.List_(v2)" becomes "My Listv2".
    /// </summary>
    private static string GetWFNameCharCleanUp(string workflowName)
    {
      StringBuilder retValue = new StringBuilder();
      string replaceWithSpace = @"&!@#$%^&*()+=[]\';,/{}|"":<>?_";
      bool charMatch = false;
      for (int i = 0; i < workflowName.Length; i++)
      {
        if (workflowName[i] == '.')
        {
          retValue.Append(" ");
        }
        else
        {
          charMatch = false;
          for (int j = 0; j < replaceWithSpace.Length; j++)
          {
            if (workflowName[i] == replaceWithSpace[j])
            {
              charMatch = true;
              break;
            }
          }
          if (!charMatch)
          {
            retValue.Append(workflowName[i]);
          }
        }
      }
      return retValue.ToString();
    }

    /// <summary>
    /// Splits characters into base letters and accents, drops the non-spacing marks and recombines
    /// the rest, so "Café" becomes "Cafe".
    /// </summary>
    static string RemoveDiacritics(string str)
    {
      string normalizedString = str.Normalize(NormalizationForm.FormD);
      StringBuilder stringBuilder = new StringBuilder();

      // Iterate through all characters in the normalized string
      foreach (char c in normalizedString)
      {
        // Get the Unicode category of the character
        UnicodeCategory category = CharUnicodeInfo.GetUnicodeCategory(c);

        // If the character is not a non-spacing mark, add it to the output
        if (category != UnicodeCategory.NonSpacingMark)
        {
          stringBuilder.Append(c);
        }
      }

      // Normalize the final result to ensure a proper composition
      return stringBuilder.ToString().Normalize(NormalizationForm.FormC);

    }

    /// <summary>
    /// Keeps letters, marks, numbers, separators and "-", turns "." into a space and drops
    /// everything else. Example: "A.B/C-1" becomes "A BC-1".
    /// </summary>
    static string RemoveSpecialCharacters(string str)
    {
      StringBuilder stringBuilder = new StringBuilder();

      for (int i = 0; i < str.Length; i++)
      {
        if (!Regex.IsMatch(str[i].ToString(), @"[^\p{L}\p{M}\p{N}\p{Z}\-]"))
        {
          stringBuilder.Append(str[i]);
        }
        else if (str[i] == '.')
        {
          stringBuilder.Append(" ");
        }
      }

      return stringBuilder.ToString();
    }


    /// <summary>
    /// Replaces each character of the set, "." included, with a space instead of removing it.
    /// Example: "My.List_(v2)" becomes "My List  v2 ", which is why callers Trim the result.
    /// </summary>
    public static string GetCleanName(string input)
    {
      string replaceWithSpace = @"&!@#$%^&*()+=[]\';,./{}|"":<>?_";
      string charFiltered = input;
      char[] arrReplaceWithSpace = replaceWithSpace.ToCharArray();
      if (arrReplaceWithSpace != null && arrReplaceWithSpace.Length > 0)
      {
        for (int i = 0; i < arrReplaceWithSpace.Length; i++)
        {
          charFiltered = charFiltered.Replace(arrReplaceWithSpace[i], ' ');
        }
      }
      return charFiltered;
    }

    /// <summary>
    /// For each collected item that is not SmartObjectData, follows model queries from the item to
    /// a Category, then a ListSetting, then a List. It finds the smart object name pair recorded
    /// for that list and derives a new name, which goes in one changeset with any linked
    /// SmartObjectData rename. Items for which IsSmartBoxSmartObject is true get "_" plus the new
    /// name appended. Other items have the old name swapped or the new name appended.
    /// </summary>
    public static void RefactorCustomItemsToAppendSmoName(ISession session, Dictionary<uint, ITypedItem> customItemsToRefactor, Dictionary<Tuple<string, string>, TypeRef> changedSmartObjectNames, DeploymentIntent deployIntent)
    {
      foreach (KeyValuePair<uint, ITypedItem> customItem in customItemsToRefactor)
      {
        bool isPrimaryItemInPkg = false;

        ComplexType remainingCustomItem = (ComplexType)customItem.Value;

        if (!remainingCustomItem.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects"))
        {
          // Check whether the custom item is referenced by any of the SmartCenter item in Package
          IEnumerable<TypedItemRefBase> references = session.Model.FindItems(QueryItemOptions.Create((TypeRef)remainingCustomItem, QueryItemSelectionMode.ByType)).Result;

          if (references != null)
          {
            TypedItemRefBase categoryRefList = references.Where(x => x.IsInheritedFrom("Category", "urn:SourceCode/Category")).FirstOrDefault();
            if (categoryRefList != null)
            { // Category
              IEnumerable<TypedItemRefBase> refrenceList = session.Model.FindItems(QueryItemOptions.Create(categoryRefList, QueryItemSelectionMode.All)).Result;
              if (refrenceList != null)
              { // ListSetting
                TypedItemRefBase refectoredNamecandidate = refrenceList.Where(x => x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint")).FirstOrDefault();
                if (refectoredNamecandidate != null)
                { // list
                  IEnumerable<TypedItemRefBase> listRef = session.Model.FindItems(QueryItemOptions.Create(refectoredNamecandidate, QueryItemSelectionMode.All)).Result;
                  if (listRef != null)
                  {
                    TypedItemRefBase listRefCandidate = listRef.Where(x => x.IsInheritedFrom("List", "urn:SourceCode/SharePoint")).FirstOrDefault();
                    if (listRefCandidate != null)
                    {
                      string newRemainingSmoNameCandidate = null;

                      // Refactoring system name
                      string originalrefactoredNamecandidate = remainingCustomItem.Name;

                      // FirstOrDefault on a dictionary yields a default pair with a null Key when
                      // no entry's list ref equals the found list, so Key is tested below.
                      KeyValuePair<Tuple<string, string>, TypeRef> changedSmartObject = changedSmartObjectNames.Where(x => x.Value.IsEqual(listRefCandidate)).FirstOrDefault();

                      // originalrefactoredNamecandidate keeps the name before the rename, so the
                      // SmartObjectData name below is built from it.
                      if (IsSmartBoxSmartObject(remainingCustomItem))
                      {
                        originalrefactoredNamecandidate = remainingCustomItem.Name;
                        if (changedSmartObject.Key != null && remainingCustomItem.Name.IndexOf(changedSmartObject.Key.Item2, StringComparison.OrdinalIgnoreCase) == -1)
                        {
                          newRemainingSmoNameCandidate = remainingCustomItem.Name + "_" + changedSmartObject.Key.Item2;
                        }
                      }
                      else
                      {
                        if (changedSmartObject.Key != null)
                        {
                          string listName = changedSmartObject.Key.Item1;
                          string smoName = changedSmartObject.Key.Item2;

                          if (remainingCustomItem.IsInheritedFrom("Process", "urn:SourceCode/Workflow") ||
                              remainingCustomItem.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow"))
                          {
                            // Workflow and Process names use spaces, so underscores in both names
                            // are converted before matching. Example: ("Old_Smo", "New_Smo")
                            // becomes "Old Smo" and "New Smo".
                            listName = listName.Replace('_', ' ');
                            smoName = smoName.Replace('_', ' ');
                          }

                          // A name equal to the old one becomes the new name. Otherwise the first
                          // occurrence that ContainsStringInIndex accepts is swapped in place.
                          if (ContainsStringInIndex(remainingCustomItem.Name, listName, smoName) >= 0)
                          {
                            if (remainingCustomItem.Name.Equals(listName, StringComparison.OrdinalIgnoreCase))
                            {
                              if (!remainingCustomItem.Name.Equals(smoName, StringComparison.OrdinalIgnoreCase))
                              {
                                newRemainingSmoNameCandidate = smoName;
                              }
                            }
                            else
                            {
                              int prefix = remainingCustomItem.Name.IndexOf(listName, StringComparison.OrdinalIgnoreCase);

                              string refactoredName = remainingCustomItem.Name.Remove(prefix, listName.Length).Insert(prefix, smoName);
                              if (!remainingCustomItem.Name.Equals(refactoredName, StringComparison.OrdinalIgnoreCase))
                              {
                                newRemainingSmoNameCandidate = refactoredName;
                              }
                            }
                          }
                          else if (remainingCustomItem.Name.IndexOf(smoName, StringComparison.OrdinalIgnoreCase) == -1)
                          {
                            // The old name cannot be swapped here and the new one is absent, so
                            // the new name is appended.
                            if (!remainingCustomItem.IsInheritedFrom("Process", "urn:SourceCode/Workflow") && !remainingCustomItem.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow"))
                            {
                              // default
                              newRemainingSmoNameCandidate = remainingCustomItem.Name + "_" + smoName;
                            }
                            else
                            {
                              //Workflow
                              // replace _ with space
                              var namePart = remainingCustomItem.Name.Split('\\');

                              // The new name is added to the first backslash part, with
                              // underscores turned into spaces, and the second part is kept, so
                              // the name must contain a backslash. Example: "Approve\Step" with
                              // "New Smo" becomes "Approve New Smo\Step".
                              newRemainingSmoNameCandidate = (namePart[0] + "_" + smoName).Replace('_', ' ') + "\\" + namePart[1];
                            }

                          }
                        }
                      }


                      bool renamingPass = true;

                      // For a new package, the rename goes ahead only if the session already holds
                      // an item with the candidate name in this item's namespace. For any other
                      // intent the candidate is applied whenever one exists.
                      if (deployIntent == DeploymentIntent.NewPackage)
                      {
                        // Need to check already a instance(not a new package included) with renamed candidate
                        if (!string.IsNullOrEmpty(newRemainingSmoNameCandidate) && session.FindItems(QueryItemOptions.Create(new TypeRef(newRemainingSmoNameCandidate, remainingCustomItem.Namespace))).Result.Any())
                        {
                          isPrimaryItemInPkg = true;
                        }

                        if (isPrimaryItemInPkg == false)
                        {
                          renamingPass = false;
                        }
                      }

                      if (!string.IsNullOrEmpty(newRemainingSmoNameCandidate) && renamingPass)
                      {
                        using (var changeset = session.Model.CreateChangeset("RefactorRemainingItemsForNewSmoName " + remainingCustomItem.Name))
                        {
                          remainingCustomItem.Name = newRemainingSmoNameCandidate;

                          // Append _Data suffix
                          TypeRef smoDataReference = remainingCustomItem.References.OfType<TypeRef>().FirstOrDefault(x => x.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects"));

                          if (smoDataReference != null)
                          {
                            ComplexType smoDataInSession = remainingCustomItem.Model.GetModelItemsByName<ComplexType>(smoDataReference.Name, smoDataReference.Namespace).FirstOrDefault();
                            if (smoDataInSession != null)
                            {
                              // Renames the linked SmartObjectData when it lacks the new smart
                              // object name, then sets its namespace object name to the item's new
                              // name. Example: original name "Cust" with smo "New_Smo" gives
                              // "Cust_New_Smo Data".
                              if (changedSmartObjectNames.FirstOrDefault(x => x.Value.IsEqual(listRefCandidate)).Key != null)
                              {
                                if (smoDataInSession.Name.IndexOf(changedSmartObject.Key.Item2, StringComparison.OrdinalIgnoreCase) == -1)
                                {
                                  smoDataInSession.Name = originalrefactoredNamecandidate + "_" + changedSmartObject.Key.Item2 + " Data";
                                }
                                FormalNamespace oldRemainingSmoDataNameSpace = FormalNamespace.Parse(smoDataInSession.Namespace);
                                smoDataInSession.Namespace = new FormalNamespace(oldRemainingSmoDataNameSpace.RootNamespace, remainingCustomItem.Name).ToString();
                              }
                            }
                          }

                          changeset.Commit();
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns true when any Service Instance reference of the item also derives from the named
    /// service type in the service namespace, false otherwise. Throws ArgumentNullException for a
    /// null item.
    /// </summary>
    private static bool IsSmartBoxSmartObject(ComplexType smoComplexType)
    {
      string SmartBoxServiceInstanceProvider = "SourceCode.SmartObjects.Services.SmartBox.SBService";
      if (smoComplexType == null)
      {
        throw new ArgumentNullException(nameof(smoComplexType));
      }

      foreach (TypeRef soBaseType in smoComplexType.References.OfType<TypeRef>().Where(r => r.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects")))
      {
        if (soBaseType.IsInheritedFrom(SmartBoxServiceInstanceProvider, "urn:SourceCode/SmartObjects/Service"))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Takes each ServiceObject whose namespace contains the package service instance name (current
    /// culture, ignoring case) and that references the list. In its namespace object name, the
    /// leading package name is replaced with the current one and the rest is kept. Example:
    /// "SiteA_Orders" with SiteA → SiteB becomes "SiteB_Orders". This happens only when the object
    /// name starts with the package name exactly, compared ordinally and case-sensitively.
    /// </summary>
    public static void RefactorServiceObjectNameSpace(string primaryPackageServiceInstanceName, string primaryCurrentServiceInstanceName, TypeRef primaryPackageListRef, ISession session)
    {
      foreach (ComplexType so in session.Model.Members.OfType<ComplexType>().Where(x => x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects") && x.Namespace.IndexOf(primaryPackageServiceInstanceName, StringComparison.CurrentCultureIgnoreCase) > -1 && x.References.Contains(primaryPackageListRef)))
      {
        FormalNamespace oldSoNameSpaceParse = FormalNamespace.Parse(so.Namespace);

        string withOutServiceInstanceName = oldSoNameSpaceParse.ObjectName.Length > primaryPackageServiceInstanceName.Length ? oldSoNameSpaceParse.ObjectName.Substring(primaryPackageServiceInstanceName.Length) : "";
        string oldSoObjectName = primaryPackageServiceInstanceName + withOutServiceInstanceName;
        string newSoObjectName = primaryCurrentServiceInstanceName + withOutServiceInstanceName;

        if (oldSoNameSpaceParse.ObjectName != null && oldSoNameSpaceParse.ObjectName.Equals(oldSoObjectName))
        {
          using (var changeset = session.Model.CreateChangeset($"Refactor SO mapping for {so.Name}."))
          {
            FormalNamespace newSoNameSpaceParse = new FormalNamespace(oldSoNameSpaceParse.RootNamespace, newSoObjectName);

            so.Namespace = newSoNameSpaceParse.ToString();

            changeset.Commit();
          }
        }
      }
    }

    /// <summary>
    /// First pass: each published, non-local item of the listed form, view, object, workflow and
    /// list-related types is compared in the session. When the comparison target has the same name,
    /// its Guid is copied across. Otherwise new Guids are assigned, but only if the session has no
    /// item, and the conflict is reset. Second pass: for empty Views and Forms, each referenced
    /// Controls or Parameters member takes its Guid without a conflict check.
    /// </summary>
    public static void RefactorGuidProperties(ISession session)
    {
      foreach (ComplexType member in session.Model.Members.OfType<ComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.Published)
      && !x.Flags.Contains(ComplexTypeFlags.LocalItem)
      && (x.IsInheritedFrom("View", "urn:SourceCode/SmartForms")
      || x.IsInheritedFrom("Form", "urn:SourceCode/SmartForms")
      || x.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects")
      || x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")
      || x.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow")
      || x.IsInheritedFrom("Process", "urn:SourceCode/Workflow")
      || x.IsInheritedFrom("SharePoint", "urn:SourceCode/SharePoint")
      || x.IsInheritedFrom("EventReceiver", "urn:SourceCode/SharePoint")
      || x.IsInheritedFrom("EventSetting", "urn:SourceCode/SharePoint")
      || x.IsInheritedFrom("GeneralSetting", "urn:SourceCode/SharePoint")
      || x.IsInheritedFrom("Item", "urn:SourceCode/SharePoint")
      || x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint")
      || x.IsInheritedFrom("WorkflowEvent", "urn:SourceCode/SharePoint")
      || x.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint"))).ToList())
      {
        var result = session.Compare(member);

        if (result != null)
        {
          using (var changeset = session.Model.CreateChangeset("Update Guid Property: " + member.Name))
          {
            // A target with the same name ignoring case means the same item exists on the other
            // side, so its identifier is copied rather than regenerated.
            if (result.Target != null && result.Target.Name.Equals(member.Name, StringComparison.OrdinalIgnoreCase))
            {
              UpdateSourcePropertyValueUsingTargetValue(session, result, member, "Guid");
            }
            else
            {
              //empty Guid
              RefactorItemIdentifiers(session, member);
              session.ResetConflict(result);
            }
            changeset.Commit();
          }
        }
      }

      // Get all Control and Parameters ComplexType within View and From
      foreach (ComplexType viewAndForm in session.Model.Members.OfType<ComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.Published)
      && !x.Flags.Contains(ComplexTypeFlags.LocalItem)
      && x.Flags.Contains(ComplexTypeFlags.Empty)
      && (x.IsInheritedFrom("View", "urn:SourceCode/SmartForms")
      || x.IsInheritedFrom("Form", "urn:SourceCode/SmartForms")))
      .ToList())
      {
        // The foreach casts each member of Controls or Parameters to ComplexType, so those members
        // must be ComplexTypes.
        if (viewAndForm.Members.Any(x => x.Name.Equals("Controls") || x.Name.Equals("Parameters")))
        {
          foreach (ComplexType cpComplexType in viewAndForm.Members.OfType<ComplexType>().Where(x => x.Name.Equals("Controls") || x.Name.Equals("Parameters")))
          {
            foreach (ComplexType innerComplexType in cpComplexType.Members)
            {
              // Only controls and parameters that are referenced somewhere in the model by name
              // and namespace get their Guid copied.
              if (((Model)session.Model).GetItemReferences(innerComplexType.Name, innerComplexType.Namespace).ToList().Count > 0)
              {
                using (var changeset = session.Model.CreateChangeset("Update Guid Property: " + viewAndForm.Name))
                {
                  UpdateSourcePropertyValueUsingTargetValue(session, null, innerComplexType, "Guid", true);

                  changeset.Commit();
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Loads the item with pending changes from the session and copies the named unique property's
    /// value onto the source item, then expires the item cache for it. It acts only when the check
    /// is skipped, the conflict is VersionDifferent, or the source is flagged Empty. result may be
    /// null only when skipVersionConflictCheck is true, as the second pass of
    /// RefactorGuidProperties does.
    /// </summary>
    private static void UpdateSourcePropertyValueUsingTargetValue(ISession session, ComparisonResult result, ComplexType sourceItem, string propertyName, bool skipVersionConflictCheck = false)
    {
      try
      {
        ComplexType serverTargetItem = (ComplexType)session.GetItem(GetItemOptions.CreateInclude(sourceItem.GetReference(), GetOptionFlags.IncludeChanges)).Result;

        if (serverTargetItem != null)
        {
          // Will update only when version different conflict
          if (skipVersionConflictCheck || result.ConflictType == ConflictType.VersionDifferent || sourceItem.Flags.Contains(ComplexTypeFlags.Empty))
          {
            Property memberToChange = sourceItem.GetMember<Property>(propertyName);
            Property memberFromTargetToChange = null;

            // If required property is not availble, refactor item identifier
            if (memberToChange == null || !memberToChange.Unique)
            {
              // If the source property is missing or not unique, both sides switch to the "Id"
              // property; the target side must hold a unique property of that name.
              propertyName = "Id";
              memberToChange = sourceItem.GetMember<Property>(propertyName);
            }
            memberFromTargetToChange = serverTargetItem.Members.OfType<Property>().Where(x => x.Unique && x.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            if (memberToChange != null && memberFromTargetToChange != null)
            {
              memberToChange.Value = memberFromTargetToChange.Value;

              session.ExpireItemCache(memberToChange);
            }
          }
        }
      }
      catch
      {
        throw;
      }
    }

    /// <summary>
    /// Every unique Guid-typed property gets a new Guid, but only when the session returns no item
    /// for the reference; items found there keep their values.
    /// </summary>
    private static void RefactorItemIdentifiers(ISession session, ComplexType item)
    {
      if ((ComplexType)session.GetItem(GetItemOptions.CreateInclude(item.GetReference(), GetOptionFlags.IncludeChanges)).Result == null)
      {
        foreach (Property member in item.Members.OfType<Property>().Where(x => x.Unique && x.ReturnType.DataType == DataType.xGuid))
        {
          member.Value = new ValueRef(Guid.NewGuid());
        }
      }
    }

    /// <summary>
    /// Makes the comparison keep the source item, then resolves the conflict with that choice.
    /// </summary>
    private static void ResolveResultToUseSource(ISession session, ComparisonResult result, ITypedItem item)
    {
      result.UseSource(item);

      session.ResolveConflict(result);
    }

    /// <summary>
    /// Mutable state passed between the refactoring steps. ApplyConfigureList reads Target,
    /// SelectedList and the Server and Site refs. Refactor fills the deployable lists and sets
    /// OriginalListName for each list ref. OldWebUrl decides whether old names are generated from a
    /// URL or read from recorded changes.
    /// </summary>
    internal sealed class RefactorOperation
    {
      public IQueryContext QueryContext;
      public IChangesetManagerService ChangesetManager;
      public ISession Session;

      public TypeRef Target;
      /// <summary>
      /// Refactor overwrites this for each list ref, and the workflow step reads it as the old list
      /// name.
      /// </summary>
      public string OriginalListName;

      public TypeRef SelectedList;
      public TypeRef ServerReference;
      public TypeRef SiteReference;

      /// <summary>
      /// It is left unset on the root list setting path, where string.IsNullOrEmpty checks send the
      /// later steps to recorded changes instead.
      /// </summary>
      public string OldWebUrl;

      /// <summary>
      /// The lists themselves are readonly, but Refactor appends to them and no shown code clears
      /// them.
      /// </summary>
      public readonly List<ComplexType> DeployableServiceObjects = new List<ComplexType>();
      public readonly List<ComplexType> DeployableSmartObjects = new List<ComplexType>();
      public readonly List<ComplexType> DeployableWorkflows = new List<ComplexType>();
    }
  }
}
