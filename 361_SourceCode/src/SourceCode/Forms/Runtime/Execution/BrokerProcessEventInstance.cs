/*
 * Holds an event instance's properties as strings, loaded from a JSON object or from a workflow
 * client event instance together with its worklist item, and written back to JSON. Instruction
 * comes from the worklist item rather than from the event. Unlike the process and activity classes
 * it has no data or XML fields. HasData stays false until the JSON constructor or
 * LoadFromWorkflowClient runs, and Clone copies it as is.
 */
#pragma warning disable 1591

using System.Globalization;

namespace SourceCode.Forms.Runtime.Execution
{
	using System;
	using System.Web;

	using SourceCode.Json;

	class BrokerProcessEventInstance
	{
		internal bool HasData
		{
			get;
			set;
		}

		internal BrokerComplexItemCollection ExpectedDuration
		{
			get;
			set;
		}

		internal BrokerComplexItemCollection Priority
		{
			get;
			set;
		}

		internal string Name
		{
			get;
			set;
		}

		internal string ID
		{
			get;
			set;
		}

		internal string Description
		{
			get;
			set;
		}

		internal string StartDate
		{
			get;
			set;
		}

		internal string MetaData
		{
			get;
			set;
		}

		internal string Instruction
		{
			get;
			set;
		}

		internal BrokerProcessEventInstance()
		{
		}

		internal BrokerProcessEventInstance(JsonReader reader)
		{
			this.HasData = true;
			ReadJson(reader);
		}

		/// <summary>
		/// Property names are compared after ToUpperInvariant, so casing in the JSON does not
		/// matter, and any unlisted name throws NotSupportedException. Each case consumes its own
		/// value, keeping the reader on the next name or on the closing brace.
		/// </summary>
		private void ReadJson(JsonReader reader)
		{
			if(reader == null)
				throw new ArgumentNullException("reader");

			this.HasData = true;

			reader.ReadStartObject();
			while(reader.JsonType != JsonReaderTypes.EndObject)
			{
				var propertyName = reader.ReadName();

				switch(propertyName.ToUpperInvariant())
				{
					case "NAME":
						this.Name = reader.ReadString();
						break;

					case "ID":
						this.ID = reader.ReadString();
						break;

					case "DESCRIPTION":
						this.Description = reader.ReadString();
						break;

					// Duration and priority go through the complex item collection's reader
					// constructor instead of ReadString.
					case "EXPECTEDDURATION":
						this.ExpectedDuration = new BrokerComplexItemCollection(reader);
						break;

					case "PRIORITY":
						this.Priority = new BrokerComplexItemCollection(reader);
						break;

					case "STARTDATE":
						this.StartDate = reader.ReadString();
						break;

					case "METADATA":
						this.MetaData = reader.ReadString();
						break;

					case "INSTRUCTION":
						this.Instruction = reader.ReadString();
						break;
					
					default:
						throw new NotSupportedException(SR.GetString("ErrorPropertyNotSupported", this.GetType().FullName, propertyName));
				}
			}
			reader.ReadEndObject();
		}

		/// <summary>
		/// The ID, duration and priority use invariant formatting, while ToLongDateString gives the
		/// current culture's long date without the time.
		/// </summary>
		internal void LoadFromWorkflowClient(SourceCode.Workflow.Client.EventInstance eventInst, SourceCode.Workflow.Client.WorklistItem worklistItem)
		{
			this.HasData = true;

			this.Name = eventInst.Name;
			this.ID = eventInst.ID.ToString(CultureInfo.InvariantCulture);
			this.Description = eventInst.Description;
			this.ExpectedDuration = new BrokerComplexItemCollection(eventInst.ExpectedDuration.ToString(CultureInfo.InvariantCulture));
			this.Priority = new BrokerComplexItemCollection(eventInst.Priority.ToString(CultureInfo.InvariantCulture));
			this.StartDate = eventInst.StartDate.ToLongDateString();
			this.MetaData = eventInst.MetaData;
			this.Instruction = worklistItem.InstructionField;
		}

		/// <summary>
		/// ExpectedDuration and Priority are assigned without cloning, so the clone shares those
		/// objects with this instance.
		/// </summary>
		internal BrokerProcessEventInstance Clone()
		{
			var clone = new BrokerProcessEventInstance();
			clone.HasData = HasData;
			clone.Name = Name;
			clone.ID = ID;
			clone.Description = Description;
			clone.ExpectedDuration = ExpectedDuration;
			clone.Priority = Priority;
			clone.StartDate = StartDate;
			clone.MetaData = MetaData;
			clone.Instruction = Instruction;

			return clone;
		}

		/// <summary>
		/// Names match case-sensitively; unknown names and a null duration or priority give null.
		/// The key is "Instruction", singular, matching the property and the JSON name.
		/// </summary>
		internal string LookupPropertyValue(string propertyName)
		{
			string propertyValue = null;
			switch(propertyName)
			{
				case "Name":
					propertyValue = Name;
					break;
				case "ID":
					propertyValue = ID;
					break;
				case "Description":
					propertyValue = Description;
					break;
				case "ExpectedDuration":
					if(ExpectedDuration != null)
						propertyValue = ExpectedDuration.Value;
					break;
				case "Priority":
					if(Priority != null)
						propertyValue = Priority.Value;
					break;
				case "StartDate":
					propertyValue = this.StartDate;
					break;
				case "MetaData":
					propertyValue = this.MetaData;
					break;
				case "Instruction":
					propertyValue = this.Instruction;
					break;
			}
			return propertyValue;
		}

		internal void WriteJson(JsonWriter writer)
		{
			writer.WriteStartObject();

			// Name is always written and other values only when non-empty; ExpectedDuration and
			// Priority contribute only their Value string.
			writer.WriteNameValue("Name", this.Name);
			if ( !String.IsNullOrEmpty(this.ID) )
				writer.WriteNameValue("ID", this.ID);

			if(this.ExpectedDuration != null && !string.IsNullOrEmpty(this.ExpectedDuration.Value))
				writer.WriteNameValue("ExpectedDuration", this.ExpectedDuration.Value);

			if(this.Priority != null && !string.IsNullOrEmpty(this.Priority.Value))
				writer.WriteNameValue("Priority", this.Priority.Value);

			if(!String.IsNullOrEmpty(this.StartDate))
				writer.WriteNameValue("StartDate", this.StartDate);

			if ( !String.IsNullOrEmpty(this.MetaData) )
				writer.WriteNameValue("MetaData", this.MetaData);

			if ( !String.IsNullOrEmpty(this.Description) )
				writer.WriteNameValue("Description", this.Description);

			if ( !String.IsNullOrEmpty(this.Instruction) )
				writer.WriteNameValue("Instruction", this.Instruction);
			
			writer.WriteEndObject();
		}
	}
}
	
	#pragma warning restore 1591
