/*
 * Registers a default name-based AutoMapper map from a user sleep request onto a worklist item.
 */
namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
  using AutoMapper;
  using SourceCode.Web.Api.Workflow.Interfaces;

  public class UserDefinedSleepProfile : ApiProfile
  {
    /// <inheritdoc />
    public UserDefinedSleepProfile() => CreateMap<UserDefinedSleep, IWorklistItem>();
  }
}
