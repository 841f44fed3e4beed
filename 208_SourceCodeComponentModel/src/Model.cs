using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using SourceCode.ComponentModel.Collections;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Serialization;
using SourceCode.ComponentModel.Services;
using SourceCode.Runtime.Serialization;
using SourceCode.Text.RegularExpressions;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// The root of a design model. It hands out item ids, keeps an index of its items by id and by
	/// name and namespace, answers queries for them and holds the services its items use: the
	/// package that stores the model, its file contents and changesets, the change manager and
	/// the changeset manager.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("{DebuggerDisplay}")]
	public class Model : TypedItemBase, IModel, IReferableItem<ModelReference>
	{
		private const string ModelFileName = "model.xml";
		private const string PropertiesFileName = "properties.model";
		private const string ChangesetsFileName = "changesets.model";

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ModelItemSet<MemberItemBase> _members;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Version _version;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private uint _nextId = 1;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _loading;
		[NonSerialized]
		private ServiceContainer _services;
		[NonSerialized]
		private Dictionary<uint, ModelItemBase> _items = new Dictionary<uint, ModelItemBase>();
		[NonSerialized]
		private List<IDisposable> _ownedServices = new List<IDisposable>();
		[NonSerialized]
		private Dictionary<Uri, FileContentStream> _openFiles = new Dictionary<Uri, FileContentStream>();
		private ModelProperties _modelProperties = new ModelProperties();
		private IValidationResults _validationResults;

		/// <summary>
		/// Declarations by name and namespace, and the ids of the references with that name and
		/// namespace.
		/// </summary>
		internal Dictionary<Tuple<string, string>, uint> _namedModelItems = new Dictionary<Tuple<string, string>, uint>();
		internal Dictionary<Tuple<string, string>, HashSet<uint>> _namedItemRefs = new Dictionary<Tuple<string, string>, HashSet<uint>>();
		internal bool _shouldUpgrade;

		public Model()
			: this((IServiceProvider)null)
		{
		}

		private Model(IServiceProvider provider)
		{
			InitializeServices(provider);
			Members = new ModelItemSet<MemberItemBase>("Members", AssociationType.Declaration);
			using (var generator = new ModelIdGenerator(true))
				generator.Begin(this);
		}

		protected Model(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			InitializeServices(null);
			_members = (ModelItemSet<MemberItemBase>)info.GetValue("Members", typeof(ModelItemSet<MemberItemBase>));
			_members.ParentItem = this;
			_version = (Version)info.GetValue("Version", typeof(Version));
			_modelProperties = (ModelProperties)info.GetValue("ModelProperties", typeof(ModelProperties));
			using (var generator = new ModelIdGenerator(true))
				generator.Begin(this);
		}

		#region Create, Load and Save

		public static Model Create(string name)
		{
			return Create(null, name, string.Empty);
		}

		/// <summary>
		/// Creates an empty model whose services fall back on the given provider.
		/// </summary>
		public static Model Create(IServiceProvider provider, string name, string ns)
		{
			var model = new Model(provider);
			model.Name = name;
			model.Namespace = ns;
			return model;
		}

		/// <summary>
		/// Opens a model saved by Save. The package is copied, so the stream may be read-only and
		/// stays the caller's.
		/// </summary>
		public static Model Load(Stream stream, IServiceProvider provider)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			var copy = new MemoryStream();
			stream.CopyTo(copy);
			copy.Position = 0;

			var model = new Model(provider);
			var package = new ServicePackage(model, copy, FileMode.Open, true);
			var emptyPackage = (IDisposable)model._services.GetService(typeof(IServicePackage));
			model._ownedServices.Remove(emptyPackage);
			emptyPackage.Dispose();
			model._services.RemoveService(typeof(IServicePackage));
			model.AddOwnedService(typeof(IServicePackage), package);

			var modelUri = new Uri(ModelFileName, UriKind.Relative);
			if (!package.Contains(modelUri))
				throw new InvalidDataException(Resources.ExpectedVersionMismatch);

			model._loading = true;
			try
			{
				using (var partStream = package.GetStream(modelUri, FileMode.Open))
				using (var reader = XmlReader.Create(partStream))
				{
					XmlSerializationFactory.GetDeserializer().Deserialize(reader, model);
				}
			}
			finally
			{
				model._loading = false;
			}

			var propertiesUri = new Uri(PropertiesFileName, UriKind.Relative);
			if (package.Contains(propertiesUri))
			{
				using (var partStream = package.GetStream(propertiesUri, FileMode.Open))
				{
					model._modelProperties = (ModelProperties)new FastBinaryFormatter().Deserialize(partStream);
				}
			}
			return model;
		}

		/// <summary>
		/// Opens a model saved by Save, with no outside services.
		/// </summary>
		public static Model Load(Stream stream)
		{
			return Load(stream, (IServiceProvider)null);
		}

		/// <summary>
		/// Opens a model saved by Save; a model is always loaded whole, so the options only name
		/// what the caller needs of it.
		/// </summary>
		public static Model Load(Stream stream, ModelLoadOptions options)
		{
			return Load(stream, (IServiceProvider)null);
		}

		/// <summary>
		/// Reads the name and description stored in a saved model's properties, and whether its
		/// source was packaged with errors (AdvancedMode "1"), without loading the model. False
		/// when no name is stored; the stream is left where it was.
		/// </summary>
		public static bool GetModelProperties(Stream stream, out string name, out string description, out bool brokenSource)
		{
			name = null;
			description = null;
			brokenSource = false;
			var position = stream.Position;
			try
			{
				var copy = new MemoryStream();
				stream.CopyTo(copy);
				copy.Position = 0;
				using (var package = new ServicePackage(null, copy, FileMode.Open, true))
				{
					var propertiesUri = new Uri(PropertiesFileName, UriKind.Relative);
					if (!package.Contains(propertiesUri))
						return false;
					ModelProperties properties;
					using (var partStream = package.GetStream(propertiesUri, FileMode.Open))
						properties = (ModelProperties)new FastBinaryFormatter().Deserialize(partStream);
					name = properties["Name"];
					description = properties["Description"];
					brokenSource = properties["AdvancedMode"] == "1";
					return name != null;
				}
			}
			finally
			{
				stream.Position = position;
			}
		}

		/// <summary>
		/// Writes the model, its properties and its changesets into the package and copies the
		/// package to the stream.
		/// </summary>
		public void Save(Stream outputStream)
		{
			Save(outputStream, null);
		}

		/// <summary>
		/// Saves the model as Save does, the package signed with the certificate when one is given.
		/// </summary>
		public void Save(Stream outputStream, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
		{
			if (outputStream == null)
				throw new ArgumentNullException("outputStream");

			var package = this.GetRequiredService<IServicePackage>();
			using (var partStream = package.GetStream(new Uri(ModelFileName, UriKind.Relative), FileMode.Create))
			using (var writer = XmlWriter.Create(partStream))
			{
				XmlSerializationFactory.GetSerializer().Serialize(writer, this);
			}

			using (var partStream = package.GetStream(new Uri(PropertiesFileName, UriKind.Relative), FileMode.Create))
			{
				new FastBinaryFormatter().Serialize(partStream, _modelProperties);
			}

			var changesets = this.GetService<IChangesetManagerService>();
			if (changesets != null && changesets.LatestVersion > 0)
			{
				using (var partStream = package.GetStream(new Uri(ChangesetsFileName, UriKind.Relative), FileMode.Create))
				{
					changesets.Save(partStream);
				}
			}

			package.Save(outputStream, certificate);
		}

		#endregion

		#region Properties

		public ModelItemSet<MemberItemBase> Members
		{
			get { return _members; }
			private set { ChangeProperty("Members", ref _members, value, AssociationType.None); }
		}

		IModelItemSet IModelItemContainer.Members
		{
			get { return _members; }
		}

		public Version Version
		{
			get { return _version; }
			set { ChangeProperty("Version", ref _version, value, AssociationType.None); }
		}

		/// <summary>
		/// The id the model will hand out next.
		/// </summary>
		public uint NextId
		{
			get { return _nextId; }
			internal set { _nextId = value; }
		}

		public IModelProperties ModelProperties
		{
			get { return _modelProperties; }
		}

		public IValidationResults ValidationResults
		{
			get { return _validationResults; }
		}

		/// <summary>
		/// True while a saved model is being read; ids are then taken as they were saved.
		/// </summary>
		internal bool Loading
		{
			get { return _loading; }
		}

		public override ItemTypes ItemType
		{
			get { return ItemTypes.Model; }
		}

		#endregion

		#region Ids and the item index

		/// <summary>
		/// Starts a full reload of the index from the items' own ids.
		/// </summary>
		internal void BeginLoad()
		{
			_items.Clear();
		}

		internal void LoadId(ModelItemBase item)
		{
			Register(item);
			if (item.Id >= _nextId)
				_nextId = item.Id + 1;
		}

		/// <summary>
		/// Gives the item an id. An item keeps the id it has when no other item of this model
		/// holds it, so an item put back by a revert is found again under its old id.
		/// </summary>
		internal void GetNextId(ModelItemBase item)
		{
			ModelItemBase holder;
			if (item.Id == 0 || (_items.TryGetValue(item.Id, out holder) && !ReferenceEquals(holder, item) && holder.Model == this && holder.Id == item.Id))
			{
				while (_items.TryGetValue(_nextId, out holder) && holder.Model == this && holder.Id == _nextId)
					_nextId++;
				item.Id = _nextId++;
			}
			else if (item.Id >= _nextId)
			{
				_nextId = item.Id + 1;
			}
			Register(item);
		}

		internal void ReleaseId(ModelItemBase item)
		{
			Unregister(item);
		}

		private static Tuple<string, string> KeyOf(string name, string ns)
		{
			return Tuple.Create(name, ns);
		}

		private void Register(ModelItemBase item)
		{
			_items[item.Id] = item;
			if (item.Name == null)
				return;

			if (item is MemberItemBase)
			{
				var key = KeyOf(item.Name, ((MemberItemBase)item).Namespace);
				uint existing;
				if (!_namedModelItems.TryGetValue(key, out existing) || GetModelItem<INamedItem>(existing) == null)
					_namedModelItems[key] = item.Id;
			}
			else if (item is TypedItemRefBase)
			{
				var key = KeyOf(item.Name, ((TypedItemRefBase)item).Namespace);
				HashSet<uint> refs;
				if (!_namedItemRefs.TryGetValue(key, out refs))
					_namedItemRefs.Add(key, refs = new HashSet<uint>());
				refs.Add(item.Id);
			}
		}

		private void Unregister(ModelItemBase item)
		{
			Unindex(item, item.Name, item is ITypedItem ? ((ITypedItem)item).Namespace : null);
			ModelItemBase holder;
			if (_items.TryGetValue(item.Id, out holder) && ReferenceEquals(holder, item))
				_items.Remove(item.Id);
		}

		private void Unindex(ModelItemBase item, string name, string ns)
		{
			var key = KeyOf(name, ns);
			uint id;
			if (item is MemberItemBase && _namedModelItems.TryGetValue(key, out id) && id == item.Id)
				_namedModelItems.Remove(key);

			HashSet<uint> refs;
			if (item is TypedItemRefBase && _namedItemRefs.TryGetValue(key, out refs))
			{
				refs.Remove(item.Id);
				if (refs.Count == 0)
					_namedItemRefs.Remove(key);
			}
		}

		private void RegisterTree(ModelItemBase item)
		{
			using (var generator = new ModelIdGenerator(true))
				generator.Begin(item);
		}

		/// <summary>
		/// Takes an item that left the model, and the items below it, out of the index. Released
		/// items also give back their ids, as a value that was replaced does, so that it can be
		/// set again like a new one.
		/// </summary>
		private void UnregisterTree(INamedItem item, bool release)
		{
			var root = item as ModelItemBase;
			if (root == null)
				return;
			var visitor = new GenericVisitor<ModelItemBase>(root);
			visitor.Action = x =>
			{
				Unregister(x);
				if (release)
					x.Id = 0;
			};
			visitor.Execute();
		}

		#endregion

		#region Lookups

		/// <summary>
		/// The item of this model with the given id, or null when there is none or it is not a T.
		/// </summary>
		public T GetModelItem<T>(uint id) where T : class, INamedItem
		{
			ModelItemBase item;
			if (_items.TryGetValue(id, out item) && item.Id == id && item.Model == this)
				return item as T;
			return null;
		}

		/// <summary>
		/// The declaration of this model that the reference names, or null.
		/// </summary>
		public T GetModelItem<T>(MemberRefBase reference) where T : class, ITypedItem
		{
			return GetItem(GetItemOptions.Create(reference)).Result as T;
		}

		public IEnumerable<T> GetModelItemsByName<T>(string name, string ns) where T : class, ITypedItem
		{
			return _items.Values
				.Where(x => x.Model == this)
				.OfType<T>()
				.Where(x => StringComparer.Ordinal.Equals(x.Name, name) && StringComparer.Ordinal.Equals(x.Namespace, ns))
				.ToList();
		}

		/// <summary>
		/// The references in this model that have the item's name and namespace.
		/// </summary>
		public IEnumerable<TypedItemRefBase> GetItemReferences(TypedItemBase item)
		{
			HashSet<uint> refs;
			if (item == null || !_namedItemRefs.TryGetValue(KeyOf(item.Name, item.Namespace), out refs))
				return Enumerable.Empty<TypedItemRefBase>();
			return refs.Select(GetModelItem<TypedItemRefBase>).Where(x => x != null).ToList();
		}

		/// <summary>
		/// The references in this model that have the given name and namespace.
		/// </summary>
		public IEnumerable<TypedItemRefBase> GetItemReferences(string name, string ns)
		{
			HashSet<uint> refs;
			if (!_namedItemRefs.TryGetValue(KeyOf(name, ns), out refs))
				return Enumerable.Empty<TypedItemRefBase>();
			return refs.Select(GetModelItem<TypedItemRefBase>).Where(x => x != null).ToList();
		}

		/// <summary>
		/// The ids of the references in this model that name the item with the given id.
		/// </summary>
		public IEnumerable<uint> GetItemReferenceIds(uint itemId)
		{
			var item = GetModelItem<TypedItemBase>(itemId);
			return item == null ? Enumerable.Empty<uint>() : GetItemReferences(item.Name, item.Namespace).Select(x => x.Id).ToList();
		}

		/// <summary>
		/// The ids of the items in this model that have the given name and namespace.
		/// </summary>
		public IEnumerable<uint> GetModelItemIdsByName(string name, string ns)
		{
			return GetModelItemsByName<TypedItemBase>(name, ns).Select(x => x.Id).ToList();
		}

		/// <summary>
		/// The ids of the items that depend on the given items (their containers and the references
		/// to them, and, when recursive, what depends on those), the given items included.
		/// </summary>
		public IEnumerable<uint> GetDependentIds(IEnumerable<ITypedItem> items, bool recursive)
		{
			// Every item of the model joins the graph, so a member's container depends on it.
			var graph = new Dependencies.DependencyGraph<uint>();
			foreach (var item in _items.Values.Where(x => x.Model == this).ToList())
				graph.AddItemToGraph(item);
			var ids = new HashSet<uint>();
			foreach (var item in items)
				foreach (var id in GetModelItemIdsByName(item.Name, item.Namespace).DefaultIfEmpty(item.Id))
					ids.UnionWith(graph.GetDependents(id, recursive));
			ids.Remove(Id);
			return ids;
		}

		/// <summary>
		/// The items that depend on the item with the given name and namespace.
		/// </summary>
		public IEnumerable<INamedItem> GetDependents(string name, string ns, bool recursive)
		{
			var items = GetModelItemsByName<TypedItemBase>(name, ns);
			return GetDependentIds(items, recursive).Select(GetModelItem<INamedItem>).Where(x => x != null).ToList();
		}

		/// <summary>
		/// The declaration that the reference with the given id names, or null.
		/// </summary>
		public TypedItemBase GetItemFromReference(uint referenceId)
		{
			var reference = GetModelItem<TypedItemRefBase>(referenceId);
			uint id;
			if (reference == null || !_namedModelItems.TryGetValue(KeyOf(reference.Name, reference.Namespace), out id))
				return null;
			return GetModelItem<TypedItemBase>(id);
		}

		/// <summary>
		/// The declaration type that a reference of the given type names.
		/// </summary>
		private static Type GetDeclarationType(ItemTypes referenceType)
		{
			switch (referenceType)
			{
				case ItemTypes.TypeReference:
				case ItemTypes.ListOfTypeReference: return typeof(ComplexType);
				case ItemTypes.PropertyReference: return typeof(Property);
				case ItemTypes.MethodReference: return typeof(Method);
				case ItemTypes.VariableReference: return typeof(Variable);
				case ItemTypes.FileReference: return typeof(FileItem);
				case ItemTypes.ParameterReference: return typeof(Parameter);
				case ItemTypes.ModelReference: return typeof(Model);
				default: return null;
			}
		}

		public GetItemResult GetItem(GetItemOptions options)
		{
			if (options == null || options.Item == null)
				throw new ArgumentException(Resources.ErrorOptionItemCannotBeNull);

			var declarationType = GetDeclarationType(options.Item.ItemType);
			if (declarationType == null)
				return new GetItemResult();

			var found = GetModelItemsByName<TypedItemBase>(options.Item.Name, options.Item.Namespace)
				.FirstOrDefault(x => declarationType.IsInstanceOfType(x));
			if (found == null && options.Item.ItemType == ItemTypes.ModelReference
				&& StringComparer.Ordinal.Equals(options.Item.Name, Name))
				found = this;

			return found == null ? new GetItemResult() : new GetItemResult(found);
		}

		/// <summary>
		/// Finds references to the declarations whose name and namespace match the item's, which
		/// may hold wildcards; or, by selection mode, the references those declarations use or
		/// the declarations that use them.
		/// </summary>
		public FindItemsResult FindItems(QueryItemOptions options)
		{
			if (options == null || options.Item == null)
				throw new ArgumentException(Resources.ErrorOptionItemCannotBeNull);

			var declarationType = GetDeclarationType(options.Item.ItemType);
			if (declarationType == null)
				return new FindItemsResult();

			List<TypedItemBase> matches;
			using (Wildcard.OpenContext(WildcardOptions.CultureInvariant | WildcardOptions.IgnoreCase))
			{
				var name = Wildcard.Create(options.Item.Name ?? "*");
				var ns = Wildcard.Create(options.Item.Namespace ?? "*");
				matches = _items.Values
					.Where(x => x.Model == this)
					.OfType<TypedItemBase>()
					.Where(x => declarationType.IsInstanceOfType(x) && x.Name != null && name.IsMatch(x.Name) && ns.IsMatch(x.Namespace ?? string.Empty))
					.ToList();
			}

			IEnumerable<TypedItemRefBase> result;
			switch (options.SelectionMode)
			{
				case QueryItemSelectionMode.ItemsUsedByCurrentItem:
					result = matches.SelectMany(x => ReferenceVisitor.GetReferences(x).OfType<TypedItemRefBase>());
					break;
				case QueryItemSelectionMode.ItemsUsingCurrentItem:
					result = matches
						.SelectMany(GetItemReferences)
						.Select(x => x.GetParentOfType<MemberItemBase>())
						.Where(x => x != null)
						.Distinct()
						.Select(x => ((IReferableItem)x).GetReference());
					break;
				default:
					result = matches.OfType<IReferableItem>().Select(x => x.GetReference());
					break;
			}

			if (options.RowCount >= 0)
				result = result.Take(options.RowCount);
			return new FindItemsResult(result.ToList());
		}

		#endregion

		#region File contents

		private IServicePackage Package
		{
			get { return this.GetRequiredService<IServicePackage>(); }
		}

		internal Stream CreateFileStream(Uri uri)
		{
			return WriteFileStream(uri);
		}

		/// <summary>
		/// The content is stored when the stream is closed; until then reads of the file see what
		/// has been written so far.
		/// </summary>
		internal Stream WriteFileStream(Uri uri)
		{
			var stream = new FileContentStream(uri, CommitFileStream);
			lock (_openFiles)
				_openFiles[uri] = stream;
			return stream;
		}

		private void CommitFileStream(FileContentStream stream)
		{
			lock (_openFiles)
			{
				FileContentStream open;
				if (_openFiles.TryGetValue(stream.Uri, out open) && ReferenceEquals(open, stream))
					_openFiles.Remove(stream.Uri);
			}
			WriteContent(stream.Uri, stream.ToArray());
		}

		private void WriteContent(Uri uri, byte[] content)
		{
			using (var part = Package.GetStream(uri, FileMode.Create))
				part.Write(content, 0, content.Length);
		}

		internal Stream ReadFileStream(Uri uri)
		{
			lock (_openFiles)
			{
				FileContentStream open;
				if (_openFiles.TryGetValue(uri, out open))
					return new MemoryStream(open.ToArray(), false);
			}

			var content = new MemoryStream();
			using (var part = Package.GetStream(uri, FileMode.Open))
				part.CopyTo(content);
			content.Position = 0;
			return content;
		}

		internal bool ContainsFileStream(Uri uri)
		{
			lock (_openFiles)
			{
				if (_openFiles.ContainsKey(uri))
					return true;
			}
			return Package.Contains(uri);
		}

		internal bool RemoveFileStream(Uri uri)
		{
			bool removed;
			lock (_openFiles)
				removed = _openFiles.Remove(uri);
			return Package.Remove(uri) || removed;
		}

		/// <summary>
		/// Copies the stored content of a file to the backup location, or clears the backup when
		/// the file has no stored content.
		/// </summary>
		internal void BackupFileContent(Uri uri, Uri backupUri)
		{
			if (Package.Contains(uri))
			{
				using (var content = new MemoryStream())
				{
					using (var part = Package.GetStream(uri, FileMode.Open))
						part.CopyTo(content);
					WriteContent(backupUri, content.ToArray());
				}
			}
			else
			{
				Package.Remove(backupUri);
			}
		}

		#endregion

		#region IChangeEvents

		void IChangeEvents.PropertyChanged(INamedItem item, string propertyName, object oldValue, object newValue)
		{
			if (_loading)
				return;

			var modelItem = item as ModelItemBase;
			if (modelItem != null && GetModelItem<INamedItem>(modelItem.Id) == item)
			{
				if (propertyName == Constants.NamePropertyName || propertyName == Constants.NamespacePropertyName)
				{
					var ns = item is ITypedItem ? ((ITypedItem)item).Namespace : null;
					if (propertyName == Constants.NamePropertyName)
						Unindex(modelItem, (string)oldValue, ns);
					else
						Unindex(modelItem, item.Name, (string)oldValue);
					Register(modelItem);
				}
			}

			if (oldValue is ModelItemBase && ((ModelItemBase)oldValue).Model != this)
				UnregisterTree((ModelItemBase)oldValue, true);
			if (newValue is ModelItemBase && ((ModelItemBase)newValue).Model == this)
				RegisterTree((ModelItemBase)newValue);
		}

		void IChangeEvents.ItemAdded(IModelItemSet list, INamedItem itemAdded, int index)
		{
			if (!_loading && itemAdded is ModelItemBase)
				RegisterTree((ModelItemBase)itemAdded);
		}

		void IChangeEvents.ItemRemoved(IModelItemSet list, INamedItem itemRemoved, int index)
		{
			if (!_loading)
				UnregisterTree(itemRemoved, false);
		}

		void IChangeEvents.ItemMoved(IModelItemSet list, int oldIndex, int newIndex)
		{
		}

		void IChangeEvents.ItemReplaced(IModelItemSet list, INamedItem oldItem, INamedItem newItem, int index)
		{
			if (_loading)
				return;
			UnregisterTree(oldItem, false);
			if (newItem is ModelItemBase)
				RegisterTree((ModelItemBase)newItem);
		}

		/// <summary>
		/// The cleared items are already detached here; lookups skip items that left the model.
		/// </summary>
		void IChangeEvents.Cleared(IModelItemSet list)
		{
		}

		void IChangeEvents.FileContentUpdated(IFileItem item)
		{
		}

		#endregion

		#region Services

		/// <summary>
		/// Every model starts with an empty package, a change manager and a changeset manager;
		/// other services come from the provider.
		/// </summary>
		private void InitializeServices(IServiceProvider provider)
		{
			_services = new ServiceContainer(provider);
			AddOwnedService(typeof(IServicePackage), new ServicePackage(this, new MemoryStream(), FileMode.Create, true));
			AddOwnedService(typeof(IChangeManagerService), new ChangeManagerService());
			AddOwnedService(typeof(IChangesetManagerService), new ChangesetManagerService(this));
		}

		/// <summary>
		/// Adds a service that this model made and so disposes with itself.
		/// </summary>
		private void AddOwnedService(Type serviceType, IDisposable service)
		{
			_services.AddService(serviceType, service);
			_ownedServices.Add(service);
		}

		public object GetService(Type serviceType)
		{
			var services = _services;
			return services == null ? null : services.GetService(serviceType);
		}

		public void AddService(Type serviceType, object serviceInstance)
		{
			_services.AddService(serviceType, serviceInstance);
		}

		public void AddService(Type serviceType, object serviceInstance, bool promote)
		{
			_services.AddService(serviceType, serviceInstance, promote);
		}

		public void AddService(Type serviceType, ServiceCreatorCallback callback)
		{
			_services.AddService(serviceType, callback);
		}

		public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
		{
			_services.AddService(serviceType, callback, promote);
		}

		public void RemoveService(Type serviceType)
		{
			_services.RemoveService(serviceType);
		}

		public void RemoveService(Type serviceType, bool promote)
		{
			_services.RemoveService(serviceType, promote);
		}

		#endregion

		#region Validation

		/// <summary>
		/// Checks that the references of this model resolve, here or in the given context.
		/// </summary>
		public IValidationResults Validate(IQueryContext context)
		{
			var container = new ExternalReferencesModel.ExternalModelContainer(this);
			using (var manager = new ValidationManager(container, context, ValidationOptions.Validate))
			{
				manager.Validate((IQueryContext)this);
				_validationResults = manager.ValidationResults;
			}
			return _validationResults;
		}

		/// <summary>
		/// Checks that the references of the item resolve in this model or among the built-in
		/// types; the results are added to the model's.
		/// </summary>
		public IValidationResults Validate(ITypedItem item)
		{
			var container = new ExternalReferencesModel.ExternalModelContainer(this);
			using (var manager = new ValidationManager(container, null, ValidationOptions.Validate, _validationResults))
				return _validationResults = manager.Validate(item);
		}

		#endregion

		public ModelReference GetReference()
		{
			return new ModelReference(Name, Namespace ?? string.Empty);
		}

		protected override TypedItemRefBase OnGetReference()
		{
			return GetReference();
		}

		protected override void OnAccept(IVisitor visitor)
		{
			visitor.Visit(_members);
		}

		public IEnumerator<INamedItem> GetEnumerator()
		{
			return _members.Cast<INamedItem>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Members", _members, typeof(ModelItemSet<MemberItemBase>));
			info.AddValue("Version", _version, typeof(Version));
			info.AddValue("ModelProperties", _modelProperties, typeof(ModelProperties));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _services != null)
			{
				for (int i = _ownedServices.Count - 1; i >= 0; i--)
					_ownedServices[i].Dispose();
				_ownedServices.Clear();
				_services.Dispose();
				_services = null;
			}
			base.Dispose(disposing);
		}
	}
}
