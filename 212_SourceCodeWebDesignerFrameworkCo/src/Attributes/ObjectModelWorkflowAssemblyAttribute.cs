/*
 * Assembly-level attribute that stores two folder strings, one for C# and one for TypeScript. The
 * constructor sets both, and the public setters let either be replaced later.
 */
using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ObjectModelWorkflowAssemblyAttribute : Attribute
    {
        public ObjectModelWorkflowAssemblyAttribute(string csharpFolder, string tsFolder)
        {
            CSharpFolder = csharpFolder;
            TSFolder = tsFolder;
        }
        public string CSharpFolder { get; set; }

        public string TSFolder { get; set; }
    }
}
