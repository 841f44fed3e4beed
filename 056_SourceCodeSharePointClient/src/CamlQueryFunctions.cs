using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint.Client
{
	/// <summary>
	/// Builds View XML for list queries: selected fields, an optional Where clause, sort order, row
	/// limit and folder scope.
	/// </summary>
	public class CamlQueryFunctions
	{
		public const string BEGINSWITH = "BeginsWith";
		public const string CONTAINS = "Contains";
		public const string EQUALS = "Eq";
		public const string NOTEQUALS = "Neq";

        /// <summary>
        /// Creates the camel query.
        /// </summary>
        /// <param name="rowLimit">The row limit.</param>
        /// <param name="queryFields">The query fields.</param>
        /// <param name="comparison">The comparison.</param>
        /// <param name="list">The list.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="recursiveAll">if set to <c>true</c> [recursive all.] Specifies recursion down from the root.</param>
        /// <returns></returns>
        public CamlQuery CreateCamlQuery(uint rowLimit, RuntimeField[] queryFields, string comparison, List list, string folderPath, bool recursiveAll)
		{
            return CreateCamlQuery(null, rowLimit, queryFields, comparison, list, folderPath, recursiveAll, null);
		}

        /// <summary>
        /// Creates the camel query filter CAML filter.
        /// </summary>
        /// <param name="rowLimit">The row limit.</param>
        /// <param name="queryFields">The query fields.</param>
        /// <param name="comparison">The comparison.</param>
        /// <param name="list">The list.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="recursiveAll">if set to <c>true</c> [recursive all.] Specifies recursion down from the root.</param>
        /// <param name="filter">The CAML logical filter.</param>
        /// <returns></returns>
        public CamlQuery CreateCamlQuery(uint rowLimit, RuntimeField[] queryFields, string comparison, List list, string folderPath, bool recursiveAll, CAMLLogicalFilter filter)
        {
            return CreateCamlQuery(null, rowLimit, queryFields, comparison, list, folderPath, recursiveAll, filter);
        }

        /// <summary>
        /// Creates the camel query.
        /// </summary>
        /// <param name="contentType">Type of content.</param>
        /// <param name="rowLimit">The row limit.</param>
        /// <param name="queryFields">The query fields.</param>
        /// <param name="comparison">The comparison.</param>
        /// <param name="list">The list.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="recursiveAll">if set to <c>true</c> [recursive all.] Specifies recursion down from the root</param>
        /// <returns></returns>
        public CamlQuery CreateCamlQuery(ContentType contentType, uint rowLimit, RuntimeField[] queryFields, string comparison, List list, string folderPath, bool recursiveAll)
        {
            return CreateCamlQuery(contentType, rowLimit, queryFields, comparison, list, folderPath, recursiveAll, null);
        }

        /// <summary>
        /// Creates the camel query filter CAML filter
        /// </summary>
        /// <param name="contentType">Type of content.</param>
        /// <param name="rowLimit">The row limit.</param>
        /// <param name="queryFields">The query fields.</param>
        /// <param name="comparison">The comparison.</param>
        /// <param name="list">The list.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="recursiveAll">if set to <c>true</c> [recursive all.] Specifies recursion down from the root.</param>
        /// <param name="filter">The CAML logical filter.</param>
        /// <returns></returns>
        public CamlQuery CreateCamlQuery(ContentType contentType, uint rowLimit, RuntimeField[] queryFields, string comparison, List list, string folderPath, bool recursiveAll, CAMLLogicalFilter filter)
        {
			var camlQuery = new CamlQuery();
			var viewBuilder = new StringBuilder();

            if (recursiveAll)
            {
				viewBuilder.Append("<View Scope=\"RecursiveAll\">");
            }
            else
            {
				viewBuilder.Append("<View>");
			}

			// Every field of the list becomes a view field; the list's Fields must already be
			// loaded, or reading them fails.
			if( list.Fields.Count > 0 )
			{
				viewBuilder.Append("<ViewFields>");
				foreach(var field in list.Fields)
				{
					viewBuilder.Append("<FieldRef Name=\"");
					viewBuilder.Append(field.InternalName);
					viewBuilder.Append("\" />");
				}
				viewBuilder.Append("</ViewFields>");
			}

            if ((queryFields != null && queryFields.Length > 0) || filter != null)
			{
                if (contentType != null && queryFields != null)
                {
                    queryFields = queryFields.Concat(new[] { new RuntimeField("ContentTypeId", "ContentTypeId", false, false, contentType.Id) }).ToArray();
                }
                buildQuery(queryFields, comparison, viewBuilder, filter);
			}
			
			// Document libraries sort by file name; other lists sort by Title.
			if( list.BaseType == BaseType.DocumentLibrary )
			{
                viewBuilder.Append("<OrderBy><FieldRef Name=\"LinkFilename\" /></OrderBy>");
			}
			else
			{
                viewBuilder.Append("<OrderBy><FieldRef Name=\"Title\" /></OrderBy>");    
			}
			
			viewBuilder.Append("<RowLimit>");
			viewBuilder.Append(rowLimit.ToString(CultureInfo.InvariantCulture));
			viewBuilder.Append("</RowLimit>");
			viewBuilder.Append("</View>");

			camlQuery.ViewXml = viewBuilder.ToString();
			// With no folder path the query covers the root folder; otherwise the path is appended
			// to the root's server-relative URL.
			camlQuery.FolderServerRelativeUrl = getFolderPath(list, folderPath);
			return camlQuery;
		}

		/// <summary>
		/// Creates the camel query.
		/// </summary>
		/// <param name="rowLimit">The row limit.</param>
		/// <param name="method">The method.</param>
		/// <param name="fields">The fields.</param>
		/// <param name="recursiveAll">if set to <c>true</c> [recursive all.] Specifies recursion down from the root</param>
		/// <returns></returns>
		public CamlQuery CreateCamlQuery(uint rowLimit, string method, FieldCollection fields, bool recursiveAll)
		{
			var camlQuery = new CamlQuery();
			var xws = new XmlWriterSettings();
			var xsb = new StringBuilder();
			XmlWriter xw = null;
			xws.OmitXmlDeclaration = true;
			// XmlWriter escapes the method name and field names, unlike the StringBuilder
			// overloads, which insert them as is.
			xw = XmlWriter.Create(xsb, xws);
			xw.WriteStartElement("View");

            if (recursiveAll)
            {
				xw.WriteAttributeString("Scope", "RecursiveAll");
            }
            if (!String.IsNullOrEmpty(method))
            {
				xw.WriteStartElement("Method");
                xw.WriteAttributeString("Name", method);
            	xw.WriteEndElement();
			}

            if(fields.Count > 0)
			{
				xw.WriteStartElement("ViewFields");
				foreach(var field in fields)
				{
					xw.WriteStartElement("FieldRef");
					xw.WriteAttributeString("Name", field.InternalName);
					xw.WriteEndElement();
				}
				xw.WriteEndElement();
			}
            xw.WriteElementString("RowLimit", rowLimit.ToString(CultureInfo.InvariantCulture));
			xw.WriteEndElement();
			xw.Close();
			camlQuery.ViewXml = xsb.ToString();

			return camlQuery;
		}

		/// <summary>
		/// Creates the camel query.
		/// </summary>
		/// <param name="rowLimit">The row limit.</param>
		/// <param name="method">The method.</param>
		/// <param name="fields">The fields.</param>
        /// <param name="queryFields"></param>
        /// <param name="comparison"></param>
		/// <param name="recursiveAll">if set to <c>true</c> [recursive all.] Specifies recursion down from the root</param>
		/// <returns></returns>
		public CamlQuery CreateCamlQuery(uint rowLimit, string method, FieldCollection fields, Dictionary<Field, object> queryFields, string comparison, bool recursiveAll)
		{
			var camlQuery = new CamlQuery();
			var viewBuilder = new StringBuilder();

            if (recursiveAll)
            {
				viewBuilder.Append("<View Scope=\"RecursiveAll\">");
            }
            else
            {
				viewBuilder.Append("<View>");
			}
		    if (!String.IsNullOrEmpty(method))
			{
				viewBuilder.Append("<Method Name=\"");
				viewBuilder.Append(method);
				viewBuilder.Append("\" />");
			}

		    if (fields.Count > 0)
			{
				viewBuilder.Append("<ViewFields>");
				foreach(var field in fields)
				{
					viewBuilder.Append("<FieldRef Name=\"");
					viewBuilder.Append(field.InternalName);
					viewBuilder.Append("\" />");
				}
				viewBuilder.Append("</ViewFields>");
			}
			if (queryFields.Count > 0)
			{
                // Every dictionary entry becomes a condition; entries with null values are skipped
                // later and do not count toward the nesting depth.
                var runtimeFields = queryFields.Select(field => new RuntimeField(field.Key, field.Value));

                buildQuery(runtimeFields.ToArray(), comparison, viewBuilder, null);
			}
			viewBuilder.Append("<RowLimit>");
			viewBuilder.Append(rowLimit.ToString(CultureInfo.InvariantCulture));
			viewBuilder.Append("</RowLimit>");
			viewBuilder.Append("</View>");
			
			camlQuery.ViewXml = viewBuilder.ToString();

			return camlQuery;
		}
		
		/// <summary>
		/// Gets the folder path.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <param name="folderPath">The folder path.</param>
		/// <returns></returns>
		private string getFolderPath(List list, string folderPath)
		{
			if(String.IsNullOrEmpty(folderPath))
			{
				return list.RootFolder.ServerRelativeUrl;
			}

			folderPath = UrlFunctions.GetFormattedRelativeUrl(folderPath, true);
			return list.RootFolder.ServerRelativeUrl + folderPath;
			
		}

		private void buildQuery(RuntimeField[] queryFields, string comparison, StringBuilder sb, CAMLLogicalFilter filter)
		{
		    // A missing field array acts like an empty one, so a filter alone can still make a
		    // Where clause.
		    queryFields = (queryFields ?? new RuntimeField[0]).Where(field => field.Value != null).ToArray();
		    var andNumber = queryFields.Count();
		    var fieldValue = string.Empty;
		    var typeAsString = string.Empty;
		    var andCounter = 1;
			var camlFilters = new CamlFilters(filter);
		    var camlFilter = camlFilters.GetCamlQueryFilter();
		    var filterUsable = !String.IsNullOrEmpty(camlFilter) && !camlFilter.Equals("NotSupported", StringComparison.OrdinalIgnoreCase);
		    // With no field condition and no usable filter, no Where is written: an empty one
		    // makes the query invalid.
		    if (!queryFields.Any() && !filterUsable)
		    {
		        return;
		    }
		    // The wrapping And is needed only when both the logical filter and field conditions
		    // are present; CAML And takes exactly two children.
		    var hasFilter = filterUsable && queryFields.Any();
			
			sb.Append("<Query>");
			sb.Append("<Where>");

            if (hasFilter)
            {
                sb.Append("<And>");
            }
			// N field conditions need N-1 nested Ands, opened up front, e.g. 3 fields give
			// <And><And>a b</And>c</And>.
			if (andNumber > 1)
			{
				for (var i = 1; i < andNumber; i++)
				{
					sb.Append("<And>");
				}
			}

            // An unsupported filter is left out, so the query then returns every row matching the
            // field conditions alone.
            if (filterUsable)
            {
                sb.Append(camlFilter);
            }
		    foreach( var field in queryFields)
			{
                if (field.Value != null)
                {
                    fieldValue = field.Value.ToString();
                    typeAsString = field.TypeAsString;
                    var comp = GetComparison(comparison, typeAsString, fieldValue, out fieldValue);

                    sb.Append("<");
                    sb.Append(comp);
                    sb.Append(">");
                    sb.Append("<FieldRef Name=\"");
                    sb.Append(field.InternalName);
                    sb.Append("\" />");
                    sb.Append("<Value Type=\"");
                    sb.Append(typeAsString);
                    sb.Append("\">");
                    sb.Append(SecurityElement.Escape(fieldValue));
                    sb.Append("</Value>");
                    sb.Append("</");
                    sb.Append(comp);
                    sb.Append(">");
                    // The first condition closes the And around the logical filter.
                    if (hasFilter && andCounter == 1)
                    {
                        sb.Append("</And>");
                    }
                    // The middle closes close inner Ands; the outermost is closed after the loop.
                    if (andCounter > 1 && andCounter != andNumber)
                    {
                        sb.Append("</And>");
                    }
                    andCounter++;
                }
			}
            if (andNumber > 1)
            {
                sb.Append("</And>");
            }
			sb.Append("</Where>");
			sb.Append("</Query>");
		}

		private static string GetComparison(string comparison, string typeAsString, string fieldValue, out string returnValue)
		{
			// "*x*" turns into Contains x; every asterisk is removed, including ones inside the
			// value.
			if (fieldValue.StartsWith("*", StringComparison.OrdinalIgnoreCase) && fieldValue.EndsWith("*", StringComparison.OrdinalIgnoreCase))
			{
				fieldValue = fieldValue.Replace("*", string.Empty);
				comparison = CONTAINS;
			}

            // "x*" turns into BeginsWith x; a value already cleared above has no asterisk left, so
            // it skips this step.
            if (fieldValue.EndsWith("*", StringComparison.OrdinalIgnoreCase))
			{
				fieldValue = fieldValue.Replace("*", string.Empty);
				comparison = BEGINSWITH;
			}

            // Booleans and attachments always compare with 0: "false" gives Eq 0, any other value
            // gives Neq 0.
            if (typeAsString.Equals("Boolean", StringComparison.OrdinalIgnoreCase) ||
                typeAsString.Equals("Attachments", StringComparison.OrdinalIgnoreCase))
            {
                comparison = fieldValue.Equals("false", StringComparison.OrdinalIgnoreCase) ? EQUALS : NOTEQUALS;
                fieldValue = "0";
            }

            // Date and computed fields always use Eq, overriding any wildcard choice, although the
            // asterisks are already removed from the value.
            if ((typeAsString.Equals("DateTime", StringComparison.OrdinalIgnoreCase)) || typeAsString.Equals("Computed", StringComparison.OrdinalIgnoreCase))
            {
                comparison = EQUALS;
            }

			returnValue = fieldValue;

			return comparison;
		}
	}
}
