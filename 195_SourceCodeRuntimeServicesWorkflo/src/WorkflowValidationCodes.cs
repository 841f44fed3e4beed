/*
 * Holds numeric workflow validation codes, numbered one after another from 2000, as static
 * readonly fields rather than constants.
 */
namespace SourceCode.Runtime.Services.Workflow
{
  public class WorkflowValidationCodes
  {
    public static readonly int InvalidSystemName = 2000;
    public static readonly int UnsupportedFrameworkVersion = 2001;
    public static readonly int UnsupportedEventTypes = 2002;
    public static readonly int ProjectReferences = 2003;
    public static readonly int IncompatibleWorkflow = 2004;
    public static readonly int IncompatibleCustomization = 2005;
  }
}
