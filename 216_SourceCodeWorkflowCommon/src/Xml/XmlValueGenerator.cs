using System.Collections;

namespace SourceCode.Workflow.Common.Xml
{
    /// <summary>
    /// Base of the generators that make a sample value for an XML Schema type.
    /// </summary>
    abstract class XmlValueGenerator
    {
        /// <summary>
        /// The values an enumeration facet allows; null when the type has none.
        /// </summary>
        protected ArrayList AllowedValues;

        /// <summary>
        /// How many values have been generated so far.
        /// </summary>
        protected int occurNum;

        public abstract string GenerateValue();
    }
}
