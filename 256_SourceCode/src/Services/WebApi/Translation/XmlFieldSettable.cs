/*
 * Pairs an XML field name with a delegate that opens an XmlReader over its value.
 */
using System;
using System.Xml;
using SourceCode.Client;
using SourceCode.Client.Workflow;

namespace SourceCode.Services.WebApi.Translation
{
    internal class XmlFieldSettable : IXmlField
    {
        public string Name { get; set; }
        public Func<XmlReader> Value { get; set; }
    }
}
