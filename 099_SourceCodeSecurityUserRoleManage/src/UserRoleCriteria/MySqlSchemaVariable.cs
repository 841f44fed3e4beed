/*
 * Defines the question-mark prefix placed before MySQL query parameter names.
 */
namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
  public class MySqlSchemaVariable
  {
    public const string PARAMETER_PREFIX = "?";
  }
}
