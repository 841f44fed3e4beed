using System;
using System.ComponentModel.Design;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Summary description for DragDropEffects.
    /// </summary>
    [Flags]
    public enum DragDropEffects
    {
        /// <summary>
        /// The None.
        /// </summary>
        None = 0,
        /// <summary>
        /// The Copy.
        /// </summary>
        Copy = 1,
        /// <summary>
        /// The Move.
        /// </summary>
        Move = 2,
        /// <summary>
        /// The Link.
        /// </summary>
        Link = 4,
        /// <summary>
        /// The Scroll.
        /// </summary>
        Scroll = unchecked((int)0x80000000),
        /// <summary>
        /// The All.
        /// </summary>
        All = Copy | Move | Scroll,
    }
}
