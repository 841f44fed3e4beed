/*
 * Builds a hierarchical tree view over a model by turning each named item into a node class. The
 * class is chosen from the item's ItemType and, for type references and complex types, from the
 * first listed base type it inherits from. GetChildren orders siblings by sorting priority and
 * then by the nodes' own comparison, except complex types under an uncategorised node, which are
 * grouped by their root base type. Comparison and validation results that arrive through the
 * observer interfaces are applied to every node showing the result's source item id. The default
 * node is kept only as an underlying item id and is looked up again on every read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls.ComponentModel;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree;

namespace SourceCode.Management.Controls
{
  /// <summary>
  /// <see cref="IModelView"/> is the central class for displaying the controls. This class converts an <see cref="IModel"/>
  /// into a <see cref="SourceCode.Management.Controls.Tree.ITreeModel"/> that can be displayed in a hierarchical view.
  /// </summary>
  public class ModelView : ViewModel, IObserver<ComparisonResult>, IObserver<ValidationResult>, IModelView
  {
    private IAsyncTaskManagerService _asyncService;
    /// <summary>
    /// Underlying item id of the default node, where 0 means no default. DefaultNode resolves it
    /// back to a node on each read, so if several nodes show that item, the first one found is the
    /// default.
    /// </summary>
    private uint _defaultNodeUnderlyingItemId;

    /// <summary>
    /// Standard UI view that uses the default hosted NF
    /// </summary>
    public ModelView(IServiceProvider provider, IQueryContext context) : base(provider, context, false)
    {
      if(_asyncService == null)
      {
        // Both constructors take the task manager service from the provider they are given.
        _asyncService = provider.GetService<IAsyncTaskManagerService>();
      }
    }

    /// <summary>
    /// Comparison UI that uses the default hosted NF and a comparison hosted NF
    /// </summary>
    public ModelView(IServiceProvider provider, IQueryContext context, IQueryContext compareQueryContext) : base(provider, context, compareQueryContext, true)
    {
      if(_asyncService == null)
      {
        _asyncService = provider.GetService<IAsyncTaskManagerService>();
      }
    }

    /// <summary>
    /// Returns the underlying model if one exists
    /// </summary>
    public Model UnderlyingModel
    {
      get
      {
        // Null when the query context is not a Model.
        return QueryContext as Model;
      }
    }

    /// <summary>
    /// Gets or sets the root.
    /// </summary>
    public ViewModelNode DefaultNode
    {
      get
      {
        // Yields null when no node currently shows the stored item id.
        return this.FindNodesFromUnderlyingItemId(_defaultNodeUnderlyingItemId).FirstOrDefault();
      }
      set
      {
        // The prior default is captured before the id changes so that its type label can be reset
        // afterwards.
        ViewModelNode priorDefaultNode = DefaultNode;
        // A non-null value moves the default flag. A null value only clears the flag, and only
        // when a default is currently recorded.
        if ((value != null) && (value.Id != _defaultNodeUnderlyingItemId))
        {
          // Clear the default flag on the prior
          if(priorDefaultNode != null)
          {
            // Restores the plain item type label that the default marking had replaced.
            priorDefaultNode.Type = UIModelConstants.GetItemType(priorDefaultNode.UnderlyingItem);
          }

          if (value.UnderlyingItem != null)
          {
            _defaultNodeUnderlyingItemId = value.UnderlyingItem.Id;
          }
          else
          {
            // A node without an underlying item stores 0, the same value that means no default.
            _defaultNodeUnderlyingItemId = 0;
          }

          // Set the default flag on the new default
          priorDefaultNode = DefaultNode;
          if(priorDefaultNode != null)
          {
            // Marks the new default by formatting its plain item type label into the
            // Resources.PageTypeDefault text.
            priorDefaultNode.Type = string.Format(Resources.PageTypeDefault, UIModelConstants.GetItemType(priorDefaultNode.UnderlyingItem));
          }
        }
        else if ((value == null) && (_defaultNodeUnderlyingItemId != 0))
        {
          // Clear the default flag
          if(priorDefaultNode != null)
          {
            priorDefaultNode.Type = UIModelConstants.GetItemType(priorDefaultNode.UnderlyingItem);
          }

          // Cleared after the label reset, because the reset needed the old id to find the node.
          _defaultNodeUnderlyingItemId = 0;
        }
      }
    }

    /// <inheritdoc />
    public override void OnNodeInserted(TreeModelEventArgs args)
    {
      // Delegates to the base with no added behaviour, as do the two overrides that follow.
      base.OnNodeInserted(args);
    }

    /// <inheritdoc />
    public override void OnNodesChanged(TreeModelEventArgs args)
    {
      base.OnNodesChanged(args);
    }

    /// <inheritdoc />
    public override void OnNodeRemoved(TreeModelEventArgs args)
    {
      base.OnNodeRemoved(args);
    }

    /// <inheritdoc />
    public override IEnumerable<ViewModelNode> GetChildren(TreePath treePath)
    {
      // Sorts the base children with a custom comparison. Complex types whose y node sits under an
      // uncategorised node compare by root base type. Other ModelViewNodeBase pairs compare by
      // priority and then by CompareTo. Any other pair compares by name.
      return base.GetChildren(treePath).Sort((x, y) =>
                                               {
                                                 if ((x is ModelViewNodeBase) && (y is ModelViewNodeBase))
                                                 {

                                                   // Only y's parent is checked for the uncategorised
                                                   // node; x's parent is not tested.
                                                   if ((y.Parent != null) && (y.Parent is UncategorisedNode) &&
                                                       (x.UnderlyingItem is ComplexType) &&
                                                       (y.UnderlyingItem is ComplexType))
                                                   {
                                                     // Uncategorised nodes require special handling - sort by inheritance tree not flat layout.
                                                     // The first parent above the category is the one to sort from.
                                                     var typeRefX = ((ComplexType) x.UnderlyingItem).BaseType;
                                                     // Walks to the topmost base type, so complex types
                                                     // under the uncategorised node group by root type
                                                     // rather than sorting flat. A type with no BaseType
                                                     // leaves this null and is treated as its own root.
                                                     while (typeRefX != null && typeRefX.BaseType != null)
                                                       typeRefX = typeRefX.BaseType;
                                                     // Each walk starts at the type's own BaseType.
                                                     // Example: y with base B, where B's base is C and C
                                                     // has no base, ends at C, so y sorts under C's name.
                                                     var typeRefY = ((ComplexType) y.UnderlyingItem).BaseType;
                                                     while (typeRefY != null && typeRefY.BaseType != null)
                                                       typeRefY = typeRefY.BaseType;

                                                     // A type with no base type is its own root and sorts
                                                     // by its own name.
                                                     var rootNameX = (typeRefX != null) ? typeRefX.Name : ((ComplexType) x.UnderlyingItem).Name;
                                                     var rootNameY = (typeRefY != null) ? typeRefY.Name : ((ComplexType) y.UnderlyingItem).Name;
                                                     // Two types that share a root compare as equal,
                                                     // which leaves their order within that group to
                                                     // Sort.
                                                     return rootNameX.CompareTo(rootNameY);
                                                   }
                                                                    
                                                   // Ascending order, so a lower SortingPriority comes
                                                   // first.
                                                   var result = ((ModelViewNodeBase)x).SortingPriority.CompareTo(((ModelViewNodeBase) y).SortingPriority);
                                                   if (result == 0)
                                                   {
                                                     // Equal priorities fall back to the nodes' own
                                                     // comparison.
                                                     return x.CompareTo(y);
                                                   }
                                                   else
                                                   {
                                                     return result;
                                                   }
                                                 }
                                                 else
                                                 {
                                                   // Also used when only one of the pair is a
                                                   // ModelViewNodeBase.
                                                   return x.Name.CompareTo(y.Name);
                                                 }
                                               });
    }

    /// <inheritdoc />
    public override bool IsHiddenItem(ViewModelNode modelNode)
    {
      // When a filter is set it decides visibility alone, and the node's Visible flag is ignored.
      if(ViewFilter != null)
      {
        return !ViewFilter(modelNode);
      }
      else
      {
        return !modelNode.Visible;
      }
    }

    /// <summary>
    /// Method called when creating a new node
    /// </summary>
    /// <param name="parentNode">The parent node.</param>
    /// <param name="underlyingItem">The underlying item.</param>
    /// <returns>The new <see cref="ViewModelNode"/> or null if no node was created.</returns>
    protected override ViewModelNode OnCreateNode(ViewModelNode parentNode, INamedItem underlyingItem)
    {
      // Stays null for Folder, Unknown, any ItemType without a case, and a TypeRef that matches no
      // listed base and whose namespace is a base-type namespace.
      ModelViewNodeBase node = null;

      switch(underlyingItem.ItemType)
      {
        case ItemTypes.Model:
          node = new ModelNode((Model)underlyingItem);
          break;
        case ItemTypes.TypeRef:
          var baseTypeRef = (TypeRef) underlyingItem;

          // The checks run top-down and the first match wins. An item that inherits from more than
          // one listed base gets the node type of the earlier check.
          if (baseTypeRef.IsInheritedFrom("Category", "urn:SourceCode/Category"))
          {
              node = new CategoryNodeRef(baseTypeRef);
          }
          else if (baseTypeRef.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects"))
          {
              node = new SmartObjectAssociationNodeRef(baseTypeRef);
          }
          else if (baseTypeRef.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects"))
          {
              node = new ServiceObjectNodeRef(baseTypeRef);
          }
          else if (baseTypeRef.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
          {
              node = new SmartObjectNodeRef(baseTypeRef);
          }
          else if (baseTypeRef.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects"))
          {
            node = new SmartObjectDataNodeRef(baseTypeRef);
          }
          else if (baseTypeRef.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow"))
          {
            node = new WebProcessNodeRef(baseTypeRef);
          }
          else if (baseTypeRef.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
          {
            node = new ProcessNodeRef(baseTypeRef);
          }
          else if (baseTypeRef.IsInheritedFrom("Font", "urn:SourceCode/SmartForms"))
          {
            node = new FontNodeRef(baseTypeRef);
          }
          else if (baseTypeRef.IsInheritedFrom("Field", "urn:SourceCode/EnvironmentSettings"))
          {
            node = new EnvFieldNodeRef(baseTypeRef);
          }
          else if (baseTypeRef.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint"))
          {
            node = new ListSettingNodeRef(baseTypeRef);
          }
          else if (baseTypeRef.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint"))
          {
            node = new WorkflowSettingNodeRef(baseTypeRef);
          }
          else if (baseTypeRef.IsInheritedFrom("WorkflowEvent", "urn:SourceCode/SharePoint"))
          {
            node = new WorkflowEventNodeRef(baseTypeRef);
          }
          else if (baseTypeRef.IsInheritedFrom("EventReceiver", "urn:SourceCode/SharePoint"))
          {
            // EventReceiver and EventSetting references both produce the same node type.
            node = new EventReceiverSettingNodeRef(baseTypeRef);
          }
          else if (baseTypeRef.IsInheritedFrom("EventSetting", "urn:SourceCode/SharePoint"))
          {
            node = new EventReceiverSettingNodeRef(baseTypeRef);
          }
          else if (baseTypeRef.IsInheritedFrom("ConditionalStartRule", "urn:SourceCode/SharePoint"))
          {
            node = new ConditionalStartRuleNodeRef(baseTypeRef);
          }
          else if(!UIModelConstants.IsBaseType(baseTypeRef.Namespace))
          {
            // This catch-all applies only to references outside the base-type namespaces. The
            // other references get no node.
            node = new ComplexTypeNodeRef(baseTypeRef);
          }
          break;
        case ItemTypes.ComplexType:
          var complexType = (ComplexType) underlyingItem;

          // Same first-match chain as the reference branch, with extra bases that exist only for
          // full complex types.
          if (complexType.IsInheritedFrom("Category", "urn:SourceCode/Category"))
          {
              node = new CategoryNode(complexType);
          }
          else if (complexType.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects"))
          {
              node = new SmartObjectAssociationNode(complexType);
          }
          else if (complexType.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects"))
          {
              node = new ServiceObjectNode(complexType);
          }
          else if (complexType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
          {
              node = new SmartObjectNode(complexType);
          }
          else if (complexType.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects"))
          {
            node = new SmartObjectDataNode(complexType);
          }
          else if (complexType.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow"))
          {
            node = new WebProcessNode(complexType);
          }
          else if (complexType.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
          {
            node = new ProcessNode(complexType);
          }
          else if (complexType.IsInheritedFrom("Role", "urn:SourceCode/Identities"))
          {
            node = new RoleNode(complexType);
          }
          else if (complexType.IsInheritedFrom("Form", "urn:SourceCode/SmartForms"))
          {
            node = new FormNode(complexType);
          }
          else if (complexType.IsInheritedFrom("View", "urn:SourceCode/SmartForms"))
          {
            node = new ViewNode(complexType);
          }
          else if (complexType.IsInheritedFrom("Field", "urn:SourceCode/EnvironmentSettings"))
          {
            node = new EnvFieldNode(complexType);
          }
          else if (complexType.IsInheritedFrom("Event", "urn:SourceCode/EventBus"))
          {
            node = new EventNode(complexType);
          }
          else if (complexType.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
          {
            node = new ServiceInstanceNode(complexType);
          }
          else if (complexType.IsInheritedFrom("Font", "urn:SourceCode/SmartForms"))
          {
            node = new FontNode(complexType);
          }
          else if (complexType.IsInheritedFrom("Style Profile", "urn:SourceCode/SmartForms"))
          {
            node = new StyleProfileNode(complexType);
          }
          else if (complexType.IsInheritedFrom("Image", "urn:SourceCode/SmartForms"))
          {
            node = new ImageNode(complexType);
          }
          else if (complexType.IsInheritedFrom("ValidationPattern", "urn:SourceCode/SmartForms"))
          {
            node = new ValidationPatternNode(complexType);
          }
          else if (complexType.IsInheritedFrom("Control", "urn:SourceCode/SmartForms"))
          {
            node = new ControlNode(complexType);
          }
          else if (complexType.IsInheritedFrom("Assembly", "urn:SourceCode/Files/Workflow"))
          {
            // Both Assembly namespaces produce an AssemblyNode.
            node = new AssemblyNode(complexType);
          }
          else if (complexType.IsInheritedFrom("Assembly", "urn:SourceCode/Files/Workflow/Assembly"))
          {
            node = new AssemblyNode(complexType);
          }
          else if (complexType.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint"))
          {
            node = new ListSettingNode(complexType);
          }
          else if (complexType.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint"))
          {
            node = new WorkflowSettingNode(complexType);
          }
          else if (complexType.IsInheritedFrom("WorkflowEvent", "urn:SourceCode/SharePoint"))
          {
            node = new WorkflowEventNode(complexType);
          }
          else if (complexType.IsInheritedFrom("EventReceiver", "urn:SourceCode/SharePoint"))
          {
            // EventReceiver and EventSetting types both produce the same node type.
            node = new EventReceiverSettingNode(complexType);
          }
          else if (complexType.IsInheritedFrom("EventSetting", "urn:SourceCode/SharePoint"))
          {
            node = new EventReceiverSettingNode(complexType);
          }
          else if (complexType.IsInheritedFrom("ConditionalStartRule", "urn:SourceCode/SharePoint"))
          {
            node = new ConditionalStartRuleNode(complexType);
          }
          else
          {
            // Unlike references, every complex type gets a node, falling back to the generic one.
            node = new ComplexTypeNode((ComplexType)underlyingItem);
          }
          break;
        case ItemTypes.MethodRef:
          node = new MethodNodeRef((MethodRef)underlyingItem);
          break;
        case ItemTypes.Method:
          node = new MethodNode((Method)underlyingItem);
          break;
        case ItemTypes.Parameter:
          node = new ParameterNode((Parameter)underlyingItem);
          break;
        case ItemTypes.Property:
          node = new PropertyNode((Property)underlyingItem);
          break;
        case ItemTypes.Variable:
          node = new VariableNode((Variable)underlyingItem);
          break;
        case ItemTypes.VariableRef:
          node = new VariableNodeRef((VariableRef)underlyingItem);
          break;
        case ItemTypes.PropertyRef:
          node = new PropertyNodeRef((PropertyRef)underlyingItem);
          break;
        // Folders and unknown items get no node from this method.
        case ItemTypes.Folder:
          break;
        case ItemTypes.Unknown:
          break;
      }

      return node;
    }

    #region IObserver<ComparisonResult>
    /// <summary>
    /// Completion and error notifications are ignored for both result streams.
    /// </summary>
    void IObserver<ComparisonResult>.OnCompleted()
    {
    }

    void IObserver<ComparisonResult>.OnError(Exception error)
    {
    }

    /// <summary>
    /// Every node showing the source item gets the result, because one item can appear at several
    /// places in the tree.
    /// </summary>
    void IObserver<ComparisonResult>.OnNext(ComparisonResult value)
    {
      // Get all nodes with the same id
      var nodes = FindNodesFromUnderlyingItemId(value.Source.Id).Cast<ModelViewNodeBase>().ToList();

      // Update the nodes with the comparison result
      foreach (var node in nodes)
      {
        // Each node receives the comparison result itself.
        node.SetComparisonResult(value);
      }
    }
    #endregion

    #region IObserver<ValidationResult>
    void IObserver<ValidationResult>.OnCompleted()
    {
    }

    void IObserver<ValidationResult>.OnError(Exception error)
    {
    }

    void IObserver<ValidationResult>.OnNext(ValidationResult value)
    {
      // Get all nodes with the same id
      var nodes = FindNodesFromUnderlyingItemId(value.Source.Id).Cast<ModelViewNodeBase>().ToList();

      // Update the nodes with the validation result
      foreach (var node in nodes)
      {
        // A result already in a node's list is not added again.
        if (!node.ValidationResults.Contains(value))
        {
          node.ValidationResults.Add(value);
        }

        // Update the validation results to ensure status is set
        node.SetValidationResults(node.ValidationResults);
      }
    }
    #endregion

    /// <summary>
    /// Returns true if the node is to be initially expanded or not. This is called when rendering the model view. Override to apply custom logic.
    /// </summary>
    /// <param name="treePath">The tree path.</param>
    /// <returns>True if the node must be expanded by default.</returns>
    public override bool IsExpanded(TreePath treePath)
    {
      // Only category-related nodes start expanded; everything else starts collapsed.
      var node = FindNode(treePath);

      // expand child items of entities that are side-loaded as categories
      if (node is ComplexTypeNodeRef && ((ComplexTypeNodeRef)node).IsInCategory())
      {
          // References placed under a category are expanded so their children show.
          return true;
      }

      // expand category items
      if (node is CategoryNode || node is CategoryNodeRef || node is UncategorisedNode)
      {
        return true;
      }

      return false;
    }

    #region IModelView
    /// <summary>
    /// Hides the base member with new so that it is exposed through IModelView; it forwards to the
    /// base unchanged.
    /// </summary>
    public new IEnumerable<uint> GetNodeIdsSubscribedToNodeId(uint nodeId)
    {
      return base.GetNodeIdsSubscribedToNodeId(nodeId);
    }

    /// <summary>
    /// Same forwarding as above, returning nodes instead of ids.
    /// </summary>
    public new IEnumerable<ViewModelNode> GetNodesSubscribedToNodeId(uint nodeId)
    {
      return base.GetNodesSubscribedToNodeId(nodeId);
    }

    /// <summary>
    /// Gets a value indicating whether the control has errors.
    /// Used implicitly to check if that control has errors.
    /// </summary>
    /// <value><c>true</c> if this instance has errors; otherwise, <c>false</c>.</value>
    public bool HasErrors
    {
      get
      {
        var session = GetRequiredService<Session>();
        // Always false without a comparison context. Otherwise true while the session has error
        // conflicts with resolution Unknown, a comparison is running, or analysis is busy.
        return (CompareContext == null) ? false : 
          (session.ComparisonResults.HasConflictsOf(ValidationResultType.Error, ConflictResolution.Unknown) ||
          session.ComparisonInProgress || AnalyseCommandHandler.BusyAnalysing);
      }
    }

    /// <summary>
    /// Gets a value indicating whether analysis required or not.
    /// </summary>
    public bool RequireAnalysis
    {
      get
      { 
        // True only when automatic analysis is off and at least one visible node has the
        // analysis-required status. Count walks all visible nodes to decide this.
        if (!GetRequiredService<Session>().AutoAnalyze &&
            AllVisibleNodes.Where(x => x.Status == Resources.AnalysisRequiredStatus).Count() > 0)
        {
          return true;
        }

        return false;
      }
    }
    #endregion
  }
}
