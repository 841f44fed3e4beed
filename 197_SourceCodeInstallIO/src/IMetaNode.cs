/*
 * Contract for a handler, named by LocalName, that executes against an XElement and reports a
 * bool.
 */
using System;
using System.Xml.Linq;

namespace SourceCode.Install.IO
{
    public interface IMetaNode
    {
        string LocalName { get; }
        bool Execute(PatchInformation patchInfo, XElement node, XContainer container, Action<XNode> append);
    }
}
