using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Workflow.Images;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Represents an event action object.
	/// </summary>
	[K2Image(typeof (DefaultEventActionImage))]
	public class EventAction : K2Object, IExecutableItemContainer
	{
		private K2Image _image;
		private CustomConfigurationSettings _customConfigurationSettings;
		private bool _batchProcessed;
		private Guid _actionItemGuid;
		private ActionItem _actionItem;

		/// <summary>
		/// Constructor.
		/// </summary>
		public EventAction()
		{
			SetModified(false);
		}

		/// <summary>
		/// Invokes the <see cref="PersistableObject.PropertyChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="PropertyChangedEventArgs"/> event object.</param>
		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			// MetaData follows Description on every change, so the two stay the same.
			if (e.PropertyName == "Description")
				base.MetaData = base.Description;

			base.OnPropertyChanged(e);
		}

		/// <summary>
		/// Gets the custom configuration settings.
		/// </summary>
		/// <value>The custom configuration settings.</value>
		public CustomConfigurationSettings CustomConfigurationSettings
		{
			get
			{
				if (_customConfigurationSettings == null)
					_customConfigurationSettings = new CustomConfigurationSettings(this);
				return _customConfigurationSettings;
			}
		}

		#region ActionItem

		/// <summary>
		/// Gets or sets the layered custom item guid.
		/// </summary>
		/// <value>The layered custom item guid.</value>
		private Guid ActionItemGuid
		{
			get { return _actionItemGuid; }
			set { _actionItemGuid = value; }
		}

		/// <summary>
		/// Gets or sets the <see cref="ActionItem"/> that will be executed when this EventAction is invoked.
		/// </summary>
		public ActionItem ActionItem
		{
			get
			{
				// The layered item found by guid, when there is one, replaces the cached item;
				// otherwise the cached item is returned.
				ActionItem item = (ActionItem) ExecutableItem.GetLayeredExecutableItem(this, ActionItemGuid);
				if (item != null && _actionItem != item)
					_actionItem = item;
				return _actionItem;
			}
			set
			{
				OnNotifyBeginPropertyChanged("ActionItem", ref _actionItem, value, true);
				// The old value is read through the getter before the end notice updates the
				// field, so the layering call sees both the new and the previous item.
				Guid guid = ExecutableItem.SetLayeredExecutableItem(this, value, ActionItem);
				OnNotifyEndPropertyChanged("ActionItem", ref _actionItem, value, true);
				ActionItemGuid = guid;
			}
		}

		#endregion

		#region BatchProcessed

		/// <summary>
		/// Gets or sets a value indicating whether the event action is going to be batch processed.
		/// </summary>
		public bool BatchProcessed
		{
			get { return _batchProcessed; }
			set { OnNotifyPropertyChanged("BatchProcessed", ref _batchProcessed, value); }
		}

		#endregion

		/// <summary>
		/// Gets the parent event.
		/// </summary>
		public Event Event
		{
			get { return (Event) Container; }
		}

		/// <summary>
		/// Creates a new image object.
		/// </summary>
		/// <returns>A new image object.</returns>
		protected virtual K2Image CreateImage()
		{
			return new K2Image();
		}

		/// <summary>
		/// Gets the image representing a type of event action.
		/// </summary>
		/// <value>The image indicating an event action.</value>
		/// <remarks>The event action image is created on-demand by <see cref="CreateImage"/>.</remarks>
		public virtual K2Image Image
		{
			get
			{
				if (_image == null)
					_image = CreateImage();
				return _image;
			}
			protected set { OnNotifyPropertyChanged("Image", ref _image, value); }
		}

		#region IExecutableItemContainer Members

		/// <summary>
		/// Gets a list of all the executable items for this container.
		/// </summary>
		/// <value>An array of executable items.</value>
		public ExecutableItem[] ExecutableItems
		{
			get
			{
				List<ExecutableItem> executableItems = new List<ExecutableItem>();

				if (ActionItem != null)
					executableItems.Add(ActionItem);

				return executableItems.ToArray();
			}
		}

		#endregion

		/// <summary>
		/// This method can be overriden to customize writing. It is called as last in the save chain.
		/// </summary>
		/// <param name="content">The serialization information content.</param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// An item with no container is written inline; an item owned elsewhere is stored only
			// as its guid and linked again on load.
			if (ActionItem != null && ActionItem.Container == null)
				content.SetProperty("ActionItem", ActionItem);
			else
				content.SetProperty("ActionItemGuid", ActionItemGuid.ToString());

			if (_customConfigurationSettings != null && _customConfigurationSettings.Count > 0)
				content.SetListProperty("CustomConfigurationSettings", _customConfigurationSettings);

			if (_batchProcessed) content.SetProperty("BatchProcessed", _batchProcessed);
		}

		/// <summary>
		/// This method can be overriden to customize loading. It is called as last in the load chain.
		/// </summary>
		/// <param name="content">The serialization information content.</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("ActionItem"))
				ActionItem = (ActionItem) content.GetPropertyAsPersistableObject("ActionItem");
			else if (content.HasProperty("ActionItemGuid"))
			{
				ActionItemGuid = content.GetPropertyAsGuid("ActionItemGuid");
				// The parent link is rebuilt from the load container stack, since only the guid
				// was saved.
				ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, ActionItemGuid);
			}

			if (content.HasProperty("CustomConfigurationSettings"))
				content.GetListOfNonPublicPersitableObject("CustomConfigurationSettings", CustomConfigurationSettings,
				                                           PersistableObjectDictionary<K2Field>.GetInstanceHandler);

			if (content.HasProperty("BatchProcessed"))
				BatchProcessed = content.GetPropertyAsBoolean("BatchProcessed");
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <typeparam name="T">The type of persistable object to clone.</typeparam>
		/// <returns>A cloned instance.</returns>
		public override T Clone<T>()
		{
			EventAction clone = base.Clone<EventAction>();

			// EnsureClonedInstance is used so a shared action item is not copied more than once in
			// the same clone.
			if (ActionItem != null)
				clone.ActionItem = EnsureClonedInstance(ActionItem);

			clone.BatchProcessed = _batchProcessed;

			if (_customConfigurationSettings != null)
			{
				// The clone's settings are cleared first so the copied entries replace any it
				// already had, and each field is deep-cloned.
				clone.CustomConfigurationSettings.Clear();
				foreach (PersistableObjectDictionaryEntry entry in _customConfigurationSettings)
					clone.CustomConfigurationSettings.Add(entry.Key, entry.Value.Clone<K2Field>());
			}

			return clone as T;
		}

		/// <summary>
		/// This method can be overriden to customize disposal. It is not recomended to override the 
		/// <see cref="Dispose()"/> method, as this method provides a better control for what is 
		/// actually disposed. Note that when disposing is false, no references will be valid.
		/// </summary>
		/// <param name="disposing">Indicates whether the disposing call originated from a 
		/// call to Dispose() or from the GC finalize method.</param>
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed) return;

			if (disposing)
			{
				if (_customConfigurationSettings != null) _customConfigurationSettings.Dispose();
				if (_image != null) _image.Dispose();
			}

			_image = null;
			_customConfigurationSettings = null;
			_actionItem = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Performs validation inside this instance.
		/// </summary>
		/// <returns>A <see cref="ValidationErrorCollection"/> object containing the errors.</returns>
		protected override ValidationErrorCollection Validate()
		{
			ValidationErrorCollection errors = base.Validate();

			// not allowed to have an empty action
			if (ActionItem == null)
				errors.Add(new ValidationError(Resources.ValidationErrorEventActionHasNoActionItem, this));
			else
				errors.AddRange(((IValidationContainer) ActionItem).Validate());

			return errors;
		}

		/// <summary>
		/// Gets the contained list in which this instance lives.
		/// </summary>
		/// <value>The contained list.</value>
		protected override IEnumerable ContainedList
		{
			get
			{
				if (Event != null)
					return Event.Actions;
				return null;
			}
		}
	}
}
