namespace SourceCode.Framework
{
using System;
	using System.IO;
	using System.Windows.Forms;
	using SourceCode.Framework.Collections;
	using System.Security.Cryptography;
	using System.Runtime.InteropServices;
	using System.ComponentModel;
    using System.Collections.Generic;
	using Microsoft.Win32;
    using System.Diagnostics;

    /// <summary>
	/// Base class for all Framework Persistence objects. Derived classes need a contructor
	/// that doesn't take any arguments, AND implement <see cref="ContainedList"/>.
    /// </summary>
    [DebuggerDisplay("{new DebuggerDisplayPersistableObjectProxy(this)}")]
    public abstract class PersistableObject : IComponent, IValidationContainer, ICloneable
	{
        #region Private Properties

		#region ModifiedHelpers
		/// <summary>
		/// Set by Modify and SetModified; Clone copies it to the new object.
		/// </summary>
		private bool _modified;   // this object has been modified since the last call to SetModified(modified)
		bool _locked;  // The object is locked
		#endregion

		#region Event Members
		private EventHandler _disposed;

		#endregion
		private bool _isPublicCreatable;
		private bool m_bLoading;

		private PersistableContainerObject _container;
		private bool _eventsEnabled;

		#endregion
		#region Private MEmbers
		private System.ComponentModel.ISite _site;
		#endregion
		#region Protected Properties

		/// <summary>
		/// Gets or sets the contained list used primarily for dirty level notification.  This is set only once and should
		/// only contain simple types or persistable objects.
		/// </summary>
		protected internal abstract System.Collections.IEnumerable ContainedList { get; }
		#endregion

        #region Public Events

        /// <summary>
		/// This Event is used by the dirty level to see wich properties has changed,
		/// this event also provides info about the objects that holds the modified property.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> PropertyChanged;

		/// <summary>
		/// Occurs when a property value is about to change.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> PropertyChanging;

		#endregion

        #region Private Code

        private System.Guid _guid;
		private bool isIntLoading = false;//This false property can be reused in other areas to prevent Onload finalized updation events from being trigered
		/// <summary>
		/// Maps Guid to object. It always holds this object under its own Guid, plus the contained
		/// objects assigned through the property helpers.
		/// </summary>
		internal System.Collections.Generic.Dictionary<System.Guid, PersistableObject> _items;

		/// <summary>
		/// Empty except during Clone(Guid); Clone() reads it to pick the Guid for the new object.
		/// </summary>
		private System.Guid _cloneNewGuid = System.Guid.Empty;
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="PersistableObject"/> class.
		/// </summary>
		public PersistableObject()
		{
			// Must be created before the Guid is set below, because the Guid setter writes to this
			// dictionary.
			_items = new Dictionary<Guid, PersistableObject>();
			_eventsEnabled = true;
			_modified = false;
			_isPublicCreatable = true;
			_container = null;

			// Assigned through the property, so this object is registered in _items under its
			// starting Guid.
			this.Guid = System.Guid.NewGuid();
			this.Locked = false;
		}

		#region IPersistableObject Members


		/// <summary>
		///  Allows inheriting classes to implement their own load code that is executed before the contained objects are loaded.
		/// </summary>
		/// <param name="content"></param>
		protected internal virtual void OnLoad(ISerializationInfo content)
		{
			// Replacing the Guid re-keys this object in _items. When events are enabled, this also
			// raises change notifications and marks the object modified.
			this.Guid = content.GetPropertyAsGuid("Guid");
			// Older files may lack Locked, in which case the current value is kept.
			if (content.HasProperty("Locked"))
			{
				this.Locked = content.GetPropertyAsBoolean("Locked");
			}
		}


		/// <summary>
		/// Allows inheriting classes to implement their own save code.
		/// </summary>
		/// <param name="content"></param>
		protected internal virtual void OnSave(ISerializationInfo content)
		{
			// Written in "N" format, which is 32 hex digits with no dashes.
			content.SetProperty("Guid", this.Guid.ToString("N"));//inner guid
			// Locked is written only when true, so a missing attribute means unlocked and the file
			// stays smaller.
			if (this.Locked)
			{
				content.SetProperty("Locked", this.Locked);
			}
		}



