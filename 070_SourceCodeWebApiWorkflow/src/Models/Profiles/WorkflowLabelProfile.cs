using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Workflow.Management;

namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
    using AutoMapper;

    /// <summary>
    /// auto mapping configuration for definition section
    /// </summary>
    public class WorkflowLabelProfile : ApiProfile
    {
        /// <summary>
        /// Maps an engine process to a label: the process set id becomes the label Id, and the
        /// process id becomes the default version id.
        /// </summary>
        public WorkflowLabelProfile()
        {
            //processsetid        = DefaultProcessID
            //(newest) process id = default version id
            //proc.fullname = systemname
            //proc.name = displayname

            this.CreateMap<IProcess, WorkflowLabel>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.ProcSetID))
                .ForMember(dest => dest.DefaultVersionId, opt => opt.MapFrom(src => src.ProcID))
                .ForMember(dest => dest.SystemName, opt => opt.MapFrom(src => src.FullName));
        }
    }
}
