using SourceCode.ComponentModel;
using System;
using System.IO;

namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>
    /// Provides access to a <see cref="ComplexType"/> definition in raw format.
    /// </summary>
    internal class ComplexTypeDefinitionProvider : IDefinitionProvider
    {
        #region IDefinitionProvider Members

        /// <summary>
        /// Returns the raw XML definition as a <see cref="string"/> of a
        /// <see cref="ComplexType"/>.
        /// </summary>
        /// <paramref name="complexType">A <see cref="ComplexType"/> object.</paramref>
        /// <returns>The raw <see cref="ComplexType"/> XML definition.</returns>
        public string GetDefinition(ComplexType complexType)
        {
            // A null type or a null Definition is rejected before any stream is opened.
            if (complexType == null)
                throw new ArgumentNullException("complexType");

            if (complexType.Definition == null)
                throw new ArgumentOutOfRangeException("complexType.Definition");

            string result = null;
            // The using block closes the stream even if the string conversion throws.
            using (Stream stream = complexType.Definition.OpenRead())
                result = Extensions.ConvertToString(stream);

            return result;
        }
        #endregion
    }
}
