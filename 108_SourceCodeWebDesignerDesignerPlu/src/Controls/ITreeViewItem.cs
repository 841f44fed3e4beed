/*
 * Tree node with heading, attached data and child nodes of the same interface.
 */
using System.Collections.Generic;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public interface ITreeViewItem
    {
        string Heading { get; }
        object Data { get; }
        List<ITreeViewItem> Items { get; }
    }
}
