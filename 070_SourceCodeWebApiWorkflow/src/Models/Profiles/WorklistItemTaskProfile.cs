/*
 * Converts a workflow client worklist item into the API's Task model through an AutoMapper
 * profile. Most members are copied straight from the item, its process instance, activity
 * destination and event instance. Field collections and actions are filled afterwards in an
 * after-map step through the static Mapper, so the maps it calls for data fields, XML fields,
 * actions and Task-to-TaskAction must exist in the same mapper configuration. That step runs in
 * order, and the action model is built last, from a Task whose other members are already set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Workflow.Client;

namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
    public class WorklistItemTaskProfile: ApiProfile
    {
        public WorklistItemTaskProfile()
        {
            CreateMap<IWorklistItem, Task>()
                .ForMember(dest => dest.SerialNumber, opt => opt.MapFrom(src => src.SerialNumber))
                .ForMember(dest => dest.Status, opt => opt.MapFrom(src => src.Status))
                .ForMember(dest => dest.TaskStartDate, opt => opt.MapFrom(src => src.ActivityInstanceDestination.StartDate))
                .ForMember(dest => dest.SleepUntil, opt => opt.MapFrom(src => src.Status == WorklistStatus.Sleep ? (DateTime?)src.GetWakeDate() : null))
                .ForMember(dest => dest.Priority, opt => opt.MapFrom(src => src.ProcessInstance.Priority))
                .ForMember(dest => dest.FormURL, opt => opt.MapFrom(src => src.Data))
                .ForMember(dest => dest.ViewFlowURL, opt => opt.MapFrom(src => src.ProcessInstance.ViewFlow))
                .ForMember(dest => dest.WorkflowID, opt => opt.MapFrom(src => src.ID))
                .ForMember(dest => dest.WorkflowInstanceFolio, opt => opt.MapFrom(src => src.ProcessInstance.Folio))
                .ForMember(dest => dest.WorkflowInstanceID, opt => opt.MapFrom(src => src.ProcessInstance.ID))
                .ForMember(dest => dest.WorkflowName, opt => opt.MapFrom(src => src.ProcessInstance.FullName))
                .ForMember(dest => dest.WorkflowDisplayName, opt => opt.MapFrom(src => src.ProcessInstance.Name))
                .ForMember(dest => dest.ActivityInstanceID, opt => opt.MapFrom(src => src.ActivityInstanceDestination.ActInstID))
                .ForMember(dest => dest.ActivityInstanceDestinationID, opt => opt.MapFrom(src => src.ActivityInstanceDestination.ID))
                .ForMember(dest => dest.ActivityName, opt => opt.MapFrom(src => src.ActivityInstanceDestination.DisplayName))
                .ForMember(dest => dest.WorkflowCategory, opt => opt.MapFrom(src => src.ProcessInstance.Folder))
                .ForMember(dest => dest.EventName, opt => opt.MapFrom(src => src.EventInstance.Name))
                .ForMember(dest => dest.EventDescription, opt => opt.MapFrom(src => src.EventInstance.Description))
                .ForMember(dest => dest.Originator, opt => opt.MapFrom(src => new User(src.ProcessInstance.Originator)))
                .ForMember(dest => dest.Instruction, opt => opt.MapFrom(src => src.InstructionField))
                .ForMember(dest => dest.DueDate, opt => opt.MapFrom(src => src.DueDate))
                .ForMember(dest => dest.CustomActions, opt => opt.Ignore())
                .ForMember(dest => dest.Actions, opt => opt.Ignore())
                .ForMember(dest => dest.Comments, opt => opt.MapFrom(src => ConvertComments(src)))
                .AfterMap((src, dest) =>
                {
                    // When the source has no data fields (null or zero count), the destination
                    // list is not assigned and keeps whatever value Task gives it by default.
                    if (src.ProcessInstance?.DataFields?.Count > 0)
                    {
                        dest.WorkflowInstanceDataFields = Mapper.Map<IDataFields, List<DataField>>(src.ProcessInstance.DataFields);
                    }

                    if (src.ActivityInstanceDestination?.DataFields?.Count > 0)
                    {
                        dest.ActivityDataFields = Mapper.Map<IDataFields, List<DataField>>(src.ActivityInstanceDestination?.DataFields);
                    }

                    // The same process XML fields are mapped twice, into two shapes: item
                    // references here and user-defined XML fields below.
                    if (src.ProcessInstance?.XmlFields?.Count > 0)
                    {
                        dest.ItemReferences = Mapper.Map<IXmlFields, List<ItemReference>>(src.ProcessInstance.XmlFields);
                    }

                    if (src.ProcessInstance?.XmlFields?.Count > 0)
                    {
                        dest.WorkflowInstanceXmlFields = Mapper.Map<IXmlFields, List<UserDefinedXmlField>>(src.ProcessInstance.XmlFields);
                    }

                    // A null or empty action list still yields an empty list, so CustomActions is
                    // never null after mapping.
                    if (src.Actions is null || src.Actions.Count <= 0)
                        dest.CustomActions = new List<CustomAction>();
                    else
                    {
                        // Cast is lazy, so the ToList inside the try is what enumerates the
                        // actions and raises InvalidCastException on the first element that is not
                        // an IAction.
                        try
                        {
                            dest.CustomActions = Mapper.Map<IList<IAction>, IList<CustomAction>>(src.Actions.Cast<IAction>().ToList());
                        }
                        catch (InvalidCastException ex)
                        {
                            // The failure is logged, and the empty list below lets mapping go on
                            // without any custom actions.
                            DevLog.Error(string.Format("Failed {0}.{1}.Cast<IAction>: {2}", nameof(src), nameof(src.Actions), ex.ToString()));
                            dest.CustomActions = new List<CustomAction>();
                        }
                    }

                    // This must stay last, because the TaskAction model is mapped from dest and
                    // needs CustomActions and the other members to be set first.
                    var model = Mapper.Map<Task, TaskAction>(dest);
                    dest.Actions = new TaskActionsResponse(dest, model);
                });
        }

        internal IEnumerable<IWorkflowComment> ConvertComments(IWorklistItem src)
        {
            return new List<IWorkflowComment>();
        }
    }
}
