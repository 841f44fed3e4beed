/*
 * A named XML field whose value is a delegate that returns an XmlReader when invoked.
 */
using System;
using System.Xml;

namespace SourceCode.Client.Workflow
{
    public interface IXmlField
    {
        string Name { get; }

        Func<XmlReader> Value { get; set; }
    }
}
