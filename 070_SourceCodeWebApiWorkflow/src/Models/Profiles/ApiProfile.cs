/*
 * Names each derived AutoMapper profile after its runtime class plus "v1", e.g. FieldsProfilev1.
 */
namespace SourceCode.Web.Api.Workflow.Models.Profiles
{
  using AutoMapper;

  public abstract class ApiProfile : Profile
  {
    /// <inheritdoc />
    public override string ProfileName => Name + "v1";

    protected string Name => GetType().Name;
  }
}
