/*
 * Holds an activity instance destination's properties as strings, plus its data and XML field
 * collections. They are filled either from a JSON object through the reader constructor or from a
 * workflow client worklist item, and WriteJson writes them back to JSON. LoadFromWorkflowClient
 * runs the property, data field and XML field loaders against the item's activity instance, then
 * takes Instructions and Data from the worklist item itself. The JSON constructor and each loader
 * set HasData, so an instance from the default constructor reports false until one of them runs.
 * LookupPropertyValue gives access by property name to the same scalar values.
 */
#pragma warning disable 1591

namespace SourceCode.Forms.Runtime.Execution
{
	using System;
	using System.Globalization;

	using SourceCode.Json;

	internal class BrokerProcessActivityInstanceDestination
	{
		/// <summary>
		/// False for an instance made by the default constructor and not yet loaded; the reader
		/// constructor and every loader below set it to true.
		/// </summary>
		public bool HasData { get; set; }

		public string Name { get; set; }
		public string DisplayName { get; set; }
		public string FullName { get; set; }
		public string ID { get; set; }
		internal BrokerComplexItemCollection ExpectedDuration { get; set; }
		internal BrokerComplexItemCollection Priority { get; set; }
		public string StartDate { get; set; }
		public string ActID { get; set; }
		public string ActInstID { get; set; }
		public string ProcInstID { get; set; }
		public string MetaData { get; set; }
		public string Data { get; set; }
		public string Description { get; set; }
		public string Instructions { get; set; }

		internal BrokerProcessDataFieldCollection DataFields { get; private set; }

		internal BrokerProcessXmlFieldCollection XMLFields { get; private set; }

		/// <summary>
		/// Starts with empty, non-null field collections, so Clone and WriteJson can use DataFields
		/// and XMLFields before any load.
		/// </summary>
		internal BrokerProcessActivityInstanceDestination()
		{
			this.DataFields = new BrokerProcessDataFieldCollection();
			this.XMLFields = new BrokerProcessXmlFieldCollection();
		}

		internal BrokerProcessActivityInstanceDestination(JsonReader reader) : this()
		{
			HasData = true;
			ReadJson(reader);
		}

		/// <summary>
		/// Expects the reader at the start of an object. Each case must consume exactly its own
		/// value, so that the next pass sees either another property name or the closing brace that
		/// ends the loop.
		/// </summary>
		void ReadJson(JsonReader reader)
		{
			if(reader == null)
				throw new ArgumentNullException("reader");

			HasData = true;

			reader.ReadStartObject();
			while(reader.JsonType != JsonReaderTypes.EndObject)
			{
				string propertyName = reader.ReadName();

				// Names are matched after ToUpperInvariant, so "startDate" and "STARTDATE" both
				// land in StartDate. A name not listed throws NotSupportedException and aborts the
				// read.
				switch(propertyName.ToUpperInvariant())
				{
					case "NAME":
						this.Name = reader.ReadString();
						break;

					case "DISPLAYNAME":
						this.DisplayName = reader.ReadString();
						break;

					case "FULLNAME":
						this.FullName = reader.ReadString();
						break;

					case "ID":
						this.ID = reader.ReadString();
						break;

					// Duration and priority are read through the complex item collection's own
					// reader constructor rather than as a plain string.
					case "EXPECTEDDURATION":
						this.ExpectedDuration = new BrokerComplexItemCollection(reader);
						break;

					case "PRIORITY":
						this.Priority = new BrokerComplexItemCollection(reader);
						break;

					case "STARTDATE":
						this.StartDate = reader.ReadString();
						break;

					case "ACTID":
						this.ActID = reader.ReadString();
						break;

					case "ACTINSTID":
						this.ActInstID = reader.ReadString();
						break;

					case "PROCINSTID":
						this.ProcInstID = reader.ReadString();
						break;

					case "METADATA":
						this.MetaData = reader.ReadString();
						break;

					case "DATA":
						this.Data = reader.ReadString();
						break;

					case "DESCRIPTION":
						this.Description = reader.ReadString();
						break;

					case "INSTRUCTIONS":
						this.Instructions = reader.ReadString();
						break;

					// Replaces the empty collections created by the constructor with ones parsed
					// from the nested object.
					case "DATAFIELDS":
						this.DataFields = new BrokerProcessDataFieldCollection(reader);
						break;

					case "XMLFIELDS":
						this.XMLFields = new BrokerProcessXmlFieldCollection(reader);
						break;

					default:
						throw new NotSupportedException(SR.GetString("ErrorPropertyNotSupported", GetType().FullName, propertyName));
				}
			}
			reader.ReadEndObject();
		}

