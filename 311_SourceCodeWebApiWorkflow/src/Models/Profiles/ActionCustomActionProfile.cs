/*
 * Registers an AutoMapper map from IAction to CustomAction, named through the ApiProfile base.
 */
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
