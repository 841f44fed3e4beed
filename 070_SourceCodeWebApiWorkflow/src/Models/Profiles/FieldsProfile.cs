/*
 * Registers AutoMapper maps between workflow XML and data field interfaces and the API's field
 * models. Copies from interface collections to lists skip names already in the destination, while
 * the list-to-XML map writes each entry's value into the existing field of the same name and
 * rejects names it cannot find.
 */
namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;
  using AutoMapper;
  using SourceCode.Web.Api.Common;
  using SourceCode.Web.Api.Workflow.Interfaces;
  using Resources;

  public class FieldsProfile : ApiProfile
  {
    public FieldsProfile()
    {
      // XmlField
      CreateMap<IXmlField, XmlField>();

      // XmlFields Back & Forth
      CreateMap<IXmlFields, List<XmlField>>()
        .AfterMap((src, dest) =>
        {
          // Adds only names not yet in dest: with dest holding A and source A and B, only B is
          // appended.
          foreach (IXmlField f in src.Cast<IXmlField>().Where(field => !dest.Any(a => a.Name.Equals(field.Name))))
          {
            dest.Add(Mapper.Map<IXmlField, XmlField>(f));
          }
        });

      CreateMap<List<XmlField>, IXmlFields>()
        .AfterMap((src, dest) =>
        {
          src.ForEach(ir =>
          {
            // Every list entry must match an existing field by name; the first unmatched one
            // aborts the map with a 400 response, after earlier entries have already been written.
            if (!UpdateXmlFieldsWithIEnumerableXmlField(dest, ir))
            {
              throw new ApiException(HttpResponses.ItemReferenceNoXmlFields, HttpStatusCode.BadRequest);
            }
          });
        });

      // DataField
      CreateMap<IDataField, DataField>()
        .ForMember(dest => dest.DefaultValue, opt => opt.MapFrom(src => src.Value));

      // DataFields Back & Forth
      CreateMap<IDataFields, List<DataField>>()
        .AfterMap((src, dest) =>
        {
          foreach (IDataField f in src.Cast<IDataField>().Where(field => !dest.Any(a => a.Name.Equals(field.Name))))
          {
            dest.Add(Mapper.Map<IDataField, DataField>(f));
          }
        });

      CreateMap<DataField, UserDefinedDataField>()
        .ForMember(dest => dest.Value, opt => opt.MapFrom(src => src.DefaultValue));

      CreateMap<IEnumerable<DataField>, List<UserDefinedDataField>>()
        .AfterMap((src, dest) =>
        {
          dest.AddRange(src.Select(dataField => new UserDefinedDataField
          {
            Name = dataField.Name,
            Value = dataField.DefaultValue
          }));
        });

      // XmlFields Back & Forth
      CreateMap<IEnumerable<XmlField>, List<UserDefinedXmlField>>()
        .AfterMap((src, dest) =>
        {
          dest.AddRange(src.Select(s => new UserDefinedXmlField
          {
            Name = s.Name,
            Value = s.Value
          }));
        });
    }

    internal bool UpdateXmlFieldsWithIEnumerableXmlField(IXmlFields xmlFields, XmlField lstXmlField)
    {
      try
      {
        // Only the first field with the same name is updated, because the loop returns on its
        // first pass; false means no field carried that name.
        foreach (IXmlField match in xmlFields.Cast<IXmlField>().Where(xmlField => xmlField.Name == lstXmlField.Name))
        {
          match.Value = lstXmlField.Value;
          return true;
        }

        return false;
      }
      catch (Exception ex)
      {
        // Errors while reading or setting fields surface as a 500 ApiException carrying the
        // original exception.
        throw new ApiException(HttpResponses.ItemReferencesUnableToProcessXmlField, HttpStatusCode.InternalServerError, ex);
      }
    }
  }
}
