/*
 * Shows the validation results for one item as a flat tree model: the root path yields one
 * ValidationDetailsNode per result, any other path yields nothing, and every node is reported as a
 * leaf and as expanded. Subscribers to the four change events are kept in private delegate fields,
 * and the On methods raise them. Dispose drops the item, the results and all subscribers.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Tree;

namespace SourceCode.Management.Controls
{
	public class ValidationDetailsView : SourceCode.Management.Controls.Framework.IViewModel
	{
		private ITypedItem _item;
		private IValidationResults _results;

		public ValidationDetailsView(ITypedItem item, IValidationResults results)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			if (results == null)
				throw new ArgumentNullException("results");

			_item = item;
			_results = results;
		}


		public Action<IEnumerable<ViewModelNode>, System.Windows.Forms.CheckState> CheckNodeBehaviour
		{
			get;
			set;
		}

		/// <summary>
		/// Only the empty root path has children; the nodes are built lazily, so each enumeration
		/// creates new ValidationDetailsNode objects, in the order of the results.
		/// </summary>
		public IEnumerable<ValidationDetailsNode> GetChildren(TreePath treePath)
		{
			if (treePath.IsEmpty())
			{
				foreach (ValidationResult result in _results)
				{
					yield return new ValidationDetailsNode(_item, result);
				}
			}
		}


		/// <summary>
		/// The non-generic tree interface forwards to the typed version and yields the same nodes.
		/// </summary>
		IEnumerable ITreeModel.GetChildren(TreePath treePath)
		{
			foreach (ValidationDetailsNode node in this.GetChildren(treePath))
				yield return node;
		}


		/// <summary>
		/// Every node is a leaf, so the tree never asks for children below the root.
		/// </summary>
		public bool IsLeaf(TreePath treePath)
		{
			return true;
		}

		public bool IsExpanded(TreePath treePath)
		{
			return true;
		}

		public event EventHandler<TreeModelEventArgs> NodesChanged
		{
			add
			{
				_nodesChanged += value;
			}
			remove
			{
				_nodesChanged -= value;
			}
		}

		public event EventHandler<TreePathEventArgs> StructureChanged
		{
			add
			{
				_structureChanged += value;
			}
			remove
			{
				_structureChanged -= value;
			}
		}

		public event EventHandler<TreeModelEventArgs> NodesRemoved
		{
			add
			{
				_nodesRemoved += value;
			}
			remove
			{
				_nodesRemoved -= value;
			}
		}

		public event EventHandler<TreeModelEventArgs> NodesInserted
		{
			add
			{
				_nodesInserted += value;
			}
			remove
			{
				_nodesInserted -= value;
			}
		}

		/// <summary>
		/// Raises the stored event with this model as sender; the caller decides when the tree
		/// contents have changed.
		/// </summary>
		public void OnNodeInserted(TreeModelEventArgs args)
		{
			_nodesInserted(this, args);
		}

		public void OnNodeRemoved(TreeModelEventArgs args)
		{
			_nodesRemoved(this, args);
		}

		public void OnStructureChanged(TreePathEventArgs args)
		{
			_structureChanged(this, args);
		}
		public void OnNodesChanged(TreeModelEventArgs args)
		{
			_nodesChanged(this, args);
		}
		public object GetService(Type serviceType)
		{
			return null;
		}

		private EventHandler<TreeModelEventArgs> _nodesChanged;
		private EventHandler<TreePathEventArgs> _structureChanged;
		private EventHandler<TreeModelEventArgs> _nodesRemoved;
		private EventHandler<TreeModelEventArgs> _nodesInserted;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Clearing the delegates lets go of every subscriber, so listeners are not kept alive by
		/// this model after disposal.
		/// </summary>
		private void Dispose(bool disposing)
		{
			_item = null;
			_results = null;
			_structureChanged = null;
			_nodesChanged = null;
			_nodesInserted = null;
			_nodesRemoved = null;
		}
	}
}
