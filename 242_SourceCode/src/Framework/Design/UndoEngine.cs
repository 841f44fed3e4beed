using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace SourceCode.Framework.Design
{
	/// <summary>
	/// This is an undo engine used to support "RevertToChildUnit" in updating nested sub-projects
	/// </summary>
	[SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase", Justification = "code ported from VS")]
	public class UndoEngine : System.ComponentModel.Design.UndoEngine, IServiceProvider
	{
		/// <summary>
		/// Resolved lazily through the UndoManager property and cached; it stays null when the
		/// provider offers no IOleUndoManager.
		/// </summary>
		private IOleUndoManager _undoManager;
		/// <summary>
		/// One entry per undo unit created and not yet closed. CreateUndoUnit pushes and
		/// CloseUndoUnit pops, so nested transactions close innermost first.
		/// </summary>
		private Stack<UndoUnit> _units;

		#region Constructors

		/// <summary>
		/// Constructor takes a service provider so we can create undoable serialization designer
		/// loaders
		/// </summary>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "code ported from VS")]
		public UndoEngine(IServiceProvider provider) : base(new UndoServiceProvider(provider))
		{
			_units = new Stack<UndoUnit>();
			// GetService here goes through the UndoServiceProvider wrapper handed to the base
			// constructor. Without a designer host, transaction closings never pop _units.
			var host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				host.TransactionClosing += CloseUndoUnit;
			}
		}

		#endregion

		#region Members

		/// <summary>
		/// Transaction closings during undo or redo are skipped, so a replay does not pop or close
		/// units that belong to the recorded history.
		/// </summary>
		private void CloseUndoUnit(object sender, DesignerTransactionCloseEventArgs e)
		{
			if (UndoInProgress)
			{
				return;
			}

			// This assumes every closing transaction was preceded by a CreateUndoUnit push. An
			// unmatched close throws InvalidOperationException on an empty stack.
			UndoUnit unit = _units.Pop();
			// A committed transaction closes with fCommit 1 and a cancelled one with 0. The
			// manager decides what to keep.
			if (UndoManager != null)
			{
				UndoManager.Close(unit, e.TransactionCommitted ? 1 : 0);
			}
		}

		#endregion

		#region Base Class Overrides

		/// <summary>
		/// Disposes the undo engine and releases all resources. This will also release all
		/// references to data and components that were stored in this undo engine.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				var host = GetService(typeof(IDesignerHost)) as IDesignerHost;
				if (host != null)
				{
					host.TransactionClosing -= CloseUndoUnit;
				}
				host = null;

				// Units still open when the engine is disposed are disposed here. Units already
				// closed are not tracked by this stack.
				foreach (UndoUnit unit in _units)
				{
					unit.Dispose();
				}

				_units.Clear();
			}

			// These run even when disposing is false, so the engine must not be used afterwards.
			_undoManager = null;
			_units = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Retrieves the IReferenceService for use by undo units
		/// </summary>
		public IReferenceService ReferenceService => GetService(typeof(IReferenceService)) as IReferenceService;

		/// <summary>
		/// Unlike ReferenceService, this throws when the service is missing instead of returning
		/// null.
		/// </summary>
		internal ComponentSerializationService SerializationService => GetRequiredService(typeof(ComponentSerializationService)) as ComponentSerializationService;

		/// <summary>
		/// Retrieves the IOleUndoManager
		/// </summary>
		protected IOleUndoManager UndoManager
		{
			get
			{
				if (_undoManager == null)
				{
					// This is retried on every access while the lookup keeps returning null.
					_undoManager = GetService(typeof(IOleUndoManager)) as IOleUndoManager;
				}

				return _undoManager;
			}
		}

		/// <summary>
		/// Adds the given undo unit to the collection of active undo units so it can later be discarded.
		/// </summary>
		/// <param name="unit"></param>
		protected override void AddUndoUnit(System.ComponentModel.Design.UndoEngine.UndoUnit unit)
		{
			//No - op
		}

		///<summary>
		/// Discards an undo unit that has previously been added.
		///</summary>
		///<param name="unit">Undo unit to discard</param>
		protected override void DiscardUndoUnit(System.ComponentModel.Design.UndoEngine.UndoUnit unit)
		{
			((SourceCode.Framework.Design.UndoEngine.UndoUnit)unit).Dispose();
		}

		#endregion

		/// <summary>
		/// Creates an undo unit that can be used to track a series of changes made
		/// to components.
		/// </summary>
		/// <param name="name">Name of the undo unit</param>
		protected virtual UndoUnit CreateUndoUnit(string name)
		{
			return new UndoUnit(this, name);
		}

		/// <summary>
		/// Called right before an undo is performed.
		/// </summary>
		protected virtual void OnBeforeUndo(UndoUnit undoUnit)
		{
		}

		/// <summary>
		/// Called right after an undo is performed.
		/// </summary>
		protected virtual void OnAfterUndo(UndoUnit undoUnit)
		{
		}

		/// <summary>
		/// Creates an undo unit that can be used to track a series of changes made
		/// to components.
		/// </summary>
		/// <param name="name">name of the undo unit</param>
		/// <param name="primary">Whether this is a primary undo unit.  True indicates
		/// that this is a primary unit and can stand on its own, while false indicates
		/// that it cannot stand on its own and is meant to be added to a primary
		/// unit.
		/// </param>
		protected override System.ComponentModel.Design.UndoEngine.UndoUnit CreateUndoUnit(string name, bool primary)
		{
			// The unit is pushed and opened on the manager in the same order that CloseUndoUnit
			// pops and closes it.
			var item = CreateUndoUnit(name);
			item.Primary = primary;
			_units.Push(item);

			// Without an undo manager the unit is still pushed and still popped on close. It is
			// just never registered for replay.
			if (UndoManager != null)
			{
				UndoManager.Open(item);
			}

			return item;
		}

		#region IServiceProvider Members

		object IServiceProvider.GetService(Type serviceType)
		{
			return GetService(serviceType);
		}

		#endregion

		/// <summary>
		/// Wraps the caller's provider so that IComponentChangeService is answered by a private
		/// ComponentChangeService, created on first request. Every other service type goes to the
		/// parent.
		/// </summary>
		private class UndoServiceProvider : IServiceProvider, IDisposable
		{
			#region Constructors (1)

			public UndoServiceProvider(IServiceProvider provider)
			{
				_parentServiceProvider = provider;
				_componentService = null;
			}

			#endregion Constructors

			#region Fields (3)

			private IServiceProvider _parentServiceProvider;
			private IComponentChangeService _componentService;
			private bool _isDisposed;

			#endregion Fields

			#region IServiceProvider Members (1)

			public object GetService(Type serviceType)
			{
				if (serviceType == typeof(IComponentChangeService))
				{
					if (_componentService == null)
					{
						_componentService = new ComponentChangeService(this);
					}
					return _componentService;
				}

				// Once disposed, the parent is null and any call for another service type throws
				// NullReferenceException.
				return _parentServiceProvider.GetService(serviceType);
			}

			#endregion IServiceProvider Members


			#region IDisposable Members

			public void Dispose()
			{
				if (_isDisposed)
				{
					return;
				}

				Dispose(true);
				GC.SuppressFinalize(this);
				// The flag is set only after Dispose(true) returns. If that call throws, a later
				// Dispose runs it again.
				_isDisposed = true;
			}

			[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Dispose", Justification = "code ported from VS")]
			protected virtual void Dispose(bool disposing)
			{
				if (disposing && _componentService is IDisposable)
				{
					((IDisposable)_componentService).Dispose();
				}

				_parentServiceProvider = null;
				_componentService = null;
			}

			/// <summary>
			/// Controls access to Dispose().
			/// </summary>
			public bool IsDisposed => _isDisposed;

			#endregion
		}

		/// <summary>
		/// UndoUnit is the primary form of undo engine an undo unit is a single event
		/// that can be undone. This particular implementation tracks events just like
		/// the standard scripter, but does it in a way in which we can replay undo units.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2102:CatchNonClsCompliantExceptionsInGeneralHandlers", Justification = "code ported from VS")]
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "code ported from VS")]
		protected class UndoUnit:System.ComponentModel.Design.UndoEngine.UndoUnit, IOleParentUndoUnit, IOleUndoUnit, IDisposable, IEnumerable
		{
			/// <summary>
			/// These are standard COM HRESULTs returned through the OLE undo interfaces. S_FALSE
			/// (1) also doubles as the "not committed" value of fCommit in the Close method.
			/// </summary>
			private const int E_INVALIDARG = unchecked((int)0x80070057);
			private const int S_OK = 0;
			private const int S_FALSE = 1;
			private const int E_FAIL = unchecked((int)0x80004005);
			private const int E_POINTER = unchecked((int)0x80004003);
			private const int E_ABORT = unchecked((int)0x80004004);

			#region Private propertins
			private string[] _afterSelection;
			private string[] _beforeSelection;
			/// <summary>
			/// The first undo records the selection as it stands right after the changes, so a
			/// later redo can restore it.
			/// </summary>
			private bool _firstUndo;
			/// <summary>
			/// Each entry is keyed by the member being changed and stays open from
			/// ComponentChanging until the matching ComponentChanged.
			/// </summary>
			private Dictionary<MemberDescriptor, PropertyChangeUndoEvent> _changingItems;
			/// <summary>
			/// Added and removed components are tracked separately, so one component reporting
			/// several add or remove notifications is recorded only once per unit.
			/// </summary>
			private Dictionary<IComponent, AddRemoveUndoEvent> _ignoreAddedItems;
			private Dictionary<IComponent, AddRemoveUndoEvent> _ignoreRemovedItems;
			/// <summary>
			/// _events is replayed forward when redoing. _undoEvents holds the same events but can
			/// be reordered on its own by AdjustEvents, and it is replayed backward when undoing.
			/// </summary>
			private ArrayList _events;
			private ArrayList _undoEvents;
			private ArrayList _childUnits;
			private IOleParentUndoUnit _openParent;
			/// <summary>
			/// False means the next Do performs an undo and true means a redo. The flag flips after
			/// every replay.
			/// </summary>
			private bool _redo;
			private bool _primary;
			private IReferenceService _refService;
			private bool _isDisposed;
			#endregion

			#region Constructors

			/// <summary>
			/// Constructor that takes the serialization service
			/// </summary>
			public UndoUnit(UndoEngine engine, string name):base(engine,name)
			{
				_firstUndo = true;
				// The reference service is required up front because removal filtering and name
				// capture depend on it. Construction fails without it.
				_refService = ((UndoEngine)(this.UndoEngine)).GetService(typeof(IReferenceService)) as IReferenceService;
				if (_refService == null)
				{
					throw new MissingServiceException(typeof(IReferenceService));
				}

				// The selection is captured at creation, before any change is recorded, and
				// restored after an undo.
				_beforeSelection = CaptureSelection();
				_childUnits = new ArrayList();
				_events = new ArrayList();
				_undoEvents = new ArrayList();
			}

			#endregion

			#region Member methods

			/// <summary>
			/// Closes this undo unit.  Once an undo unit is closed,
			/// it cannot be modified.
			/// </summary>
			public override void Close()
			{
				// The engine is disabled while events close, so that serialization inside Close
				// does not generate new undo units.
				this.UndoEngine.Enabled = false;

				try
				{
					ArrayList removedEvents = new ArrayList();
					foreach (UndoEvent ev in _events)
					{
						ev.Close();

						// Events that recorded no effective change are removed from both lists, so
						// IsEmpty reflects only real changes.
						if (ev.IsEmpty)
						{
							removedEvents.Add(ev);
						}

						// Since we no longer need a reference to the task,
						// null it out so it can be GC'ed.
						if (ev is PropertyChangeUndoEvent)
						{
							((PropertyChangeUndoEvent)ev).Item = null;
						}
						else
						{
							((AddRemoveUndoEvent)ev).Item = null;
						}
					}

					// Removal happens in a second pass because _events cannot be modified while it
					// is being enumerated.
					foreach (UndoEvent ev in removedEvents)
					{
						ev.Dispose();
						_events.Remove(ev);
						_undoEvents.Remove(ev);
					}

					removedEvents.Clear();
					removedEvents = null;
				}
				finally
				{
					this.UndoEngine.Enabled = true;
					if (_ignoreAddedItems != null)
					{
						_ignoreAddedItems.Clear();
					}

					_ignoreAddedItems = null;
					if (_ignoreRemovedItems != null)
					{
						_ignoreRemovedItems.Clear();
					}

					_ignoreRemovedItems = null;
					// Clearing the reference service here means change notifications that arrive
					// after Close will fail on _refService.
					_refService = null;
				}

				base.Close();
			}

			/// <summary>
			/// Accessor method to determine whether this is the undo or
			/// redo stack.
			/// </summary>
			public bool IsRedo => _redo;

			/// <summary>
			/// Accessor method to determine whether this is a primary undo unit.
			/// </summary>
			public bool Primary
			{
				get
				{
					return _primary;
				}
				internal set
				{
					_primary = value;
				}
			}

			/// <summary>
			/// Helper function to capture the current set of selected component set.
			/// </summary>
			private string[] CaptureSelection()
			{
				// This returns null when there is no selection service, so RestoreSelection is
				// skipped instead of clearing the selection.
				List<string> result = null;
				var service = ((UndoEngine)(this.UndoEngine)).GetService(typeof(ISelectionService)) as ISelectionService;

				if (service != null)
				{
					ICollection selection = service.GetSelectedComponents();
					result = new List<string>();
					foreach (object item in selection)
					{
						if (item is IComponent)
						{
							result.Add(((UndoEngine)(this.UndoEngine)).ReferenceService.GetName(item));
						}
					}
				}

				return result == null ? null : result.ToArray();
			}

			/// <summary>
			/// Helper function to restore selection.
			/// </summary>
			private void RestoreSelection(string[] selection)
			{
				var srv = ((UndoEngine)(this.UndoEngine)).GetService(typeof(ISelectionService)) as ISelectionService;
				IReferenceService refSvc = ((UndoEngine)(this.UndoEngine)).ReferenceService;
				if (refSvc != null && srv != null)
				{
					// Names that no longer resolve are dropped. When none resolve, the current
					// selection is left unchanged instead of being emptied.
					var refs = new ArrayList(selection.Length);
					foreach (var item in selection)
					{
						object reference = refSvc.GetReference(item);
						if (reference != null)
						{
							refs.Add(reference);
						}
					}
					if (refs.Count > 0)
					{
						srv.SetSelectedComponents(refs, SelectionTypes.Replace);
					}
				}
			}

			/// <summary>
			/// Undoes the changes in this undo unit.
			/// </summary>
			protected override void UndoCore()
			{
				// Replay goes through this unit's own logic rather than the base event list, then
				// lets the base class run its own pass.
				UndoChildUnits(GetService(typeof(IOleUndoManager)) as IOleUndoManager);
				base.UndoCore();
			}

			private bool IsCurrentTransaction
			{
				get
				{
					var host = GetService(typeof(IDesignerHost)) as IDesignerHost;
					// Changes are recorded only while the host's open transaction has this unit's
					// name. Notifications from any other transaction are ignored.
					return host != null && host.TransactionDescription == Name;
				}
			}

			/// <summary>
			/// This moves a just-closed event to the end of _events so forward replay follows close
			/// order. It also keeps a rename next to the add or remove that depends on it, so
			/// replay finds the component under the right name.
			/// </summary>
			private void AdjustEvents(UndoEvent ev)
			{
				int index;
				index = _events.IndexOf(ev);
				// Is this the last item in the event list
				if (index != _events.Count - 1)
				{
					_events.RemoveAt(index);
					_events.Add(ev);
				}
				else  // Check to see if we have changed the id or name
				{
					if (_events.Count > 1 && ev is PropertyChangeUndoEvent && index > 0 && _events[index - 1] is AddRemoveUndoEvent)
					{
						var addRemoveEvent = _events[index - 1] as AddRemoveUndoEvent;
						var propChangeEvent = ev as PropertyChangeUndoEvent;
						if (!addRemoveEvent.IsEmpty && !propChangeEvent.IsEmpty)
						{
							SerializationStore.SaveItemData itemData = addRemoveEvent.Store.Items[0] as SerializationStore.SaveItemData;
							SerializationStore.MemberData memberBefore = propChangeEvent.Before.Items[0] as SerializationStore.MemberData;
							object itemAfter = propChangeEvent.After.Items[0];
							bool swap = false;
							// If the property's old value equals the added or removed item's name,
							// the add or remove is moved after the rename in the redo order. For
							// example, an item saved as "A" and then renamed from "A" to "B" is
							// handled in the opposite order.
							if (memberBefore.Value != null && itemData.ItemName == (memberBefore.Value).ToString())
							{
								swap = true;
							}
							if (swap)
							{
								_events.RemoveAt(index - 1);
								_events.Insert(index, addRemoveEvent);
							}
						}
					}
				}
				// Gotta check the undo events
				if (_undoEvents.Count > 1 && ev is PropertyChangeUndoEvent)
				{
					index = _undoEvents.IndexOf(ev);
					// In the undo list, reverse replay processes later entries first, so the pair
					// is swapped when the rename's new value matches the stored item name.
					if (index > 0 && _undoEvents[index - 1] is AddRemoveUndoEvent)
					{
						var addRemoveEvent = _undoEvents[index - 1] as AddRemoveUndoEvent;
						var propChangeEvent = ev as PropertyChangeUndoEvent;
						if (!addRemoveEvent.IsEmpty && !propChangeEvent.IsEmpty)
						{
							SerializationStore.SaveItemData itemData = addRemoveEvent.Store.Items[0] as SerializationStore.SaveItemData;
							object itemBefore = propChangeEvent.Before.Items[0];
							SerializationStore.MemberData memberAfter = propChangeEvent.After.Items[0] as SerializationStore.MemberData;
							bool swap = false;
							if (memberAfter.Value != null && itemData.ItemName == (memberAfter.Value).ToString())
							{
								swap = true;
							}
							if (swap)
							{
								_undoEvents.RemoveAt(index - 1);
								_undoEvents.Insert(index, addRemoveEvent);
							}
						}
					}
				}

			}
			private bool FilterTypes(IComponent item)
			{
				if (item is SourceCode.ProjectSystem.ProjectFile || item is SourceCode.ProjectSystem.SubProject)
				{
					//skip these, we don't care
					return true;
				}
				return false;
			}
			#endregion

			#region Component change service method overrides

			/// <summary>
			/// Handles the component rename notification from the change service.  This
			/// one is not possible on the Awb implementation as we don't handle components the same
			/// as the VS ones. So - lets just stub it out!
			/// </summary>
			/// <param name="e">component rename event arguments</param>
			public override void ComponentRename(ComponentRenameEventArgs e)
			{
			}

			/// <summary>
			/// Handles the component changed notification from the change service.  We take this
			/// opportunity to close the change event tasks that we currently have running.
			/// </summary>
			/// <param name="e">component changed event arguments</param>
			public override void ComponentChanged(ComponentChangedEventArgs e)
			{
				// Notifications where the old and new values are the same reference are ignored.
				// Such a member's changing entry stays open until the unit closes.
				if (!IsCurrentTransaction || e.OldValue == e.NewValue)
				{
					return;
				}

				// Only a member that has an open PropertyChangeUndoEvent is closed. Keying by
				// member alone means that one member changing on two components within the same
				// transaction is recorded only once.
				if (e.OldValue != e.NewValue && _changingItems != null && _changingItems.ContainsKey((MemberDescriptor)e.Member) && _changingItems[(MemberDescriptor)e.Member] != null)
				{
					var task = _changingItems[(MemberDescriptor)e.Member];
					task.Close();
					AdjustEvents(task);
					//Remove it from the _changingItems
					_changingItems.Remove((MemberDescriptor)e.Member);
				}
			}

			/// <summary>
			/// Handles the component changing notification from the change service
			/// </summary>
			/// <param name="e">component changed event arguments</param>
			public override void ComponentChanging(ComponentChangingEventArgs e)
			{
				if (!IsCurrentTransaction)
				{
					return;
				}

				// Prevent stack overflow
				if (_changingItems != null && _changingItems.ContainsKey((MemberDescriptor)e.Member))
				{
					return;
				}

				// We're also going to filter out when the component isn't
				// pre-existing.  That way when we start up after a component being added,
				// we don't get confused with a property changing to it's default
				if (((MemberDescriptor)e.Member) != null && e.Component is PersistableObject && _refService.GetName(e.Component) != null)
				{
					if (_changingItems == null)
					{
						_changingItems = new Dictionary<MemberDescriptor, PropertyChangeUndoEvent>();
					}

					// The placeholder entry is added before the event is constructed, so any
					// re-entrant notification raised during construction hits the guard above.
					_changingItems.Add((MemberDescriptor)e.Member, null);
					_changingItems[(MemberDescriptor)e.Member] = new PropertyChangeUndoEvent(((UndoEngine)(this.UndoEngine)), (PersistableObject)e.Component, (MemberDescriptor)e.Member);
					AddEvent(_changingItems[(MemberDescriptor)e.Member]);
				}
			}

			/// <summary>
			/// Handles the component adding notification from the change service. This
			/// method will create and start the AddRemoveUndoEvent. It will be closed
			/// when the ComponentAdded event is fired.
			/// </summary>
			/// <param name="e">component event arguments</param>
			public override void ComponentAdding(ComponentEventArgs e)
			{
				if (!IsCurrentTransaction)
				{
					return;
				}
				if (_ignoreAddedItems == null)
				{
					_ignoreAddedItems = new Dictionary<IComponent, AddRemoveUndoEvent>();
				}
				// Each component is recorded at most once per unit, and project files and
				// sub-projects are never recorded.
				if (_ignoreAddedItems.ContainsKey(e.Component) || FilterTypes(e.Component))
				{
					return;
				}
				if (!_ignoreAddedItems.ContainsKey(e.Component))
				{
					_ignoreAddedItems.Add(e.Component, null);
				}

				// Create an AddRemoveUndoEvent to track this
				_ignoreAddedItems[e.Component] = new AddRemoveUndoEvent(((UndoEngine)(this.UndoEngine)), e.Component as PersistableObject, true);
				AddEvent(_ignoreAddedItems[e.Component]);
			}


			/// <summary>
			/// Handles the component added notification from the change service.  We
			/// take this opportunity to close the AddRemoveUndoEvent that was created
			/// when the ComponentAdding was called.
			/// </summary>
			/// <param name="e">component event arguments</param>
			public override void ComponentAdded(ComponentEventArgs e)
			{
				if (!IsCurrentTransaction)
				{
					return;
				}
				// ComponentAdded throws NullReferenceException when no qualifying ComponentAdding
				// ran first in this unit, because the dictionary is created only there.
				if (_ignoreAddedItems.ContainsKey(e.Component))
				{
					var ev = _ignoreAddedItems[e.Component];
					// This addremove event is closed now
					ev.Close();

					AdjustEvents(ev);
				}
			}

			/// <summary>
			/// Handles the the ComponentRemovedEvent from the change service. We take this
			/// opportunity to close the AddRemoveUndoEvent that was created with the ComponentRemoving
			/// </summary>
			/// <param name="e">component event arguments</param>
			public override void ComponentRemoved(ComponentEventArgs e)
			{
				if (!IsCurrentTransaction)
				{
					return;
				}

				// This throws NullReferenceException unless ComponentRemoving created the
				// dictionary earlier in this unit.
				if (_ignoreRemovedItems.ContainsKey(e.Component))
				{
					var evt = _ignoreRemovedItems[e.Component];
					// This addremove event is closed now
					evt.Close();
					AdjustEvents(evt);
				}
			}

			/// <summary>
			/// Handles the ComponentRemovingEvent from the change service. Here, we create the AddRemoveUndoEvent
			/// and start it. It will be closed when the ComponentRemoved is fired.
			/// There is one caveat we have to account for though - when we remove a component,
			/// serveral events will fire - one for the component itself (the GroundItem), followed
			/// by one of the item's type being fired (DataItem, etc...). We'll drop the second removed
			/// event
			/// </summary>
			/// <param name="e">component event arguments</param>

			public override void ComponentRemoving(ComponentEventArgs e)
			{
				if (!IsCurrentTransaction)
				{
					return;
				}

				if (_ignoreRemovedItems == null)
				{
					_ignoreRemovedItems = new Dictionary<IComponent, AddRemoveUndoEvent>();
				}

				// Removing one component can raise several removing notifications. Only the first
				// is recorded.
				if (_ignoreRemovedItems.ContainsKey(e.Component) || FilterTypes(e.Component))
				{
					return;
				}

				// Create an AddRemoveUndoEvent to track this
				_ignoreRemovedItems.Add(e.Component, null);
				_ignoreRemovedItems[e.Component] = new AddRemoveUndoEvent(((UndoEngine)(this.UndoEngine)), e.Component as PersistableObject, false);
				AddEvent(_ignoreRemovedItems[e.Component]);

				// Go ahead and close this one. The only thing that the undo task does
				// is record the open and close point.  Once it is closed, we know if it
				// is a serializable task or not.
				_ignoreRemovedItems[e.Component].Close();
			}
			#endregion

			private void AddEvent(UndoEvent e)
			{
				_events.Add(e);
				//add to both
				_undoEvents.Add(e);
			}

			private void UndoChildUnits(IOleUndoManager undoManager)
			{

				// The after-state selection is captured lazily on the first replay, because that
				// is the first moment the recorded changes are known to be complete.
				if (_firstUndo)
				{
					_firstUndo = false;
					_afterSelection = CaptureSelection();
				}

				try
				{
					((UndoEngine)(this.UndoEngine)).OnBeforeUndo(this);
				}
				catch (CheckoutException e)
				{
					// A cancelled checkout is tolerated and the replay continues. Any other
					// checkout failure aborts it.
					if (e != CheckoutException.Canceled)
					{
						throw;
					}
				}

				if (_redo)
				{
					// Redo replays events in recorded order, and child units after this unit's own
					// events.
					for (int i = 0; i < _events.Count; i++)
					{
						((UndoEvent)_events[i]).Undo();
					}

					if (_afterSelection != null)
					{
						RestoreSelection(_afterSelection);
					}

					for (int i = 0; i < _childUnits.Count; i++)
					{
						((IOleUndoUnit)_childUnits[i]).Do(undoManager);
					}
				}
				else
				{
					// Undo runs in the exact reverse of redo: child units first, newest to oldest,
					// then events newest to oldest.
					for (int i = _childUnits.Count - 1; i >= 0; i--)
					{
						((IOleUndoUnit)_childUnits[i]).Do(undoManager);
					}

					for (int i = _undoEvents.Count - 1; i >= 0; i--)
					{
						((UndoEvent)_undoEvents[i]).Undo();
					}

					if (_beforeSelection != null)
					{
						RestoreSelection(_beforeSelection);
					}
				}

				((UndoEngine)(this.UndoEngine)).OnAfterUndo(this);

				// This flips only when the replay completes. An exception leaves the direction
				// unchanged.
				_redo = !_redo;
			}

			public override bool IsEmpty
			{
				get
				{
					// A disposed unit reports empty because its lists are null.
					if (_isDisposed)
					{
						return true;
					}
					return (_events.Count == 0 && _childUnits.Count == 0);
				}
			}

			#region IOleParentUndoUnit Members methods

			/// <summary>
			/// Adds this level as the open unit.  All calls to IOleParentUndoUnit::Add
			/// will be passed to the lowest level unit.  The lowest level unit is
			/// an open unit on which IOleParentUndoUnit::Close(0) has been called.
			/// </summary>
			/// <param name="parentUnit">A pointer to the IOleParentUndoUnit interface of the
			/// parent unit</param>
			/// <returns>S_OK on success, E_POINTER if parameter is NULL
			/// Any error codes returned by IOleParentUndoUnit::Add.
			/// </returns>
			int IOleParentUndoUnit.Open(IOleParentUndoUnit parentUnit)
			{
				// This condition can never be true, so a null parent is accepted and stored.
				if (parentUnit == null && parentUnit == this)
				{
					Marshal.ThrowExceptionForHR(UndoUnit.E_POINTER);
				}

				if (_openParent == null)
				{
					_openParent = parentUnit;
					return UndoUnit.S_OK;
				}

				// When a unit is already open, opening is delegated down, so nested opens form a
				// chain ending at the innermost unit.
				return _openParent.Open(parentUnit);
			}

			/// <summary>
			/// Called from the next highest undo unit to close this unit.
			/// </summary>
			/// <param name="parentUnit">A pointer to the IOleParentUndoUnit interface
			/// of the parent unit.</param>
			/// <param name="fCommit">TRUE indicates this unit should be committed and may
			/// stand on its own.  FALSE indicates this unit may not
			/// be used.</param>
			/// <returns>S_OK on success
			/// Any error codes returned by IOleParentUndoUnit::Add
			/// </returns>
			int IOleParentUndoUnit.Close(IOleParentUndoUnit parentUnit, int fCommit)
			{
				if (_openParent == null)
				{
					return UndoUnit.S_FALSE;
				}

				int result = _openParent.Close(parentUnit, fCommit);
				if (result == UndoUnit.S_OK)
				{
					return UndoUnit.S_OK;
				}

				if (result == UndoUnit.S_FALSE)
				{
					// The innermost open unit may be closed only by naming it exactly.
					if (parentUnit != _openParent)
					{
						return UndoUnit.E_INVALIDARG;
					}

					// Only a close with fCommit 1 (S_FALSE) keeps the child unit for replay. A
					// close with 0 discards it.
					if (fCommit == UndoUnit.S_FALSE && !_childUnits.Contains(_openParent))
					{
						_childUnits.Add(_openParent);
					}

					_openParent = null;
					return UndoUnit.S_OK;
				}

				return result;
			}

			/// <summary>
			/// Adds the specified undo unit to the list of sub-unit stacks.  If
			/// called on an open parent unit, this function will delegate
			/// to the open parent unit.
			/// </summary>
			/// <param name="undoUnit">A pointer to the unit to be added.</param>
			/// <returns>S_OK on success
			/// Any error codes returned by IOleUndoUnit::OnNextAdd
			/// </returns>
			int IOleParentUndoUnit.Add(IOleUndoUnit undoUnit)
			{
				//if we're in the middle of undo, we don't need ot add anything
				if (this.UndoEngine.UndoInProgress)
				{
					return UndoUnit.S_OK;
				}

				if (_openParent == null)
				{
					// OnNextAdd is sent to the previous child only when at least two children
					// already exist, so the first child is never notified.
					if (_childUnits.Count > 1)
					{
						((IOleUndoUnit)_childUnits[_childUnits.Count - 1]).OnNextAdd();
					}
					if (!_childUnits.Contains(undoUnit))
					{
						_childUnits.Add(undoUnit);
					}
					return UndoUnit.S_OK;
				}

				return _openParent.Add(undoUnit);
			}

			/// <summary>
			/// Searches contained units for non-container units containing units.
			/// </summary>
			/// <param name="undoUnit">The unit to search for.</param>
			/// <returns>S_OK if the unit is contained, S_FALSE if the unit is not contained.
			/// </returns>
			int IOleParentUndoUnit.FindUnit(IOleUndoUnit undoUnit)
			{
				foreach (var item in _childUnits)
				{
					if (item == undoUnit)
					{
						return UndoUnit.S_OK;
					}

					var containerItem = item as IOleParentUndoUnit;
					if (containerItem != null && containerItem.FindUnit(undoUnit) == UndoUnit.S_OK)
					{
						return UndoUnit.S_OK;
					}
				}

				return UndoUnit.S_FALSE;
			}

			/// <summary>
			/// Gets the state of the the surrounding parent unit, should this parent
			/// unit be embedded within a parent unit.
			/// </summary>
			/// <param name="state">State of the parent unit as defined by PUAS_ flags.</param>
			/// <returns>S_OK. If we have an open sub-unit, GetParentState is called on
			/// the open sub-unit to get the right information.
			/// </returns>
			int IOleParentUndoUnit.GetParentState(out uint state)
			{
				if (_openParent != null)
				{
					_openParent.GetParentState(out state);
				}
				else
				{
					// With no open child, this reports a fixed PUAS state value of 3.
					state = 3u;
				}
				return UndoUnit.S_OK;
			}
			#endregion

			#region IOleUndoUnit methods implementation
			//We need to implement IOleParentUndoUnit, but that won't 'inherit' from base class,
			//We need to provide wrapper methods that pass over to IOleUndoUnit methods

			int IOleParentUndoUnit.Do(IOleUndoManager undoManager)
			{
				return ((IOleUndoUnit)this).Do(undoManager);
			}

			int IOleParentUndoUnit.GetDescription(out string bStr)
			{
				return ((IOleUndoUnit)this).GetDescription(out bStr);
			}

			int IOleParentUndoUnit.GetUnitType(out Guid clsid, out int plID)
			{
				return ((IOleUndoUnit)this).GetUnitType(out clsid, out plID);
			}

			int IOleParentUndoUnit.OnNextAdd()
			{
				return ((IOleUndoUnit)this).OnNextAdd();
			}

			int IOleUndoUnit.Do(IOleUndoManager undoManager)
			{
				try
				{
					//As per IOleUndoUnit.Do requirements, we must Open this unit, and then Close it after we're done
					IOleParentUndoUnit thisParentUnit = this;
					// Opening this unit on the manager while it replays lets units created during
					// replay nest under it. The matching Close below reuses the same reference.
					if (thisParentUnit != null && undoManager != null)
					{
						undoManager.Open(thisParentUnit);
					}

					((UndoEngine)(this.UndoEngine)).OnUndoing(EventArgs.Empty);
					UndoChildUnits(undoManager);

					if (undoManager != null)
					{
						undoManager.Close(thisParentUnit, 1);
					}

				}
				catch
				{
					// Every failure becomes E_ABORT, and the unit is not closed on the manager, so
					// the manager's nesting stays open.
					return E_ABORT;
				}

				return UndoUnit.S_OK;
			}

			int IOleUndoUnit.GetDescription(out string bStr)
			{
				bStr = Name;
				return UndoUnit.S_OK;
			}

			int IOleUndoUnit.GetUnitType(out Guid clsid, out int plID)
			{
				// The type's GUID identifies the unit class, and plID is always 0.
				clsid = typeof(UndoUnit).GUID;
				plID = 0;
				return UndoUnit.S_OK;
			}

			int IOleUndoUnit.OnNextAdd()
			{
				return UndoUnit.S_OK;
			}
			#endregion
			#region IDisposable Members

			/// <summary>
			/// Make sure to decouple all ties to undo engine
			/// </summary>
			public void Dispose()
			{
				if (_isDisposed)
				{
					return;
				}

				Dispose(true);
				GC.SuppressFinalize(this);
				// The flag is set only after cleanup, so IsEmpty reports true only once cleanup
				// has finished.
				_isDisposed = true;
			}

			/// <summary>
			/// Make sure decouple all ties to undo engine, disposing items in collections if disposing==true
			/// </summary>
			/// <param name="disposing">if not disposing, then don't touch the undo items at all, else decouple all undo stuff and dispose of undo items</param>
			[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Dispose", Justification = "code ported from VS")]
			protected virtual void Dispose(bool disposing)
			{
				if (disposing)
				{
					if (_changingItems != null)
					{
						_changingItems.Clear();
					}
					if (_ignoreAddedItems != null)
					{
						_ignoreAddedItems.Clear();
					}
					if (_ignoreRemovedItems != null)
					{
						_ignoreRemovedItems.Clear();
					}
					if (_events != null)
					{
						_events.Clear();
					}
					if (_undoEvents != null)
					{
						_undoEvents.Clear();
					}
					if (_childUnits != null)
					{
						_childUnits.Clear();
					}

					if (_afterSelection != null)
					{
						for (int i = 0; i < _afterSelection.Length; i++)
						{
							_afterSelection[i] = null;
						}
					}

					if (_beforeSelection != null)
					{
						for (int i = 0; i < _beforeSelection.Length; i++)
						{
							_beforeSelection[i] = null;
						}
					}
				}

				// These fields are nulled even when disposing is false, so the unit is unusable
				// afterwards either way.
				_openParent = null;
				_undoEvents = null;
				_childUnits = null;
				_events = null;
				_changingItems = null;
				_ignoreAddedItems = null;
				_ignoreRemovedItems = null;
				_refService = null;
				_afterSelection = null;
				_beforeSelection = null;
			}

			/// <summary>
			/// Controls access to Dispose().
			/// </summary>
			public bool IsDisposed => _isDisposed;

			/// <summary>
			/// Return the enumerator for the undo units, useful to copy stuff around, if needed one day.
			/// </summary>
			public IEnumerator GetEnumerator()
			{
				if (_events != null)
				{
					return _events.GetEnumerator();
				}
				// This returns null after disposal, so a foreach over a disposed unit throws.
				return null;
			}
			#endregion


		}
	}
}
