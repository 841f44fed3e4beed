/*
 * Tree node: heading text, an attached data object and nested child nodes.
 */
using System.Collections.Generic;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Client
{
    public interface ITreeViewItem
    {
        string Heading { get; }
        object Data { get; }
        List<ITreeViewItem> Items { get; }
    }
}