		#region Interface Methods
		#region Searching members.
		/// <summary>
		/// Finds a child object of this object.
		/// </summary>
		/// <param name="guid">The ID of the object.</param>
		/// <param name="recursive">Should this function include all child objects?</param>
		public PersistableObject FindChild(Guid guid, bool recursive)
		{
			// _items holds this object's own Guid, so searching for this object's Guid returns the
			// object itself.
			if (this._items.ContainsKey(guid))
				return this._items[guid];
			if (recursive)
			{
				foreach(var kvp in _items)
				{
					// Skips this object's own entry, which would otherwise cause endless
					// recursion. A cycle between two objects would still recurse without end.
					if(kvp.Value != null && kvp.Value != this)
					{
						var found = kvp.Value.FindChild(guid, recursive);
						if(found != null)
							return found;
					}
				}
			}
			return null;
		}
		#endregion

		#region Validate members.
		/// <summary>
		/// Validates the items contained by this instance.
		/// </summary>
		/// <returns>
		/// 	The validation errors that were found.
		/// </returns>
		protected virtual SourceCode.Framework.Collections.ValidationErrorCollection Validate()
        {
			SourceCode.Framework.Collections.ValidationErrorCollection errors = new SourceCode.Framework.Collections.ValidationErrorCollection(this);

			// Objects still loading return no errors, because their children may be incomplete.
			if (!this.IsLoading) {

				foreach (PersistableObject item in _items.Values)
                {
					// Types marked with SkipValidationAttribute are left out; the attribute is not
					// looked up on base types.
					if ((item != this) && (item != null) && (item.GetType().GetCustomAttributes(typeof(SourceCode.Framework.SkipValidationAttribute), false).Length == 0))
						errors.AddRange(((IValidationContainer)item).Validate());
				}
			}

            return errors;
		}


		#endregion

	
		#endregion // interface methods


		#endregion

		#region public Methods/properties

		/// <summary>
		/// Enables events that have been disables. This way we don't mark every call to
		/// set a value on everything.
		/// </summary>
		public void EnableEvents()
		{
			_eventsEnabled = true;
		}

        /// <summary>
        /// This false property can be reused in other areas to prevent Onload
        /// finalized updation events from being trigered.
        /// </summary>
        public bool IsIntLoading {
            get { return this.isIntLoading; }
        }

        /// <summary>
        /// Sets the value for <see cref="IsIntLoading"/>.
        /// </summary>
        /// <param name="value">Value to set.</param>
        internal void SetIntLoading(bool value) {
            this.isIntLoading = value;
        }

