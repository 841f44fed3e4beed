using System;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Represents an abstract tree node with child nodes
    /// </summary>
    /// 
    public abstract class ObjectBrowserItemsContainer : IObjectBrowserItemsContainer, IDisposable
    {
        #region delegates

        /// <summary>
        /// Signature for the delegate whose BeginInvoke runs StartAsyncOperation on a thread-pool
        /// thread.
        /// </summary>
        private delegate void StartLoadItemsDelegate();
        #endregion

        private bool _itemsLoading;
        /// <summary>
        /// Set by load completion and also by any item being added. Reset only when the collection
        /// is cleared. While true, LoadItems does nothing.
        /// </summary>
        private bool _itemsLoaded;
        private bool _supportsAsyncLoading;
        private ObjectBrowserItemCollection _items;
        private List<ObjectBrowserItem> _itemsLoadedAsync;
        private StartLoadItemsDelegate loadItemsStart;
        private AsyncOperation asyncOperation;
        private bool _isDisposed;

        /// <summary>
        /// constructor
        /// </summary>
        public ObjectBrowserItemsContainer()
        {
            _itemsLoadedAsync = new List<ObjectBrowserItem>();            
            _supportsAsyncLoading = false;
            InitializeItemsCollection();
        }

        /// <summary>
        /// occurs before an item is added to the items collection
        /// </summary>
        public event EventHandler<ItemAddEventArgs> OnItemAdding;

        /// <summary>
        /// occurs after an item has been added to the items collection
        /// </summary>
        public event EventHandler<ItemAddEventArgs> OnItemAdded;

        /// <summary>
        /// occurs before an item is removed from the items collection
        /// </summary>
        public event EventHandler<ItemRemoveEventArgs> OnItemRemoving;

        /// <summary>
        /// occurs after an item has been removed from the items collection
        /// </summary>
        public event EventHandler<ItemRemoveEventArgs> OnItemRemoved;

        /// <summary>
        /// occurs after loading is complete.
        /// </summary>
        public event ItemsLoadedEventHandler LoadItemsCompleted;

        /// <summary>
        /// occurs after the items colletion has been cleared.
        /// </summary>
        public event EventHandler<EventArgs> OnClear;

        public Exception LoadError { get; private set; }

        /// <summary>
        /// Dispose nulls the backing list, so it is recreated here on first use afterwards.
        /// </summary>
        private List<ObjectBrowserItem> ItemsLoadedAsync
        {
            get
            {
                if (_itemsLoadedAsync == null) _itemsLoadedAsync = new List<ObjectBrowserItem>();
                return _itemsLoadedAsync;
            }
        }

        /// <summary>
        /// Dispose nulls _items. The next access builds a new collection with its handlers rewired,
        /// and ItemsLoaded is left as it was.
        /// </summary>
        public ObjectBrowserItemCollection Items
        {
            get
            {
                if (_items == null) InitializeItemsCollection();
                return _items;
            }
        }

        /// <summary>
        /// These handlers relay the collection's events, replacing the sender with this container.
        /// </summary>
        public void Items_OnItemRemoving(object sender, ItemRemoveEventArgs e)
        {
            if (OnItemRemoving != null) OnItemRemoving(this, e);
        }

        public void Items_OnItemRemoved(object sender, ItemRemoveEventArgs e)
        {
            if (OnItemRemoved != null) OnItemRemoved(this, e);
        }

        public void Items_OnItemAdding(object sender, ItemAddEventArgs e)
        {
            if (OnItemAdding != null) OnItemAdding(this, e);
        }

        public void Items_OnItemAdded(object sender, ItemAddEventArgs e)
        {
            // Adding even one item by hand counts as loaded, so a later LoadItems call is skipped
            // until the collection is cleared.
            _itemsLoaded = true;
            if (OnItemAdded != null) OnItemAdded(this, e);
        }

        private void _items_OnClear(object sender, EventArgs e)
        {
            // Clearing the collection is what lets LoadItems run again.
            _itemsLoaded = false;
            if (OnClear != null) OnClear(this, e);
        }

        #region IObjectBrowserItemsContainer Members

        /// <summary>
        /// returns true if the object plugin is in the process of loading
        /// </summary>
        public bool ItemsLoading
        {
            get { return _itemsLoading; }
        }
        /// <summary>
        /// returns true when the items have finished loading
        /// </summary>
        public bool ItemsLoaded
        {
            get
            {
                return _itemsLoaded;
            }
            protected set
            {
                _itemsLoaded = value;
            }
        }
        /// <summary>
        /// set to true to indicate that async loading is supported
        /// </summary>
        public bool SupportsAsyncLoading
        {
            get
            {
                return _supportsAsyncLoading;
            }
            set
            {
                _supportsAsyncLoading = value;
            }
        }

        /// <summary>
        /// Every new collection must be hooked up here, or the container's item events and the
        /// loaded flag stop tracking it.
        /// </summary>
        private void InitializeItemsCollection()
        {
            _items = new ObjectBrowserItemCollection();
            _items.OnItemAdding += new EventHandler<ItemAddEventArgs>(Items_OnItemAdding);
            _items.OnItemAdded += new EventHandler<ItemAddEventArgs>(Items_OnItemAdded);
            _items.OnItemRemoving += new EventHandler<ItemRemoveEventArgs>(Items_OnItemRemoving);
            _items.OnItemRemoved += new EventHandler<ItemRemoveEventArgs>(Items_OnItemRemoved);
            _items.OnClear += new EventHandler<EventArgs>(_items_OnClear);
        }


        /// <summary>
        /// this will load items into the items collection for the specific context
        /// </summary>
        public void LoadItems()
        {
            // A load that is running or already finished is not repeated. A call made during an
            // async load returns at once and does not wait.
            if (_itemsLoading == false && _itemsLoaded == false)
            {
                // Cleared so an earlier failure is not reported for this load.
                LoadError = null;
                // Runs on the caller's thread in both modes, before any loading starts.
                OnBeforeLoadItems();

                if (SupportsAsyncLoading == true)
                {
                        // Ends an operation that is still held so its synchronization context is
                        // told it finished before a new one replaces it.
                        if (asyncOperation != null)
                        {
                            asyncOperation.OperationCompleted();
                            asyncOperation = null;
                        }

                        // Captures the caller's SynchronizationContext, so completion is posted
                        // back to the thread that called LoadItems.
                        asyncOperation = AsyncOperationManager.CreateOperation(null);

                        if (loadItemsStart == null) loadItemsStart = new StartLoadItemsDelegate(StartAsyncOperation);
                        this._itemsLoading = true;
                        // StartAsyncOperation runs on a thread-pool thread. The callback and state
                        // are null, so nothing is notified through the delegate itself.
                        loadItemsStart.BeginInvoke(null, null);
                }
                else
                {
                    // In synchronous mode, exceptions from OnLoadItems reach the caller and
                    // LoadError stays null.
                    InvokeOnLoadItems();
                    InvokeOnItemsLoaded();
                }
            }
        }

        /// <summary>
        /// OnLoadItems runs here off the caller's thread, so overrides must not touch objects tied
        /// to the UI thread.
        /// </summary>
        private void StartAsyncOperation()
        {
            this._itemsLoading = true;
            this._itemsLoaded = false;

            Exception operationException = null;

            // Exceptions are caught so they can be handed to the completion callback rather than
            // lost on the worker thread.
            try
            {
                OnLoadItems();
            }
            catch (Exception ex)
            {
                operationException = ex;
            }

            // If Dispose nulled the operation meanwhile, nothing is posted and LoadItemsCompleted
            // is not raised.
            if (asyncOperation != null)
            {
                // Also ends the operation. The exception, or null on success, becomes the argument
                // of AsyncOperationCompleted.
                asyncOperation.PostOperationCompleted(new SendOrPostCallback(AsyncOperationCompleted), operationException);
            }
        }

        private void AsyncOperationCompleted(object arg)
        {
            // Clear the async operation handle so that nobody tries to use it now that it is invalid.
            this.asyncOperation = null;

            // Null on success, so LoadError is only set when OnLoadItems threw.
            LoadError = arg as Exception;
            InvokeOnItemsLoaded();
        }

        private void InvokeOnLoadItems()
        {
            this._itemsLoading = true;
            this._itemsLoaded = false;
            try
            {
                OnLoadItems();
            }
            catch
            {
                this._itemsLoading = false;
                throw;
            }
        }

        /// <summary>
        /// Flags are updated before the hook and event, so handlers already see ItemsLoaded true.
        /// In async mode this runs on the captured context.
        /// </summary>
        private void InvokeOnItemsLoaded()
        {
            this._itemsLoading = false;
            this._itemsLoaded = true;
            OnItemsLoaded();
            if (LoadItemsCompleted != null) LoadItemsCompleted(this);
        }

        /// <summary>
        /// call this method to cancel async loading
        /// </summary>
        public void CancelAsyncLoading()
        {

        }

        /// <summary>
        /// called before items are loaded
        /// </summary>
        protected virtual void OnBeforeLoadItems()
        {

        }

        /// <summary>
        /// Called when items are being loaded. This method should be overriden by controls supporting async loading for doing actual loading.
        /// </summary>
        protected virtual void OnLoadItems()
        {

        }

        /// <summary>
        /// called after items have been loaded
        /// </summary>
        protected virtual void OnItemsLoaded()
        {

        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// The finalizer path skips item disposal and only drops fields and event handlers.
        /// </summary>
        ~ObjectBrowserItemsContainer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // A repeated Dispose call returns here, so items are disposed only once.
            if (_isDisposed) return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                if (asyncOperation != null)
                {
                    asyncOperation = null;
                }

                loadItemsStart = null;

                if (_items != null)
                {
                    // Handlers are removed before Clear, so clearing during disposal neither
                    // raises OnClear nor resets the loaded flag. Removal with a new delegate works
                    // because delegates compare by target and method.
                    _items.OnItemAdding -= new EventHandler<ItemAddEventArgs>(Items_OnItemAdding);
                    _items.OnItemAdded -= new EventHandler<ItemAddEventArgs>(Items_OnItemAdded);
                    _items.OnItemRemoving -= new EventHandler<ItemRemoveEventArgs>(Items_OnItemRemoving);
                    _items.OnItemRemoved -= new EventHandler<ItemRemoveEventArgs>(Items_OnItemRemoved);
                    _items.OnClear -= new EventHandler<EventArgs>(_items_OnClear);

                    foreach (ObjectBrowserItem item in _items)
                    {
                        if (item != null) item.Dispose(disposing);
                    }
                    _items.Clear();
                }

                if (_itemsLoadedAsync != null)
                {
                    _itemsLoadedAsync.Clear();
                }
             
            }

            // Subscribers are dropped in both paths, so events raised later reach no one.
            LoadItemsCompleted = null;
            OnClear = null;
            OnItemAdded = null;
            OnItemAdding = null;
            OnItemRemoved = null;
            OnItemRemoving = null;

            _itemsLoadedAsync = null;
            _items = null;

        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }


        #endregion
    }
}
