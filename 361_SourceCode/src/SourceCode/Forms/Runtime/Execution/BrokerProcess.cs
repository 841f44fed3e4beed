/*
 * Represents a workflow process item: a name plus a process instance, an activity destination, an
 * event instance, actions and result mappings. It is filled either from a JSON object or from
 * workflow client objects, meaning a worklist item or a process instance. It is written back as
 * JSON members, and each sub-object is included only when the writer's condition for it holds. The
 * constructor creates empty instances of every part, so the loaders and writers can call into them
 * without creating them first.
 */
using System;
using System.Diagnostics;
using SourceCode.Json;
using SourceCode.Workflow.Client;

namespace SourceCode.Forms.Runtime.Execution
{
	[DebuggerDisplay("Name={Name}")]
	internal class BrokerProcess : BrokerItem
	{
		#region Properties

		internal string Name { get; set; }
		internal BrokerProcessInstance ProcessInstance { get; set; }
		internal BrokerProcessActivityInstanceDestination ActivityInstanceDestination { get; set; }
		internal BrokerProcessEventInstance EventInstance { get; set; }
		internal BrokerProcessActionsCollection Actions { get; set; }
		internal BrokerMappingCollection Results { get; set; }

		#endregion

		#region Constructors

		internal BrokerProcess()
		{
			ProcessInstance = new BrokerProcessInstance();
			ActivityInstanceDestination = new BrokerProcessActivityInstanceDestination();
			EventInstance = new BrokerProcessEventInstance();
			Actions = new BrokerProcessActionsCollection();
			Results = new BrokerMappingCollection();
		}
		internal BrokerProcess(JsonReader reader) : this()
		{
			ReadJson(reader);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Property names are matched case-insensitively. Each recognised property replaces the
		/// default part created by the constructor with one read from the reader, and any other
		/// name throws NotSupportedException.
		/// </summary>
		private void ReadJson(JsonReader reader)
		{
			#region Validate
			if(reader == null)
				throw new ArgumentNullException("reader");
			#endregion

			reader.ReadStartObject();

			while(reader.JsonType != JsonReaderTypes.EndObject)
			{
				string name = reader.ReadName();

				#region Properties

				switch(name.ToUpperInvariant())
				{
					case "NAME":
						Name = reader.ReadString();
						break;
					case "PROCESSINSTANCE":
						ProcessInstance = new BrokerProcessInstance(reader);
						break;
					case "ACTIVITYINSTANCEDESTINATION":
						ActivityInstanceDestination = new BrokerProcessActivityInstanceDestination(reader);
						break;
					case "EVENTINSTANCE":
						EventInstance = new BrokerProcessEventInstance(reader);
						break;
					case "ACTIONS":
						Actions = new BrokerProcessActionsCollection(reader);
						break;
					case "RESULTS":
						Results = new BrokerMappingCollection(reader);
						break;
					default:
						throw new NotSupportedException(SR.GetString("ErrorPropertyNotSupported", GetType().FullName, name));
				}

				#endregion
			}

			reader.ReadEndObject();
		}
		/// <summary>
		/// All four parts are loaded from the same worklist item, and Results is left unchanged.
		/// Actions are appended to the existing collection, so loading the same item twice lists
		/// each action twice.
		/// </summary>
		internal void LoadFromWorkflowClient(WorklistItem worklistItem)
		{
			ProcessInstance.LoadFromWorkflowClient(worklistItem);
			ActivityInstanceDestination.LoadFromWorkflowClient(worklistItem);
			EventInstance.LoadFromWorkflowClient(worklistItem.EventInstance, worklistItem);
			Actions.LoadFromWorkflowClient(worklistItem.Actions);
		}

		/// <summary>
		/// Only ProcessInstance is loaded here; the other parts keep whatever they already held.
		/// </summary>
		internal void LoadFromWorkflowClient(ProcessInstance processInstance)
		{
			ProcessInstance.LoadFromWorkflowClient(processInstance);
		}

		#endregion

		#region ICloneable

		/// <summary>
		/// Name is copied by assignment, and each listed part is copied through its own Clone.
		/// </summary>
		internal override object Clone()
		{
			return new BrokerProcess
				   {
					   Name = Name, ProcessInstance = ProcessInstance.Clone(), ActivityInstanceDestination = ActivityInstanceDestination.Clone(), EventInstance = EventInstance.Clone(), Actions = Actions.Clone()
				   };
		}

		#endregion

		#region Json Methods

		/// <summary>
		/// The Name member is always written. The other members are written under PascalCase names,
		/// which ReadJson accepts because it ignores case.
		/// </summary>
		internal override void WriteJson(JsonWriter writer)
		{
			#region Write
			if (writer == null)
				throw new ArgumentNullException("writer");
			#endregion

			writer.WriteNameValue("Name", Name);

			// A part with no data is left out entirely, so a fresh process writes only its Name.
			if(ProcessInstance != null && ProcessInstance.HasData)
			{
				writer.WriteName("ProcessInstance");
				ProcessInstance.WriteJson(writer);
			}

			if(ActivityInstanceDestination != null && ActivityInstanceDestination.HasData)
			{
				writer.WriteName("ActivityInstanceDestination");
				ActivityInstanceDestination.WriteJson(writer);
			}

			if(EventInstance != null && ActivityInstanceDestination != null && ActivityInstanceDestination.HasData)
			{
				writer.WriteName("EventInstance");
				EventInstance.WriteJson(writer);
			}

			if(Actions != null && Actions.HasData)
			{
				writer.WriteName("Actions");
				Actions.WriteJson(writer);
			}
		}

		#endregion
	}
}
