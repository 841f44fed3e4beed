namespace SourceCode.Forms.Management.ObjectModel
{
	using System;
	using System.Data;
	using System.Diagnostics;
	using System.Text;
	using System.Xml;
	using SourceCode.Forms.Management.Filters;
	using SourceCode.Json;
	using SourceCode.Serialization;

	/// <summary>
	/// Represents the Link Item associated to this <see cref="FormsManager"/>.
	/// </summary>
	[DebuggerDisplay("{Name}, Guid={Guid}")]
	public sealed class Link
	{
		#region Members

		private Guid _guid;
		private string _url;
		private string _name;
		private string _displayName;
		private string _categoryPath;
		private string _createdBy;
		private DateTime _createdDate;
		private string _modifiedBy;
		private DateTime _modifiedDate;
		private long _version;

		#endregion

		#region Properties

		/// <summary>
		/// A value that identifies the link.
		/// </summary>
		public Guid Guid {
			get {
				return this._guid;
			}
			internal set {
				this._guid = value;
			}
		}

		/// <summary>
		/// The Uniform Resource Locator (URL) to the view/form.
		/// </summary>
		public string Url
		{
			get
			{
				return this._url;
			}
			set{
				this._url = value;
			}
		}

		/// <summary>
		/// The name for this item.
		/// </summary>
		public string Name {
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// The display name.
		/// </summary>
		public string DisplayName {
			get {
				return this._displayName;
			}
			set {
				this._displayName = value;
			}
		}

		/// <summary>
		/// The category path.
		/// </summary>
		public string CategoryPath {
			get { return _categoryPath; }
			internal set { _categoryPath = value; }
		}

		/// <summary>
		/// The user account name responsible for creating the link.
		/// </summary>
		public string CreatedBy {
			get { return _createdBy; }
			internal set { _createdBy = value; }
		}

		/// <summary>
		/// The date and time the link was created in the system.
		/// </summary>
		public DateTime CreatedDate {
			get { return _createdDate; }
			internal set { _createdDate = value; }
		}

		/// <summary>
		/// The account name of the user that last (successfully)
		/// persisted changes to the link.
		/// </summary>
		public string ModifiedBy {
			get { return _modifiedBy; }
			internal set { _modifiedBy = value; }
		}

		/// <summary>
		/// Gets the date and time the link was last modified.
		/// </summary>
		public DateTime ModifiedDate {
			get { return _modifiedDate; }
			internal set { _modifiedDate = value; }
		}

		/// <summary>
		/// Gets the version of the link.
		/// </summary>
		public long Version {
			get { return _version; }
			internal set { _version = value; }
		}

		#endregion

		#region Methods

		#region Binary Serialization

		/// <summary>
		/// Reads fields in exactly the order Save writes them, so the two methods must change
		/// together or every later field is misread.
		/// </summary>
		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			this._guid = ax.GetGuid();
			this._url = ax.GetString();
			this._name = ax.GetString();
			this._displayName = ax.GetString();
			this._categoryPath = ax.GetString();
			this._createdBy = ax.GetString();
			// Dates are stored as UTC and turned back to local time on load, pairing with the
			// ToUniversalTime calls in Save.
			this._createdDate = ax.GetDateTime().ToLocalTime();
			this._modifiedBy = ax.GetString();
			this._modifiedDate = ax.GetDateTime().ToLocalTime();
			this._version = ax.GetInt64();
		}

		/// <summary>
		/// Writes the binary layout read by Load: guid, eight values, then a 64-bit version.
		/// </summary>
		internal void Save(ArchiveX ax)
		{
			if (ax == null) {
				throw new ArgumentNullException("ax");
			}

			ax.AddGuid(this._guid);
			ax.AddString(this._url);
			ax.AddString(this._name);
			ax.AddString(this._displayName);
			ax.AddString(this._categoryPath);
			ax.AddString(this._createdBy);
			ax.AddDateTime(this._createdDate.ToUniversalTime());
			ax.AddString(this._modifiedBy);
			ax.AddDateTime(this._modifiedDate.ToUniversalTime());
			ax.AddInt64(this._version);
		}

		#endregion

		#region Xml Serialization

		/// <summary>
		/// Expects the reader on a link element; ID, Name and DisplayName come from attributes and
		/// the URL from the inner text.
		/// </summary>
		internal void ReadXml(XmlReader reader) {
			if (reader == null) {
				throw new ArgumentNullException("reader");
			}

			// Attributes
			if (reader.HasAttributes) {
				reader.MoveToFirstAttribute();

				do {
					switch (reader.Name) {
						case "ID":
							_guid = new Guid(reader.Value);
							break;
						case "Name":
							this._name = reader.Value;
							break;
						case "DisplayName":
							this._displayName = reader.Value;
							break;
						default:
							// Reads past an attribute this type does not map, leaving its current
							// field values unchanged.
							reader.Skip(); // For unknown/unexpected attributes
							break;
					}
				} while (reader.MoveToNextAttribute());

				// Returns to the element node so IsEmptyElement and ReadStartElement act on the
				// element rather than an attribute.
				reader.MoveToElement();
			}

			// Inner text
			bool isEmpty = reader.IsEmptyElement;

			// Position the reader onto the beginning of the inner text.
			reader.ReadStartElement();

			// A self-closing element has no content and no end tag, so ReadEndElement would fail
			// here.
			if (isEmpty) {
				return;
			}

			this._url = reader.ReadContentAsString();

			// Position the reader beyond this element.
			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes only attributes and text; the caller opens and closes the enclosing element.
		/// Empty values are left out, so reading back leaves those fields unset.
		/// </summary>
		internal void WriteXml(XmlWriter writer) {
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}

			// Attributes
			if (Guid != Guid.Empty) {
				writer.WriteAttributeString("ID", Guid.ToString());
			}

			if (!string.IsNullOrEmpty(DisplayName)) {
				writer.WriteAttributeString("DisplayName", DisplayName);
			}

			if (!string.IsNullOrEmpty(Name)) {
				writer.WriteAttributeString("Name", Name);
			}

			// Inner text
			if (!string.IsNullOrEmpty(this.Url)) {
				writer.WriteString(this.Url);
			}
		}

		#endregion

		#region Json Serialization

		/// <summary>
		/// Populates this instance from a JSON-encoded representation of this object.
		/// </summary>
		/// <param name="definition">The JSON-encoded representation of this object.</param>
		public void FromJson(string definition)
		{
			// Null and empty input both raise ArgumentOutOfRangeException rather than
			// ArgumentNullException.
			if (string.IsNullOrEmpty(definition))
			{
				throw new ArgumentOutOfRangeException("definition");
			}

			using (var reader = new JsonReader(definition))
			{
				this.ReadJson(reader);
			}
		}

		/// <summary>
		/// Returns a string representing this link in JSON format.
		/// </summary>
		/// <returns>A string representing this link in JSON format.</returns>
		public string ToJson()
		{
			var sb = new StringBuilder();

			using (var writer = new JsonWriter(sb))
			{
				WriteJson(writer);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Property names are matched case-insensitively, so "url" and "URL" both set the URL.
		/// Created and modified audit data and the version are not read from JSON.
		/// </summary>
		internal void ReadJson(JsonReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			if (reader.Read())
			{
				reader.ReadStartObject();

				while (reader.JsonType != JsonReaderTypes.ObjectEnd)
				{
					switch (reader.ReadName().ToUpperInvariant())
					{
						case "ID":
							this._guid = new Guid(reader.ReadString());
							break;

						case "NAME":
							this._name = reader.ReadString();
							break;

						case "DISPLAYNAME":
							this._displayName = reader.ReadString();
							break;

						case "URL":
							this._url = reader.ReadString();
							break;

						case "CATEGORYPATH":
							this._categoryPath = reader.ReadString();
							break;

						default:
							reader.Skip();
							break;
					}
				}
			}
		}

		internal void WriteJson(JsonWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			writer.WriteStartObject();
			writer.WriteNameValue("id", Guid.ToString());
			// Writes the global format version, not the link's own Version, which ToJson never
			// includes.
			writer.WriteNameValue("version", Global.VERSION.ToString("0.#"));

			if (this.Name != null)
				writer.WriteNameValue("name", this.Name);
			if (this.DisplayName != null)
				writer.WriteNameValue("displayName", this.DisplayName);
			if (this.Url != null)
				writer.WriteNameValue("url", this.Url);
			if (this.CategoryPath != null)
				writer.WriteNameValue("categoryPath", this.CategoryPath);

			writer.WriteEndObject();
		}

		#endregion

		/// <summary>
		/// Builds links from a result set that must contain every column named below; GetOrdinal
		/// throws if any is missing. The __Group column is required only when the criteria has
		/// groupers.
		/// </summary>
		internal static LinkCollection Read(IDataReader reader, bool readTotalResults, Criteria criteria)
		{
			ThrowHelper.CheckNull("reader", reader);

			// Get all ordinals for the expected reader columns.
			int ordinalGuid = reader.GetOrdinal("ID");
			int ordinalUrl = reader.GetOrdinal("Url");
			int ordinalName = reader.GetOrdinal("Name");
			int ordinalDisplayName = reader.GetOrdinal("DisplayName");
			int ordinalCategoryPath = reader.GetOrdinal("CategoryPath");
			int ordinalCreatedBy = reader.GetOrdinal("CreatedBy");
			int ordinalCreatedDate = reader.GetOrdinal("CreatedDate");
			int ordinalModifiedBy = reader.GetOrdinal("ModifiedBy");
			int ordinalModifiedDate = reader.GetOrdinal("ModifiedDate");
			int ordinalVersion = reader.GetOrdinal("Version");

			// The explorer is created only to own the collections; it has no manager, and only its
			// Links are returned, so Groups are reachable through Links.Explorer.
			LinkExplorer explorer = new LinkExplorer(null, criteria);

			LinkCollection items = explorer.Links;

			// Get the ordinal for the object groups column, only if available.
			bool readGroupOrdinal = criteria != null && criteria.Groupers.Count > 0;

			int ordinalGroup = readGroupOrdinal ? reader.GetOrdinal("__Group") : 0;
			string lastGroup = null;

			// Explorer groups and current group.
			LinkExplorer.GroupCollection groups = explorer == null ? null : explorer.Groups;
			LinkExplorer.Group group = null;

			if (criteria != null) {
				// Reset so the total is taken from the first row only; 0 afterward means no rows
				// or a null total.
				criteria.TotalResults = 0;
			}

			// Iterate over the records and create the matching objects.
			while (reader.Read()) {
				// The total is the same on every row, so it is read once and the flag cleared
				// after the first row.
				if (readTotalResults) {
					if (criteria != null && criteria.TotalResults == 0) {
						try {
							int ordinalTotalResults = reader.GetOrdinal("__TotalResults");

							if (!reader.IsDBNull(ordinalTotalResults)) {
								criteria.TotalResults = Convert.ToInt32(reader.GetInt64(ordinalTotalResults));
							}
						} catch {
							// -2 marks that the total column was missing or unreadable, as
							// distinct from 0.
							criteria.TotalResults = -2;
						}
					}

					readTotalResults = false;
				}

				Link item = new Link();

				if (!reader.IsDBNull(ordinalGuid)) {
					item._guid = reader.GetGuid(ordinalGuid);
				}
				if (!reader.IsDBNull(ordinalUrl)) {
					item._url = reader.GetString(ordinalUrl);
				}
				if (!reader.IsDBNull(ordinalName)) {
					item._name = reader.GetString(ordinalName);
				}
				if (!reader.IsDBNull(ordinalDisplayName)) {
					item._displayName = reader.GetString(ordinalDisplayName);
				}
				if (!reader.IsDBNull(ordinalCategoryPath)) {
					item._categoryPath = reader.GetString(ordinalCategoryPath);
				}
				if (!reader.IsDBNull(ordinalCreatedBy)) {
					item._createdBy = reader.GetString(ordinalCreatedBy);
				}
				if (!reader.IsDBNull(ordinalCreatedDate)) {
					item._createdDate = reader.GetDateTime(ordinalCreatedDate).ToLocalTime();
				}
				if (!reader.IsDBNull(ordinalModifiedBy)) {
					item._modifiedBy = reader.GetString(ordinalModifiedBy);
				}
				if (!reader.IsDBNull(ordinalModifiedDate)) {
					item._modifiedDate = reader.GetDateTime(ordinalModifiedDate).ToLocalTime();
				}
				if (!reader.IsDBNull(ordinalVersion)) {
					// Read as a 32-bit integer even though the field is 64-bit, so the column must
					// hold an int value.
					item._version = reader.GetInt32(ordinalVersion);
				}

				if (readGroupOrdinal) {
					// The group value is read only when the ID column is non-null; a row with a
					// null ID joins no group.
					string currentGroup = !reader.IsDBNull(ordinalGuid) ? reader.GetValue(ordinalGroup).ToString() : null;

					if (!string.IsNullOrEmpty(currentGroup)) {
						// Rows arrive sorted by group, so the lookup runs only when the group
						// value changes. Keys compare case-insensitively in the indexer but
						// case-sensitively here.
						if (currentGroup != lastGroup) {
							group = groups[currentGroup];

							if (group == null) {
								group = new LinkExplorer.Group(explorer, currentGroup);
								groups.Add(group);
							}

							lastGroup = currentGroup;
						}

						if (!group.Members.Contains(item.Guid)) {
							group.Members.Add(item);
						}
					}
				}

				// Rows sharing a guid, such as one link in several groups, are added to the flat
				// list only once.
				if (!items.Contains(item.Guid)) {
					items.Add(item);
				}
			}

			return items;
		}

		#endregion
	}
}
