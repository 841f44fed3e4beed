/*
 * Parses a SQL-like DELETE command against a SmartObject and, when the command is executable, runs
 * the chosen delete method and exposes its result as a DataTable. Construction does no work; the
 * first read of Data trims the command text and calls Parse, which caches the table in _data.
 * Parse matches the whole text against the regex built by Pattern and resolves the SmartObject and
 * method named after DELETE/FROM. Any WHERE clause goes to ConditionParser to set input
 * properties, and Parse then builds the result table and executes. After Dispose, the public
 * properties throw ObjectDisposedException.
 */
using System;
using System.Text.RegularExpressions;

using System.Data;
using System.Collections.Generic;
using System.Globalization;

using SourceCode.Data.Properties;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Data.Common
{
    class DeleteParser : IDisposable
    {
        private bool _disposed;
        private SOCommand _cmd;
        private DataTable _data;
        private string _query;

        public DeleteParser(SOCommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            _cmd = command;
            // Regex.CacheSize is static, so this limits the regex cache of static Regex calls for
            // the whole process, not just this parser.
            Regex.CacheSize = 1;
        }

        ~DeleteParser()
        {
            Dispose(false);
        }

        #region Properties

        public SOCommand Command
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());

                return _cmd;
            }
        }

        public DataTable Data
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());

                // Parsing is lazy and happens once per successful result; if Parse leaves _data
                // null, as with an empty query, the next read parses again.
                if (_data == null && Command != null)
                {
                    _query = Command.CommandText.Trim();
                    Parse();
                }

                return _data;
            }
        }

        public string Pattern
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());

                string id = StrUtils.Identifier;
                // Captures one or two identifiers, each optionally followed by a dot, as the
                // "object" group, e.g. "Customer" or "Customer.Remove".
                string dotted_id = @"(?<object>(?:" + id + @"{1}\x2E?){1,2})";

                // Reuses the condition grammar without its first character and turns each named
                // group "(?<name>" into "(?:", so only the "object" and "where" groups are
                // captured here.
                string cond_patt = Regex.Replace(ConditionParser.Pattern.Substring(1), @"<{1}\w+>{1}", @":");
                return @"^\s*(?:DELETE\b){1}\s+(?:\bFROM\b)?\s+" + dotted_id +
                    @"{1}(?:\s+(?:\bWHERE\b){1}\s+(?<where>" + cond_patt + @"+){1})?\s*";
            }
        }

        #endregion

        #region Private methods

        private void Parse()
        {
            if (string.IsNullOrEmpty(_query))
                return;

            // The match must span the whole query; a shorter match is a syntax error reported at
            // its last matched position, or at 8 when nothing matched.
            Match m = Regex.Match(_query, this.Pattern, RegexOptions.IgnoreCase);
            if (m.Success && m.Length == _query.Length)
            {
                // Splits the target on dots: "Customer.Remove" gives SmartObject "Customer" and
                // method "Remove"; a single part leaves the method empty.
                string[] id_parts = Regex.Split(StrUtils.RemoveQuotes(m.Groups["object"].Value), @"\.");
                string so_name = StrUtils.RemoveQuotes(id_parts[0]);
                string method = string.Empty;
                if (id_parts.Length == 2)
                    method = StrUtils.RemoveQuotes(id_parts[1]);

                SmartObject so = SOUtils.GetSmartObject(_cmd.Connection, so_name);
                if (so == null)
                    throw new SODataProviderException(
                        string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_SmartObject, "DELETE", so_name));

                SmartMethod sm = null;
                if (!string.IsNullOrEmpty(method))
                {
                    if (!SOUtils.IsValidMethodName(so, method))
                        throw new SODataProviderException(
                            string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_MethodInvalid, so_name, method));

                    // Only an explicitly named scalar method is taken, and it must be a delete
                    // method; a valid but non-scalar name leaves sm null so the method is chosen
                    // below as if none had been named.
                    if (SOUtils.IsScalarMethod(so, method))
                    {
                        sm = so.Methods[method];
                        if (sm.Type != MethodType.delete)
                            throw new SODataProviderException(
                                string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_MethodType, "DELETE", "delete", method));
                    }
                }

                // Fallback order: with parameters, a delete method matching them; otherwise, or if
                // none matches, the default scalar delete method.
                if (sm == null)
                {
                    if (_cmd.Parameters.Count > 0)
                    {
                        method = SOUtils.FindSmartMethodName(so, MethodType.delete, _cmd.Parameters);
                        if (!string.IsNullOrEmpty(method))
                            sm = so.Methods[method];
                    }
                    else
                        method = string.Empty;

                    if (string.IsNullOrEmpty(method))
                    {
                        sm = SOUtils.GetDefaultScalarMethod(so, MethodType.delete);
                        method = sm.Name;
                    }
                }

                // MethodToExecute must be set before ExecuteScalar so the server runs this method.
                so.MethodToExecute = method;

                string cond = m.Groups["where"].Value;
                if (!string.IsNullOrEmpty(cond))
                {
                    List<string> soNames = new List<string>();
                    // ConditionParser gets the single qualified name "Object.Method", so names in
                    // the condition resolve against this method.
                    soNames.Add(so.Name + "." + method);
                    using (ConditionParser conparser = new ConditionParser(_cmd, soNames, cond))
                    {
                        // A null condition result means the WHERE text did not parse or evaluate.
                        if (!conparser.ParseCondition(ConditionParser.Context.Input).HasValue)
                            throw new SODataProviderException(
                                string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_InvalidCondition, "DELETE", "WHERE"));

                        // Only executable commands copy filter values into the method's
                        // properties; otherwise the condition is only validated.
                        if (_cmd.IsExecutable)
                            SOUtils.SetPropertiesFromFilter(new SmartMethodBase[] { sm }, conparser.LogicalFilter, _cmd.Parameters);
                    }
                }

                SmartObject smObjResult = null;
                try
                {
                    // The table is built from the method's shape before executing, so a
                    // non-executable command still returns its columns with no rows.
                    _data = SOUtils.CreateSOMethodTable(sm, _cmd.Connection.AutoAlias, null, null, null, false);

                    if (_cmd.IsExecutable)
                    {
                        SOUtils.SetPropertiesFromParameters(sm, _cmd.Parameters);
                        smObjResult = _cmd.Connection.SOClientServer.ExecuteScalar(so);
                    }
                }
                catch (SmartObjectException ex)
                {
                    // If HandleSOError returns without throwing, smObjResult stays null and the
                    // empty table is kept.
                    SOUtils.HandleSOError(_cmd, ex);
                }

                if (smObjResult != null)
                    SOUtils.PopulateSOTable(_data, smObjResult, _cmd.Connection.AutoAlias);
            }
            else
                throw new SODataProviderException(
                    string.Format(CultureInfo.CurrentCulture, Resources.ADP_E_SyntaxAtPosition, "DELETE", m.Length > 0 ? m.Length - 1: 8));
        }

        #endregion

        #region Dispose methods

        /// <summary>
        /// Releases the managed and non-managed resources associated with this parser instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the managed and non-managed resources associated with this component.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls are ignored; both the finalizer and Dispose only drop references and
            // set the flag.
            if (_disposed)
                return;

            _cmd = null;
            _data = null;
            _query = null;
            _disposed = true;
        }

        #endregion
    }
}
