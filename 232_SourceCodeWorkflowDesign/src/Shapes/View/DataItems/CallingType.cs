using System;

namespace SourceCode.Workflow.Design.Shapes.View.DataItems
{
    /// <summary>
    /// This enum specifies the calling type of a sub process item
    /// </summary>
    public enum CallingType
    {
        /// <summary>
        /// Single
        /// </summary>
        Single = 0,
        /// <summary>
        /// Multiple
        /// </summary>
        Multiple,
        CallProcessSet,
        CallSubProcess
    }
}
