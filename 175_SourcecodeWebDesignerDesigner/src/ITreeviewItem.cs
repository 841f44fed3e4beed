/*
 * Node contract for a tree view: a heading, attached data and child nodes.
 */
using System.Collections.Generic;

namespace Sourcecode.WebDesigner.Designer
{
    public interface ITreeviewItem
    {
        string Heading { get; }
        object Data { get; }
        List<ITreeviewItem> Items { get; }
    }
}
