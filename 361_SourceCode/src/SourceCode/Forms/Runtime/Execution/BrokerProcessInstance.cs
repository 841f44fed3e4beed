/*
 * Holds a process instance's properties, originator, item references and data and XML fields. They
 * are loaded from a JSON object or from a workflow client process instance or worklist item, and
 * written back to JSON. The worklist item loader records the serial number, then runs the process
 * instance loader, which fills properties and originator, then data fields, then XML fields. The
 * constructor creates every collection and the originator, so Clone and LookupPropertyValue can
 * use them without null checks. LookupPropertyValue exposes scalar values and originator details
 * by name.
 */
#pragma warning disable 1591

namespace SourceCode.Forms.Runtime.Execution
{
	using System;
	using System.Globalization;

	using SourceCode.Json;

	[System.Diagnostics.DebuggerDisplay("ID={ID}, SerialNumber={SerialNumber}, Name={Name}, FullName={FullName}")]
	internal class BrokerProcessInstance
	{
		internal BrokerProcessDataFieldCollection DataFields { get; private set; }

		internal BrokerProcessXmlFieldCollection XMLFields { get; private set; }

		internal BrokerProcessItemReferenceCollection ItemReferences { get; set; }

		internal BrokerProcessInstanceOriginator Originator { get; set; }

		internal bool HasData { get; set; }

		internal string Name { get; set; }

		internal string ID { get; set; }

		internal string Description { get; set; }

		internal BrokerComplexItemCollection ExpectedDuration { get; set; }

		internal string Folder { get; set; }

		internal BrokerComplexItemCollection Folio { get; set; }

		internal string FullName { get; set; }

		internal string Guid { get; set; }

		internal BrokerComplexItemCollection Priority { get; set; }

		internal string StartDate { get; set; }

		internal string Status1 { get; set; }

		internal string ViewFlow { get; set; }

		/// <summary>
		/// Set from the worklist item or from JSON; LoadPropertiesFromWorkflowClient leaves it
		/// unchanged.
		/// </summary>
		internal BrokerComplexItemCollection SerialNumber { get; set; }

		/// <summary>
		/// In this class only ReadJson and Clone assign it; no workflow client loader sets it.
		/// </summary>
		internal BrokerComplexItemCollection ActionName { get; set; }

		internal string MetaData { get; set; }

		/// <summary>
		/// Every reference member that Clone dereferences starts out non-null here.
		/// </summary>
		internal BrokerProcessInstance()
		{
			DataFields = new BrokerProcessDataFieldCollection();
			XMLFields = new BrokerProcessXmlFieldCollection();
			ItemReferences = new BrokerProcessItemReferenceCollection();
			Originator = new BrokerProcessInstanceOriginator();
		}

		/// <summary>
		/// HasData is set after ReadJson, so it is true even when the JSON object is empty and the
		/// loop never runs.
		/// </summary>
		internal BrokerProcessInstance(JsonReader reader)
		: this()
		{
			ReadJson(reader);
			HasData = true;
		}

		/// <summary>
		/// Expects the reader at the start of an object. Names match case-insensitively through
		/// ToUpperInvariant, and unknown ones throw NotSupportedException. Each case consumes
		/// exactly its value, so the loop ends on the closing brace.
		/// </summary>
		private void ReadJson(JsonReader reader)
		{
			if(reader == null)
				throw new ArgumentNullException("reader");

			reader.ReadStartObject();
			while(reader.JsonType != JsonReaderTypes.EndObject)
			{
				HasData = true;
				var propertyName = reader.ReadName();

				switch(propertyName.ToUpperInvariant())
				{
					case "NAME":
						Name = reader.ReadString();
						break;

					case "ID":
						ID = reader.ReadString();
						break;

					case "DESCRIPTION":
						Description = reader.ReadString();
						break;

					case "EXPECTEDDURATION":
						ExpectedDuration = new BrokerComplexItemCollection(reader);
						break;

					case "FOLDER":
						Folder = reader.ReadString();
						break;

					case "FOLIO":
						Folio = new BrokerComplexItemCollection(reader);
						break;

					case "FULLNAME":
						FullName = reader.ReadString();
						break;

					case "GUID":
						Guid = reader.ReadString();
						break;

					case "PRIORITY":
						Priority = new BrokerComplexItemCollection(reader);
						break;

					case "STARTDATE":
						StartDate = reader.ReadString();
						break;

					case "STATUS1":
						Status1 = reader.ReadString();
						break;

					case "VIEWFLOW":
						ViewFlow = reader.ReadString();
						break;

					case "SERIALNUMBER":
						SerialNumber = new BrokerComplexItemCollection(reader);
						break;

					case "ACTIONNAME":
						ActionName = new BrokerComplexItemCollection(reader);
						break;

					// A parsed collection or originator replaces the instance the constructor
					// created.
					case "DATAFIELDS":
						DataFields = new BrokerProcessDataFieldCollection(reader);
						break;

					case "XMLFIELDS":
						XMLFields = new BrokerProcessXmlFieldCollection(reader);
						break;

					case "ITEMREFERENCES":
						ItemReferences = new BrokerProcessItemReferenceCollection(reader);
						break;

					case "METADATA":
						MetaData = reader.ReadString();
						break;

					case "ORIGINATOR":
						Originator = new BrokerProcessInstanceOriginator(reader);
						break;
					
					default:
						throw new NotSupportedException(SR.GetString("ErrorPropertyNotSupported", this.GetType().FullName, propertyName));
				}
			}
			reader.ReadEndObject();
		}

