/*
 * Maps workflow process data into definition models. An instance becomes a WorkflowDefinition
 * whose SystemName comes from FullName and whose item references are parsed from its XML fields.
 */
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Workflow.Management;
using System.Collections.Generic;

namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
    using AutoMapper;
    using app = Utils.ClientWorkflowUtils;

    public class WorkflowDefinitionProfile : ApiProfile
    {
        public WorkflowDefinitionProfile()
        {
            this.CreateMap<IProcessInstance, WorkflowDefinition>()
                .ForMember(dest => dest.SystemName, opt => opt.MapFrom(src => src.FullName))
                .AfterMap((src, dest) =>
                {
                    // Uses the static Mapper, so its global configuration must include the
                    // IXmlFields-to-list map.
                    dest.ItemReferences = AutoMapper.Mapper.Map<IXmlFields, List<ItemReference>>(src.XmlFields);
                });

            // DataType holds the name of the type GetFrameworkType resolves from ValueType, and
            // ReverseMap copies DefaultValue back into Value.
            this.CreateMap<IDataField, DataField>()

                .ForMember(dest => dest.DataType, opt => opt.MapFrom(src => app.GetFrameworkType(src.ValueType).Name))
                .ForMember(dest => dest.DefaultValue, opt => opt.MapFrom(src => src.Value))
                .ReverseMap()
                .ForMember(dest => dest.Value, opt => opt.MapFrom(src => src.DefaultValue));
        }
    }
}
