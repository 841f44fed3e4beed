using SourceCode.Web.Api.Workflow.Interfaces;

namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
    using AutoMapper;

    /// <summary>
    /// auto mapping configuration for definition section
    /// </summary>
    public class UserProfile : ApiProfile
    {
        /// <summary>
        /// Property names match, so default name-based mapping is used.
        /// </summary>
        public UserProfile()
        {
            //map object 
            this.CreateMap<IUser, User>();
        }
    }
}
