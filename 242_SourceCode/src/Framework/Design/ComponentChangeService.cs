/*
 * Turns item-level notifications from the designer's root container into the standard component
 * change events. The constructor gets the designer host from the supplied provider and, when the
 * host's root component is a PersistableContainerObject, subscribes to its AnyItem events. Add and
 * remove notices are re-raised as ComponentAdded, ComponentAdding, ComponentRemoving and
 * ComponentRemoved. Property notices become PropertyDescriptors and go through OnComponentChanging
 * and OnComponentChanged, which also pass them on to the change service that the host returns.
 * Every notification is dropped unless the host reports an open transaction. Dispose detaches from
 * the container and clears all handlers and references.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq.Expressions;
using System.Reflection;

namespace SourceCode.Framework.Design
{
	/// <summary>Raises component change notifications for the items of the designed container.</summary>
	internal class ComponentChangeService: IComponentChangeService, IServiceProvider, IDisposable
	{
		
		public event ComponentEventHandler ComponentAdded;
		public event ComponentEventHandler ComponentAdding;
		public event ComponentChangedEventHandler ComponentChanged;
		public event ComponentChangingEventHandler ComponentChanging;
		public event ComponentEventHandler ComponentRemoved;
		public event ComponentEventHandler ComponentRemoving;
		
		private ComponentRenameEventHandler _componentRename;
		/// <summary>
		/// Implemented explicitly, with its subscribers kept in _componentRename so that Dispose
		/// can clear them with the other events.
		/// </summary>
		event ComponentRenameEventHandler IComponentChangeService.ComponentRename
		{
			add
			{
				this._componentRename += value;
			}
			remove
			{
				this._componentRename -= value;
			}
		}
		private IServiceProvider _serviceProvider;
		/// <summary>
		/// Stops the handlers from being attached twice in RegisterEvents, or detached when they
		/// were never attached in UnregisterEvents.
		/// </summary>
		private bool IsRegistered;
		private IDesignerHost host;

		/// <summary>
		/// Subscribes at once, so the host's RootComponent must already be set when this runs.
		/// Otherwise no handlers are attached, and no later call in this class tries again.
		/// </summary>
		public ComponentChangeService(IServiceProvider serviceProvider)
		{
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("serviceProvider");
			}
			
			this._serviceProvider = serviceProvider;
			this.host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (this.host == null)
			{
				throw new MissingServiceException(typeof(IDesignerHost));
			}
			
			this.RegisterEvents();
		}

		private void RegisterEvents()
		{
			if (this.IsRegistered)
			{
				return;
			}

			// A root of any other type is passed over without error, and IsRegistered stays false.
			PersistableContainerObject pco = this.host.RootComponent as PersistableContainerObject;
			if (pco != null)
			{
				pco.AnyItemAdded += this.OnAnyItemAdded;
				pco.AnyItemAdding += this.OnAnyItemAdding;
				pco.AnyItemRemoving += this.OnAnyItemRemoving;
				pco.AnyItemRemoved += this.OnAnyItemRemoved;
				pco.AnyItemPropertyChanging += this.OnAnyItemPropertyChanging;
				pco.AnyItemPropertyChanged += this.OnAnyItemPropertyChanged;

				pco = null;
				this.IsRegistered = true;
			}
		}
		
		private void UnregisterEvents()
		{
			if (!this.IsRegistered)
			{
				return;
			}

			// The root is read again here, so it must be the same object as at registration for
			// the handlers to come off. If the root is no longer a PersistableContainerObject,
			// IsRegistered stays true.
			PersistableContainerObject pco = this.host.RootComponent as PersistableContainerObject;
			if (pco != null)
			{
				pco.AnyItemAdded -= this.OnAnyItemAdded;
				pco.AnyItemAdding -= this.OnAnyItemAdding;
				pco.AnyItemRemoving -= this.OnAnyItemRemoving;
				pco.AnyItemRemoved -= this.OnAnyItemRemoved;
				pco.AnyItemPropertyChanging -= this.OnAnyItemPropertyChanging;
				pco.AnyItemPropertyChanged -= this.OnAnyItemPropertyChanged;

				pco = null;
				this.IsRegistered = false;
			}
		}

		/// <summary>
		/// Nothing happens unless a transaction is open and ComponentChanged has a subscriber. With
		/// no local subscriber, the forward to the host's change service is skipped as well.
		/// </summary>
		public void OnComponentChanged(object component, MemberDescriptor member, object oldValue, object newValue)
		{
			//NOTE: if pass in the this._rootComponent, for some reason _rootComponent is null
			//					just check if we are in a transaction instead
			if (this.IsInTransaction && this.ComponentChanged != null)
			{
				// The explicit cast throws InvalidCastException if the component does not
				// implement IComponent.
				ComponentChangedEventArgs e = new ComponentChangedEventArgs((IComponent)component, member, oldValue, newValue);
				this.ComponentChanged(this, e);
				e = null;
		
				//NOTE: since we aren't using the service provided by Visual Studio,
				//			we need to pass through our events to the designer itself otherwise nothing recognizes our changes
				IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
				if (host == null)
				{
					// Thrown when the provider no longer supplies a host, for example after
					// Dispose has cleared the provider.
					throw new MissingServiceException(typeof(IDesignerHost));
				}
				if (host != null)
				{
					IComponentChangeService ccs = host.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
					if (ccs != null)
					{
						ccs.OnComponentChanged(component, member, oldValue, newValue);
					}
					ccs = null;
				}
			}
		}

		/// <summary>
		/// Asks the provider each time rather than using the cached host field. It returns false
		/// once Dispose has nulled the provider, so no late events are raised.
		/// </summary>
		private bool IsInTransaction
		{
			get
			{
				IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
				return host != null && host.InTransaction;
			}
		}
		
		/// <summary>
		/// Follows the same pattern as OnComponentChanged: it needs a transaction and a
		/// ComponentChanging subscriber, then forwards to the host's change service.
		/// </summary>
		public void OnComponentChanging(object component, MemberDescriptor member)
		{
			if (this.IsInTransaction && this.ComponentChanging != null)
			{
				ComponentChangingEventArgs e = new ComponentChangingEventArgs(component, member);
				this.ComponentChanging(this, e);
				e = null;
		
				//NOTE: since we aren't using the service provided by Visual Studio,
				//			we need to pass through our events to the designer itself otherwise nothing recognizes our changes
				IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
				if (host == null)
				{
					throw new MissingServiceException(typeof(IDesignerHost));
				}
				if (host != null)
				{
					IComponentChangeService ccs = host.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
					if (ccs != null)
					{
						ccs.OnComponentChanging(component, member);
					}
					ccs = null;
				}
			}
		}
	
		/// <summary>
		/// Each item handler casts e.Item to IComponent and raises the matching event only inside a
		/// transaction with a subscriber.
		/// </summary>
		protected virtual void OnAnyItemRemoved(object sender, ItemChangeEventArgs e)
		{
			if (this.IsInTransaction && this.ComponentRemoved != null)
			{
				ComponentEventArgs ce = new ComponentEventArgs((IComponent)e.Item);
				this.ComponentRemoved(this, ce);
				ce = null;
			}
		}

		protected virtual void OnAnyItemRemoving(object sender, ItemChangeEventArgs e)
		{
			if (this.IsInTransaction && this.ComponentRemoving != null)
			{
				ComponentEventArgs ce = new ComponentEventArgs((IComponent)e.Item);
				this.ComponentRemoving(this, ce);
				ce = null;
			}
		}

		protected virtual void OnAnyItemAdding(object sender, ItemChangeEventArgs e)
		{
			if (this.IsInTransaction && this.ComponentAdding != null)
			{
				ComponentEventArgs ce = new ComponentEventArgs((IComponent)e.Item);
				this.ComponentAdding(this, ce);
				ce = null;
			}
		}

		protected virtual void OnAnyItemAdded(object sender, ItemChangeEventArgs e)
		{
			if (this.IsInTransaction && this.ComponentAdded != null)
			{
				ComponentEventArgs ce = new ComponentEventArgs((IComponent)e.Item);
				this.ComponentAdded(this, ce);
				ce = null;
			}
		}

		protected virtual void OnAnyItemPropertyChanging(object sender, PropertyChangedEventArgs e)
		{
			if (this.IsInTransaction)
			{
				// The first lookup with DeclaredOnly finds only properties declared on the item's
				// own type. This can avoid the AmbiguousMatchException that GetProperty throws
				// when a derived type hides a base property of the same name. A property declared
				// only on a base class returns null here and is found by the second lookup.
				PropertyInfo property = e.Item.GetType().GetProperty(e.PropertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.GetProperty | BindingFlags.SetProperty);
				if (property == null)
				{
					property = e.Item.GetType().GetProperty(e.PropertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty);
				}
				
				// When no matching public instance property exists, the notice is dropped with no
				// error.
				if (property != null)
				{
					// The descriptor is built from the runtime type, the name and the property
					// type, so listeners get a member description of the changed property.
					PropertyDescriptor descriptor = TypeDescriptor.CreateProperty(e.Item.GetType(), e.PropertyName, property.PropertyType);
					this.OnComponentChanging(e.Item, descriptor);
				}
			}
		}

		protected virtual void OnAnyItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (this.IsInTransaction)
			{
				PropertyInfo property = e.Item.GetType().GetProperty(e.PropertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.GetProperty | BindingFlags.SetProperty);
				if (property == null)
				{
					property = e.Item.GetType().GetProperty(e.PropertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty);
				}
				
				if (property != null)
				{
					PropertyDescriptor descriptor = TypeDescriptor.CreateProperty(e.Item.GetType(), e.PropertyName, property.PropertyType);
					// The old and new values from the item's notice are passed through unchanged.
					this.OnComponentChanged(e.Item, descriptor, e.OldValue, e.NewValue);
				}
			}
		}

		/// <summary>
		/// Returns null once Dispose has cleared the provider.
		/// </summary>
		public object GetService(Type serviceType)
		{
			if (this._serviceProvider != null)
			{
				return this._serviceProvider.GetService(serviceType);
			}
			else
			{
				return null;
			}
		}

		private bool _isDisposed;
		/// <summary>
		/// Safe to call more than once, because the flag is set only after Dispose(true) has
		/// finished.
		/// </summary>
		public void Dispose()
		{
			if (this._isDisposed)
			{
				return;
			}
			
			this.Dispose(true);
			GC.SuppressFinalize(this);
			this._isDisposed = true;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// This must run before host is cleared below, since UnregisterEvents reads
				// host.RootComponent to detach the handlers.
				this.UnregisterEvents();
			}
			
			//NOTE: let normal GC handle unmanaged objects (since we are not)
			//				if add unmanaged an finalizer here
		
			this.ComponentAdded = null;
			// The event fields are cleared whether or not disposing is true, so no subscriber
			// stays referenced.
			this.ComponentAdding = null;
			this.ComponentChanged = null;
			this.ComponentChanging = null;
			this.ComponentRemoved = null;
			this.ComponentRemoving = null;
			this._componentRename = null;
			this._serviceProvider = null;
			this.host = null;
		}

		public bool IsDisposed
		{
			get
			{
				return this._isDisposed;
			}
		}
	}
}
