using System;

using SourceCode.Framework;
using SourceCode.Framework.Collections;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Represents an execution layer within a process.
	/// </summary>
	public sealed class ExecutionLayer : K2Object
	{
		private ExecutableItemCollection _executableItems;
		private string _baseLayerName;
		private ExecutionLayer _baseLayer;
		
		/// <summary>
		/// Initializes an instance of the <see cref="ExecutionLayer"/> class.
		/// </summary>
		public ExecutionLayer()
		{
			// Layers are not publicly creatable; the process collection creates them.
			IsPublicCreatable = false;
		}

		/// <summary>
		/// Disposes the instance and disposes the <see cref="ExecutableItemCollection"/> of the instance if
		/// <paramref name="disposing"/> is <see langword="true"/>.
		/// </summary>
		/// <param name="disposing">Indicates whether the managed resources are disposed.</param>
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			if (disposing && _executableItems != null)
				_executableItems.Dispose();

			// References are cleared even when not disposing, so the layer keeps no links to other
			// layers or items.
			_baseLayer = null;
			_baseLayerName = null;
			_executableItems = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Contains application validation rules for the process.
		/// </summary>
		/// <returns>A collection of <see cref="ValidationError"/> objects.</returns>
		protected override ValidationErrorCollection Validate()
		{
			// This class is not currently validated using these types of rules.
			return new ValidationErrorCollection(this);
		}

		/// <summary>
		/// Gets the collection of executable items in the layer.
		/// </summary>
		public ExecutableItemCollection ExecutableItems
		{
			get
			{
				if (_executableItems == null)
					_executableItems = new ExecutableItemCollection(this);

				return _executableItems;
			}
		}

		/// <summary>
		/// Gets or sets the base execution layer for the current layer.
		/// </summary>
		public ExecutionLayer BaseLayer
		{
			get
			{
				// After loading only the base layer name is known; the instance is looked up
				// lazily once the layer belongs to a process containing that name.
				if (!string.IsNullOrEmpty(_baseLayerName) 
					&& _baseLayer == null
					&& this.Process != null
					&& this.Process.ExecutionLayers.Contains(_baseLayerName))
					_baseLayer = this.Process.ExecutionLayers[_baseLayerName];

				return _baseLayer;
			}
			set
			{
				// A layer cannot be its own base; longer inheritance cycles are not checked here.
				if (ReferenceEquals(value, this))
					throw new InvalidOperationException(Resources.ErrorCannotInheritFromItSelf);
				
				// Setting the instance clears the stored name, so the getter returns the set instance.
				_baseLayerName = null;
				OnNotifyPropertyChanged(nameof(BaseLayer), ref _baseLayer, value, true);
			}
		}

		/// <summary>
		/// Gets the parent <see cref="Process"/> of this instance or <see langword="null" /> if this
		/// instance is not added to a process.
		/// </summary>
		public Process Process => (Process)Container;

		/// <summary>
		/// Provides a single point of invocation for the event. Raises the <see cref="PersistableContainerObject.ItemRemoving"/> event.
		/// </summary>
		/// <param name="e">An instance of <see cref="ItemChangeEventArgs"/>.</param>
		internal void RaiseOnItemRemoving(ItemChangeEventArgs e)
		{
			OnItemRemoving(e);
		}

		/// <summary>
		/// Provides a single point of invocation for the event. Raises the <see cref="PersistableContainerObject.ItemRemoved"/> event.
		/// </summary>
		/// <param name="e">An instance of <see cref="ItemChangeEventArgs"/>.</param>
		internal void RaiseOnItemRemoved(ItemChangeEventArgs e)
		{
			OnItemRemoved(e);
		}

		/// <summary>
		/// Provides a single point of invocation for the event. Raises the <see cref="PersistableContainerObject.ItemAdding"/> event.
		/// </summary>
		/// <param name="e">An instance of <see cref="ItemChangeEventArgs"/>.</param>
		internal void RaiseOnItemAdding(ItemChangeEventArgs e)
		{
			OnItemAdding(e);
		}

		/// <summary>
		/// Provides a single point of invocation for the event. Raises the <see cref="PersistableContainerObject.ItemAdded"/> event.
		/// </summary>
		/// <param name="e">An instance of <see cref="ItemChangeEventArgs"/>.</param>
		internal void RaiseOnItemAdded(ItemChangeEventArgs e)
		{
			OnItemAdded(e);
		}

		/// <summary>
		/// Overridden to load the inherent instance elements from within the <paramref name="content"/>
		/// serialization info object passed to the method.
		/// </summary>
		/// <param name="content">The serialization info object to deserialize instance elements from.</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			// Items already present are removed first so loading replaces the contents instead of
			// appending.
			this.ExecutableItems.Clear();
			content.GetListProperty("ExecutableItems", this.ExecutableItems);
			
			// Only the name is stored here; BaseLayer resolves it later, since the base may load
			// after this layer.
			if (content.HasProperty("BaseLayer"))
				_baseLayerName = content.GetPropertyAsString("BaseLayer");
		}

		/// <summary>
		/// Overridden to save the inherent instance elements of this instance.
		/// </summary>
		/// <param name="content">The serialization info object to serialize values to.</param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// The base is saved by name, so a base missing from the process is dropped on save.
			if (this.BaseLayer != null)
				content.SetProperty("BaseLayer", this.BaseLayer.Name);

			content.SetListProperty("ExecutableItems", this.ExecutableItems);
		}

		/// <summary>
		/// Provides the implementation for cloning the instance.
		/// </summary>
		/// <typeparam name="T">The type of value to clone.</typeparam>
		/// <returns>A clone of this instance.</returns>
		/// <remarks>
		/// This method clones the instance and all of its contained
		/// values. This includes items such as its executable items collection.
		/// </remarks>
		public override T Clone<T>()
		{
			ExecutionLayer layer = base.Clone<ExecutionLayer>();

			// The clone shares the same base layer instance rather than a copy of it.
			layer.BaseLayer = this.BaseLayer;

			// The clone's list is emptied first so it holds only fresh copies of this layer's
			// items.
			layer.ExecutableItems.Clear();
			
			foreach (ExecutableItem item in this.ExecutableItems)
				layer.ExecutableItems.Add(item.Clone<ExecutableItem>());

			return layer as T;
		}

		/// <summary>
		/// Returns the contained list of the parent if the parent is a <see cref="Process"/>. Otherwise,
		/// it will return <see langword="null" />.
		/// </summary>
		protected sealed override System.Collections.IEnumerable ContainedList
		{
			get 
			{ 
				if (this.Process != null)
					return this.Process.ExecutionLayers;
				
				return null;
			}
		}

	}
}