		/// <summary>
		/// Scalars are copied, and the complex item collections (duration, folio, priority, serial
		/// number and action name) are shared with the clone. The data fields, XML fields, item
		/// references and originator are cloned.
		/// </summary>
		internal BrokerProcessInstance Clone()
		{
			var clone = new BrokerProcessInstance();

			clone.HasData = HasData;
			clone.Name = Name;
			clone.ID = ID;
			clone.Description = Description;
			clone.ExpectedDuration = ExpectedDuration;
			clone.Folder = Folder;
			clone.Folio = Folio;
			clone.FullName = FullName;
			clone.Guid = Guid;
			clone.Priority = Priority;
			clone.StartDate = StartDate;
			clone.Status1 = Status1;
			clone.ViewFlow = ViewFlow;
			clone.SerialNumber = SerialNumber;
			clone.ActionName = ActionName;
			clone.MetaData = MetaData;
			clone.DataFields = DataFields.Clone();
			clone.XMLFields = XMLFields.Clone();
			clone.ItemReferences = ItemReferences.Clone();
			// The originator's Clone result is cast back to the concrete type.
			clone.Originator = (BrokerProcessInstanceOriginator)Originator.Clone();

			return clone;
		}

		internal void LoadFromWorkflowClient(SourceCode.Workflow.Client.ProcessInstance procInst)
		{
			this.HasData = true;

			this.LoadPropertiesFromWorkflowClient(procInst);
			this.LoadDataFieldsFromWorkflowClient(procInst);
			this.LoadXmlFieldsFromWorkflowClient(procInst);
		}

		/// <summary>
		/// SerialNumber is set first. The process instance loader does not touch it, so it survives
		/// the call that follows.
		/// </summary>
		internal void LoadFromWorkflowClient(SourceCode.Workflow.Client.WorklistItem thisWorkListItem)
		{
			this.HasData = true;

			this.SerialNumber = new BrokerComplexItemCollection(thisWorkListItem.SerialNumber);

			this.LoadFromWorkflowClient(thisWorkListItem.ProcessInstance);
		}

		/// <summary>
		/// The ID, duration and priority use invariant formatting. StartDate is the current
		/// culture's long date without the time, and Status1 is whatever its ToString returns. The
		/// originator is replaced by a new instance before it is loaded.
		/// </summary>
		internal void LoadPropertiesFromWorkflowClient(SourceCode.Workflow.Client.ProcessInstance processInstance)
		{
			this.HasData = true;

			this.Name = processInstance.Name;
			this.ID = processInstance.ID.ToString(CultureInfo.InvariantCulture);
			this.Description = processInstance.Description;
			this.ExpectedDuration = new BrokerComplexItemCollection(processInstance.ExpectedDuration.ToString(CultureInfo.InvariantCulture));
			this.Folder = processInstance.Folder;
			this.Folio = new BrokerComplexItemCollection(processInstance.Folio);
			this.FullName = processInstance.FullName;
			this.Guid = processInstance.Guid.ToString();
			this.Priority = new BrokerComplexItemCollection(processInstance.Priority.ToString(CultureInfo.InvariantCulture));
			this.StartDate = processInstance.StartDate.ToLongDateString();
			this.Status1 = processInstance.Status1.ToString();
			this.ViewFlow = processInstance.ViewFlow;
			this.MetaData = processInstance.MetaData;
			this.Originator = new BrokerProcessInstanceOriginator();
			this.Originator.LoadFromWorkflowClient(processInstance.Originator);
		}

		internal void LoadDataFieldsFromWorkflowClient(SourceCode.Workflow.Client.ProcessInstance procInst)
		{
			this.HasData = true;

			// Replaced rather than reused because the collection's loader appends.
			this.DataFields = new BrokerProcessDataFieldCollection();
			this.DataFields.LoadFromWorkflowClient(procInst.DataFields);
		}

		internal void LoadXmlFieldsFromWorkflowClient(SourceCode.Workflow.Client.ProcessInstance procInst)
		{
			this.HasData = true;

			this.XMLFields = new BrokerProcessXmlFieldCollection();
			this.XMLFields.LoadFromWorkflowClient(procInst.XmlFields);
		}

