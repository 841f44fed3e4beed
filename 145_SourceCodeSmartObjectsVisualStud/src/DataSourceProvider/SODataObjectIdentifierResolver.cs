using System;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;
using Microsoft.VisualStudio.OLE.Interop;
using SourceCode.Data.Common;

namespace SourceCode.SmartObjects.VisualStudio.DataSourceProvider
{
    /// <summary>
    /// Resolver for data object identifiers.
    /// </summary>
    internal sealed class SODataObjectIdentifierResolver : DataObjectIdentifierResolver, IObjectWithSite
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SODataObjectIdentifierResolver"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public SODataObjectIdentifierResolver(DataConnection connection)
        {
        }

        /// <summary>
        /// Quicks the expand identifier.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="partialIdentifier">The partial identifier.</param>
        /// <returns>An object that represents the expanded identifier.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="typeName"/> is a <strong>null</strong>.
        /// or
        /// <paramref name="partialIdentifier"/> is a <strong>null</strong>.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">The partial identifier has more parts than the type allows.</exception>
        protected override object[] QuickExpandIdentifier(string typeName, object[] partialIdentifier)
        {
            // Expands a partial identifier to the full layout for its type.
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            if (partialIdentifier == null)
            {
                throw new ArgumentNullException("partialIdentifier");
            }

            // Lengths come from GetIdentifierLength: tables and procedures have 3 parts, while
            // columns and parameters have 4.
            int length = GetIdentifierLength(typeName);

            if (length < 0)
            {
                throw new NotSupportedException();
            }

            object[] identifier = new object[length];

            if (length == 0)
            {
                return identifier;
            }

            // Catalog - All nodes are located within the "so" Catalog
            if (length > 0)
            {
                identifier[0] = "so";
            }

            // Schema - SmartObjects have no schema
            if (length > 1)
            {
                identifier[1] = null;
            }

            if (typeName == "StoredProcedure" || typeName == "Table")
            {
                // Tables and procedures read their name from the last element of
                // partialIdentifier.
                identifier[2] = StrUtils.GetValidIdentifier(partialIdentifier[partialIdentifier.Length - 1].ToString());
            }
            else
            {
                if (partialIdentifier.Length > length)
                {
                    throw new System.InvalidOperationException();
                }

                // The given parts are right-aligned; for example, two parts into a length of 4
                // fill slots 2 and 3, and slots 0 and 1 keep "so" and null unless overwritten.
                partialIdentifier.CopyTo(identifier, length - partialIdentifier.Length);
            }

            return identifier;
        }

        /// <summary>
        /// Quick contract the identifier.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="fullIdentifier">The full identifier.</param>
        /// <returns>An object that represents full contract identifier.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="typeName"/> is a <strong>null</strong>.
        /// or
        /// <paramref name="fullIdentifier"/> is a <strong>null</strong>.
        /// </exception>
        protected override object[] QuickContractIdentifier(string typeName, object[] fullIdentifier)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            if (fullIdentifier == null)
            {
                throw new ArgumentNullException("fullIdentifier");
            }

            // A null type name has already thrown, so this only catches the empty type name.
            if (string.IsNullOrEmpty(typeName))
            {
                return base.QuickContractIdentifier(typeName, fullIdentifier);
            }

            // One part or fewer is already as short as it can get.
            if (fullIdentifier.Length < 2)
            {
                return fullIdentifier;
            }

            object[] result = null;

            if (typeName == "StoredProcedure" || typeName == "Table")
            {
                // Tables and procedures contract to just their unquoted name at index 2.
                result = new object[1];
                result[0] = StrUtils.RemoveQuotes(fullIdentifier[2].ToString());
            }
            else
            {
                int length = GetIdentifierLength(typeName);

                if (length < 0)
                {
                    throw new NotSupportedException();
                }

                result = new object[length];

                if (length > fullIdentifier.Length)
                {
                    throw new NotSupportedException();
                }

                // The last length parts are kept, after which the catalog and schema slots are
                // reset.
                fullIdentifier.CopyTo(result, fullIdentifier.Length - length);

                if (length > 0)
                {
                    result[0] = "so";
                }

                if (length > 1)
                {
                    result[1] = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the length of the identifier.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <returns>
        /// The number of identifier parts for an object.
        /// </returns>
        public static int GetIdentifierLength(string typeName)
        {
            // Returns the number of identifier parts for a type, with 0 for the root and -1 for an
            // unsupported type.
            switch (typeName)
            {
                case "":
                    return 0;
                case "Table":
                    return 3;
                case "TableColumn":
                    return 4;
                case "StoredProcedure":
                    return 3;
                case "StoredProcedureParameter":
                case "StoredProcedureColumn":
                    return 4;
            }

            return -1;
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