		/// <summary>
		/// The activity-based property loader does not set Instructions or Data, so the worklist
		/// item overload runs last to supply those two values.
		/// </summary>
		internal void LoadFromWorkflowClient(SourceCode.Workflow.Client.WorklistItem worklistItem)
		{
			this.HasData = true;

			this.LoadPropertiesFromWorkflowClient(worklistItem.ProcessInstance, worklistItem.ActivityInstanceDestination);
			this.LoadDataFieldsFromWorkflowClient(worklistItem.ActivityInstanceDestination);
			this.LoadXmlFieldsFromWorkflowClient(worklistItem.ActivityInstanceDestination);

			this.LoadPropertiesFromWorkflowClient(worklistItem);
		}

		internal void LoadPropertiesFromWorkflowClient(SourceCode.Workflow.Client.WorklistItem worklistItem)
		{
			this.HasData = true;

			this.Instructions = worklistItem.InstructionField;
			this.Data = worklistItem.Data;
		}

		internal void LoadPropertiesFromWorkflowClient(SourceCode.Workflow.Client.ProcessInstance processInstance, SourceCode.Workflow.Client.ActivityInstanceDestination activityInstance)
		{
			this.HasData = true;

			this.Name = activityInstance.Name;
			this.DisplayName = activityInstance.DisplayName;
			// Builds the full name from the process full name, a backslash and the activity name;
			// for example "Dept\Leave" and "Approve" give "Dept\Leave\Approve".
			this.FullName = processInstance.FullName + "\\" + activityInstance.Name;
			// Identifiers, duration and priority are formatted with the invariant culture, so the
			// strings do not vary with the current culture.
			this.ID = activityInstance.ID.ToString(CultureInfo.InvariantCulture);
			this.ExpectedDuration = new BrokerComplexItemCollection(activityInstance.ExpectedDuration.ToString(CultureInfo.InvariantCulture));
			this.Priority = new BrokerComplexItemCollection(activityInstance.Priority.ToString(CultureInfo.InvariantCulture));
			// ToLongDateString uses the current culture's long date pattern and drops the time of
			// day, so StartDate holds only the date text.
			this.StartDate = activityInstance.StartDate.ToLongDateString();
			this.ActID = activityInstance.ActID.ToString(CultureInfo.InvariantCulture);
			this.ActInstID = activityInstance.ActInstID.ToString(CultureInfo.InvariantCulture);
			this.ProcInstID = activityInstance.ProcInstID.ToString(CultureInfo.InvariantCulture);
			this.MetaData = activityInstance.MetaData;
			this.Description = activityInstance.Description;
		}

		internal void LoadDataFieldsFromWorkflowClient(SourceCode.Workflow.Client.ActivityInstanceDestination activityInstance)
		{
			this.HasData = true;

			// A new collection is created first because the collection's loader appends; reusing
			// the old one would duplicate fields on a second load.
			this.DataFields = new BrokerProcessDataFieldCollection();
			this.DataFields.LoadFromWorkflowClient(activityInstance.DataFields);
		}

		internal void LoadXmlFieldsFromWorkflowClient(SourceCode.Workflow.Client.ActivityInstanceDestination activityInstance)
		{
			this.HasData = true;

			// Same replace-then-append step as for the data fields.
			this.XMLFields = new BrokerProcessXmlFieldCollection();
			this.XMLFields.LoadFromWorkflowClient(activityInstance.XmlFields);
		}

		/// <summary>
		/// Strings and HasData are copied directly. ExpectedDuration and Priority are assigned
		/// without cloning, so the clone shares those two objects. The data and XML field
		/// collections are cloned through their own Clone methods.
		/// </summary>
		internal BrokerProcessActivityInstanceDestination Clone()
		{
			var clone = new BrokerProcessActivityInstanceDestination();

			clone.HasData = HasData;
			clone.Name = Name;
			clone.DisplayName = DisplayName;
			clone.FullName = FullName;
			clone.ID = ID;
			clone.ExpectedDuration = ExpectedDuration;
			clone.Priority = Priority;
			clone.StartDate = StartDate;
			clone.ActID = ActID;
			clone.ActInstID = ActInstID;
			clone.ProcInstID = ProcInstID;
			clone.MetaData = MetaData;
			clone.Data = Data;
			clone.Description = Description;
			clone.Instructions = Instructions;
			clone.DataFields = DataFields.Clone();
			clone.XMLFields = XMLFields.Clone();

			return clone;
		}

