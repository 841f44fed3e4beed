/*
 * Preparation hooks for build, code files and packaging, which returns strings.
 */
namespace SourceCode.Workflow.Authoring
{
  public interface IExtenderConfigProvider
  {
    void PrepareConfigurationForBuild();
    void PrepareCodeFiles();
    string[] PrepareForPackaging();
  }
}
