namespace SourceCode.Designer.Runtime
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using SourceCode.Designer.ComponentModel;
    using SourceCode.Designer.ComponentModel.Serialization;

    /// <summary>
    /// A solution is itself one of its own items, stored under ItemId; all other items are kept by
    /// key and may stay unloaded until they are asked for.
    /// </summary>
    [Serializable]
    public class Solution : ISolution, ISerializable
    {
        /// <summary>
        /// A null value marks an item that is known by identifier but not yet read from its stream.
        /// </summary>
        internal ConcurrentDictionary<string, IModelItem> _items;

        internal IServiceProvider _provider;

        /// <summary>
        /// Guards against endless recursion when the parent provider asks this solution for
        /// services in turn.
        /// </summary>
        internal bool _isRequestingService;

        internal bool _disposed;

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the item id.
        /// </summary>
        public string ItemId { get; set; }

        /// <summary>
        /// Gets or sets the container.
        /// </summary>
        public IModelItemContainer Container { get; set; }

        /// <summary>
        /// Creates the specified provider.
        /// </summary>
        /// <param name="provider">
        /// The provider.
        /// </param>
        /// <param name="displayName">
        /// The display name.
        /// </param>
        /// <returns>
        /// </returns>
        public static ISolution Create(IServiceProvider provider, string displayName)
        {
            // A new solution gets a fresh GUID as its identifier and registers itself as its own
            // first item.
            return new Solution(provider, Guid.NewGuid().ToString()) { DisplayName = displayName };
        }

        /// <summary>
        /// Opens the specified provider.
        /// </summary>
        /// <param name="provider">
        /// The provider.
        /// </param>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <returns>
        /// </returns>
        public static ISolution Open(IServiceProvider provider, string id)
        {
            if (provider == null) throw new ArgumentNullException("provider");
            if (string.IsNullOrWhiteSpace(id)) throw new ArgumentOutOfRangeException("id");

            IStreamProvider streamProvider = provider.GetRequiredService<IStreamProvider>();
            using (Stream stream = streamProvider.OpenStream(id, FileMode.Open))
            {
                if (stream == null)
                {
                    // A missing stream returns null instead of throwing, so callers must allow for
                    // an absent solution.
                    return null;
                }

                var instance = (Solution)provider.GetRequiredService<ISerializer>().Deserialize(stream);
                // The provider is not part of the serialized data and must be set again after
                // deserializing.
                instance._provider = provider;
                return instance;
            }
        }

        /// <summary>
        /// When overridden in a derived class, populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param>
        /// <exception cref="ArgumentNullException"><paramref name="info"/> is <c>null</c></exception>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException("info");

            info.AddValue("DisplayName", DisplayName);
            info.AddValue("ItemId", ItemId);
            // Only the other items' identifiers are written, never their contents, and the
            // solution leaves out its own entry; items are stored in separate streams by Flush.
            info.AddValue("ModelItemIdentifiers", _items.Where(x => x.Key != ItemId).Select(x => x.Key).ToList());
        }

        /// <summary>
        /// Gets the service.
        /// </summary>
        /// <param name="serviceType">
        /// Type of the service.
        /// </param>
        /// <returns>
        /// The service that is requested
        /// </returns>
        public virtual object GetService(Type serviceType)
        {
            if (typeof(Solution) == serviceType)
            {
                return this;
            }

            if (typeof(IQueryContext) == serviceType)
                return this;

            if (typeof(IModelItemContainer) == serviceType)
                return this;

            if (_provider != null && !_isRequestingService)
            {
                // Need to protect against loops on itself
                try
                {
                    _isRequestingService = true;
                    var result = _provider.GetService(serviceType);
                    if (result != null)
                        return result;
                }
                finally
                {
                    _isRequestingService = false;
                }
            }

            return null;
        }

        /// <summary>
        ///     Find an item by its ID
        /// </summary>
        /// <param name="itemId">
        /// The ID of the item to find (cannot be <c>null</c>)
        /// </param>
        /// <returns>
        ///     The IModelItem or <c>null</c> of an item could not be found
        /// </returns>
        public IModelItem GetItem(string itemId)
        {
            IModelItem modelItem;
            // Only placeholder entries are loaded here; a key that was never registered returns
            // null without touching the stream.
            if (_items.TryGetValue(itemId, out modelItem) && modelItem == null)
            {
                modelItem = GetModelItemFromStream(itemId);

                // Check for interface
                ISolutionItem solutionItem = modelItem as ISolutionItem;
                if (solutionItem != null)
                    solutionItem.Solution = this;

                // The loaded item replaces the placeholder, so later calls return the same
                // instance without reading again.
                _items[itemId] = modelItem;
            }

            return modelItem;
        }

        /// <summary>
        ///     Add an item to the solution with the specified itemId. If there already exists and item
        ///     with that key, the item it overwritten.
        /// </summary>
        /// <param name="itemId">
        /// The itemId of the item to be added
        /// </param>
        /// <param name="item">
        /// The item to add
        /// </param>
        /// <returns>
        ///     Always <c>true</c>
        /// </returns>
        public bool AddItem(string itemId, IModelItem item)
        {
            if (string.IsNullOrWhiteSpace(itemId)) throw new ArgumentException("key");
            if (item == null) throw new ArgumentNullException("item");

            // The lock makes the check-then-write pair atomic with other AddItem calls, but not
            // with GetItem, which writes without it.
            lock (_items)
            {
                item.Container = this;

                // Check for interface
                ISolutionItem solutionItem = item as ISolutionItem;
                if (solutionItem != null)
                    solutionItem.Solution = this;

                // The given key overrides any identifier the item already had, so the key and
                // ItemId always agree.
                item.ItemId = itemId;

                IModelItem temp;
                if (_items.TryGetValue(itemId, out temp))
                    _items[itemId] = item;
                else
                    _items.TryAdd(itemId, item);
            }

            return true;
        }

        /// <summary>
        /// Gets an enumerator of all the items
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerator"/> containing the items in the container.
        /// </returns>
        public IEnumerator<IModelItem> GetEnumerator()
        {
              // Unloaded items are enumerated as null entries, and the solution itself is one of
              // the values.
              return _items.Values.GetEnumerator();
        }

        /// <summary>
        /// Gets an enumerator of all the items
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerator"/> containing the items in the container.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        internal Solution()
        {
            _items = new ConcurrentDictionary<string, IModelItem>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="provider">
        /// The provider.
        /// </param>
        /// <param name="id">
        /// The id.
        /// </param>
        internal Solution(IServiceProvider provider, string id) : this()
        {
            ItemId = id;
            _items.TryAdd(ItemId, this);
            _provider = provider;
        }

        /// <summary>
        /// Constructor for the serialization
        /// </summary>
        /// <param name="info">
            /// The info.
            /// </param>
        /// <param name="context">
            /// The context.
            /// </param>
        protected Solution(SerializationInfo info, StreamingContext context) : this()
        {
            if (info != null)
            {
                DisplayName = info.GetString("DisplayName");
                ItemId = info.GetString("ItemId");
                _items.TryAdd(ItemId, this);

                // Add the model item identifiers
                List<string> modelItemIdentifiers = (List<string>)info.GetValue("ModelItemIdentifiers", typeof(List<string>));
                foreach (string modelItemIdentifier in modelItemIdentifiers)
                {
                    // Items are registered as unloaded placeholders; GetItem reads each one only
                    // on first access.
                    _items.TryAdd(modelItemIdentifier, null);
                }
            }
        }

        /// <summary>
        /// Applies the specified instructions
        /// </summary>
        /// <param name="instructions">
        /// The instructions to apply
        /// </param>
        public void ApplyInstructions(IEnumerable<IInstruction> instructions)
        {
            if (instructions == null)
                throw new ArgumentNullException("instructions");

            foreach (var instruction in instructions)
            {
                instruction.Execute(this);
            }
        }

        /// <summary>
        /// Gets the modelitem from the stream
        /// </summary>
        /// <param name="itemId">
        /// The item Id
        /// </param>
        /// <returns>
        /// The model item gotten from the stream
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Stream, as returned from the stream provider, returned a null value
        /// </exception>
        internal IModelItem GetModelItemFromStream(string itemId)
        {
            IStreamProvider streamProvider = this.GetRequiredService<IStreamProvider>();
            ISerializer serializer = this.GetRequiredService<ISerializer>();

            using (Stream stream = streamProvider.OpenStream(itemId, FileMode.Open))
            {
                // Unlike Open, a missing item stream is treated as an error, because the
                // identifier was registered.
                if (stream == null)
                    throw new InvalidOperationException();
                var  modelItem = (IModelItem)serializer.Deserialize(stream);
                InitializeModelItem(modelItem, itemId);
                return modelItem;
            }
        }

        /// <summary>
        /// Initializes the specified model item after being deserailized.
        /// </summary>
        /// <param name="modelItem">The model item.</param>
        /// <param name="itemId">The item identifier.</param>
        internal void InitializeModelItem(IModelItem modelItem, string itemId)
        {
            modelItem.ItemId = itemId;

            if (modelItem is ISolutionItem solutionItem)
                solutionItem.Solution = this;
        }

        /// <summary>
        ///     Flushes any unsaved items to disk while maintaining the container's integrity
        /// </summary>
        public void Flush()
        {
            IStreamProvider streamProvider = this.GetRequiredService<IStreamProvider>();
            foreach (var itemPair in _items)
            {
                // The solution's own entry is skipped here and written last, after its items.
                if (!itemPair.Key.Equals(ItemId))
                {
                    IModelItemContainer container = itemPair.Value as IModelItemContainer;
                    // Nested containers flush their own items first, before this item is written.
                    container?.Flush();

                    // Items never loaded are not rewritten; their stored streams stay as they
                    // were.
                    if (itemPair.Value != null)
                    {
                        using (Stream stream = streamProvider.CreateStream(itemPair.Key))
                        {
                            _provider.GetRequiredService<ISerializer>().Serialize(itemPair.Value, stream);
                        }
                    }
                }
            }

              // The solution is written last, so its list of identifiers describes items already
              // saved.
              using (Stream stream = streamProvider.CreateStream(ItemId))
              {
                  this.GetRequiredService<ISerializer>().Serialize(this, stream);
              }
        }

        /// <summary>
        /// Dispose pattern
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // The flag is set before flushing, so a failed Flush is not tried again on a second
            // Dispose.
            _disposed = true;

            if (disposing)
            {
                // Disposing always saves the whole solution; any using block that opens one writes
                // it back.
                Flush();
            }
        }

        /// <summary>
        /// Dispose the object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
