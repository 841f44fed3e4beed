using System;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;
using Microsoft.VisualStudio.OLE.Interop;

namespace SourceCode.SmartObjects.VisualStudio.DataSourceProvider
{
    /// <summary>
    /// Comparer for smart objects data objects.
    /// </summary>
    /// <devremarks>
    /// Inherits from AdoDotNetObjectItemComparer, which derives from DataObjectItemComparer.
    /// AdoDotNetObjectItemComparer is a sample implementation provided by the VS team that
    /// supports enumeration of .NET data provider objects.  It also supports Microsoft Providers
    /// in general, overriding methods in DataObjectItemComparer as necessary.
    /// </devremarks>
    internal sealed class SODataObjectItemComparer : AdoDotNetObjectItemComparer, IObjectWithSite
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SODataObjectItemComparer"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public SODataObjectItemComparer(DataConnection connection)
            : base(connection)
        {
        }

        /// <summary>
        /// Compares the specified type name.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="identifierPart">The identifier part.</param>
        /// <param name="value">The value.</param>
        /// <returns>A value indicating whether the specified <c>Nullable</c> values are the same.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="typeName"/> is a <strong>null</strong>.</exception>
        public override int Compare(string typeName, object[] identifier, int identifierPart, object value)
        {
            // Compares one identifier part with a value, ignoring case under the current culture.
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            string actualValue = string.Empty;
            string desiredValue = string.Empty;
            // A null part or null value is compared as an empty string, so null and "" are treated
            // as equal.
            if (identifier[identifierPart] != null)
            {
                actualValue = identifier[identifierPart].ToString();
            }

            if (value != null)
            {
                desiredValue = value.ToString();
            }

            return string.Compare(actualValue, desiredValue, StringComparison.CurrentCultureIgnoreCase);
        }

        void IObjectWithSite.GetSite(ref Guid riid, out IntPtr ppvSite)
        {
            ppvSite = IntPtr.Zero;
        }

        void IObjectWithSite.SetSite(object pUnkSite)
        {
        }
    }
}
