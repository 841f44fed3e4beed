using System;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;
using Microsoft.VisualStudio.OLE.Interop;
using SourceCode.Data.Common;

namespace SourceCode.SmartObjects.VisualStudio.DataSourceProvider
{
    /// <summary>
    /// Converter for data object identifiers.
    /// </summary>
    internal sealed class SODataObjectIdentifierConverter : AdoDotNetObjectIdentifierConverter, IObjectWithSite
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SODataObjectIdentifierConverter"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public SODataObjectIdentifierConverter(DataConnection connection)
            : base(connection)
        {
        }

        /// <summary>
        /// Splits into parts.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="identifier">The identifier.</param>
        /// <returns>An array of strings.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="typeName"/> is a <strong>null</strong>.
        /// or
        /// <paramref name="identifier"/> is a <strong>null</strong>.
        /// </exception>
        protected override string[] SplitIntoParts(string typeName, string identifier)
        {
            // Splits a dotted identifier into the fixed part layout of catalog, schema and name.
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            // An empty identifier counts as a null identifier here.
            if (string.IsNullOrEmpty(identifier))
            {
                throw new ArgumentNullException("identifier");
            }

            string[] tempParts = Regex.Split(StrUtils.RemoveQuotes(identifier), "\\.");

            if (tempParts.Length == 0)
            {
                throw new NotSupportedException();
            }

            // A type name unknown to the resolver gives -1 and is rejected below.
            int length = SODataObjectIdentifierResolver.GetIdentifierLength(typeName);

            if (length < 0)
            {
                throw new NotSupportedException();
            }

            string[] parts = new string[length];

            if (length == 0)
            {
                return parts;
            }

            // Catalog - All nodes are located within the "so" Catalog
            if (length > 0)
            {
                parts[0] = "so";
            }

            // Schema - SmartObjects have no schema
            if (length > 1)
            {
                parts[1] = null;
            }

            string tableName;
            string procedureName;

            switch (typeName)
            {
                // Table/SO Name - All nodes are represented by the SmartObject name
                case "Table":
                    {
                        tableName = string.Empty;

                        // A three-part table identifier keeps its last two parts; for example,
                        // "so.Cust.List" becomes "Cust.List".
                        if (tempParts.Length == 3)
                        {
                            tableName = tempParts[1] + "." + tempParts[2];
                        }
                        else if (tempParts.Length == 2)
                        {
                            tableName = tempParts[0] + "." + tempParts[1];
                        }
                        else
                        {
                            throw new NotSupportedException();
                        }
                    }

                    parts[2] = StrUtils.GetValidIdentifier(tableName);
                    break;
                // Procedure Name - All nodes are represented by the SmartObject name
                case "StoredProcedure":
                    {
                        procedureName = string.Empty;

                        // A four-part procedure identifier keeps its last two parts; for example,
                        // "so.x.Cust.Get" becomes "Cust.Get".
                        if (tempParts.Length == 4)
                        {
                            procedureName = tempParts[2] + "." + tempParts[3];
                        }
                        else if (tempParts.Length == 2)
                        {
                            procedureName = tempParts[0] + "." + tempParts[1];
                        }
                        else
                        {
                            throw new NotSupportedException();
                        }
                    }

                    parts[2] = StrUtils.GetValidIdentifier(procedureName);
                    break;
                default:
                    {
                        // The last two parts name the parent and the child respectively.
                        if (length > 2)
                        {
                            // Here length is reused to hold the number of split parts instead of
                            // the part count for the type.
                            length = tempParts.Length;

                            if (length > 1)
                            {
                                // For example, "a.b.c" gives "b.c", and a single part is used on
                                // its own.
                                parts[2] = tempParts[length - 2] + "." + tempParts[length - 1];
                            }
                            else
                            {
                                parts[2] = tempParts[length - 1];
                            }
                        }
                        else
                        {
                            throw new NotSupportedException();
                        }
                    }

                    break;
            }

            return parts;
        }

        /// <summary>
        /// Unformats the part.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="identifierPart">The identifier part.</param>
        /// <returns>A string that represents the unformatted identifier part.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="typeName"/> is a <strong>null</strong>.</exception>
        protected override object UnformatPart(string typeName, string identifierPart)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            // An empty part becomes null rather than an empty string.
            if (string.IsNullOrEmpty(identifierPart))
            {
                return null;
            }

            return StrUtils.RemoveQuotes(identifierPart);
        }

        /// <summary>
        /// Formats the part.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="identifierPart">The identifier part.</param>
        /// <param name="withQuotes">If set to <strong>true</strong> with quotes.</param>
        /// <returns>A string that represents the formatted identifier part.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="typeName"/> is a <strong>null</strong>.</exception>
        protected override string FormatPart(string typeName, object identifierPart, bool withQuotes)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            // Null and DBNull are formatted as an empty string.
            if (identifierPart == null || identifierPart == DBNull.Value)
            {
                return string.Empty;
            }

            string[] parts;

            if (typeName == "StoredProcedure" || typeName == "Table")
            {
                parts = Regex.Split(StrUtils.RemoveQuotes(identifierPart.ToString()), "\\.");

                if (parts.Length > 1)
                {
                    // escape any closing bracket characters first
                    parts[0] = parts[0].Replace("]", "]]");
                    parts[1] = parts[1].Replace("]", "]]");

                    if (withQuotes)
                    {
                        return StrUtils.GetValidIdentifier(parts[0], parts[1]);
                    }

                    // The two-element array of nulls is passed when no quotes are wanted.
                    return StrUtils.GetValidIdentifier(parts[0], parts[1], new char?[2]);
                }

                // The catalog part "so" alone formats to empty, so it never shows up in displayed
                // names.
                if ("so".Equals(parts[0]))
                {
                    return string.Empty;
                }

                // escape any closing bracket characters first
                parts[0] = parts[0].Replace("]", "]]");

                if (withQuotes)
                {
                    return StrUtils.GetValidIdentifier(parts[0]);
                }

                return parts[0];
            }

            // escape any closing bracket characters first
            string temp = identifierPart.ToString().Replace("]", "]]");

            if (withQuotes)
            {
                return StrUtils.GetValidIdentifier(temp);
            }

            return temp;
        }

        /// <summary>
        /// The site is neither stored nor returned.
        /// </summary>
        void IObjectWithSite.GetSite(ref Guid riid, out IntPtr ppvSite)
        {
            ppvSite = IntPtr.Zero;
        }

        void IObjectWithSite.SetSite(object pUnkSite)
        {
        }
    }
}
