using System;

using SourceCode.Framework;
using SourceCode.Framework.Collections;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Represents a collection of <see cref="ExecutionLayer"/> objects.
	/// </summary>
	/// <remarks>A <see cref="ExecutionLayerCollection"/> always belongs to a parent <see cref="Process"/>.</remarks>
	public class ExecutionLayerCollection : PersistableObjectCollectionBase<Process, ExecutionLayer>
	{
		/// <summary>
		/// Set during disposal so teardown may remove the default layer, which Remove normally
		/// forbids.
		/// </summary>
		internal bool DisableChecks = false;

		internal ExecutionLayerCollection(Process process):base(process)
		{
		}

		/// <summary>
		/// Disposes of the <see cref="ExecutionLayerCollection"/>.
		/// </summary>
		/// <param name="disposing">Indicates whether the managed resources are disposed.</param>
		protected override void Dispose(bool disposing)
		{
			this.DisableChecks = true;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Adds an <see cref="ExecutionLayer"/> to the collection.
		/// </summary>
		/// <param name="item">The item to add to the collection.</param>
		/// <returns>The index of the item added.</returns>
		/// <exception cref="DuplicateNameException">Thrown when an object with the same name already exists or cannot be determined.</exception>
		public override int Add(ExecutionLayer item)
		{
			// Names are unique case-insensitively; an unnamed layer gets a generated unique name
			// instead of being rejected.
			if (item.Name != null && this.GetItemIndexByName(item.Name) > -1)
				throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

			if (item.Name == null)
				item.Name = this.GenerateName(item);

			return base.Add(item);
		}

		/// <summary>
		/// Generates a new name for the specified <see cref="ExecutionLayer"/>.
		/// </summary>
		/// <param name="item">The item for which a name needs to be generated.</param>
		/// <returns>A string that represents a unique name for the specified <paramref name="item"/>.</returns>
		private string GenerateName(ExecutionLayer item)
		{
			return Design.NameGenerationService.GenerateUniqueName(this, item);
		}

		/// <summary>
		/// Removes the specified item from the collection.
		/// </summary>
		/// <param name="item">The item to remove from the collection.</param>
		public override void Remove(ExecutionLayer item)
		{
			// The default layer can only be removed while the collection is being disposed.
			if (Parent.DefaultExecutionLayer == item && this.DisableChecks == false)
				throw new InvalidOperationException(Resources.ErrorDefaultExecutionLayerCannotBeRemoved);

			//If we are not deleting the default execution layer,
			//remove all layers that inherit from this one.
			if (Parent.DefaultExecutionLayer != item)
			{
				// Walks backwards because layers are removed during the loop; each removal
				// recurses to remove layers inheriting from that one.
				for (int i = Parent.ExecutionLayers.Count - 1; i >= 0; i--)
				{
					ExecutionLayer layer = Parent.ExecutionLayers[i];
					if (layer != item && layer.BaseLayer == item)
						Parent.ExecutionLayers.Remove(layer);
				}

				// When the current layer is removed, its base becomes current so the process keeps
				// a valid layer. Checked after the inheriting layers are removed, as removing a
				// current one of them makes this layer current.
				if (item == Parent.CurrentExecutionLayer)
					Parent.CurrentExecutionLayer = item.BaseLayer;
			}

			base.Remove(item);
		}

		/// <summary>
		/// Returns the zero-based index of an <see cref="ExecutionLayer"/> instance that has the
		/// specified case-insensitive name, or -1 if the name doesn't exist.
		/// </summary>
		/// <param name="name">The name of the <see cref="ExecutionLayer"/> instance to retrieve.</param>
		/// <returns>
		/// The zero-based index of the execution layer, or -1 when there is no execution layer with a matching
		/// case-insensitive <paramref name="name"/>.
		/// </returns>
		protected override int GetItemIndexByName(string name)
		{
			for (int i = 0; i < InnerList.Count; i++)
				if (string.Compare(((ExecutionLayer)InnerList[i]).Name, name, true) == 0)
					return i;

			return -1;
		}

		/// <summary>
		/// Removes all <see cref="ExecutionLayer"/> instances from the collection. This leaves the default execution layer.
		/// </summary>
		protected override void OnClear()
		{
			// The list is copied because Remove changes the collection being enumerated.
			System.Collections.ArrayList layerToRemove = new System.Collections.ArrayList(this);
			
			if (Parent != null)
				foreach (ExecutionLayer layer in layerToRemove)
					if (this.DisableChecks)
						Remove(layer);
					else 
						if (Parent.DefaultExecutionLayer != layer)
							Remove(layer);
			
			base.OnClear();
		}
	}
}
