using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Linq;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
  /// <summary>
  /// Class for routing activities basen on node type.
  /// </summary>
  public class SelectTargetUncategorisedNode : SelectTargetNodeBase
  {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the SelectTargetUncategorisedNode class.
    /// Makes node INVISIBLE by default.
    /// </summary>
    /// <param name="model">underlying model</param>
    public SelectTargetUncategorisedNode(Model model)
      : base(model)
    {
    }
    #endregion

    #region ResolveProperties override

    /// <summary>
    /// Resolve node properties.
    /// </summary>
    protected internal override void ResolveProperties()
    {
      // Name and icon are fixed, since this node has no underlying item of its own.
      Name = Resources.UncategorisedNodeName;

      Type = String.Empty;
      // Hidden on every property resolve; something else has to make it visible again once it
      // holds shown children.
      Image = UIModelConstants.Uncategorized;

      // Always INVISIBLE by default
      Visible = false;
    }
    #endregion

    #region SortingPriority override

    /// <summary>
    /// SortingPriority priority for nodes categorized as SelectTargetUncategorisedNode.
    /// </summary>
    public override int SortingPriority
    {
      // The highest priority value shown, so this node sorts after categories (1) and complex
      // types (50).
      get { return 500; }
    }
    #endregion

    #region IsLeafNode override
    /// <summary>
    /// Implementation specific decision for whether this should be treated as a leaf node.
    /// </summary>
    /// <returns>true if it should otherwise false</returns>
    /// <remarks>
    /// If node ONLY contains nodes flagged as INVISIBLE they should become LEAF nodes that don't suggest an
    /// expansion with a "+" sign.
    /// </remarks>
    internal override bool IsLeafNode()
    {
      // Default operation is to return true/leaf node if the node has not expanded yet.
      // This can lead to 'zombie' expansion nodes...
      if (this.HasExpandedOnce &&
          !this.Nodes.Where(x => !this.Model.IsHiddenItem(x)).Any())
      {
        // Expanded but all children hidden, so no expand sign is shown.
        return true;
      }
      // Unexpanded, or with a visible child, the node stays expandable.
      return false;
    }
    #endregion
  }

  #region SelectTargetNodes

  /// <summary>
  /// Class for routing activities basen on node type.
  /// </summary>
  /// <remarks>
  /// Root nodes are not add to a model node structure, due to that they are never treated as leaf nodes.
  /// </remarks>
  public class SelectTargetCategoryNode : SelectTargetComplexTypeNode
  {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the SelectTargetCategoryNode class.
    /// </summary>
    /// <param name="complexType">underlying model item</param>
    public SelectTargetCategoryNode(ComplexType complexType)
      : base(complexType)
    {
    }
    #endregion

    #region IsLeafNode override
    /// <summary>
    /// Implementation specific decision for whether this should be treated as a leaf node.
    /// </summary>
    /// <returns>true if it should otherwise false</returns>
    internal override bool IsLeafNode()
    {
      // Default operation is to return true/leaf node if the node has not expanded yet.
      // This can lead to 'zombie' expansion nodes...
      if (this.HasExpandedOnce &&
          !this.Nodes.Where(x => !this.Model.IsHiddenItem(x)).Any())
      {
        // An empty category after expansion shows no expand sign.
        return true;
      }
      return false;
    }
    #endregion

    #region CheckVisibility override
    /// <summary>
    /// Class specific visibility decision.
    /// </summary>
    /// <remarks>
    /// Categories are not shown from here.
    /// </remarks>
    protected internal override void CheckVisibility()
    {
      // Categories never show from this node; they are reached through reference nodes.
      Visible = false;
    }
    #endregion

    #region SortingPriority override

    /// <summary>
    /// SortingPriority priority for nodes categorized as SelectTargetCategoryNode.
    /// </summary>
    public override int SortingPriority
    {
      // Priority 1 puts categories ahead of every priority 50 node.
      get { return 1; }
    }
    #endregion
  }
  #endregion

  #region SelectTargetNodeRefs

  /// <summary>
  /// Class for routing activities basen on node type.
  /// </summary>
  /// <remarks>
  /// Categories usually have just one child item, which then is the only child to be seen in the Add Item dialog.
  /// </remarks>
  public class SelectTargetCategoryNodeRef : SelectTargetComplexTypeNodeRef
  {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the SelectTargetCategoryNodeRef class.
    /// </summary>
    /// <param name="memberRef">underlying model item</param>
    public SelectTargetCategoryNodeRef(MemberRefBase memberRef)
      : base(memberRef)
    {
    }
    #endregion

    #region Implementation

    /// <summary>
    /// Base implementation of expanding a node.
    /// Causes underlying complex type to be expanded if not already done.
    /// </summary>
    protected override void OnExpand()
    {
      // Children are copied from the linked complex type node; with no link there is nothing to
      // add.
      if (this.LinkedNode != null)
      {
        // Turn off model events (needed to be able to avoid doubling nodes!)
        DeactivateModelEvents();
        try
        {
          // The linked node is expanded only once, so a refreshed or already filled node is not
          // queried again.
          if (!this.LinkedNode.HasExpandedOnce)
          {
            this.LinkedNode.Expand();
          }
          // Every child of the linked node is copied here, with no type filter.
          foreach (ViewModelNode child in this.LinkedNode.Nodes)
          {
            ViewModelNode createdNode = Model.CreateNode(this, child.UnderlyingItem);
            // Skips failed creations and nodes that would repeat an ancestor, which prevents
            // endless nesting.
            if (createdNode != null && !ViewModelNode.IsRecursiveItem(this, createdNode))
            {
              if (!this.Nodes.Contains(createdNode))
                this.Nodes.Add(createdNode);
            }
          }
        }
        finally
        {
          // sanity
          ActivateModelEvents();
        }
      }
    }
    #endregion

    #region IsLeafNode override
    /// <summary>
    /// Implementation specific decision for whether this should be treated as a leaf node.
    /// </summary>
    /// <returns>true if it should otherwise false</returns>
    internal override bool IsLeafNode()
    {
      // Default operation is to return true/leaf node if the node has not expanded yet.
      // This can lead to 'zombie' expansion nodes...
      if (this.HasExpandedOnce &&
          !this.Nodes.Where(x => !this.Model.IsHiddenItem(x)).Any())
      {
        // Expanded with only hidden children, so the category reference becomes a leaf.
        return true;
      }
      return false;
    }
    #endregion

    #region SortingPriority override

    /// <summary>
    /// SortingPriority priority for nodes categorized as SelectTargetCategoryNodeRef.
    /// </summary>
    public override int SortingPriority
    {
      // Priority 1 keeps category references with categories, ahead of ordinary types.
      get { return 1; }
    }
    #endregion
  }
  #endregion

  #region SelectTargetComplexTypeNodes

  /// <summary>
  /// Class for showing complex types from metadata that either is not a reference to another complex type or
  /// one that should NOT have it's child nodes (recursive) displayed.
  /// </summary>
  public class SelectTargetComplexTypeNode : SelectTargetNodeBase
  {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the SelectTargetComplexTypeNode class.
    /// </summary>
    /// <param name="complexType">underlying model item</param>
    public SelectTargetComplexTypeNode(ComplexType complexType)
      : base(complexType)
    {
    }
    #endregion

    #region Implementation

    /// <summary>
    /// Activate subs to node events via base class AND resolves NodeBase properties.
    /// </summary>
    protected override void OnActivate()
    {
      // Properties are resolved after base activation, so name, type and icon are set once the
      // node takes part in events.
      base.OnActivate();

      // Resolve node properties.
      ResolveProperties();
    }

    /// <summary>
    /// Lazy fill of child items and a ModelEvents impact-less operation.
    /// </summary>
    protected override void OnExpand()
    {
      // The base expand runs first, before the children of this node are filled.
      base.OnExpand();

      // The flag is set before filling so the query runs only once until Refresh clears it.
      if (!this.HasExpandedOnce)
      {
        // Do not expand again(and using activation events)
        this.HasExpandedOnce = true;

        // Events stay off while filling so adding children cannot create duplicate nodes; finally
        // turns them back on.
        try
        {
          // Turn off model events (needed to be able to avoid doubling nodes!)
          DeactivateModelEvents();

          IEnumerable<INamedItem> reference = Enumerable.Empty<INamedItem>();
          if (this.Model != null)
          {
            // A non-complex underlying item gives no reference, so no children are queried.
            MemberRefBase memberRef = this.UnderlyingItem is ComplexType ? ((ComplexType)this.UnderlyingItem).GetReference() : null;
            // Children are looked up only for category types or types in the view's namespace
            // filter; others expand empty. The namespace check throws if the reference has no
            // namespace.
            if (memberRef != null && (memberRef.IsInheritedFrom("Category", "urn:SourceCode/Category") ||
                memberRef.Namespace.Equals(((SelectTargetView)Model).NamespaceFilter, StringComparison.OrdinalIgnoreCase)))
            {
              // Searches all documents, removes base types and orders by name.
              reference = Model.CompareContext.FindItems(QueryItemOptions.Create(memberRef, QueryItemSelectionMode.AllDocuments)).Result.Cast<INamedItem>()
                .Where(x => !UIModelConstants.IsBaseType(((ITypedItem)x).Namespace) /* Removing Boolean, DateTime, Number, Text */ )
                .Sort((x, y) => x.Name.CompareTo(y.Name));
            }
          }
          foreach (INamedItem item in reference)
          {
            ViewModelNode createdNode = Model.CreateNode(this, item);
            // Skips failed creations, ancestor repeats and children already present.
            if (createdNode != null && !ViewModelNode.IsRecursiveItem(this, createdNode) && !this.Nodes.Contains(createdNode))
            {
              this.Nodes.Add(createdNode);
            }
          }
        }
        finally
        {
          // sanity
          ActivateModelEvents();
        }
      }
    }
    #endregion

    #region CheckVisibility override
    /// <summary>
    /// Class specific visibility decision.
    /// </summary>
    protected internal override void CheckVisibility()
    {
      // Do NOT show this anywhere if the Model has nothing under it!
      if (this.Model != null)
      {
        // The cast throws if the underlying item is not a complex type.
        ComplexType ct = (ComplexType)this.UnderlyingItem;
        // Make complex types that are not pointing at any CT invisible if they have parent category
        Visible = !this.CanBeCategorised();
      }
      else
      {
        // With no model only a node already in a category is made visible; otherwise Visible keeps
        // its previous value.
        if (this.IsInCategory())
        {
          this.Visible = true;
        }
      }
    }
    #endregion

    #region ResolveProperties override

    /// <summary>
    /// Resolve node properties (using underlying type), catches non INamedItem underlying items.
    /// </summary>
    protected internal override void ResolveProperties()
    {
      // A non-complex underlying item keeps its default properties and is only validated.
      ComplexType ct = this.UnderlyingItem as ComplexType;
      if (ct != null)
      {
        // Only types flagged AllowCreate can be deployed.
        IsDeployable = ct.Flags.Contains(ComplexTypeFlags.AllowCreate);
        string displayName = ct.DisplayName;
        // A display name replaces the underlying name and unlinks it, so later renames of the item
        // do not overwrite it; an empty display name keeps the link.
        if (!String.IsNullOrEmpty(displayName))
        {
          LinkUnderlyingName = false;
          Name = displayName;
        }

        Type = UIModelConstants.GetItemType(ct);
        Image = UIModelConstants.GetImage(this.UnderlyingItem, true);
      }
      // Runs even when the underlying item is not a complex type.
      Validate();
    }

    #endregion

    /// <summary>
    /// viewnode refresh
    /// </summary>
    public override void Refresh()
    {
      // Cleared first so the next expand queries the children again.
      this.HasExpandedOnce = false;

      if (this.Model != null)
      {
        ComplexType ct = (ComplexType)this.UnderlyingItem;
        // The item is fetched again by its reference, so name, flags and visibility come from
        // current data.
        ComplexType item = (ComplexType)this.Model.CompareContext.GetItem(GetItemOptions.CreateInclude(ct.GetReference(), GetOptionFlags.AllowNamespace)).Result;
        this.UnderlyingItem = item;
        // Properties are resolved before visibility, since visibility depends on them.
        ResolveProperties();
        CheckVisibility();
      }
    }
    #region SortingPriority override

    /// <summary>
    /// SortingPriority priority for nodes categorized as SelectTargetComplexTypeNode.
    /// </summary>
    public override int SortingPriority
    {
      // Same priority as filter containers and references, so these sort among themselves by order
      // of addition or name.
      get { return 50; }
    }
    #endregion
  }
  #endregion

    #region SelectTargetComplexTypeNodeRefs

    /// <summary>
    /// Class for showing complex types from metadata that is a reference to another complex type.
    /// </summary>
    /// <remarks>
    /// After linkage reference nodes can be used when activated
    /// </remarks>
    public class SelectTargetComplexTypeNodeRef : SelectTargetNodeBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the SelectTargetComplexTypeNodeRef class.
        /// </summary>
        /// <param name="memberRef">underlying model item</param>
        public SelectTargetComplexTypeNodeRef(MemberRefBase memberRef)
        : base(memberRef)
        {
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Activate resolves corresponding view model node for referenced complex types and turns off events.
        /// </summary>
        protected override void OnActivate()
        {
            // The link is resolved only once; an existing link is kept.
            if (this.LinkedNode == null)
            {
                // Turn off model events (needed to be able to avoid doubling nodes!)
                DeactivateModelEvents();
                try
                {
                    SelectTargetView smModel = (SelectTargetView)this.Model;

                    MemberRefBase member = (MemberRefBase)this.UnderlyingItem;
                    // The first complex type node already in the view with the same name and
                    // namespace becomes the link.
                    IEnumerable<SelectTargetNodeBase> found = smModel.FindNodesByNameNamespace(member.Name, member.Namespace).OfType<SelectTargetComplexTypeNode>();
                    if (found.Any())
                    {
                        this.LinkedNode = found.First();
                    }
                    else
                    {
                        // With no such node, one is created under the uncategorised root node to
                        // act as holding storage for the link target.
                        SelectTargetUncategorisedNode parent = ((SelectTargetRootNode)Model.RootNode).UncategorisedNode;
                        // The type is loaded by reference, also allowing namespace matches and the
                        // source document.
                        ComplexType type = (ComplexType)this.Model.CompareContext.GetItem(GetItemOptions.CreateInclude(this.UnderlyingItem as MemberRefBase, GetOptionFlags.AllowNamespace | GetOptionFlags.AllowSourceDocument)).Result;
                        // Add new node to termporary storage
                        if (type != null)
                        {
                            // Creating the node assumes it is a SelectTargetNodeBase; the cast
                            // throws otherwise.
                            SelectTargetNodeBase newNode = (SelectTargetNodeBase)Model.CreateNode(parent, type);
                            // When the new node is recursive or already present, no link is set
                            // and the reference stays unlinked.
                            if (!ViewModelNode.IsRecursiveItem(parent, newNode) && !parent.Nodes.Contains(newNode))
                            {
                                parent.Nodes.Add(newNode);
                                this.LinkedNode = newNode;
                            }
                        }
                    }
                }
                finally
                {
                    // sanity
                    ActivateModelEvents();
                }
            }
            // Base activation and the visibility check run whether or not a link was found.
            base.OnActivate();
            CheckVisibility();
        }

        /// <summary>
        /// Using reference to assign a linked object
        /// </summary>
        public SelectTargetNodeBase LinkedNode
        {
            get
            {
                return _linkedNode;
            }
            set
            {
                // Assigning null throws here, because visibility is checked on the new value at
                // once.
                _linkedNode = value;
                // The linked node's visibility is recomputed on every assignment.
                _linkedNode.CheckVisibility();
            }
        }
        private SelectTargetNodeBase _linkedNode;

        /// <summary>
        /// Base implementation of expanding a node.
        /// </summary>
        protected override void OnExpand()
        {
            base.OnExpand();

            // Children are copied only for references whose parent is a category, and only from a
            // linked node that is already expanded.
            if (this.LinkedNode != null && ((SelectTargetView)this.Model).IsCategory(this.Parent))
            {
                // Turn model events off (needed to be able to avoid doubling nodes!)
                DeactivateModelEvents();
                try
                {
                    if (this.LinkedNode.HasExpandedOnce)
                    {
                        foreach (ViewModelNode child in this.LinkedNode.Nodes)
                        {
                            ViewModelNode createdNode = Model.CreateNode(this, child.UnderlyingItem);
                            if (createdNode != null && !ViewModelNode.IsRecursiveItem(this, createdNode))
                            {
                                if (!this.Nodes.Contains(createdNode))
                                    this.Nodes.Add(createdNode);
                            }
                        }
                    }
                }
                finally
                {
                    // sanity
                    ActivateModelEvents();
                }
            }
        }
        #endregion

        #region ResolveProperties override

        /// <summary>
        /// Resolves node properties (using underlying node), but also handles name resolvation.
        /// </summary>
        protected internal override void ResolveProperties()
        {
            // Without a link every property keeps its default and only validation runs.
            if (_linkedNode != null)
            {
                IsDeployable = _linkedNode.IsDeployable;
                Checked = _linkedNode.Checked;
                HasCheckbox = _linkedNode.HasCheckbox;
                Type = _linkedNode.Type;
                LinkUnderlyingName = _linkedNode.LinkUnderlyingName;
                // The link flag is copied before the name so that a display name on the linked
                // node is not overwritten.
                Name = _linkedNode.Name;
                Image = _linkedNode.Image;
            }
            Validate();
        }
        #endregion

        #region CheckVisibility override
        /// <summary>
        /// Class specific visibility decision.
        /// </summary>
        /// <remarks>
        /// NOT used for roots!
        /// </remarks>
        protected internal override void CheckVisibility()
        {
            SelectTargetView model = (SelectTargetView)Model;
            // An unlinked reference is always shown.
            if (this.LinkedNode == null)
            {
                Visible = true;
            }
            else if (this.LinkedNode != null)
            {
                // A linked reference is shown only inside a category or when it is a category
                // itself.
                Visible = model.IsCategory(this.Parent) || model.IsCategory(this);
            }
            else
            {
                Visible = false;
            }
        }
        #endregion

        /// <summary>
        /// Viewnode refresh. If linked node is present, linked node will also be refreshed.
        /// </summary>
        /// <remarks>
        /// Behaviour modelled towards reference node behavior
        /// </remarks>
        public override void Refresh()
        {
            // Cleared even without a link, so the next expand re-copies children.
            this.HasExpandedOnce = false;
            if (this.LinkedNode != null)
            {
                // The linked node is refreshed first so this node copies fresh properties from it.
                this.LinkedNode.Refresh();
                ResolveProperties();
                CheckVisibility();
            }
        }
        #region SortingPriority override

        /// <summary>
        /// SortingPriority priority for nodes categorized as SelectTargetComplexTypeRefNode.
        /// </summary>
        public override int SortingPriority
        {
            // Same priority as complex type nodes, so references and types sort together.
            get { return 50; }
        }
        #endregion
    }
    #endregion
}
