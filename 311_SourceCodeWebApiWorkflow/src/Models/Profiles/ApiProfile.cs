/*
 * Base AutoMapper profile whose ProfileName is the runtime class name plus "preview", for example
 * ActionCustomActionProfilepreview.
 */
using AutoMapper;

namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
    public abstract class ApiProfile : Profile
    {
        protected string Name
        {
            get { return GetType().Name; }
        }

        public override string ProfileName
        {
            get { return Name + "preview"; }
        }
    }
}