		/// <summary>
		/// Names must match exactly and case-sensitively; unknown names and null complex items give
		/// null. "Originator" and "OriginatorFQN" both return the originator's FQN. The Originator
		/// cases rely on the originator being non-null, as the constructor and loaders leave it.
		/// </summary>
		internal string LookupPropertyValue(string propertyName)
		{
			string propertyValue = null;
			switch(propertyName)
			{
				case "Name":
					propertyValue = this.Name;
					break;
				case "ID":
					propertyValue = this.ID;
					break;
				case "Description":
					propertyValue = this.Description;
					break;
				case "ExpectedDuration":
					if(this.ExpectedDuration != null)
						propertyValue = this.ExpectedDuration.Value;
					break;
				case "Folder":
					propertyValue = this.Folder;
					break;
				case "Folio":
					if(this.Folio != null)
						propertyValue = this.Folio.Value;
					break;
				case "FullName":
					propertyValue = this.FullName;
					break;
				case "Guid":
					propertyValue = this.Guid;
					break;
				case "Priority":
					if(this.Priority != null)
						propertyValue = this.Priority.Value;
					break;
				case "StartDate":
					propertyValue = this.StartDate;
					break;
				case "Status1":
					propertyValue = this.Status1;
					break;
				case "ViewFlow":
					propertyValue = this.ViewFlow;
					break;
				case "SerialNumber":
					if(this.SerialNumber != null)
						propertyValue = this.SerialNumber.Value;
					break;
				case "ActionName":
					if(this.ActionName != null)
						propertyValue = this.ActionName.Value;
					break;
				case "MetaData":
					propertyValue = this.MetaData;
					break;
				case "Originator":
					propertyValue = this.Originator.FQN;
					break;
				case "OriginatorFQN":
					propertyValue = this.Originator.FQN;
					break;
				case "OriginatorDisplayName":
					propertyValue = this.Originator.DisplayName;
					break;
				case "OriginatorEmail":
					propertyValue = this.Originator.Email;
					break;
				case "OriginatorName":
					propertyValue = this.Originator.Name;
					break;
				case "OriginatorManager":
					propertyValue = this.Originator.Manager;
					break;
				case "OriginatorLabel":
					propertyValue = this.Originator.Label;
					break;
			}
			return propertyValue;
		}

		internal void WriteJson(JsonWriter writer)
		{
			if(writer == null)
				throw new ArgumentNullException("writer");

			writer.WriteStartObject();

			// Unlike the activity and event classes, Name is also skipped when empty.
			if(!string.IsNullOrEmpty(this.Name))
				writer.WriteNameValue("Name", this.Name);

			if(!string.IsNullOrEmpty(this.ID))
				writer.WriteNameValue("ID", this.ID);

			if(!string.IsNullOrEmpty(this.Description))
				writer.WriteNameValue("Description", this.Description);

			// Complex items contribute only their Value string, and only when it is non-empty.
			if(this.ExpectedDuration != null && !string.IsNullOrEmpty(this.ExpectedDuration.Value))
				writer.WriteNameValue("ExpectedDuration", this.ExpectedDuration.Value);

			if(!string.IsNullOrEmpty(this.Folder))
				writer.WriteNameValue("Folder", this.Folder);

			if(this.Folio != null && !string.IsNullOrEmpty(this.Folio.Value))
				writer.WriteNameValue("Folio", this.Folio.Value);

			if(!string.IsNullOrEmpty(this.FullName))
				writer.WriteNameValue("FullName", this.FullName);

			if(!string.IsNullOrEmpty(this.Guid))
				writer.WriteNameValue("Guid", this.Guid);

			if(this.Priority != null && !string.IsNullOrEmpty(this.Priority.Value))
				writer.WriteNameValue("Priority", this.Priority.Value);

			if(!string.IsNullOrEmpty(this.StartDate))
				writer.WriteNameValue("StartDate", this.StartDate);

			if(!string.IsNullOrEmpty(this.Status1))
				writer.WriteNameValue("Status1", this.Status1);

			if(!string.IsNullOrEmpty(this.ViewFlow))
				writer.WriteNameValue("ViewFlow", this.ViewFlow);

			if(this.SerialNumber != null && !string.IsNullOrEmpty(this.SerialNumber.Value))
				writer.WriteNameValue("SerialNumber", this.SerialNumber.Value);

			// MetaData is written whenever it is non-null, even when empty, using separate name
			// and value calls.
			if(this.MetaData != null)
			{
				writer.WriteName("MetaData");
				writer.WriteValue(this.MetaData);
			}

			// Originator and the field collections are written as nested objects; ItemReferences
			// and ActionName are not written here.
			if(this.Originator != null)
			{
				writer.WriteName("Originator");
				Originator.WriteJson(writer);
			}

			if(DataFields != null)
			{
				writer.WriteName("DataFields");
				DataFields.WriteJson(writer);
			}

			if(XMLFields != null)
			{
				writer.WriteName("XMLFields");
				XMLFields.WriteJson(writer);
			}

			writer.WriteEndObject();
		}
	}
}
	
	#pragma warning restore 1591
