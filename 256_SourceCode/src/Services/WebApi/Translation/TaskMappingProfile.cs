/*
 * Registers AutoMapper conversions between workflow client interfaces (tasks, data and XML fields,
 * identities, actions, comments, attachments) and the web API model classes, with field maps
 * running in both directions. Configure adds every map to the static Mapper, and the internal
 * helpers below are called from inside those maps when a mapping runs. ConvertAssignedTo itself
 * calls the static Mapper, so it depends on the IAssignedTo map that Configure also registers. The
 * reverse field helpers build settable client objects keyed by the field name.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Services;
using System.IO;
using System.Linq;
using System.Xml;

using AutoMapper;

using SourceCode.Client.AssignedTo;
using SourceCode.Client.Identities;
using SourceCode.Client.Tasks;
using SourceCode.Client.Workflow;
using SourceCode.Services.WebApi.Models;

using Action = SourceCode.Services.WebApi.Models.Action;
using IAction = SourceCode.Client.Workflow.IAction;
using IUser = SourceCode.Client.Identities.IUser;
using WorkflowInstance = SourceCode.Services.WebApi.Models.WorkflowInstance;

namespace SourceCode.Services.WebApi.Translation
{
	using System.Collections.Generic;

	public class TaskMappingProfile : Profile
	{
		public override string ProfileName
		{
			get
			{
				return "TaskMappingProfile";
			}
		}

		protected override void Configure()
		{
			// Activity members come from ActivityInstanceDestination and process members from
			// ProcessInstance. Ignored members such as ProcessDataFields, Comments or
			// AssignedToCollection stay at whatever the new Task holds. FormUrl is computed per
			// task by Utilities.GetFormUrl.
			Mapper.CreateMap<IWorkflowTask, Models.Task>()
				.ForMember(x => x.ActivityDataFields, o => o.MapFrom(s => s.ActivityInstanceDestination.DataFields))
				.ForMember(x => x.ActivityInstanceDestinationId, o => o.MapFrom(s => s.ActivityInstanceDestination.Id))
				.ForMember(x => x.ActivityXmlFields, o => o.MapFrom(s => s.ActivityInstanceDestination.XmlFields))
				.ForMember(x => x.ActivityName, o => o.MapFrom(s => s.ActivityInstanceDestination.Name))
				.ForMember(x => x.ActivityInstanceId, o => o.MapFrom(x => x.ActivityInstanceDestination.ActivityInstanceId))
				.ForMember(x => x.CustomActions, o => o.ResolveUsing(s => this.ConvertActions(s.Actions)))
				.ForMember(x => x.TaskSharedWithCollection, o => o.MapFrom(s => s.DelegatedUsers))
				.ForMember(x => x.Originator, o => o.MapFrom(s => s.Creator))
				.ForMember(x => x.ProcessDataFields, o => o.Ignore())
				.ForMember(x => x.ProcessXmlFields, o => o.MapFrom(s => s.ProcessInstance.XmlFields))
				.ForMember(x => x.ProcessFolio, o => o.MapFrom(s => s.Title))
				.ForMember(x => x.ProcessName, o => o.MapFrom(s => s.ProcessInstance.Name))
				.ForMember(x => x.ProcessFullName, o => o.MapFrom(s => s.ProcessInstance.FullName))
				.ForMember(x => x.SerialNumber, o => o.MapFrom(s => s.Identifier))
				.ForMember(x => x.StartDate, o => o.MapFrom(s => s.CreationDate))
				.ForMember(x => x.SleepUntil, o => o.MapFrom(s => s.WakeDate))
				.ForMember(x => x.SelectedCustomAction, o => o.Ignore())
				.ForMember(x => x.RedirectTo, o => o.Ignore())
				.ForMember(x => x.ReleaseTask, o => o.Ignore())
				.ForMember(x => x.AllocateTask, o => o.Ignore())
				.ForMember(x => x.AssignReason, o => o.Ignore())
				.ForMember(x => x.Comments, o => o.Ignore())
				.ForMember(x => x.Attachments, o => o.Ignore())
				.ForMember(x => x.AssignReasonDetail, o => o.Ignore())
				.ForMember(x => x.AssignedToCollection, o => o.Ignore())
				.ForMember(x => x.FormUrl, o => o.MapFrom(s => Utilities.GetFormUrl(s)))
				.ForMember(x => x.WorkflowParticipantsCollection, o => o.Ignore())
				.ForMember(x => x.CanComment, o => o.Ignore());
			// The name comes from the field's own Name, not from the dictionary key. The value is
			// turned into a string through K2Convert.ToString.
			Mapper.CreateMap<KeyValuePair<string, IDataField>, DataField>().ForMember(x => x.Name, o => o.MapFrom(s => s.Value.Name)).ForMember(x => x.Value, o => o.MapFrom(s => SourceCode.Services.WebApi.Models.K2Convert.ToString(s.Value.Value)));
			// Unlike the field maps, the property name here is the dictionary key itself.
			Mapper.CreateMap<KeyValuePair<string, object>, ExtendedProperty>().ForMember(x => x.Name, o => o.MapFrom(s => s.Key)).ForMember(x => x.Value, o => o.MapFrom(s => SourceCode.Services.WebApi.Models.K2Convert.ToString(s.Value)));
			Mapper.CreateMap<KeyValuePair<string, IXmlField>, XmlField>().ForMember(x => x.Name, o => o.MapFrom(s => s.Value.Name)).ForMember(x => x.Value, o => o.MapFrom(s => SourceCode.Services.WebApi.Models.K2Convert.ToString(s.Value.Value)));
			// Only the user's Fqn is filled, taken from the destination's Name.
			Mapper.CreateMap<IDestination, TaskSharedWith>().ForMember(x => x.UserDetail, o => o.MapFrom(s => new User { Fqn = s.Name }));
			Mapper.CreateMap<IAction, Action>().ForMember(x => x.Order, o => o.Ignore());
			Mapper.CreateMap<IUser, User>().ForMember(x => x.ExtendedProperties, o => o.Ignore());
			Mapper.CreateMap<IGroup, Group>().ForMember(x => x.Users, o => o.Ignore());
			// ConvertUsing hands the whole collection to ConvertAssignedTo instead of
			// member-by-member mapping.
			Mapper.CreateMap<IAssignedToCollection, AssignedToCollection>().ConvertUsing(this.ConvertAssignedTo);

			Mapper.CreateMap<IAssignedTo, AssignedTo>();
			Mapper.CreateMap<WorkflowInstance, ProcessInstanceSettable>()
				.ForMember(x => x.FormUrl, o => o.Ignore());
			Mapper.CreateMap<IProcessInstance, WorkflowInstance>();
			// Inbound direction: ConstructUsing builds the key/value pair, whose key is the model
			// field's Name.
			Mapper.CreateMap<DataField, KeyValuePair<string, IDataField>>().ConstructUsing(this.ConvertDataField);
			Mapper.CreateMap<XmlField, KeyValuePair<string, IXmlField>>().ConstructUsing(this.ConvertXmlField);
			// Dates are converted to UTC. A value of unspecified kind is treated as local time by
			// ToUniversalTime.
			Mapper.CreateMap<SourceCode.Workflow.Client.IComment, Comment>()
				.ForMember(x => x.CreatedDate, o => o.MapFrom(s => s.CreatedDate.ToUniversalTime()));
			Mapper.CreateMap<SourceCode.Workflow.Client.IAttachment, Attachment>()
				.ForMember(x => x.FileUrl, o => o.Ignore())
				.ForMember(x => x.CreatedDate, o => o.MapFrom(s => s.CreatedDate.ToUniversalTime()));
		}

		/// <summary>
		/// Each action's Order is its position in the dictionary's enumeration, starting at zero.
		/// Three actions get 0, 1 and 2, and an empty dictionary gives an empty collection.
		/// </summary>
		internal ActionCollection ConvertActions(ITaskActionDictionary diction)
		{
			var actions = new ActionCollection();

			int i = 0;
			foreach (ITaskAction item in diction.Values)
			{
				var action = new Action();
				// An action that needs the runtime form cannot be done in batch.
				action.Batchable = !item.RequiresRuntimeForm;
				action.Name = item.Name;
				action.Order = i;

				actions.Add(action);
				i++;
			}

			return actions;
		}

		internal AssignedToCollection ConvertAssignedTo(IAssignedToCollection source)
		{
			var dest = new AssignedToCollection();

			foreach (var item in source)
			{
				// Each entry goes through the IAssignedTo to AssignedTo map registered in
				// Configure.
				dest.Add(Mapper.Map<IAssignedTo, AssignedTo>(item));
			}

			return dest;
		}

		internal KeyValuePair<string, IDataField> ConvertDataField(DataField dataField)
		{
			// The string value is stored as given, without any conversion back from K2Convert's
			// string form.
			var tempDataField = new DataFieldSettable() { Name = dataField.Name, Value = dataField.Value };
			return new KeyValuePair<string, IDataField>(dataField.Name, tempDataField);
		}

		internal KeyValuePair<string, IXmlField> ConvertXmlField(XmlField dataField)
		{
			// Each call of the delegate creates a new reader over the stored string, so the XML
			// can be read more than once. Malformed XML only raises an error when the reader is
			// used, not when the pair is built. DTDs are prohibited and processing instructions
			// are skipped.
			Func<XmlReader> tempDelegate = () =>
			{
				return XmlReader.Create(new StringReader(dataField.Value), new XmlReaderSettings
				{
					IgnoreProcessingInstructions = true,
					DtdProcessing = DtdProcessing.Prohibit
				});
			};
			var tempDataField = new XmlFieldSettable() { Name = dataField.Name, Value = tempDelegate };
			return new KeyValuePair<string, IXmlField>(dataField.Name, tempDataField);
		}
	}
}
