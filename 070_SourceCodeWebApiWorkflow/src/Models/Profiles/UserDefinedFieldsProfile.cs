/*
 * Maps workflow XML and data fields, singly and as collections, to user-defined name/value
 * entries. The collection maps append each source field whose name is not already in the
 * destination list, converting it with the single-field map through the static Mapper.
 */
namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
  using System.Collections.Generic;
  using System.Linq;
  using AutoMapper;
  using SourceCode.Web.Api.Workflow.Interfaces;

  public class UserDefinedFieldsProfile : ApiProfile
  {
    public UserDefinedFieldsProfile()
    {
      // XmlField
      CreateMap<IXmlField, UserDefinedXmlField>()
        .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Name))
        .ForMember(dest => dest.Value, opt => opt.MapFrom(src => src.Value));

      // XmlFields
      CreateMap<IXmlFields, List<UserDefinedXmlField>>()
        .AfterMap((src, dest) =>
        {
          foreach (IXmlField f in src.Cast<IXmlField>().Where(field => !dest.Any(a => a.Name.Equals(field.Name))))
          {
            dest.Add(Mapper.Map<IXmlField, UserDefinedXmlField>(f));
          }
        });

      // DataField
      CreateMap<IDataField, UserDefinedDataField>()
        .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Name))
        .ForMember(dest => dest.Value, opt => opt.MapFrom(src => src.Value));

      // DataFields
      CreateMap<IDataFields, List<UserDefinedDataField>>()
        .AfterMap((src, dest) =>
        {
          // Because the filter runs lazily while dest grows, a name repeated in the source is
          // added only once.
          foreach (IDataField f in src.Cast<IDataField>().Where(field => !dest.Any(a => a.Name.Equals(field.Name))))
          {
            dest.Add(Mapper.Map<IDataField, UserDefinedDataField>(f));
          }
        });
    }
  }
}
