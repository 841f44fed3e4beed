/*
 * Tree node that lists the model's members that are not categories. It fills its children on
 * expansion, clears them on deactivation and follows the model's Members collection through a
 * CollectionChanged subscription. It is shown only while at least one child is visible, cannot be
 * removed and carries a fixed name, icon and checkbox.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using SourceCode.ComponentModel;
using Res = SourceCode.Management.Controls.Resources;
using SourceCode.Management.Controls.Common;

namespace SourceCode.Management.Controls
{
	internal class UncategorisedNode : ModelViewNodeBase
	{
		#region Constructors

		public UncategorisedNode(Model model) : base(model) { }

		#endregion //Constructors

		#region Public Properties

		/// <summary>
		/// Fixed sort priority used when ordering this node among its siblings.
		/// </summary>
		public override int SortingPriority { get { return 500; } }

		#endregion //Public Properties

		#region Protected Methods

		protected override void OnActivate()
		{
			base.OnActivate();

			this.Expand();
		}

		protected override void OnExpand()
		{
			// Calls the base event methods directly, so this class's Members.CollectionChanged
			// subscription is not touched during expansion.
			base.DeactivateModelEvents();

			Model usingModel = (Model)this.UnderlyingItem;
			// Children are built only once per activation; a second expansion keeps the existing
			// list.
			if (Nodes.Count == 0)
			{
				foreach (MemberItemBase memberItem in usingModel.Members)
				{
					ViewModelNode node = this.Model.CreateNode(this, memberItem);
					// Skips members that produce no node, nodes already listed, and category
					// nodes.
					if (node != null && !Nodes.Contains(node) && !(node is CategoryNode))
						Nodes.Add(node);
				}
			}

			base.ActivateModelEvents();
			base.OnExpand();

			this.CheckVisibility();
		}

		protected override void OnDeactivate()
		{
			base.OnDeactivate();

			// Clearing here lets the next expansion rebuild the list from the current members.
			if (Nodes.Count > 0)
				Nodes.Clear();
		}

		public override void ActivateModelEvents()
		{
			Model usingModel = (Model)this.UnderlyingItem;

			// The EventsActived check keeps the handler from being attached twice; it must run
			// before the base call, which presumably changes that flag.
			if (!EventsActived)
				usingModel.Members.CollectionChanged += OnModelItemCollectionChanged;

			base.ActivateModelEvents();
		}

		public override void DeactivateModelEvents()
		{
			Model usingModel = (Model)this.UnderlyingItem;

			if (EventsActived)
				usingModel.Members.CollectionChanged -= OnModelItemCollectionChanged;

			base.DeactivateModelEvents();
		}

		public override bool CanRemove => false;

		#endregion //Protected Methods

		#region Protected Internal Methods

		protected internal override void CheckVisibility()
		{
			// Hidden when there are no children or none of them is visible.
			this.Visible = Nodes.Where(x => x.Visible).Any();
		}

		protected internal override void ResolveProperties()
		{
			// Set before the base call so the base resolution runs with the flag off. The name,
			// type, image and checkbox set after it override whatever the base produced.
			this.LinkUnderlyingName = false;
			base.ResolveProperties();
			this.Name = Res.UncategorisedNodeName;
			this.Type = string.Empty;
			this.Image = UIModelConstants.Uncategorized;
			this.HasCheckbox = true;
		}
		#endregion

		#region Protected Properties

		protected override void OnModelItemCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// Only the first new item is handled, so a multi-item Add yields one node.
					INamedItem addItem = (INamedItem)e.NewItems[0];
					ViewModelNode addNode = Model.CreateNode(this, addItem);
					if (addNode != null && !(addNode is CategoryNode))
						Nodes.Add(addNode);
					break;
				case NotifyCollectionChangedAction.Replace:
					// The old node is found by its item, since category members have no node here
					// and model indexes do not match node indexes; a replacement that creates no
					// node removes the old one.
					ViewModelNode replaceNode = Model.CreateNode(this, (INamedItem)e.NewItems[0]);
					int oldIndex = -1;
					// Keeps the last match if several children share the old item.
					for (int i = 0; i < Nodes.Count; i++)
						if (Equals(Nodes[i].UnderlyingItem, e.OldItems[0]))
							oldIndex = i;
					// Throws when a member is replaced by a category, since categories are never
					// listed here.
					if (replaceNode is CategoryNode)
						throw new InvalidOperationException(Res.ReplaceCategoryInUncategorisedView);
					else if (replaceNode != null)
					{
						if (oldIndex >= 0)
							this.Nodes[oldIndex] = replaceNode;
						else
							Nodes.Add(replaceNode);
					}
					else if (oldIndex >= 0)
						Nodes.Remove(Nodes[oldIndex]);
					break;
				default:
					base.OnModelItemCollectionChanged(sender, e);
					break;
			}

			// Runs after every change, including those passed to the base handler, so that
			// visibility follows the new child list.
			this.CheckVisibility();
		}

		protected override void OnCompare()
		{
			base.OnCompare();

			// Cleared after the base comparison, so this node shows no status icon.
			this.StatusImage = null;
		}

		#endregion //Protected Properties
	}
}