		/// <summary>
		/// Names here match case-sensitively, unlike ReadJson. An unknown name, or a null
		/// ExpectedDuration or Priority, returns null; duration and priority otherwise yield their
		/// collection's Value string.
		/// </summary>
		internal string LookupPropertyValue(string propertyName)
		{
			string propertyValue = null;
			switch (propertyName)
			{
				case "Name":
					propertyValue = this.Name;
					break;
				case "DisplayName":
					propertyValue = this.DisplayName;
					break;
				case "FullName":
					propertyValue = this.FullName;
					break;
				case "ID":
					propertyValue = this.ID;
					break;
				case "ExpectedDuration":
					if (this.ExpectedDuration != null)
						propertyValue = this.ExpectedDuration.Value;
					break;
				case "Priority":
					if (this.Priority != null)
						propertyValue = this.Priority.Value;
					break;
				case "StartDate":
					propertyValue = this.StartDate;
					break;
				case "ActID":
					propertyValue = this.ActID;
					break;
				case "ActInstID":
					propertyValue = this.ActInstID;
					break;
				case "ProcInstID":
					propertyValue = this.ProcInstID;
					break;
				case "MetaData":
					propertyValue = this.MetaData;
					break;
				case "Data":
					propertyValue = this.Data;
					break;
				case "Description":
					propertyValue = this.Description;
					break;
				case "Instructions":
					propertyValue = this.Instructions;
					break;
			}
			return propertyValue;
		}

		internal void WriteJson(JsonWriter writer)
		{
			if(writer == null)
				throw new ArgumentNullException("writer");

			writer.WriteStartObject();

			// Name is written even when null or empty, while every other scalar is skipped when
			// null or empty, so ReadJson on the output leaves the skipped properties unset.
			writer.WriteNameValue("Name", this.Name);

			if (!String.IsNullOrEmpty(this.DisplayName))
				writer.WriteNameValue("DisplayName", this.DisplayName);

			if ( !String.IsNullOrEmpty(this.FullName) )
				writer.WriteNameValue("FullName", this.FullName);

			if ( !String.IsNullOrEmpty(this.ID) )
				writer.WriteNameValue("ID", this.ID);

			// Only the Value string of duration and priority is written, not the collection
			// itself.
			if(this.ExpectedDuration != null && !string.IsNullOrEmpty(this.ExpectedDuration.Value))
				writer.WriteNameValue("ExpectedDuration", this.ExpectedDuration.Value);

			if(this.Priority != null && !string.IsNullOrEmpty(this.Priority.Value))
				writer.WriteNameValue("Priority", this.Priority.Value);

			if(!String.IsNullOrEmpty(this.StartDate))
				writer.WriteNameValue("StartDate", this.StartDate);

			if ( !String.IsNullOrEmpty(this.ActID) )
				writer.WriteNameValue("ActID", this.ActID);

			if ( !String.IsNullOrEmpty(this.ActInstID) )
				writer.WriteNameValue("ActInstID", this.ActInstID);

			if ( !String.IsNullOrEmpty(this.ProcInstID) )
				writer.WriteNameValue("ProcInstID", this.ProcInstID);

			if ( !String.IsNullOrEmpty(this.MetaData) )
				writer.WriteNameValue("MetaData", this.MetaData);

			if ( !String.IsNullOrEmpty(this.Data) )
				writer.WriteNameValue("Data", this.Data);

			if ( !String.IsNullOrEmpty(this.Description) )
				writer.WriteNameValue("Description", this.Description);

			if ( !String.IsNullOrEmpty(this.Instructions) )
				writer.WriteNameValue("Instructions", this.Instructions);

			// The collections are written as nested objects under DataFields and XMLFields, which
			// ReadJson maps back into new collections.
			if(this.DataFields != null)
			{
				writer.WriteName("DataFields");
				this.DataFields.WriteJson(writer);
			}

			if(this.XMLFields != null)
			{
				writer.WriteName("XMLFields");
				this.XMLFields.WriteJson(writer);
			}

			writer.WriteEndObject();
		}
	}
}
	
	#pragma warning restore 1591
