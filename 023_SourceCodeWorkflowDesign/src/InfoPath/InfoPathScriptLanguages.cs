/*
 * Three script languages, matching the members of FormTemplate's ProgrammingLanguages.
 */
namespace SourceCode.Workflow.Design.InfoPath
{
    public enum InfoPathScriptLanguages : int
    {
        jscript,
        managedCode,
        other,
    }
}
