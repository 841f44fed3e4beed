/*
 * Builds a TaskAction from a worklist Task, carrying over item references and instance XML fields,
 * converting data fields to name/value entries through the field maps, and turning custom actions
 * into a name-keyed dictionary.
 */
namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
  using System.Collections.Generic;
  using System.Linq;
  using AutoMapper;
  using SourceCode.Web.Api.Common;
  using SourceCode.Workflow.Client;
  using DataField = SourceCode.Web.Api.Workflow.Models.DataField;

  public class TaskTaskActionProfile : ApiProfile
  {
    public TaskTaskActionProfile()
    {
      CreateMap<Task, TaskAction>()
        .ForMember(dest => dest.CustomActions, opt => opt.Ignore())
        .AfterMap((src, dest) =>
        {
          Requires.NotNull(dest, nameof(dest));

          // Wake can only be toggled if the status is 'Sleep'
          if (src.Status != WorklistStatus.Sleep)
            dest.Wake = null;

          // Map XmlFields and DataFields
          dest.ItemReferences = src.ItemReferences;
          // Uses the static Mapper, so the DataField maps must be registered there; each entry's
          // Value comes from the field's DefaultValue.
          dest.ActivityDataFields = Mapper.Map<IEnumerable<DataField>, IEnumerable<UserDefinedDataField>>(src.ActivityDataFields);
          dest.InstanceDataFields = Mapper.Map<IEnumerable<DataField>, IEnumerable<UserDefinedDataField>>(src.WorkflowInstanceDataFields);
          dest.InstanceXmlFields = src.WorkflowInstanceXmlFields;

          // if CustomActions are Any, create dictionary of custom actions
          if (src.CustomActions != null && src.CustomActions.Any())
          {
            // ToDictionary throws on two custom actions with the same name; with none,
            // CustomActions is left as the ignored default.
            dest.CustomActions = src.CustomActions.ToDictionary(ca => ca.Name, ca => new TaskCustomAction
            {
              Batchable = ca.Batchable
            });
          }
        });
    }
  }
}
