/*
 * Parses an UPDATE statement aimed at a SmartObject and picks the update method to run. It turns
 * literal SET values into command parameters, then either only builds the result table's columns
 * or also runs the method and fills the table. Data parses the trimmed CommandText on first read.
 * Pattern assembles the statement grammar from StrUtils fragments and from the WHERE pattern of
 * ConditionParser. The method comes from an explicit Object.Method name, else from a match against
 * the supplied parameters, else from the object's default scalar update method. Once disposed,
 * Command, Data and Pattern throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using SourceCode.Data.SmartObjectsClient;
using SmartObjectUnified = SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.BaseClasses;

namespace SourceCode.Data.Common
{
    class UpdateParser : IDisposable
    {
        bool _disposed;
        SOCommand _cmd;
        DataTable _data;
        string _query;

        public UpdateParser(SOCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            _cmd = command;
            Regex.CacheSize = 1;
        }

        ~UpdateParser()
        {
            Dispose(false);
        }

        public SOCommand Command
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(ToString());
                }

                return _cmd;
            }
        }

        public DataTable Data
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(ToString());
                }

                if (_data == null && Command != null)
                {
                    // Trimmed so that trailing whitespace does not fail the whole-length match
                    // check in Parse.
                    _query = Command.CommandText.Trim();
                    Parse();
                }

                return _data;
            }
        }

        public string Pattern
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(ToString());
                }

                string id = StrUtils.Identifier;
                // Takes one or two dotted identifiers, such as Customer or Customer.Save, which
                // Parse later splits into the SmartObject and the method.
                string obj = @"(?<object>(?:" + id + @"{1}\x2E?){1,2})";
                // Allows up to two qualifying prefixes but captures only the last identifier as
                // the column.
                string col = @"(?:(?:" + id + @"{1}\x2E{1}){0,2}(?<column>" + id + @"{1}){1})";
                string param = StrUtils.Parameter;
                string text = StrUtils.Text;
                string num = StrUtils.Number;
                // A value is DEFAULT, NULL, a parameter, a text literal or a number; an expression
                // such as Age + 1 does not fit.
                string val = @"(?<value>(?:\bDEFAULT\b){1}|(?:\bNULL\b){1}|" + param + @"{1}|" + text + @"{1}|" + num + @"{1})";
                string aug = @"(?:" + col + @"{1}\s*={1}\s*" + val + @"{1})";
                // Drops the first character of the condition pattern and rewrites each (?<name>
                // into (?:, so the embedded condition captures no groups that would clash with
                // this pattern's groups.
                string where = Regex.Replace(ConditionParser.Pattern.Substring(1), @"<{1}\w+>{1}", ":");

                return @"^\s*(?:UPDATE\b){1}\s+" + obj + @"{1}\s+(?:\bSET\b){1}\s+" + aug +
                    @"{1}\s*(?:,{1}\s*" + aug + @"{1}\s*)*" +
                    @"(?:(?:\bWHERE\b){1}\s+(?<where>" + where + @"+){1})?";
            }
        }

        private void Parse()
        {
            if (string.IsNullOrEmpty(_query))
            {
                return;
            }

            Match m = Regex.Match(_query, this.Pattern, RegexOptions.IgnoreCase);
            // The pattern is anchored only at the start, so comparing lengths rejects any trailing
            // text it could not match. The error reports the last matched position, or a fixed
            // position when nothing matched.
            if (m.Success && (m.Length == _query.Length))
            {
                string[] names = Regex.Split(StrUtils.RemoveQuotes(m.Groups["object"].Value), @"\.");
                string so = StrUtils.RemoveQuotes(names[0]);
                string soMethod = string.Empty;
                if (names.Length == 2)
                {
                    soMethod = StrUtils.RemoveQuotes(names[1]);
                }

                SmartObjectUnified.SmartObject soUnified = SOUtils.GetSmartObject(_cmd.Connection, so);
                if (soUnified == null)
                {
                    throw new SODataProviderException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ADP_E_SmartObject, "UPDATE", so));
                }

                SmartObjectUnified.SmartMethod method = null;
                if (!string.IsNullOrEmpty(soMethod))
                {
                    if (!SOUtils.IsValidMethodName(soUnified, soMethod))
                    {
                        throw new SODataProviderException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ADP_E_MethodInvalid, so, soMethod));
                    }

                    // A named method that is not scalar leaves method null, so the search below
                    // replaces the given name.
                    if (SOUtils.IsScalarMethod(soUnified, soMethod))
                    {
                        method = soUnified.Methods[soMethod];

                        if (method.Type != SmartObjectUnified.MethodType.update)
                        {
                            throw new SODataProviderException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ADP_E_MethodType, "UPDATE", "update", soMethod));
                        }
                    }
                }

                if (method == null)
                {
                    // Looks for the update method that fits the supplied parameters; with no
                    // parameters, or no fit, the SmartObject's default scalar update method is
                    // used.
                    if (_cmd.Parameters.Count > 0)
                    {
                        soMethod = SOUtils.FindSmartMethodName(soUnified, SmartObjectUnified.MethodType.update, _cmd.Parameters);

                        if (!string.IsNullOrEmpty(soMethod))
                        {
                            method = soUnified.Methods[soMethod];
                        }
                    }
                    else
                    {
                        soMethod = string.Empty;
                    }

                    if (string.IsNullOrEmpty(soMethod))
                    {
                        method = SOUtils.GetDefaultScalarMethod(soUnified, SmartObjectUnified.MethodType.update);
                        soMethod = method.Name;
                    }
                }

                soUnified.MethodToExecute = soMethod;

                string conditionStr = m.Groups["where"].Value;
                if (!string.IsNullOrEmpty(conditionStr))
                {
                    List<string> temp = new List<string>();
                    // The condition is resolved against the chosen method, written as
                    // SmartObject.Method.
                    temp.Add(soUnified.Name + "." + soMethod);
                    ConditionParser cp = new ConditionParser(_cmd, temp, conditionStr);

                    if (cp.ParseCondition(ConditionParser.Context.Input) == null)
                    {
                        throw new SODataProviderException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ADP_E_InvalidCondition, "UPDATE", "WHERE"));
                    }

                    // Set the properties as the conditions will
                    // contain null in most cases
                    if (_cmd.IsExecutable)
                    {
                        // Runs only for an executable command, so a parse that is not executed
                        // still checks the WHERE clause but sets no properties.
                        SOUtils.SetPropertiesFromFilter(new SmartObjectUnified.SmartMethodBase[] { method }, cp.LogicalFilter, _cmd.Parameters);
                    }
                }

                if (m.Groups["column"].Captures.Count > 0)
                {
                    int ind = 0;

                    foreach (Capture c in m.Groups["column"].Captures)
                    {
                        // Column and value captures pair by index because each assignment captures
                        // exactly one of each: SET Name = 'Bob', Age = @age gives the pairs
                        // Name/'Bob' and Age/@age.
                        string val = m.Groups["value"].Captures[ind].Value;

                        // Values given as parameters are already in the collection
                        if (val.StartsWith("@", StringComparison.Ordinal) || val.StartsWith("?", StringComparison.Ordinal))
                        {
                            ind++;
                            continue;
                        }

                        string property = StrUtils.RemoveQuotes(c.Value);

                        // Since we are using parameters, we need to check if this one
                        // already exists, and therefore we will treat it as a member of the
                        // collection....
                        if (_cmd.Parameters.Contains(property))
                        {
                            // An existing parameter with the same name is overwritten by the
                            // literal: for Name = 'Bob', the parameter Name takes the converted
                            // value of 'Bob'.
                            _cmd.Parameters[property].Value = SOUtils.GetPropertyValue(val, null);
                        }
                        else
                        {
                            SOParameter p = new SOParameter();
                            p.ParameterName = property;
                            p.Value = SOUtils.GetPropertyValue(val, null);
                            _cmd.Parameters.Add(p);
                        }

                        ind++;
                    }
                }

                SmartObjectUnified.SmartObject output = null;
                try
                {
                    // The table is built from the method's schema even when nothing runs, so a
                    // command that is not executable still yields the result columns.
                    _data = SOUtils.CreateSOMethodTable(method, _cmd.Connection.AutoAlias, null, null, null, false);

                    if (_cmd.IsExecutable)
                    {
                        SOUtils.SetPropertiesFromParameters(method, _cmd.Parameters);

                        output = _cmd.Connection.SOClientServer.ExecuteScalar(soUnified);
                    }
                }
                catch (SourceCode.SmartObjects.Client.SmartObjectException soEx)
                {
                    // Server errors go to HandleSOError; if that call returns, output stays null
                    // and the table comes back without rows.
                    SOUtils.HandleSOError(_cmd, soEx);
                }

                if (output != null)
                {
                    SOUtils.PopulateSOTable(_data, output, _cmd.Connection.AutoAlias);
                }
            }
            else
            {
                throw new SODataProviderException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ADP_E_SyntaxAtPosition, "UPDATE", (m.Length > 0 ? (m.Length - 1) : 8)));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears the references only once, so repeated calls and the finalizer do nothing after
        /// the first call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _cmd = null;
            _data = null;
            _query = null;

            _disposed = true;
        }
    }
}
