/*
 * Registers a plain AutoMapper conversion from Task to TaskLite, matching properties by name.
 */
namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
    using AutoMapper;

    public class TaskTaskLiteProfile : ApiProfile
    {
        public TaskTaskLiteProfile()
        {
            //map object 
            this.CreateMap<Task, TaskLite>();
        }
    }
}
