using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// A complex type in the deployment summary, shown by its display name.
    /// </summary>
    internal class SummaryViewComplexTypeNode : SummaryViewNodeBase
    {
        public SummaryViewComplexTypeNode(ComplexType complexType) : base(complexType)
        {
            Name = GetDisplayNameFromItem(complexType);
        }

        /// <summary>
        /// The item's display name, or its name when it has none.
        /// </summary>
        public static string GetDisplayNameFromItem(ComplexType complexType)
        {
            return string.IsNullOrEmpty(complexType.DisplayName) ? complexType.Name : complexType.DisplayName;
        }
    }
}
