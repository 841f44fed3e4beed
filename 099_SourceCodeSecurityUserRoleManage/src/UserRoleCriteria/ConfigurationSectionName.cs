/*
 * Two string constants naming configuration sections: the providers list and the service section.
 */
namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
  public class ConfigurationSectionName
  {
    public const string PROVIDERS = "providers";
    public const string SUB_SONIC_SERVICE = "SubSonicService";
  }
}