		/// <summary>
		/// Determines whether [is property changing event hooked] [the specified method type].
		/// </summary>
		/// <param name="methodType">Type of the method.</param>
		/// <param name="methodName">Name of the method.</param>
		/// <returns>
		/// 	<c>true</c> if [is property changing event hooked] [the specified method type]; otherwise, <c>false</c>.
		/// </returns>
		public bool PropertyChangingEventHooked(string methodType, string methodName)
		{
			if (this.PropertyChanging != null)
			{
				foreach (var handler in this.PropertyChanging.GetInvocationList())
				{
					// Compares the type that reflected the method, not the type that declared it,
					// so a handler defined in a base class only matches if it was reached through
					// that type.
					if (handler.Method.ReflectedType.FullName.Equals(methodType) && handler.Method.Name.Equals(methodName))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Disables events. This way we don't mark every call to
		/// set a value on everything.
		/// </summary>
		public void DisableEvents()
		{
			_eventsEnabled = false;
		}

		/// <summary>
		/// Are events enabled or disabled on this object. This way we don't mark every call to
		/// set a value on everything.
		/// </summary>
		protected bool IsEventsEnabled
		{
			get { return _eventsEnabled; }
		}

		/// <summary>
		/// Get or sets a flag that states if the object is in the middle of loading properties
		/// from an external source, such as an XML stream.
		/// </summary>
		public bool IsLoading
		{
			get { return m_bLoading; }
			internal set { m_bLoading = value; }
		}

		#region newmods to get rid of enumeration.
		/// <summary>
		/// Gets the element name to use when saving the member properties.
		/// </summary>
		protected internal virtual string SerializationName
		{
			get { return this.GetType().Name; }
		}
		#endregion


		#region properties.
		#region locked
		/// <summary>
		/// Gets or sets the locked state of this module.  Locked objects
		/// are not able to be deleted by users.
		/// </summary>
		public bool Locked
		{
			get { return _locked; }
			set { this.OnNotifyPropertyChanged<bool>("Locked", ref _locked, value); }
		}
		#endregion // locked
		#region Guid
		/// <summary>
		/// Gets or sets the Guid for this instance.  This guid is used for the duration of the instance
		/// and should not be modified.
		/// </summary>
		public System.Guid Guid
		{
			get
			{
				return _guid;
			}
			set
			{
				try
				{
					// The old key is removed first, so a Guid change does not leave a stale entry
					// for this object.
					if (_items.ContainsKey(_guid))
						_items.Remove(_guid);
                    // When the Guid is changed while events are enabled, a notification fires with
                    // this object's own Guid as the value.
                    this.OnNotifyPropertyChanged("Guid", ref _guid, value);
				}
				finally
				{
					// Runs in finally, so this object is always registered under whatever _guid
					// holds, even if a change handler throws.
					_items[_guid] =  this;
				}
			}
		}
		#endregion
		#region IsPublicCreatable
		/// <summary>
		/// Gets or sets IsPublicCreatable flag.  If this flag is false and Clone is called, then the instance is created by calling
		/// CreateNonPublicInstance in the container.
		/// </summary>
		internal protected bool IsPublicCreatable
		{
			get { return _isPublicCreatable; }
			set { _isPublicCreatable = value; }
		}
		#endregion // IsPublicCreatable

        /// <summary>
        /// Creates an instance of an object that cannot normally be created from outside the assembly.
        /// This is used by the IPersistableObject.Clone method.
        /// </summary>
        /// <returns>
        /// This function should return a new instance of a non-public creatable object, or null if not
        /// found.
        /// </returns>
        internal protected virtual PersistableObject CreateNonPublicInstance(string name)
		{
			// Base classes will call this method if further parsing is not required/necessary, but if they
			// they expect a base class to handle it, they should call it as well.
			return null;
		}

		/// <summary>
		/// Container that hold this instance. Can be null if this item is not contained.
		/// </summary>
		public PersistableContainerObject Container
		{
			get
			{
				return _container;
			}
			protected internal set
			{
			    // Setting the same container again, or setting null, is allowed; moving to a
			    // different container throws.
			    if ((_container != null) && (value != null) && (_container != value))
                {
					// We shouldn't be trying to set the container twice.
					throw new System.InvalidOperationException(Resources.ErrorItemAlreadyExistInAnotherCollection);
                }

				//Set container
				_container = value;

				//Tell people about it.
				OnContainerChanged();
			}
		}

		/// <summary>
		/// Called when the container property has been assigned.
		/// </summary>
		protected virtual void OnContainerChanged()
		{
		}
		#endregion // properties.
		#region DoXXXX methods.
        /// <summary>
        /// This function should be called when a property is changed called, and then
        /// a corresponding OnPropertyChanged to indicate a change.
        /// </summary>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected internal virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			//Ignore if we're disposing.
			if (IsDisposed) return;

			this.Modify();

			// Modify above always runs; only raising the event depends on whether events are
			// enabled.
			if (_eventsEnabled && PropertyChanged != null)
				PropertyChanged(this, e);
		}
		#endregion

		#endregion

        #region Public Code

        /// <summary>
        /// This function should be called when a property is changing called and right before any actual changes take place.
        /// This should be followed by a corresponding OnPropertyChanged.
        /// </summary>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected internal virtual void OnPropertyChanging(PropertyChangedEventArgs e)
		{
			//Ignore if we're disposing.
			if (IsDisposed) return;

			if (_eventsEnabled && PropertyChanging != null )
				PropertyChanging(this, e);
		}

		/// <summary>
		/// Marks this instance as modified.
		/// </summary>
		protected internal void Modify()
		{
			_modified = true;
			OnModified();
		}

        /// <summary>
        /// Calling of this method can only be done by <see cref="PersistableObject"/>'s container.
        /// </summary>
        /// <param name="modified"><see langword="true"/> if modified; <see langword="false"/> otherwise.</param>
        protected internal void SetModified(bool modified)
		{
			_modified = modified;
			OnModified();

			// The true flag goes up to every ancestor; clearing the flag only affects this object.
			if (this.Container != null && _modified)
				this.Container.SetModified(true);
		}

		/// <summary>
		/// Occurs when the modified flag is set.
		/// </summary>
		protected virtual void OnModified()
		{
		}

		/// <summary>
		/// Returns true if this object has been modified since the last
		/// time the modified flag has been cleared.  This method may
		/// be overridden by those classes that contain other value types
		/// that they can authoritatively determine modification status for.
		/// </summary>
		public virtual bool Modified
		{
			get { return _modified; }
		}

		/// <summary>
		/// Finds the first parent which is assignable to the given type.
		/// </summary>
		/// <typeparam name="T">Type that should be inherited by parent class.</typeparam>
		/// <returns>First instance of T; <see langword="null"/> otherwise.</returns>
		public T FindContainerOfType<T>() where T : class
		{
			PersistableObject po = this;
			// Starts from this object, so it returns itself if it is already a T.
			while (po != null && !(po is T))
				po = po.Container as PersistableContainerObject;
			if (po == null)
				return null;
			return po as T;
		}
		#endregion

		#region Notify helpers.
		/// <summary>
		/// Called when a property value is being changed, but before it has been updated (this event propigates
		/// up the hierarchy as we don't know when the set will take place).
		/// </summary>
		/// <typeparam name="T">.NET Primitive Type.</typeparam>
		/// <param name="name">Name of the property (used in evenet arguments to Modified event).</param>
		/// <param name="localmember">The field to update</param>
		/// <param name="value">The value to update to.</param>
		/// <param name="isReference">Is this a reference, passed to the event args as it defaults to false (since no casting for PersistableObject is required - it will be false).</param>
		protected void OnNotifyBeginPropertyChanged<T>(string name, ref T localmember, T value, bool isReference)
		{
			HandlePropertyChange<T>(name, ref localmember, value, isReference, true, false);
		}

		/// <summary>
		/// Called when a property value is being changed, and after it has been updated (this event propigates
		/// up the hierarchy as we don't know when the set will take place).
		/// </summary>
		/// <typeparam name="T">.NET Primitive or SourceCode Type.</typeparam>
		/// <param name="name">Name of the property (used in evenet arguments to Modified event).</param>
		/// <param name="localmember">The field to update</param>
		/// <param name="value">The value to update to.</param>
		/// <param name="isReference">Is this a reference, passed to the event args as it defaults to false (since no casting for PersistableObject is required - it will be false).</param>
		protected void OnNotifyEndPropertyChanged<T>(string name, ref T localmember, T value, bool isReference)
		{
			HandlePropertyChange<T>(name, ref localmember, value, isReference, false, true);
		}

		/// <summary>
		/// Called when a property value is being changed, but before it has been updated (this event propigates
		/// up the hierarchy as we don't know when the set will take place).
		/// </summary>
		/// <typeparam name="T">.NET Primitive or SourceCode Type.</typeparam>
		/// <param name="name">Name of the property (used in evenet arguments to Modified event).</param>
		/// <param name="localmember">The field to update</param>
		/// <param name="value">The value to update to.</param>
		protected void OnNotifyBeginPropertyChanged<T>(string name, ref T localmember, T value)
		{
			OnNotifyBeginPropertyChanged<T>(name, ref localmember, value, false);
		}

		/// <summary>
		/// Called when a property value is being changed, but after it has been updated (this event propigates
		/// up the hierarchy as we don't know when the set will take place).
		/// </summary>
		/// <typeparam name="T">.NET Primitive or SourceCode Type.</typeparam>
		/// <param name="name">Name of the property (used in evenet arguments to Modified event).</param>
		/// <param name="localmember">The field to update</param>
		/// <param name="value">The value to update to.</param>
		protected void OnNotifyEndPropertyChanged<T>(string name, ref T localmember, T value)
		{
			OnNotifyEndPropertyChanged<T>(name, ref localmember, value, false);
		}

		/// <summary>
		/// Acts as a stopgap between the setter and the actual value setting.
		/// </summary>
		/// <typeparam name="T">.NET Primitive or SourceCode Type.</typeparam>
		/// <param name="name">Name of the property and variable used for te event.</param>
		/// <param name="localmember">The real value variable.</param>
		/// <param name="value">The new value.</param>
		protected void OnNotifyPropertyChanged<T>(string name, ref T localmember, T value)
		{
			OnNotifyPropertyChanged<T>(name, ref localmember, value, false);
		}

		/// <summary>
		/// Sets the field under the name of the calling property.
		/// </summary>
		protected void OnNotifyPropertyChanged<T>(ref T localmember, T value, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
		{
			OnNotifyPropertyChanged<T>(name, ref localmember, value, false);
		}

		/// <summary>
		/// Called when a property value is being changed, up the hierarchy as we don't know when the set will take place).
		/// </summary>
		/// <typeparam name="T">.NET Primitive or SourceCode Type.</typeparam>
		/// <param name="name">Name of the property (used in evenet arguments to Modified event).</param>
		/// <param name="localmember">The field to update</param>
		/// <param name="value">The value to update to.</param>
		/// <param name="isReference">Is this a reference, passed to the event args as it defaults to false (since no casting for PersistableObject is required - it will be false).</param>
		protected void OnNotifyPropertyChanged<T>(string name, ref T localmember, T value, bool isReference)
		{
			HandlePropertyChange<T>(name, ref localmember, value, isReference, true, true);
		}

		private void HandlePropertyChange<T>(string name, ref T localmember, T value, bool isReference, bool raiseBegin, bool raiseEnd)
		{
			// Setting any property through these helpers throws once the object is disposed.
			if(_isDisposed)
				throw new ObjectDisposedException(GetType().Name);

			//do not allow persistable objects to be contained by others unless container
			if (value is PersistableObject && !(this is PersistableContainerObject))
				throw new Exception(Resources.ErrorPersistableObjectCanOnlyContainSimpleTypes);

			//check only if object is not a reference and supposed not to be replaced
			var poValue = value as PersistableObject;
			// A reference only points to an object and does not take ownership, so it is allowed
			// to point at an item owned elsewhere.
			if (!isReference && poValue != null && poValue.Container != this)
			{
				if (poValue.Container == null)
                {
					poValue.Container = this as PersistableContainerObject;
                }
				else
					throw new Exception(Resources.ErrorItemAlreadyContainedByAnotherPersistableObject);
			}
			// Cleared so the checks below test previousValue and localmember, not the incoming
			// value.
			poValue = null;


			{
				//get previous value
				var previousValue = localmember;
					
				//to remove from collection
				bool wasContained = false;
				// Tracks whether this object owned the old value, so it is disposed only by its
				// owner.
				if (previousValue is PersistableObject &&
					((PersistableObject)((object)previousValue)).Container == this)
				{
				   wasContained = true;
				} else {
					wasContained = false;
				}
				
				try
				{
					//Do it -- if events are enabled (otherwise this 'goes behind the scenes') and the previous value is the same
					//then there is no reason to raise events
					if (_eventsEnabled && !Object.Equals(value, previousValue))
					{
						// The arguments are disposed once the handlers return, so handlers must
						// not keep them.
						using (var args = new PropertyChangedEventArgs(this, name, value, previousValue, isReference, true))
						{
							//raise proper events
							if (raiseBegin)
                            {
                                // When raiseEnd is false, the field is not written and only the
                                // changing notification is sent; the caller then writes the field.
                                this.OnPropertyChanging(args);
                            }

							if (raiseEnd)
	                        {
	                            localmember = value;
	                            this.OnPropertyChanged(args);
	                        }
						}
						// Returning here still runs the finally block, which re-keys _items.
						return;
					}
					else if (!_eventsEnabled && !Object.Equals(value, previousValue))
					{
						if (raiseEnd)
						{
							// With events disabled, the field is written without any notification
							// and without marking the object modified.
							localmember = value;
						}
					}
				}
				finally
				{
				//  update guid references if not a reference
                    if (raiseEnd && !isReference && !Object.Equals(localmember, previousValue) && !(previousValue is IProjectFileContent))
                    {
							var previousPOGuid = previousValue as PersistableObject;
							if (previousPOGuid != null)
                            {
                                // Removes the old value by its current Guid; if that object's Guid
                                // changed after it was added, a stale entry remains.
                                _items.Remove(previousPOGuid.Guid);
                            }
						//update with new item
							var newPOGuid = localmember as PersistableObject;
							if (newPOGuid != null)
                            {
                                _items[newPOGuid.Guid] = newPOGuid;
                            }

						//only dispose if last container
						if (wasContained)
						{
							// Happens after the new value is already in place, so the disposed
							// object is no longer reachable through the property.
							if (previousValue is IDisposable)
								((IDisposable)(object)previousValue).Dispose();
						}
                    }
				}
			}
		}

		#endregion

        #region IComponent Code

        #region Disposed Events
		event EventHandler IComponent.Disposed
		{
			add
			{
				_disposed += value;
			}
			remove
			{
				_disposed -= value;
			}
		}
		#endregion
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ISite Site
		{
			get
			{
				return _site;
			}
			set
			{
				_site = value;
			}
		}
		#endregion

        #region Dispose code.

        /// <summary>
        /// Disposes of this object instance.  One should not attempt to use this object instance
        /// after calling dispose.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose call does nothing.
            if (this._isDisposed) {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
            
            this._isDisposed = true;
        }


		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">If this value is true, managed resources will be disposed otherwise only native resources will be disposed.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Set large fields to null;
			this._container = null;
			// The Disposed event of IComponent is never raised; its handlers are simply dropped.
			this._disposed = null;

			//Remove events
			PropertyChanging = null;
			PropertyChanged = null;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is disposed.
		/// </summary>
		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}

		#endregion

        #region Cloning
		/// <summary>
		/// writes this instance to a new stream.
		/// </summary>
		/// <returns>a stream containing a freshly cloned instance to this object and any contained objects.</returns>
		public virtual MemoryStream CloneToStream()
		{
			// The stream is left positioned at its end, so callers must rewind it before reading.
			var returnValue = new MemoryStream();

			PersistableObject po = null;
			// Saving through the provider clears the modified flags on the clone only, not on this
			// object.
			po = Clone<PersistableObject>();

			using (var provider = new SerializationInfoProvider())
			{
				provider.Save(po, returnValue);
			}

			return returnValue;
		}


        /// <summary>
        ///   Returns a T cloned within the given context. While the context is active, objects that
        ///   have already been cloned are looked up instead of being cloned again.
        /// </summary>
        /// <param name="context">CloningContext to use when cloning objects.</param>
        public T CloneInContext<T>(CloningContext context) where T : PersistableObject
        {
			return CloneInContext<T>(context, System.Guid.Empty);
        }

		/// <summary>
		///   Returns a T cloned within the given context. While the context is active, objects that
		///   have already been cloned are looked up instead of being cloned again.
		/// </summary>
		/// <param name="context">CloningContext to use when cloning objects.</param>
		/// <param name="newGuid">New GUID to assign to the cloned instance.</param>
		public T CloneInContext<T>(CloningContext context, Guid newGuid) where T : PersistableObject
		{
			try
			{
				// Checked before the context is installed. Guid.Empty means "make a new Guid", so
				// it never matches a real object's Guid.
				if (newGuid.Equals(this.Guid))
					throw new Exception(Resources.ErrorCloneCannotUseSameGuidAsOriginal);

				// Cloning contexts cannot be nested; the finally still clears the context, so a
				// refused nested call also ends the outer one.
				if (ObjectState.CurrentContext != null)
					throw new Exception(Resources.ErrorCloningContextInProgress);

				ObjectState.CurrentContext = context;
				return this.Clone<T>(newGuid);
			}
			finally
			{
				// Always reset, so a failed clone does not leave a stale context behind.
				ObjectState.CurrentContext = null;
			}
		}

		/// <summary>
		/// In cloned objects, figures out if the instance with the specified guid has been cloned yet. This function will return null
		/// if the object has not been cloned yet, or is out of scope.
		/// </summary>
		/// <typeparam name="T">PersistableObject type.</typeparam>
		/// <param name="originalGuid">GUID of the original object that we were trying to clone.</param>
		/// <returns>A cloned instance of this object, or null if it has not been cloned and the original object was in scope.</returns>
		protected T GetClonedInstance<T>(Guid originalGuid) where T:PersistableObject
		{
			if (ObjectState.CurrentContext == null)
				return default(T);

			return ObjectState.CurrentContext.LookupClonedInstance(originalGuid) as T;
		}

		/// <summary>
		/// Provided a PersistableObject that has been contained by this object or its contained items, this will
		/// see if the object has been cloned yet, and return it if so. If the object has not been cloned yet, then
		/// it will be cloned and the cloned item will be returned.
		/// </summary>
		/// <typeparam name="T">PersistableObject type.</typeparam>
		/// <param name="originalItem">Original item to be cloned/lookup up if already cloned.</param>
		/// <returns>Cloned object instance (from the context).</returns>
		protected T EnsureClonedInstance<T>(T originalItem) where T : PersistableObject
		{
			if (ObjectState.CurrentContext == null)
				return originalItem.Clone<T>();

			// When a context is active, this relies on the context to do the cloning if the lookup
			// misses.
			return ObjectState.CurrentContext.LookupClonedInstance(originalItem) as T;
		}

    /// <summary>
    /// Provided a PersistableObject that has been contained by this object or its contained items, this will
    /// see if the object has been cloned yet, and return it if so. If the object has not been cloned yet, then
    /// it will be cloned and the cloned item will be returned.
    /// </summary>
    /// <typeparam name="T">PersistableObject type.</typeparam>
    /// <param name="originalItem">Original item to be cloned/lookup up if already cloned.</param>
    /// <returns>Cloned object instance (from the context).</returns>
    protected T EnsureClonedInstance<T>(PersistableObject originalItem) where T : PersistableObject
    {
      // A null item gives null back instead of throwing, unlike the generic overload above.
      if (originalItem == null)
        return null;
      if (ObjectState.CurrentContext == null)
        return originalItem.Clone<T>();

      return ObjectState.CurrentContext.LookupClonedInstance(originalItem) as T;
    }
    
    /// <summary>
		/// Determines whether this instance in scope. If not in scope, this method has determined that this
		/// instance doesn't need to cloned as it is out of the cloning scope.
		/// </summary>
		/// <param name="itemGuid"></param>
		/// <returns></returns>
		protected bool IsObjectInScope(Guid itemGuid)
		{
			// if not in a clone context, then everything is in scope
			if (ObjectState.CurrentContext == null)
				return true;

			return ObjectState.CurrentContext.IsObjectInScope(itemGuid);
		}

		/// <summary>
		/// Determines whether the object has been cloned by looking up the GUID in the clone list (in context). This is usefull when
		/// trying to see if the object has been cloned yet when the object is simply represented by a GUID.
		/// </summary>
		/// <param name="itemGuid">GUID that may or may not have been cloned already.</param>
		protected bool HasObjectBeenCloned(Guid itemGuid)
		{
			// If there is no context, it hasn't been cloned.
			if (ObjectState.CurrentContext == null)
				return false;

			// Returns true is the cloned item exists, false if it doesn't.
			return ObjectState.CurrentContext.LookupClonedInstance(itemGuid) != null;
		}

		/// <summary>
		/// Determines whether this instance in scope. If not in scope, this method has determined that this
		/// instance doesn't need to cloned as it is out of the cloning scope.
		/// </summary>
		/// <param name="item">Item that may need to be cloned in order to remain in scope.</param>
		protected bool IsObjectInScope(PersistableObject item)
		{
			// Unlike the overload that takes a Guid, this one returns false when there is no
			// context.
			if (item == null || ObjectState.CurrentContext == null)
				return false;

			return ObjectState.CurrentContext.IsObjectInScope(item);
		}

		/// <summary>
		/// Creates a new instance of this object and all contained objects.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="newGuid"></param>
		public T Clone<T>(Guid newGuid) where T : PersistableObject
		{
			try
			{
				if (newGuid.Equals(this.Guid))
					throw new Exception(Resources.ErrorCloneCannotUseSameGuidAsOriginal);

				// Read by the virtual Clone() below; subclasses that override Clone() must create
				// the base copy so that the Guid is used.
				_cloneNewGuid = newGuid;
				return this.Clone<T>();
			}
			finally
			{
				_cloneNewGuid = System.Guid.Empty;
			}
		}

		/// <summary>
		/// Creates a new instance of this instance and resets all Guids.
		/// </summary>
		public virtual T Clone<T>() where T : PersistableObject
		{
			// Get the cloned object if it has already been cloned
			var newItem = (PersistableObject)this.GetClonedInstance<T>(this.Guid);
			// Inside a context, an object that was already cloned is returned again, which keeps
			// shared references shared in the copy.
			if (newItem != null)
				return newItem as T;

			// Create a new instance.
			if (IsPublicCreatable)
			{
				// The second argument allows non-public constructors to be used.
				newItem = Activator.CreateInstance(this.GetType(), true) as PersistableObject;
			}
			else
			{
				if (this.Container == null)
					throw new Exception(Resources.ErrorObjectCreationNotPublicVisible);

				// The container picks the type by SerializationName, so a subclass that renames
				// its serialization name must also handle that name in the container.
				newItem = Container.CreateNonPublicInstance(this.SerializationName) as PersistableObject;
				if (newItem == null)
					throw new Exception(Resources.ErrorObjectCreationNotPublicVisible);
			}

			// Copy over the properties.
			newItem.Guid = _cloneNewGuid == Guid.Empty ? Guid.NewGuid() : _cloneNewGuid;	// Reset Guid to new Id.
			// Registered right after the Guid is set, so nested clones that refer back to this
			// object find the copy instead of recursing.
			if (ObjectState.CurrentContext != null)
				ObjectState.CurrentContext.SetClonedInstance(this.Guid, newItem);

			// The fields are written directly, so copying them raises no events and does not mark
			// the new object modified.
			newItem._modified = _modified;
			newItem._locked = _locked;
			newItem._eventsEnabled = _eventsEnabled;

			// Done
			return newItem as T;
		}
		#endregion

        #region Interface Code

        SourceCode.Framework.Collections.ValidationErrorCollection IValidationContainer.Validate()
        {
            return this.Validate();
        }

		object ICloneable.Clone()
        {
			// Automatically start a clone context if there is none.
			if (ObjectState.CurrentContext != null)
				return this.Clone<PersistableObject>();

			// The context is disposed once the clone is done, so lookups for cloned objects last
			// only for this one call.
			using (CloningContext context = new CloningContext())
			{
				return this.CloneInContext<PersistableObject>(context);
			}
        }

		#region private members

        private bool _isDisposed;
		#endregion
		#endregion
    }
}
