/*
 * Builds the SQL parameters and named boolean filter flags that report templates need, reading
 * input values from the first service object and its first method on a WorkflowReportingService.
 * The static BuildStrategy overloads create a concrete strategy through its (broker, includeDate,
 * includeUsers) constructor, which may add user and date parameters. They then turn each named
 * list property into a table-valued parameter plus a filter flag. Every parameter goes into the
 * broker's SqlQueryExecute.Parameters list, so all strategies on one broker share it, while the
 * flags live in each strategy's inherited filter index.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Xml.Linq;
using SourceCode.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.WorkflowReporting.Extensions;
using SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2.Templates;

namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
    internal abstract class BrokerSqlExecutionStrategy : FilterIndex<bool>, IExecutionStrategy
    {
        protected readonly WorkflowReportingService _broker;

        #region Strategy Builders
        /// <summary>
        /// Adds propertyName after propertyNames, so list filters are built in the order given with
        /// propertyName last, and date and user parameters are always included. Example: (broker,
        /// "ProcessInstanceID", "ActivityInstanceID") builds ActivityInstanceID first, then
        /// ProcessInstanceID.
        /// </summary>
        internal static TStrategy BuildStrategy<TStrategy, TElement>(WorkflowReportingService broker, string propertyName,
            params string[] propertyNames) where TStrategy : BrokerSqlExecutionStrategy
        {
            var names = new List<string>(propertyNames);
            names.Add(propertyName);
            return BuildStrategy<TStrategy, TElement>(broker, true, true, names, null);
        }

        /// <summary>
        /// Single-property form; a post-split function, when given, is stored under propertyName in
        /// a case-insensitive dictionary so the general overload can look it up by name.
        /// </summary>
        internal static TStrategy BuildStrategy<TStrategy, TElement>(WorkflowReportingService broker, string propertyName, Func<IEnumerable<TElement>, IEnumerable<TElement>> postSplitFunction) where TStrategy : BrokerSqlExecutionStrategy
        {
            var names = new List<string> { propertyName };
            Dictionary<string, Func<IEnumerable<TElement>, IEnumerable<TElement>>> splitFunctions = null;
            if (postSplitFunction != null)
            {
                splitFunctions = new Dictionary<string, Func<IEnumerable<TElement>, IEnumerable<TElement>>>(StringComparer.OrdinalIgnoreCase);
                splitFunctions.Add(propertyName, postSplitFunction);
            }
            return BuildStrategy<TStrategy, TElement>(broker, true, true, names, splitFunctions);
        }

        internal static TStrategy BuildStrategy<TStrategy, TElement>(WorkflowReportingService broker, bool includeDate, bool includeUsers,
            IEnumerable<string> propertyNames, IDictionary<string, Func<IEnumerable<TElement>, IEnumerable<TElement>>> postSplitFunctions) where TStrategy : BrokerSqlExecutionStrategy
        {
            // Activator.CreateInstance with an argument array finds only a public constructor
            // taking (broker, bool, bool); a TStrategy without one throws MissingMethodException.
            // The constructor runs user and date setup before any list filter is added.
            var strategy = (TStrategy)Activator.CreateInstance(typeof(TStrategy), new object[] { broker, includeDate, includeUsers });
            foreach (var name in propertyNames)
            {
                // Declared inside the loop, so a name gets null when the dictionary is null or has
                // no entry for it; TryGetValue also yields null on a miss.
                Func<IEnumerable<TElement>, IEnumerable<TElement>> postSplit = null;
                if (postSplitFunctions != null)
                    postSplitFunctions.TryGetValue(name, out postSplit);

                strategy.BuildPropertyListFilter(name, postSplit);
            }
            return strategy;
        }
        #endregion

        #region c'tor
        protected BrokerSqlExecutionStrategy(WorkflowReportingService broker) : this(broker, false, false) { }
        /// <summary>
        /// The broker must hold at least one service object with at least one method, because
        /// ServiceObject is taken from index 0 and BuildFilter reads Methods[0]. The date range
        /// reads its properties from ServiceObject, so it has to come after that assignment.
        /// </summary>
        protected BrokerSqlExecutionStrategy(WorkflowReportingService broker, bool includeDate, bool includeUsers)
        {
            if (broker == null)
                throw new ArgumentNullException("broker");

            _broker = broker;
            if (_broker.Service.ServiceObjects.Count <= 0 || _broker.Service.ServiceObjects[0] == null)
                throw new ArgumentException(Resources.exExecutingServiceObjectNotFound);

            this.ServiceObject = _broker.Service.ServiceObjects[0];
            if (ServiceObject.Methods.Count <= 0 || ServiceObject.Methods[0] == null)
                throw new ArgumentException(Resources.exExecutionMethodNotFound);

            if (includeUsers)
            {
                this.SetUserParameters();
            }

            if (includeDate)
            {
                this.SetDateRange("RangeStartDate", "RangeEndDate");
            }
        }
        #endregion

        #region parameter setup
        public ServiceObject ServiceObject { get; protected set; }

        /// <summary>
        /// Returns the broker's own list, so parameters added by any strategy on the same broker
        /// accumulate together and are sent with the one query.
        /// </summary>
        protected List<SqlParameter> Parameters
        {
            get { return _broker.SqlQueryExecute.Parameters; }
        }

        public void SetUserParameters()
        {
            string executingUser;
            var containersCsv = _broker.GetIdentityContainersAsCsv(out executingUser);
            this.Parameters.Add(HelperFunctions.BuildSqlParameter("ExecutingUser", executingUser, System.Data.SqlDbType.NVarChar));
            this.Parameters.Add(HelperFunctions.BuildSqlParameter("ContainerList", containersCsv, System.Data.SqlDbType.NVarChar));
            if (this.Parameters.Exists(p => p.ParameterName == "ContainerList" && p.Value != null && !string.IsNullOrEmpty(p.Value.ToString())))
                this.AddFilter("ContainerList", true);
            // C# evaluates arguments left to right, so executingUser is read before
            // GetIdentityContainers assigns it again through its out parameter.
            var identities = new IdentitiesTable(
                executingUser,
                _broker.GetIdentityContainers(out executingUser)
                );
            var parameter = identities.AsParameter("@Identities");
            this.Parameters.Add(parameter);
        }

        public void SetFilterParameterList<TElement>(params string[] propertyName)
        {
            foreach (var name in propertyName)
            {
                this.BuildPropertyListFilter<TElement>(name);
            }
        }

        /// <summary>
        /// Always records a flag for propertyName: true when BuildFilter returned a table-valued
        /// parameter, false when the value was null or gave no items. A name found neither on the
        /// object nor among the first method's inputs makes BuildFilter throw.
        /// </summary>
        public void BuildPropertyListFilter<TElement>(string propertyName, Func<IEnumerable<TElement>, IEnumerable<TElement>> postSplit = null)
        {
            var parameter = BuildFilter(ServiceObject, propertyName, postSplit);
            var hasItems = parameter != null;
            if (hasItems)
            {
                this.Parameters.Add(parameter);
            }
            this.AddFilter(propertyName, hasItems);
        }

        /// <summary>
        /// Returns false without adding anything when the property is absent or the helper returns
        /// no parameter; the SQL type comes from the property's SoType.
        /// </summary>
        public virtual bool SetSqlParameter(string propertyName)
        {
            if (!ServiceObject.Properties.Contains(propertyName))
                return false;

            var property = ServiceObject.Properties[propertyName];
            var parameter = HelperFunctions.BuildSqlParameter<object>(propertyName, property.Value, property.SoType.ToSqlDbType());
            if (parameter == null)
                return false;

            this.Parameters.Add(parameter);
            return true;
        }

        public void SetParameter(string propertyName, object value, SoType soType)
        {
            this.Parameters.Add(HelperFunctions.BuildSqlParameter(propertyName, value, soType.ToSqlDbType()));
        }

        /// <summary>
        /// A clear property adds neither parameter nor flag. Otherwise the virtual SetSqlParameter
        /// runs, so a subclass override decides the value, and the flag is set only if it reports
        /// success.
        /// </summary>
        public void SetScalerFilterParameter(string propertyName)
        {
            if (this.ServiceObject.Properties[propertyName].IsClear)
                return;

            if (this.SetSqlParameter(propertyName))
                this.AddFilter(propertyName, true);
        }

        /// <summary>
        /// Stores each property's own boolean as its flag when GetBool yields a value; a property
        /// without one gets no entry, which the indexer reads as false.
        /// </summary>
        public void AddBoolFilters(params string[] boolPropertyNames)
        {
            foreach (var name in boolPropertyNames)
            {
                var value = this.ServiceObject.GetBool(name);
                if (value.HasValue)
                    this.AddFilter(name, value.Value);
            }
        }

        /// <summary>
        /// Returns false and adds nothing unless both properties exist on ServiceObject; otherwise
        /// passes their nullable values to SetDataRange.
        /// </summary>
        public bool SetDateRange(string startPropertyName, string endPropertyName)
        {
            if (!ServiceObject.Properties.Contains(startPropertyName) || !ServiceObject.Properties.Contains(endPropertyName))
                return false;

            var startDate = this.ServiceObject.GetDateTime(startPropertyName);
            var endDate = this.ServiceObject.GetDateTime(endPropertyName);

            return this.SetDataRange(startDate, startPropertyName, endDate, endPropertyName);
        }

        /// <summary>
        /// Needs at least one bound. A missing or too-early start becomes SqlDateTime.MinValue, a
        /// missing end becomes SqlDateTime.MaxValue, an end below the SQL minimum is raised to it,
        /// and a reversed pair is swapped. Example: a start with no end gives the range from that
        /// start to the SQL maximum. Both become DateTime parameters and FilterOnDate is set true.
        /// </summary>
        public bool SetDataRange(DateTime? startDate, string startPropertyName, DateTime? endDate, string endPropertyName)
        {
            if (!startDate.HasValue && !endDate.HasValue)
                return false;

            if (!startDate.HasValue || startDate < SqlDateTime.MinValue.Value) startDate = SqlDateTime.MinValue.Value;
            if (!endDate.HasValue) endDate = SqlDateTime.MaxValue.Value;
            else if (endDate < SqlDateTime.MinValue.Value) endDate = SqlDateTime.MinValue.Value;

            if (startDate > endDate) //swap dates (if they are dates).
            {
                var temp = startDate;
                startDate = endDate;
                endDate = temp;
            }

            // The lambdas capture startDate and endDate after clamping and swapping, so the
            // parameters carry the adjusted values.
            this.Parameters.Add(HelperFunctions.BuildSqlParameter<DateTime>(startPropertyName, val => startDate, System.Data.SqlDbType.DateTime));
            this.Parameters.Add(HelperFunctions.BuildSqlParameter<DateTime>(endPropertyName, val => endDate, System.Data.SqlDbType.DateTime));
            this.AddFilter("FilterOnDate", true);
            return true;
        }
        #endregion

        #region property parameter filter
        /// <summary>
        /// Looks the name up on the object's properties first, then on the first method's input
        /// parameters, and throws ArgumentException if neither has it. Values are converted to T,
        /// deduplicated and sorted ascending, optionally passed through postSplit, and sent as one
        /// table-valued parameter. Returns null when the value is null or yields no items.
        /// </summary>
        private static SqlParameter BuildFilter<T>(ServiceObject serviceObject, string listPropertyName, Func<IEnumerable<T>, IEnumerable<T>> postSplit = null)
        {
            var idList = new List<T>();

            object propertyValue;
            if (serviceObject.Properties.Contains(listPropertyName))
                serviceObject.TryGetPropertyValue(listPropertyName, out propertyValue);
            else if (serviceObject.Methods[0].InputProperties.Contains(listPropertyName))
                serviceObject.Methods[0].TryGetParameterValue(listPropertyName, out propertyValue);
            else
                throw new ArgumentException(String.Format(Resources.exPropNotFound, listPropertyName));

            if (propertyValue == null)
                return null;

            Converter<string, T> fn = s => (T)Convert.ChangeType(s, typeof(T));
            // XML is tried first; only when that throws is the text read as a semicolon list.
            // Example: for int, "3; 1;3;;2" gives 1, 2, 3, with empty and blank entries dropped.
            if (!TryParseXml(propertyValue, idList, fn))
            {
                try
                {
                    //If xml parsing fails, parse a semicolon delimited list
                    idList.AddRange(
                        propertyValue.ToString().Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                        .Where(s => !String.IsNullOrWhiteSpace(s))
                        .Select(s => fn(s.Trim())).Distinct().OrderBy(i => i)
                        );
                }
                catch (FormatException ex)
                {
                    // A conversion error is rethrown as ArgumentException naming the property,
                    // with the original as inner exception.
                    throw new ArgumentException(listPropertyName + " " + Resources.exInputPropertyFormat, listPropertyName, ex);
                }
                catch (OverflowException ex)
                {
                    throw new ArgumentException(listPropertyName + " " + Resources.exInputPropertyFormat, listPropertyName, ex);
                }
            }

            if (idList != null && idList.Count > 0)
            {
                if (postSplit != null)
                {
                    // postSplit runs after deduplication and sorting, so whatever order and
                    // content it returns goes to SQL unchanged.
                    idList = new List<T>(postSplit(idList));
                }
                return HelperFunctions.BuildSqlTableValuedParameter(listPropertyName, idList);
            }
            return null;
        }

        /// <summary>
        /// Collects the trimmed text of every value element whose parent is a field element,
        /// converted, deduplicated and sorted. Null or whitespace input counts as parsed with an
        /// empty list, so the caller skips the semicolon fallback and returns no parameter. Any
        /// exception, from parsing or from converting a value, returns false.
        /// </summary>
        private static bool TryParseXml<T>(object xml, List<T> elements, Converter<string, T> fn)
        {
            elements.Clear();

            if (xml == null)
                return true;

            try
            {
                var xDoc = xml as XDocument;
                if (xDoc == null)
                {
                    var text = xml.ToString();
                    if (String.IsNullOrWhiteSpace(text))
                        return true;
                    xDoc = XDocument.Parse(text);
                }
                elements.AddRange(
                    xDoc.Descendants("value")
                    .Where(v => v.Parent.Name == "field" && !String.IsNullOrWhiteSpace(v.Value))
                    .Select(e => fn(e.Value.Trim())).Distinct().OrderBy(i => i)
                    );
                return true;
            }
            catch { return false; }
        }
        #endregion
    }


}
