using System.Xml.Serialization;

namespace SourceCode.Install.Common.ExchangeWeb
{
    /// <summary>
    /// The sets of properties a response may carry.
    /// </summary>
    [XmlType(Namespace = ExchangeServiceBinding.Types)]
    public enum DefaultShapeNamesType
    {
        IdOnly,
        Default,
        AllProperties
    }
}
