/*
 * Builds, filters and orders the nodes of a property grid over a model's items. PropertyView turns
 * each underlying item into a node class chosen by its item type. It hides non-public members and
 * item types that are not shown. It returns each expanded node's visible children ordered by item
 * type. NameNamespaceEqualityComparer matches nodes by the name and namespace of their typed
 * items, and optionally by item type, with hashing built from the same fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Management.Controls.Tree;

namespace SourceCode.Management.Controls
{
	/// <summary>
	/// Two shared instances differ only in whether item type takes part in equality and hashing;
	/// the private constructor means no others can be made.
	/// </summary>
	public class NameNamespaceEqualityComparer : IEqualityComparer<ViewModelNode>
	{
		public static NameNamespaceEqualityComparer Default = new NameNamespaceEqualityComparer(false);

		public static NameNamespaceEqualityComparer DefaultIgnoreType = new NameNamespaceEqualityComparer(true);
		private bool _ignoreItemType;

		private NameNamespaceEqualityComparer(bool ignoreItemType)
		{
			_ignoreItemType = ignoreItemType;
		}

		#region IEqualityComparer<Property> Members

		public bool Equals(ViewModelNode node1, ViewModelNode node2)
		{
			if(node1 == null && node2 == null)
			{
				return true;
			}

			if(node1 == null || node2 == null)
			{
				return false;
			}

			INamedItem item1 = node1.UnderlyingItem;
			INamedItem item2 = node2.UnderlyingItem;

			if(item1 == null && item2 == null)
			{
				return true;
			}

			if(item1 == null || item2 == null)
			{
				return false;
			}

			// Name and namespace are compared only when both items are ITypedItem; if just one is
			// typed, the general Equals below decides.
			if(item1 is ITypedItem item1Type && item2 is ITypedItem item2Type)
			{
				return((INamedItem)item1Type).Name.IsEqual(((INamedItem)item2Type).Name) && item1Type.Namespace.IsEqual(item2Type.Namespace) && (_ignoreItemType || ((IModelItem)item1).ItemType.IsEqual(((IModelItem)item2).ItemType));
			}

			return item1.Equals(item2);
		}

		/// <summary>
		/// Hashes use the same fields as Equals for typed items, so equal typed nodes hash alike;
		/// nodes without a typed item all hash to 0 and share one bucket.
		/// </summary>
		public int GetHashCode(ViewModelNode obj)
		{
			if(obj == null)
			{
				return 0;
			}

			if(obj.UnderlyingItem is ITypedItem item)
			{
				if(_ignoreItemType)
				{
					return AdvancedMath.CalculateHashCode(((INamedItem)item).Name, item.Namespace);
				}
				else
				{
					return AdvancedMath.CalculateHashCode(((INamedItem)item).Name, item.Namespace, ((IModelItem)item).ItemType);
				}
			}

			return 0;
		}

		#endregion
	}

	public class PropertyView : ViewModel
	{
		/// <summary>
		/// Set only by the four-argument constructor; the other constructors leave it false.
		/// </summary>
		private bool _disableComparisonCheck;

		private static readonly HashSet<string> _hiddenPropertyNames = new HashSet<string> {"OriginalGuid"};

		/// <summary>
		/// Lookups compare the name and namespace pair ignoring case under the current culture.
		/// </summary>
		private static readonly HashSet<Tuple<string, string>> _hiddenPropertyFQNs = new HashSet<Tuple<string, string>>(StringTupleComparer.CurrentCultureIgnoreCase);

		public PropertyView(IServiceProvider provider, IQueryContext context)
			: base(provider, context, false)
		{
		}

		public PropertyView(IServiceProvider provider, IQueryContext context, IQueryContext compareContext)
			: base(provider, context, compareContext, false)
		{
		}

		public PropertyView(IServiceProvider provider, IQueryContext context, IQueryContext compareContext, bool disableComparisonCheck)
			: this(provider, context, compareContext)
		{
			_disableComparisonCheck = disableComparisonCheck;
		}

		public bool DisableComparisonCheck => _disableComparisonCheck;

		/// <summary>
		/// Null whenever QueryContext is not a Model.
		/// </summary>
		public Model UnderlyingModel => QueryContext as Model;


		protected override ViewModelNode OnCreateNode(ViewModelNode parentNode, INamedItem underlyingItem)
		{
			// A null parent marks the root, whose item is cast to Model, so any other item type
			// throws here.
			if(parentNode == null)
			{
				return new PropertyViewRootNode((Model)underlyingItem);
			}

			// Member references become missing-reference nodes before the item-type switch is
			// reached.
			if(underlyingItem is MemberRefBase)
			{
				return new PropertyViewMissingRefNode((MemberRefBase)underlyingItem);
			}

			ViewModelNode newNode = null;
			switch(((IModelItem)underlyingItem).ItemType)
			{
				case ItemTypes.ComplexType:
					newNode = new PropertyViewNodeBase((ComplexType)underlyingItem);
					break;

				case ItemTypes.Method:
					newNode = new PropertyViewMethodNode((Method)underlyingItem);
					break;

				case ItemTypes.Parameter:
					newNode = new PropertyViewParameterNode((Parameter)underlyingItem);
					break;

				case ItemTypes.Property:
					var property = (Property)underlyingItem;
					// The system name and display name properties get their own node class; every
					// other property gets the general property node.
					if(property.Name.Equals(Resources.SystemName) || property.Name.Equals(Resources.DisplayName))
					{
						newNode = new PropertyViewPropertyNameNode(property);
					}
					else
					{
						newNode = new PropertyViewPropertyNode(property);
					}

					break;

				// Service, MethodGroup and any unlisted type produce no node, so null is returned.
				case ItemTypes.Service:
				case ItemTypes.MethodGroup:
					break;
			}

			if(newNode != null)
			{
				newNode.StatusImage = UIModelConstants.ClearImage;
			}

			return newNode;
		}

		#region Model Strategy Options

		/// <summary>
		/// Hides certain categories
		/// </summary>
		public override bool IsHiddenItem(ViewModelNode node)
		{
			// Header nodes are always shown, and so are nodes with no underlying item.
			if(node is PropertyViewHeaderNode)
			{
				return false;
			}

			INamedItem item = node.UnderlyingItem;
			if(item == null)
			{
				return false;
			}

			// Non-public members are hidden before their item type is considered.
			if(item is MemberItemBase && ((MemberItemBase)item).Scope != MemberScope.Public)
			{
				return true;
			}

			switch(((IModelItem)item).ItemType)
			{
				case ItemTypes.Root:
				case ItemTypes.ParentModel:
				case ItemTypes.Event:
				case ItemTypes.State:
				case ItemTypes.Type:
				case ItemTypes.File:
				case ItemTypes.ExtendedProperty:
				case ItemTypes.MethodGroup:
					// we never want any of these showing in the property grid
					return true ;

				case ItemTypes.ChildRole:
				case ItemTypes.ParentRole:
				case ItemTypes.Relationship:
				case ItemTypes.Rule:
				case ItemTypes.Service:
					return false;

				// Complex types get nodes in OnCreateNode but are still kept out of the grid here.
				case ItemTypes.ComplexType:
					return true;

				case ItemTypes.Method:
				case ItemTypes.Property:
				case ItemTypes.Parameter:
					// A method, property or parameter is hidden if its name and namespace pair is
					// listed, or if its name alone is in the case-sensitive name set, e.g. a
					// property named OriginalGuid.
					if(item is ITypedItem typedItem && _hiddenPropertyFQNs.Contains(Tuple.Create(item.Name, typedItem.Namespace)))
					{
						return true;
					}

					return _hiddenPropertyNames.Contains(item.Name);

				// Item types not listed above are hidden.
				default:
					return true;
			}
		}

		#endregion Model Strategy Options

		#region View Models

		/// <summary>
		/// Returns the visible child nodes, sorted by item type
		/// </summary>
		public override IEnumerable<ViewModelNode> GetChildren(TreePath treePath)
		{
			{
				// The node is expanded inside an update scope before its Nodes are filtered and
				// sorted. The result is copied with ToList, so callers get a fixed list.
				ViewModelNode viewModelNode = FindNode(treePath);
				if(viewModelNode != null)
				{
					using(BeginUpdateScope())
					{
						viewModelNode.Expand();
					}

					return viewModelNode.Nodes.Where(x => !IsHiddenItem(x)).Sort((x, y) => CompareNodes(x, y)).ToList();
				}
			}

			return Enumerable.Empty<ViewModelNode>();
		}

		/// <summary>
		/// Orders Service, then ComplexType, then Property, then Method. For example, Property
		/// against Method returns -1, so properties come before methods. Header nodes and other
		/// item types compare 0 with everything. Non-header nodes need an underlying item for the
		/// casts below.
		/// </summary>
		private int CompareNodes(ViewModelNode x, ViewModelNode y)
		{
			if(x is PropertyViewHeaderNode || y is PropertyViewHeaderNode)
			{
				return 0;
			}

			ItemTypes type1 = ((IModelItem)x.UnderlyingItem).ItemType;
			ItemTypes type2 = ((IModelItem)y.UnderlyingItem).ItemType;

			switch(type1)
			{
				case ItemTypes.Service:
					switch(type2)
					{
						case ItemTypes.Service: return 0;
						case ItemTypes.ComplexType: return -1;
						case ItemTypes.Method: return -1;
						case ItemTypes.Property: return -1;
					}

					break;

				case ItemTypes.ComplexType:
					switch(type2)
					{
						case ItemTypes.Service: return 1;
						case ItemTypes.ComplexType: return 0;
						case ItemTypes.Method: return -1;
						case ItemTypes.Property: return -1;
					}

					break;

				case ItemTypes.Method:
					switch(type2)
					{
						case ItemTypes.Service: return 1;
						case ItemTypes.ComplexType: return 1;
						case ItemTypes.Method: return 0;
						case ItemTypes.Property: return 1;
					}

					break;

				case ItemTypes.Property:
					switch(type2)
					{
						case ItemTypes.Service: return 1;
						case ItemTypes.ComplexType: return 1;
						case ItemTypes.Method: return -1;
						case ItemTypes.Property: return 0;
					}

					break;
			}

			return 0;
		}

		#endregion
	}
}
