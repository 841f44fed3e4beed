/*
 * Hosting environments; StandAlone is the default value, 0.
 */
namespace SourceCode.Designer.Client
{
  public enum HostEnvironment
  {
    StandAlone,
    SmartForms,
    SharePoint15
  }
}
