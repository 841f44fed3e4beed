/*
 * Describes one search criterion for the report server's SOAP search as an XML-serializable type,
 * with enums for how a value is matched and how conditions are combined.
 */
using System;
using System.Xml.Serialization;

namespace SourceCode.WorkSpace.Web.rptService
{
    /// <summary>
    /// A condition on a property of the items the report server searches.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ReportingService2005.Namespace)]
    public class SearchCondition
    {
        public ConditionEnum Condition { get; set; }

        /// <summary>
        /// XmlSerializer writes Condition only while this is true, so setting Condition alone
        /// leaves it out of the request.
        /// </summary>
        [XmlIgnore]
        public bool ConditionSpecified { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = ReportingService2005.Namespace)]
    public enum ConditionEnum
    {
        Contains,
        Equals
    }

    [Serializable]
    [XmlType(Namespace = ReportingService2005.Namespace)]
    public enum BooleanOperatorEnum
    {
        And,
        Or
    }
}
