/*
 * Runs SmartObject list queries as text commands over an SOConnection. SoCommandBuilder writes a
 * SELECT whose FROM names the object and its MethodToExecute. Its WHERE holds one IN clause per
 * distinct parameter name plus optional column filters, and all values are bound as SOParameters.
 * ExecuteList copies each reader row into a deep clone of the source SmartObject and collects the
 * clones; ExecuteScalar goes through the client server instead.
 */
namespace SourceCode.Client.SmartObjects
{
    using SourceCode.Client.SmartObjects.Model;
    using SourceCode.Data.SmartObjectsClient;
    using SourceCode.SmartObjects.Client;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;

    /// <summary>
    /// Proxy for <see cref="ISmartObjectServer"/> which uses the SourceCode.SmartObjects.Client service dll.
    /// </summary>
    public partial class SmartObjectServerProxy : ISmartObjectServer
    {
        private SmartObject PopulateSmartObjectFromDatareader(SmartObject smo, SODataReader reader)
        {
            // Cloning per row keeps each result apart from the definition object and from the
            // other rows; properties with no matching column keep the source object's values.
            SmartObject smoClone = (SmartObject)smo.DeepClone();

            for (int i = 0; i < reader.VisibleFieldCount; i++)
            {
                for (int j = 0; j < smoClone.Properties.Count; j++)
                {
                    // Names must match exactly, case included, and a column that matches no
                    // property is ignored.
                    if (smoClone.Properties[j].Name == reader.GetName(i))
                    {
                        // Values are stored as strings; a database null reads as DBNull, whose
                        // ToString is an empty string.
                        smoClone.Properties[j].Value = reader.GetValue(i).ToString();
                    }
                }
            }

            return smoClone;
        }

        /// <inheritdoc />
        public ISmartObjectList ExecuteList(ISmartObject smartObject, List<ISmartProperty> parameters)
        {
            // Null filters and columns give SELECT * restricted only by the parameter IN clauses.
            return ExecuteList(smartObject, parameters, null, null);
        }



        /// <inheritdoc />
        public ISmartObjectList ExecuteList(ISmartObject smartObject, List<ISmartProperty> parameters, List<AdoFilter> filterKeyValues, List<string> columns)
        {
            SmartObjectList sol = new SmartObjectList();
            SmartObject smo = ((IWrap<SmartObject>)smartObject).WrappedObject;

            // The connection string comes from the web server binding, not from the lazy
            // client-server connection. The connection and command are disposed once all rows have
            // been read.
            using (SOConnection conn = new SOConnection(_webserver.BaseAPIConnectionString()))
            {
                using (SOCommand cmd = SoCommandBuilder(smo, parameters, filterKeyValues, columns))
                {
                    cmd.Connection = conn;
                    SODataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        SmartObject o = PopulateSmartObjectFromDatareader(smo, reader);
                        sol.SmartObjectsList.Add(o);
                    }
                }
            }
            return new SmartObjectListProxy(sol);
        }

        /// <summary>
        /// Builds the query text manually. Names are sanitised to prevent Script Injection and values are passed as parameters.
        /// </summary>
        public SOCommand SoCommandBuilder(SmartObject smartObject, List<ISmartProperty> parameters, List<AdoFilter> filterKeyValues, List<string> columns)
        {
            string columnStr = string.Empty;
            if (columns?.Count > 0)
            {
                // Each column is bracketed, e.g. [ProcessInstanceID],[ActivityInstanceID]; null or
                // empty columns select *.
                columnStr = "distinct " + string.Join(",", columns.Select(SanatiseName));
            }
            else
            {
                columnStr = "*";
            }

            // Groups property names when there are multiple occurrence e.g. UserName. This creates a "IN" clause for the name
            var inClauses = parameters
               .GroupBy(p => p.Name)
               .Select(p => p.Key)
               .Select(key => new
               {

                   Parameters = parameters.Where(x => x.Name == key).Select((x, index) => new SOParameter(string.Format("{0}{1}", key, index), x.Value)),
                   SqlInClause = string.Format("{0} IN ({1})", SanatiseName(key), string.Join(",", parameters.Where(x => x.Name == key).Select((x, index) => string.Format("@{0}{1}", key, index))))
               });
            // For ProcessInstanceId=5, ProcessInstanceId=7 and ActivityInstanceID=3 this yields
            // parameters ProcessInstanceId0, ProcessInstanceId1 and ActivityInstanceID0, since
            // numbering restarts at 0 per name. The matching clauses are [ProcessInstanceId] IN
            // (@ProcessInstanceId0,@ProcessInstanceId1) and [ActivityInstanceID] IN
            // (@ActivityInstanceID0). A null parameters list makes GroupBy throw
            // ArgumentNullException.
            List<SOParameter> soParams = inClauses.SelectMany(p => p.Parameters).ToList();
            // Different names are joined with AND and values within one name are combined by IN,
            // so an empty list leaves whereClause empty.
            string whereClause = string.Join(" AND ", inClauses.Select(p => p.SqlInClause));

            // Object name and method become "[object].[method]". Empty parameters leave out the WHERE
            // clause.
            var selectStatementWithoutFilter = string.Format("SELECT {0} FROM {1}.{2}{3}", columnStr, SanatiseName(smartObject.Name), SanatiseName(smartObject.MethodToExecute), string.IsNullOrEmpty(whereClause) ? string.Empty : " WHERE " + whereClause);
            var selectStatement = selectStatementWithoutFilter;
            if (filterKeyValues?.Count > 0)
            {
                var filterParams = filterKeyValues.Select((p, index) => new
                {
                    FilterClause = string.Format("{0} {1} @FilterColumnParam{2}", SanatiseName(p.Column), p.ComparisonCharacter(), index),
                    Parameter = new SOParameter(string.Format("FilterColumnParam{0}", index), p.Value)
                });
                // Filters are numbered separately as FilterColumnParam0, FilterColumnParam1 and so
                // on. They start the WHERE when there were no parameters, or else follow with AND,
                // e.g. WHERE [ProcessInstanceId] IN (@ProcessInstanceId0) AND [Status] op
                // @FilterColumnParam0, where op is what ComparisonCharacter returns.
                selectStatement += (string.IsNullOrEmpty(whereClause) ? " WHERE " : " AND ") + string.Join(" AND ", filterParams.Select(p => p.FilterClause));
                soParams.AddRange(filterParams.Select(p => p.Parameter));
            }

            var cmd = new SOCommand()
            {
                CommandText = selectStatement
            };

            // All values travel only as SOParameters; the command text carries just their @ names.
            cmd.Parameters.AddRange(soParams.ToArray());

            return cmd;
        }

        /// <inheritdoc />
        public ISmartObject ExecuteScalar(ISmartObject smartObject)
        {
            // Unlike the parameterised ExecuteList, this runs through the lazily created client
            // server.
            SmartObject toExecute = ((IWrap<SmartObject>)smartObject).WrappedObject;
            return new SmartObjectProxy(_server.Value.ExecuteScalar(toExecute));
        }



        /// <summary>
        /// For example, the name a]b becomes [a]]b].
        /// </summary>
        private static string SanatiseName(string name)
        {
            // Names are delimited by square brackets, so a close square bracket ] is escaped as ]].
            return $"[{name.Replace("]", "]]")}]";
        }
    }
}
