using System;
using System.Linq;
using System.Net;
using AutoMapper;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Web.Api.Workflow.Resources;
using Client = SourceCode.Workflow.Client;

namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
    /// <summary>
    /// Profile that copies API-side process instance values onto engine client process instances,
    /// and extracts item references from XML fields.
    /// </summary>
    public class UserDefinedWorkflowInstanceProfile : ApiProfile
    {
        public UserDefinedWorkflowInstanceProfile()
        {
            /*MEMO
            Where possible, explicitly project what you want to flattened version and avoid the 'Ambiguous Because Empty Space' ... 
            the situation where you can have a destination property called ClassName and a set of source properties 'Class_ClassName', 'Class_Name', 'Class' and 'Name'  ... 
            you'll never know which property will be chosen with the default Automapper behaviour.  So prevent that from happening, first explicitly ignore undesirable properties on destination
            and then give automapper the  absolute direction on how to project the destination properties with a known source object and the expected properties you need to populate... 
            so be explicit where you can, especially if message has nested objects.
           
           source property:
              Item.ItemReferences.ItemReference.Name

                             flatten to
           
              Destination property:
              ItemReferenceName

           */

            #region UserDefinedWorkflowInstance
            this.CreateMap<IProcessInstance, Client.ProcessInstance>()//Always pass in the Interface type, automapper should be able to auto inherit the configuration of the implementing classes, which would essentialy be what we're projecting against
                .ForMember(dest => dest.DataFields, opt => opt.Ignore()) //ignore default mapping for property containing different data
                .ForMember(dest => dest.XmlFields, opt => opt.Ignore())
                .AfterMap((src, dest) => //take advantage of client object map default mechanism, ignore the name matching mapper and apply our own logic to correctly projecting xmlfield data
                {
                    // With no source data fields the destination keeps whatever data field values
                    // it already had.
                    if (src.DataFields == null || src.DataFields.Count == 0)
                        return;
                    // Only fields already present on the destination are written; source names the
                    // destination lacks are skipped, since indexing by an unknown name is not
                    // attempted. Name matching is case-sensitive.
                    foreach (var field in src.DataFields.Cast<IDataField>().Where(field => dest.DataFields.Cast<Client.DataField>().Any(p => p.Name.Equals(field.Name, StringComparison.InvariantCulture))))
                        dest.DataFields[field.Name].Value = field.Value;
                })
                .AfterMap((src, dest) =>
                {
                    // A destination without XML fields is treated as a bad request even when the
                    // source has none, because item references cannot be stored there.
                    if (src.XmlFields == null || src.XmlFields.Count == 0 || dest?.XmlFields == null)
                    {
                        //Hitting this condition and not building XmlFields is for the case of a process that doesn't have item refs, so there are no custom xml fields.  If itemrefs are wanted we can build them later.
                        if (dest?.XmlFields == null)
                            throw new ApiException(HttpResponses.ItemReferenceNoXmlFields, HttpStatusCode.BadRequest);

                        // Source without XML fields leaves the destination XML fields untouched.
                        return;
                    }

                    // As with data fields, only XML fields the destination already defines receive
                    // a value, matched case-sensitively by name.
                    foreach (var field in src.XmlFields.Cast<IXmlField>().Where(field => dest.XmlFields.Cast<Client.XmlField>().Any(p => p.Name.Equals(field.Name, StringComparison.InvariantCulture))))
                        dest.XmlFields[field.Name].Value = field.Value;

                });
            #endregion UserDefinedWorkflowInstance

            // Only fields named ITEMREFERENCES, in any casing, contribute; references from several
            // such fields are appended in source order.
            this.CreateMap<System.Collections.Generic.IEnumerable<UserDefinedXmlField>, System.Collections.Generic.List<ItemReference>>()
                .AfterMap((src, dest) =>
                {
                    foreach (var u in src.Where(udf => udf.Name.Equals("ITEMREFERENCES", StringComparison.InvariantCultureIgnoreCase)))
                        dest.AddRange(Common.ExtractItemReferences(u.Value));
                });

            // A single field not named ITEMREFERENCES leaves the list unchanged.
            this.CreateMap<UserDefinedXmlField, System.Collections.Generic.List<ItemReference>>()
                .AfterMap((src, dest) =>
                {
                    if (src.Name.Equals("ITEMREFERENCES", StringComparison.InvariantCultureIgnoreCase))
                        dest.AddRange(Common.ExtractItemReferences(src.Value));
                });


            // If the string yields no item reference the destination keeps its default values.
            this.CreateMap<string, ItemReference>()
                .AfterMap((src, dest) =>
                {
                    var temp = Common.ExtractItemReference(src);
                    // Each property is copied onto the existing destination rather than replacing
                    // it, because AfterMap cannot swap the destination object.
                    if (temp == null) return;

                    dest.Name = temp.Name;
                    dest.DisplayName = temp.DisplayName;
                    dest.XmlContent = temp.XmlContent;
                    dest.Items = temp.Items;
                    dest.Primary = temp.Primary;
                    dest.Settings = temp.Settings;
                    dest.Type = temp.Type;
                });
        }
    }
}
