/*
 * Exposes a workflow client XmlField through explicit IXmlField members that read the wrapped
 * field. Value is the only member that also writes through.
 */
using SourceCode.Workflow.Client;
using SourceCode.Web.Api.Workflow.Interfaces;

namespace SourceCode.Web.Api.Workflow.Wrappers
{
    public class XmlFieldWrapper : IXmlField
    {
        public XmlFieldWrapper() { }

        /// <summary>
        /// Both constructors are public; the parameterless one leaves XmlField null, so any member
        /// read then throws NullReferenceException.
        /// </summary>
        public XmlFieldWrapper(XmlField xmlField) => XmlField = xmlField;

        internal XmlField XmlField { get; set; }

        /// <summary>
        /// Because these members are explicit, they can be reached only through an IXmlField
        /// reference, not through a variable typed as XmlFieldWrapper.
        /// </summary>
        string IXmlField.Category { get => XmlField.Category; set => throw new System.NotImplementedException(); }
        bool IXmlField.Hidden { get => XmlField.Hidden; set => throw new System.NotImplementedException(); }
        string IXmlField.MetaData { get => XmlField.MetaData; set => throw new System.NotImplementedException(); }
        string IXmlField.Name { get => XmlField.Name; set => throw new System.NotImplementedException(); }
        string IXmlField.Schema { get => XmlField.Schema; set => throw new System.NotImplementedException(); }
        /// <summary>
        /// Assigning Value changes the underlying XmlField directly; the wrapper keeps no copy.
        /// </summary>
        string IXmlField.Value { get => XmlField.Value; set => XmlField.Value = value; }
        string IXmlField.Xsl { get => XmlField.Xsl; set => throw new System.NotImplementedException(); }
    }
}
