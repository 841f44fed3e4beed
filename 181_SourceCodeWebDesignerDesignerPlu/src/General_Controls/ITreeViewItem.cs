/*
 * Tree node contract: a heading, attached data and child nodes.
 */
using System.Collections.Generic;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls
{
    public interface ITreeViewItem
    {
        string Heading { get; }
        object Data { get; }
        List<ITreeViewItem> Items { get; }
    }
}
