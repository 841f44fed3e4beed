using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Wizards.SharePoint.Common
{
    /// <summary>
    /// Tests on the parts of the K2 fields the SharePoint wizards' value controls edit.
    /// </summary>
    public static class K2FieldAssist
    {
        /// <summary>
        /// True when the part is a typed-in value (not a field, SmartObject or other reference).
        /// </summary>
        public static bool IsValueTypePart(K2FieldPart part)
        {
            return part is ValueTypePart;
        }
    }
}
