/*
 * AutoMapper profile that maps IAction to CustomAction by matching member names.
 */
using AutoMapper;
using SourceCode.Web.Api.Workflow.Interfaces;

namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
    public class ActionCustomActionProfile : ApiProfile
    {
        public ActionCustomActionProfile()
        {
            CreateMap<IAction, CustomAction>();
        }
    }
}
