/*
 * Turns a command's text into a result table by reading the statement's first word and handing the
 * command to the parser for that kind of statement. The first read of Data takes the current
 * CommandText and resets the properties of the SmartObjects cached on the connection. It then
 * matches the leading keyword and builds a DELETE, EXEC, INSERT, SELECT or UPDATE parser, keeping
 * that parser's table. IsSelect uses the same keyword match to tell a SELECT from the other
 * statements without running anything. Once disposed, Command, Data and Pattern throw
 * ObjectDisposedException.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using SourceCode.Data.SmartObjectsClient;

namespace SourceCode.Data.Common
{
	internal class QueryParser : IDisposable
	{
        bool _disposed;
        SOCommand _cmd;
		DataTable _data;
		string _query;

		public QueryParser(SOCommand command)
		{
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            _cmd = command;
			// Sets the static Regex cache size, which applies to every static Regex call in the
			// process, not only to this instance.
			Regex.CacheSize = 1;

            if (_cmd != null)
            {
                // Captured here so IsSelect can classify the statement before Data is read; Data
                // reads CommandText again in case it changed after construction.
                _query = _cmd.CommandText;
            }
		}

		~QueryParser()
		{
			Dispose(false);
		}

		public SOCommand Command
		{
            [System.Diagnostics.DebuggerStepThrough]
			get {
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
			get {
                if (_disposed)
                {
                    throw new ObjectDisposedException(ToString());
                }

                // Parses only while no table is cached: after a parse that yields a table, later
                // reads return that same table, while a parse that leaves the table null runs
                // again on the next read.
                if (_data == null && Command != null)
                {
                    _query = _cmd.CommandText;
                    Parse();
                }

                return _data;
            }
		}

		public string Pattern
		{
            [System.Diagnostics.DebuggerStepThrough]
			get {
                if (_disposed)
                {
                    throw new ObjectDisposedException(ToString());
                }

                // Needs at least one whitespace character after the first word: for "  exec
                // MyProc" the query group is "exec", but a bare "SELECT" with nothing after it
                // does not match.
                return @"^\s*(?<query>\w+)\s+";
            }
		}

		private void Parse()
		{
			// An empty command leaves the table null without raising an error.
			if (_query.Length > 0)
			{
                // Clear the SO cache...
                if (_cmd != null && _cmd.Connection != null)
                {
                    // Resets the properties of each SmartObject in the connection's cache before
                    // the statement parser runs.
                    foreach (SourceCode.SmartObjects.Client.SmartObject so in _cmd.Connection.ObjectCache.Values)
                    {
                        SOUtils.ClearSOProperties(so);
                    }
                }

				DoQuery();
			}
		}

		private void DoQuery()
		{
			Match m = Regex.Match(_query, this.Pattern, RegexOptions.IgnoreCase);
			if (m.Success)
			{
				// The keyword is upper-cased with the invariant culture, so matching ignores case;
				// EXEC and EXECUTE share one parser, and any other word falls through to the
				// syntax error below.
				switch (m.Groups["query"].Value.ToUpper(CultureInfo.InvariantCulture))
				{
                    case "DELETE":
                        DoDelete();
                        m = null;
                        return;

                    case "EXECUTE":
                    case "EXEC":
                        DoExec();
                        m = null;
                        return;

                    case "INSERT":
                        DoInsert();
                        m = null;
                        return;

                    case "SELECT":
                        DoSelect();
                        m = null;
                        return;

                    case "UPDATE":
                        DoUpdate();
                        m = null;
                        return;
				}
			}

			m = null;
            throw new SODataProviderException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ADP_E_SyntaxInvalid));
		}

		private void DoDelete()
		{
            // Data is read inside the using block because the disposed sub-parser's Data getter
            // throws; the table object stays referenced by this instance after the sub-parser
            // drops its own reference.
            using (DeleteParser dp = new DeleteParser(_cmd))
			{
				_data = dp.Data;
			}
		}

		private void DoExec()
		{
            using (ExecParser ep = new ExecParser(_cmd))
			{
				_data = ep.Data;
			}
		}

		private void DoInsert()
		{
            using (InsertParser ip = new InsertParser(_cmd))
			{
				_data = ip.Data;
			}
		}

        private void DoUpdate()
        {
            using (UpdateParser up = new UpdateParser(_cmd))
            {
                _data = up.Data;
            }
        }

        private void DoSelect()
        {
            using (SelectParser sp = new SelectParser(_cmd))
            {
                _data = sp.Data;
            }
        }

        /// <summary>
        /// Classifies with the same pattern as DoQuery but parses nothing; any other first word, or
        /// no match at all, throws the same syntax error.
        /// </summary>
        internal bool IsSelect()
        {
            Match m = Regex.Match(_query, this.Pattern, RegexOptions.IgnoreCase);
            if (m.Success)
            {
                switch (m.Groups["query"].Value.ToUpper(CultureInfo.InvariantCulture))
                {
                    case "DELETE":
                    case "EXECUTE":
                    case "EXEC":
                    case "INSERT":
                    case "UPDATE":
                        m = null;
                        return false;

                    case "SELECT":
                        m = null;
                        return true;
                }
            }

            m = null;
            throw new SODataProviderException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ADP_E_SyntaxInvalid));
        }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only drops references and sets the flag, so a second call, or the finalizer after an
		/// explicit Dispose, changes nothing more.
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
