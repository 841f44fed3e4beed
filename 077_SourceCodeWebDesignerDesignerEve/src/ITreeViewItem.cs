/*
 * Contract for a tree node: a heading, a data object and child nodes of the same type.
 */
using System.Windows;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Designer.Events
{
    public interface ITreeViewItem
    {
        string Heading { get; }
        object Data { get; }
        List<ITreeViewItem> Items { get; }
    }
}
