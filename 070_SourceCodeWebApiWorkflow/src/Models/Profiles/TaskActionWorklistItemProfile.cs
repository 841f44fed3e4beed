/*
 * Maps a TaskAction request onto a worklist item by writing its user-supplied values into fields
 * the item already has, then merging any item references into the process XML fields.
 * Process-instance fields take values from the instance lists and activity-destination fields from
 * the activity lists; a source name with no counterpart on the item is ignored. Item references
 * given without process XML fields are rejected with a 400 response.
 */
namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
  using System.Linq;
  using AutoMapper;
  using Api.Common;
  using Interfaces;
  using Resources;
  using System.Net;

  public class TaskActionWorklistItemProfile : ApiProfile
  {
    public TaskActionWorklistItemProfile()
    {
      CreateMap<TaskAction, IWorklistItem>().AfterMap(
        (src, dest) =>
        {
          // DataField
          if (dest.ProcessInstance?.DataFields != null)
          {
            if (dest.ProcessInstance?.DataFields.Count > 0)
            {
              // Each destination field looks up the first source entry with the same name; fields
              // without one keep their value. With item fields A and B and source B and C, only B
              // changes.
              foreach (UserDefinedDataField ud in dest.ProcessInstance.DataFields.Cast<IDataField>().Select(field => src.InstanceDataFields.FirstOrDefault(f => f.Name.Equals(field.Name))).Where(df => df != null))
              {
                dest.ProcessInstance.DataFields[ud.Name].Value = ud.Value;
              }
            }
          }

          // XmlField
          if (dest.ProcessInstance?.XmlFields != null)
          {
            if (dest.ProcessInstance?.XmlFields.Count > 0)
            {
              foreach (UserDefinedXmlField ud in dest.ProcessInstance.XmlFields.Cast<IXmlField>().Select(field => src.InstanceXmlFields.FirstOrDefault(f => f.Name.Equals(field.Name))).Where(xf => xf != null))
              {
                dest.ProcessInstance.XmlFields[ud.Name].Value = ud.Value;
              }
            }
          }

          // sets the values if tyey are not null in the dest already
          if (dest.ActivityInstanceDestination?.DataFields != null)
          {
            if (dest.ActivityInstanceDestination?.DataFields.Count > 0)
            {
              // Same name matching as above, against the activity lists and the destination
              // activity's fields.
              foreach (UserDefinedDataField ud in dest.ActivityInstanceDestination.DataFields.Cast<IDataField>().Select(field => src.ActivityDataFields.FirstOrDefault(f => f.Name.Equals(field.Name))).Where(df => df != null))
              {
                dest.ActivityInstanceDestination.DataFields[ud.Name].Value = ud.Value;
              }
            }
          }

          // XmlField
          if (dest.ActivityInstanceDestination?.XmlFields != null)
          {
            if (dest.ActivityInstanceDestination?.XmlFields.Count > 0)
            {
              foreach (UserDefinedXmlField ud in dest.ActivityInstanceDestination.XmlFields.Cast<IXmlField>().Select(field => src.ActivityXmlFields.FirstOrDefault(f => f.Name.Equals(field.Name))).Where(xf => xf != null))
              {
                dest.ActivityInstanceDestination.XmlFields[ud.Name].Value = ud.Value;
              }
            }
          }

          // If any item references are provided then they will be applied to the process after performing all other actions
          if (src.ItemReferences == null || !src.ItemReferences.Any())
          {
            return;
          }

          if (dest.ProcessInstance?.XmlFields == null)
          {
            throw new ApiException(HttpResponses.ItemReferenceNoXmlFields, HttpStatusCode.BadRequest);
          }

          // Runs after the XML values were overwritten above, so each merge starts from the
          // caller's XML value rather than the stored one.
          foreach (IXmlField f in dest.ProcessInstance.XmlFields)
          {
            // The whole item reference list is merged into each process XML field's own value.
            f.Value = Common.MergeItemReferencesWithPriority(f.Value, src.ItemReferences.ToList());
          }
        });
    }
  }
}
