/*
 * Registers a default name-based AutoMapper map from a user redirect request onto a worklist item.
 */
namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
  using AutoMapper;
  using SourceCode.Web.Api.Workflow.Interfaces;

  public class UserDefinedRedirectProfile : ApiProfile
  {
    /// <inheritdoc />
    public UserDefinedRedirectProfile() => CreateMap<UserDefinedRedirect, IWorklistItem>();
  }
}
