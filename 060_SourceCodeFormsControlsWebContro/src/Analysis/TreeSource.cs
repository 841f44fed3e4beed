namespace SourceCode.Forms.Controls.Web.ControlPack.Analysis
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Runtime.Serialization;
	using System.Runtime.Serialization.Json;
	using System.Text;
	using SourceCode.Json;

	/// <summary>
	/// Represents a tree data source
	/// </summary>
	[DataContract]
	public class TreeSource : ValidationBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TreeSource" /> class.
		/// </summary>
		public TreeSource()
		{
			// A fresh Uid is generated per instance; a "uid" field read from JSON replaces it,
			// otherwise the new one stays.
			this.Uid = Guid.NewGuid();
			// Defaults hold unless the JSON names the field, so a definition lacking
			// parentSmartObject keeps "(NONE)" and one lacking icon keeps "none".
			this.ParentSmartObject = "(NONE)";
			this.Icon = "none";
			this.ConditionalIcon = string.Empty;
			this.Selectable = true;
			this.DisplayTemplate = new List<TreeDataSourceTemplate>();
			// Id is left as Guid.Empty until a readable "id" value is found.
			this.Version = string.Empty;
		}

		/// <summary>
		/// Gets or sets the ID of this item
		/// </summary>
		[DataMember(Name = "id")]
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the unique identifier of this item
		/// </summary>
		[DataMember(Name = "uid")]
		public Guid Uid { get; set; }

		/// <summary>
		/// Gets or sets the parent smart object.
		/// </summary>
		[DataMember(Name = "parentSmartObject")]
		public string ParentSmartObject { get; set; }

		/// <summary>
		/// Gets or sets the icon
		/// </summary>
		[DataMember(Name = "icon")]
		public string Icon { get; set; }

		/// <summary>
		/// Gets or sets the icon property.
		/// </summary>
		/// <value>
		/// The icon property.
		/// </value>
		[DataMember(Name = "iconProperty")]
		public string IconProperty { get; set; }

		/// <summary>
		/// Gets or sets the name
		/// </summary>
		[DataMember(Name = "name")]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the display string
		/// </summary>
		[DataMember(Name = "display")]
		public string Display { get; set; }

		/// <summary>
		/// Gets or sets the static value
		/// </summary>
		[DataMember(Name = "staticValue")]
		public string StaticValue { get; set; }

		/// <summary>
		/// Gets or sets the method name
		/// </summary>
		[DataMember(Name = "method")]
		public string Method { get; set; }

		/// <summary>
		/// Gets or sets the method display name
		/// </summary>
		[DataMember(Name = "methodDisplayText")]
		public string MethodDisplayText { get; set; }

		/// <summary>
		/// Gets or sets the id property
		/// </summary>
		[DataMember(Name = "idProperty")]
		public string IdProperty { get; set; }

		/// <summary>
		/// Gets or sets the value property
		/// </summary>
		[DataMember(Name = "valueProperty")]
		public string ValueProperty { get; set; }

		/// <summary>
		/// Gets or sets the parent property
		/// </summary>
		[DataMember(Name = "parentProperty")]
		public string ParentProperty { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this tree can be selected
		/// </summary>
		[DataMember(Name = "selectable")]
		public bool Selectable { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this source is recursive
		/// </summary>
		[DataMember(Name = "recursive")]
		public bool Recursive { get; set; }

		/// <summary>
		/// Gets or sets the display template.
		/// </summary>
		[DataMember(Name = "displayTemplate")]
		public List<TreeDataSourceTemplate> DisplayTemplate { get; set; }

		/// <summary>
		/// Gets or sets the version.
		/// </summary>
		[DataMember(Name = "version")]
		public string Version { get; set; }

		/// <summary>
		/// Gets or sets the conditional icon.
		/// </summary>
		[DataMember(Name = "conditionalIcon")]
		public string ConditionalIcon { get; set; }

		/// <summary>
		/// Gets the serializer
		/// </summary>
		/// <returns>A json serializer for this  type</returns>
		private static DataContractJsonSerializer GetSerializer() => new DataContractJsonSerializer(typeof(List<TreeSource>));

		/// <summary>
		/// Serializes a list of tree definitions to JSON
		/// </summary>
		/// <param name="definition"> The definition</param>
		/// <returns>Returns the definition as serialized JSON object in string format.</returns>
		public static string ToJson(List<TreeSource> definition)
		{
			// The serializer writes UTF-8 bytes into the stream, so the text is decoded with the
			// same encoding before the stream is disposed.
			using (var stream = new MemoryStream())
			{
				GetSerializer().WriteObject(stream, definition);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		/// <summary>
		/// Reads form JSON.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <exception cref="ArgumentNullException">reader</exception>
		internal override void ReadJson(JsonReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			// Field names are compared in upper case, so "displayTemplate" and "DISPLAYTEMPLATE"
			// reach the same case; if a name repeats, the later value wins.
			reader.ReadStartObject();
			while (reader.JsonType != JsonReaderTypes.ObjectEnd)
			{
				string name = reader.ReadName().ToUpperInvariant();

				switch (name)
				{
					case "DISPLAY":
						this.Display = reader.ReadString();
						break;

					case "ICON":
						this.Icon = reader.ReadString();
						break;

					case "ICONPROPERTY":
						this.IconProperty = reader.ReadString();
						break;

					// A JSON string is parsed strictly and throws on a malformed GUID; any other
					// token is read as text and parsed leniently, leaving Id unchanged if it
					// fails.
					case "ID":
						if (reader.JsonType == JsonReaderTypes.String)
						{
							this.Id = new Guid(reader.ReadString());
						}
						else if (Guid.TryParse(reader.ReadString(), out Guid id))
						{
							this.Id = id;
						}

						break;

					case "IDPROPERTY":
						this.IdProperty = reader.ReadString();
						break;

					case "METHOD":
						this.Method = reader.ReadString();
						break;

					case "METHODDISPLAYTEXT":
						this.MethodDisplayText = reader.ReadString();
						break;

					case "NAME":
						this.Name = reader.ReadString();
						break;

					case "STATICVALUE":
						this.StaticValue = reader.ReadString();
						break;

					case "PARENTPROPERTY":
						this.ParentProperty = reader.ReadString();
						break;

					case "PARENTSMARTOBJECT":
						this.ParentSmartObject = reader.ReadString();
						break;

					// Accepts both a JSON boolean and a boolean written as text, such as "true";
					// unparseable text leaves Recursive false.
					case "RECURSIVE":
						if (reader.JsonType == JsonReaderTypes.Boolean)
						{
							this.Recursive = reader.ReadBoolean();
						}
						else if (bool.TryParse(reader.ReadString(), out bool recursive))
						{
							this.Recursive = recursive;
						}

						break;

					case "SELECTABLE":
						// Unlike Recursive, only a JSON boolean is handled here.
						this.Selectable = reader.ReadBoolean();
						break;

					// Same rule as "id": a string must be a valid GUID, other tokens are parsed
					// leniently and keep the generated Uid on failure.
					case "UID":
						if (reader.JsonType == JsonReaderTypes.String)
						{
							this.Uid = new Guid(reader.ReadString());
						}
						else if (Guid.TryParse(reader.ReadString(), out Guid uid))
						{
							this.Uid = uid;
						}

						break;

					case "VALUEPROPERTY":
						this.ValueProperty = reader.ReadString();
						break;

					case "VERSION":
						this.Version = reader.ReadString();
						break;

					// The array replaces the default list rather than appending; an empty array
					// yields an empty list, not null.
					case "DISPLAYTEMPLATE":
						reader.ReadStartArray();
						var templateList = new List<TreeDataSourceTemplate>();

						while (reader.JsonType != JsonReaderTypes.ArrayEnd)
						{
							// Each template consumes its own object from the reader, so the loop
							// advances until the array ends.
							TreeDataSourceTemplate template = new TreeDataSourceTemplate();
							template.ReadJson(reader);
							templateList.Add(template);
						}

						reader.ReadEndArray();
						this.DisplayTemplate = templateList;
						break;

					// Messages are appended to the existing list, so reading into an instance that
					// already has messages keeps them.
					case "VALIDATIONMESSAGES":
						base.ReadJson(reader);
						break;

					// Legacy field: its value is consumed and discarded so reading can continue
					// past it.
					case "CONTEXTXML":
						reader.ReadString();
						break;

					// Legacy field: only an empty array is consumed here; the methods list is not
					// kept.
					case "METHODS":
						reader.ReadStartArray();
						reader.ReadEndArray();
						break;

					case "CONDITIONALICON":
						this.ConditionalIcon = reader.ReadString();
						break;

					// Unknown fields are read as a single scalar value and ignored.
					default:
						reader.ReadString();
						break;
				}
			}

			// Consumes the closing brace so the caller's reader sits after this object.
			reader.ReadEndObject();
		}
	}
}
