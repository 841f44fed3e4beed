/*
 * Holds the ordered list of ServiceFolder objects under a ServiceInstance and serializes them as
 * repeated folder elements. Folders are matched by ServiceFolder equality, and the name-based
 * members wrap the name in a new ServiceFolder and search with it. New folders come through
 * Create, which under a lock either returns an equal existing folder, merging the factory's result
 * into it, or adds the new one. Add rejects duplicates with ArgumentException. DeepClone copies
 * every folder and reattaches it to the clone, and the int indexer makes this collection the
 * parent of any parentless folder it returns.
 */
namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
	#region Imports

	using System;
	using System.Xml.Serialization;
	using System.Collections.Generic;
	using System.Xml.Schema;
	using System.Xml;
	using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

	#endregion

	[XmlRoot("folders")]
	public class ServiceFolders : MarshalByRefObject, IEnumerable<ServiceFolder>, IXmlSerializable
	{
		private ServiceInstance _parent;
		private List<ServiceFolder> _folders;
		/// <summary>
		/// Serializes Add, Create and Merge against each other; the other members read or change
		/// the list without taking this lock.
		/// </summary>
		private readonly object _createLock = new object();

		public ServiceFolders() {
			this._folders = new List<ServiceFolder>();
		}

		/// <summary>
		/// Each of the progenitor's folders is cloned with this new collection as its owner, and
		/// parent becomes the new owning instance.
		/// </summary>
		protected ServiceFolders(ServiceFolders progenitor, ServiceInstance parent) {
			if (progenitor == null) {
				throw new ArgumentNullException("progenitor");
			}

			this._parent = parent;
			if (progenitor._folders != null) {
				this._folders = new List<ServiceFolder>(progenitor._folders.Count);
				foreach (ServiceFolder folder in progenitor._folders) {
					this._folders.Add(folder.DeepClone(this));
				}
			}
		}

		public int Capacity {
			get {
				return this._folders.Capacity;
			}
		}

		public int Count {
			get {
				return this._folders.Count;
			}
		}

		public ServiceFolder this[int index] {
			get {
				var item = this._folders[index];
				// Folders added without a parent are attached to this collection the first time
				// they are read through this indexer.
				if (item != null && item.Parent == null) {
					item.Parent = this;
				}
				return item;
			}
			set {
				this._folders[index] = value;
			}
		}

		public ServiceInstance Parent {
			get {
				return this._parent;
			}
			set {
				this._parent = value;
			}
		}

		public ServiceFolder this[string name] {
			get {
				// A missing name makes IndexOf return -1, so both get and set throw
				// ArgumentOutOfRangeException from the list.
				return this[this.IndexOf(name)];
			}
			set {
				this[this.IndexOf(name)] = value;
			}
		}

		[Obsolete("Add is obsolete, consider using the Create factory instead.")]
		public void Add(string name) {
			this.Add(new ServiceFolder(name));
		}

		[Obsolete("Add is obsolete, consider using the Create factory instead.")]
		public void Add(ServiceFolder obj) {
			lock (this._createLock) {
				if (this._folders == null) {
					this._folders = new List<ServiceFolder>();
				}

				// A null folder is ignored silently, while a folder equal to one already held
				// throws instead of replacing it.
				if (obj != null)
				{
					if (!this.Contains(obj))
						this._folders.Add(obj);
					else
						throw new ArgumentException(string.Format(Resources.ServiceResource.ErrorContainsKey, 
							ServiceLookupResource.ServiceFolder, obj.Name));
				}
			}
		}

		public ServiceFolder Create(ServiceFolder template) {
			// The template is both the candidate and the merge source. If an equal folder exists,
			// the template is merged into it and the existing folder is returned; otherwise the
			// template itself is added.
			return this.Create(template.Name, () => template);
		}

		public ServiceFolder Create(string name, Func<ServiceFolder> factory = null) {
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullException("name");
			}

			lock (this._createLock) {

				if (this._folders == null) {
					this._folders = new List<ServiceFolder>();
				}
			
				// Without a factory, an existing equal folder is returned unchanged and the
				// freshly built ServiceFolder is discarded.
				var obj = factory == null ? new ServiceFolder(name) : factory();
				foreach (var folder in this._folders) {
					if (folder.Equals(obj)) {
						if (factory != null) {
							folder.Merge(obj);
						}
						return folder;
					}
				}

				// Add takes the same lock again, and C# locks are reentrant, so this call does not
				// block.
				this.Add(obj);
				return obj;

			}
		}

		public void Merge(ServiceFolders source) {
			if (source == null) {
				return;
			}

			lock (this._createLock) {
				// The list-merging helper receives a callback that merges each candidate into its
				// target folder.
				this._folders.Merge(source._folders, (target, candidate) => target.Merge(candidate));
			}
		}

		public bool Contains(ServiceFolder obj) {
			return this._folders.Contains(obj);
		}

		public bool Contains(string name) {
			return this._folders.Contains(new ServiceFolder(name));
		}

		public void Clear() {
			this._folders.Clear();
		}

		public int IndexOf(string name) {
			return this.IndexOf(new ServiceFolder(name));
		}

		public int IndexOf(string name, int startindex) {
			return this.IndexOf(new ServiceFolder(name), startindex);
		}

		public int IndexOf(string name, int startindex, int endindex) {
			return this.IndexOf(new ServiceFolder(name), startindex, endindex);
		}

		public int IndexOf(ServiceFolder obj) {
			return this._folders.IndexOf(obj);
		}

		public int IndexOf(ServiceFolder obj, int startindex) {
			return this._folders.IndexOf(obj, startindex);
		}

		public int IndexOf(ServiceFolder obj, int startindex, int endindex) {
			return this._folders.IndexOf(obj, startindex, endindex);
		}

		public void Insert(int index, string name) {
			this.Insert(index, new ServiceFolder(name));
		}

		public void Insert(int index, ServiceFolder obj) {
			this._folders.Insert(index, obj);
		}

		public void Remove(string name) {
			this.Remove(new ServiceFolder(name));
		}

		public void Remove(ServiceFolder obj) {
			this._folders.Remove(obj);
		}

		internal virtual ServiceFolders DeepClone(ServiceInstance parent) {
			return new ServiceFolders(this, parent);
		}

		#region IEnumerable<ServiceFolder> Members

		public IEnumerator<ServiceFolder> GetEnumerator() {
			return this._folders.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// The non-generic enumerator walks a copy of the list. The generic one walks the live list
		/// and throws if the list changes mid-enumeration.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this._folders.ToArray().GetEnumerator();
		}

		#endregion

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			throw new Exception("The ServiceFolder or operation is not implemented.");
		}

		public void ReadXml(XmlReader reader) {
			// An empty or absent folders element is skipped; when the reader is on some other
			// element, Skip passes over that element as well.
			if (reader.IsStartElement(ServiceLookupResource.ServiceFolders) && !reader.IsEmptyElement) {
				reader.ReadStartElement();

				while (reader.IsStartElement(ServiceLookupResource.Folder)) {
					var serializer = SerializerCache.Instance.GetSerializer<ServiceFolder>();
					// Goes through Add, so a repeated folder in the XML throws ArgumentException.
					this.Add((ServiceFolder)serializer.Deserialize(reader));
				}

				reader.ReadEndElement();
			}
			else {
				reader.Skip();
			}
		}

		/// <summary>
		/// Only folder elements are written; the enclosing folders element comes from the
		/// serializer that calls this.
		/// </summary>
		public void WriteXml(XmlWriter writer) {
			if (this._folders != null) {
				foreach (ServiceFolder sf in this) {
					SerializerCache.Instance.GetSerializer<ServiceFolder>().Serialize(writer, sf);
				}
			}
		}

		#endregion
	}
}
