/*
 * Shared JavaScript script-tag strings, each ending in a newline, meant to be placed around script
 * text.
 */
using System;

namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
  public class CodeBlock
  {
    public static readonly string JS_BEGIN_SCRIPT = "<script language=\"javascript\" type=\"text/javascript\">" + Environment.NewLine;
    public static readonly string JS_END_SCRIPT = "</script>" + Environment.NewLine;
  }
}
