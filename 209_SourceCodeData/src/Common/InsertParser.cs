using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using SourceCode.SmartObjects.Client;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Data.Properties;

namespace SourceCode.Data.Common
{
	/// <summary>
	/// Parses an 'INSERT' statement to the smartobject structure.
	/// </summary>
	internal class InsertParser : IDisposable
	{
		///<summary>
		/// Dispose
		///</summary>
		private bool _disposed;

		private SOCommand _cmd;
		private DataTable _data;
		private string _query;

		///<summary>
		///</summary>
		public InsertParser(SOCommand command)
		{
			if( command == null )
				throw new ArgumentNullException("command");

			_cmd = command;

			// This sets the process-wide cache for the static Regex methods, not just for this
			// parser.
			Regex.CacheSize = 1;
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~InsertParser()
		{
			Dispose(false);
		}

		///<summary>
		///</summary>
		public SOCommand Command
		{
			get
			{
				if( _disposed )
					throw new ObjectDisposedException(ToString());

				return _cmd;
			}
		}

		///<summary>
		///</summary>
		public DataTable Data
		{
			get
			{
				if( _disposed )
					throw new ObjectDisposedException(ToString());

				// Parsing is deferred to the first read of Data, and later reads return the cached
				// table.
				if( _data == null && Command != null )
				{
					_query = Command.CommandText;
					Parse();
				}
				return _data;
			}
		}

		///<summary>
		///</summary>
		public string Pattern
		{
			get
			{
				if( _disposed )
					throw new ObjectDisposedException(ToString());

				var identifier = StrUtils.Identifier;
				// One or two dotted identifiers: the object alone, or object.method such as
				// 'Part.Create'.
				string _object = @"(?<object>(?:" + identifier + @"{1}\x2E?){1,2})";
				// Up to two qualifiers may precede a column; only the last part is captured, so
				// 'a.b.Col1' yields 'Col1'.
				string _column = @"(?:(?:" + identifier + @"{1}\x2E{1}){0,2}(?<column>" + identifier + @"{1}){1})";
				var parameter = StrUtils.Parameter;
				var text = StrUtils.Text;
				var number = StrUtils.Number;

				string _value = @"(?<value>(?:\bDEFAULT\b){1}|(?:\bNULL\b){1}|" + parameter + @"{1}|" + text + @"{1}|" + number + @"{1})";

				string _insert = @"^\s*(?:INSERT\b){1}\s+(?:\bINTO\b\s+)?" + _object + @"{1}\s*(?:\x28{1}\s*" + _column + @"{1}\s*(?:,{1}\s*" + _column + @"{1}\s*)*\x29{1})?\s*(?:(?:\bVALUES\b){1}\s*\x28{1}\s*" + _value + @"{1}\s*(?:,\s*" + _value + @"{1}\s*)*\x29{1}){1}";
				return _insert;
			}
		}

		private void Parse()
		{
			if( string.IsNullOrEmpty(_query) )
				return;

			Match m = Regex.Match(_query, Pattern, RegexOptions.IgnoreCase);
			// The pattern is anchored only at the start, so the match must also cover the whole
			// query; any text after the closing parenthesis of VALUES fails here.
			if( m.Success && m.Length == _query.Length )
			{
				string[] _props = Regex.Split(StrUtils.RemoveQuotes(m.Groups["object"].Value), @"\.");
				string _soName = StrUtils.RemoveQuotes(_props[0]);
				string _soMethod = string.Empty;
				if( _props.Length == 2 )
					_soMethod = StrUtils.RemoveQuotes(_props[1]);

				SmartObject so = SOUtils.GetSmartObject(_cmd.Connection, _soName);
				if( so == null )
					throw new SODataProviderException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ADP_E_SmartObject, "INSERT", _soName));

				SmartMethod sm = null;
				if( !string.IsNullOrEmpty(_soMethod) )
				{
					if( !SOUtils.IsValidMethodName(so, _soMethod) )
						throw new SODataProviderException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ADP_E_MethodInvalid, _soName, _soMethod));

					// A method that is not scalar leaves sm null, so the lookup below picks the
					// method instead.
					if( SOUtils.IsScalarMethod(so, _soMethod) )
					{
						sm = so.Methods[_soMethod];
						if( sm.Type != MethodType.create )
							throw new SODataProviderException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ADP_E_MethodType, "INSERT", "create", _soMethod));
					}
				}

				// if no method name was supplied or method is invalid use first possible method
				if( sm == null )
				{
					if( _cmd.Parameters.Count > 0 )
					{
						_soMethod = SOUtils.FindSmartMethodName(so, MethodType.create, _cmd.Parameters);
						if( !string.IsNullOrEmpty(_soMethod) )
							sm = so.Methods[_soMethod];
					}
					else
						_soMethod = string.Empty;

					// last resort: just grab the first scalar method
					if( string.IsNullOrEmpty(_soMethod) )
					{
						sm = SOUtils.GetDefaultScalarMethod(so, MethodType.create);
						_soMethod = sm.Name;
					}
				}

				// once we have the method, assign it
				so.MethodToExecute = _soMethod;

				if( m.Groups["column"].Captures.Count > 0 )
				{
					// other parameter, e.g. 'INSERT INTO Part (Col1, Col2, Col3) VALUES (...)'
					// we already have the column/properties, so...
					// walk through each, checking if we have a corresponding parameter, adding if we don't. setting the value.
					int idx = 0;
					foreach( Capture colCap in m.Groups["column"].Captures )
					{
						string value = m.Groups["value"].Captures[idx].Value;
						// A value starting with '@', or a positional '?', names a command parameter
						// whose value the caller already set; it is skipped, but idx still advances
						// so later values stay paired with their columns by position.
						if( value.StartsWith("@") || value.StartsWith("?") )
						{
							idx++;
							continue;
						}

						string colName = StrUtils.RemoveQuotes(colCap.Value);
						if( _cmd.Parameters.Contains(colName) )
						{
							// parameter exists, set the value
							_cmd.Parameters[colName].Value = SOUtils.GetPropertyValue(value, null);
						}
						else
						{
							// have a property, but no corresponding parameter, add it
							var p = new SOParameter()
							{
								ParameterName = colName,
								Value = SOUtils.GetPropertyValue(value, null)
							};
							_cmd.Parameters.Add(p);
						}
						idx++;
					}
				}
				else
				{
					// no property names specified, just values, e.g. 'INSERT INTO Part VALUES (1, 2, 3)'
					// have 3 numbers; get the smartmethod input properties and map 1->1 to the method params
					int idx = 0;
					foreach( Capture valCap in m.Groups["value"].Captures )
					{
						if( valCap.Value.StartsWith("@") || valCap.Value.StartsWith("?") )
						{
							idx++;
							continue;
						}
						// Positional values first overwrite existing parameters in order. Past
						// those, a parameter named after the method's input property at the same
						// index is added, and an existing parameter of that name keeps its value.
						if( _cmd.Parameters.Count > idx )
						{
							_cmd.Parameters[idx].Value = SOUtils.GetPropertyValue(valCap.Value, null);
						}
						else if( sm.InputProperties.Count > idx )
						{
							var arg = SOUtils.GetMethodParameter(sm, idx, "IN");
							string name = arg.Name;
							if( !_cmd.Parameters.Contains(name) )
							{
								var p = new SOParameter()
								{
									ParameterName = name,
									Value = SOUtils.GetPropertyValue(valCap.Value, null)
								};
								_cmd.Parameters.Add(p);
							}
						}
						idx++;
					}
				}

				// schema extraction				
				SmartObject retVal = null;
				try
				{
					// The schema is built before the executable check, so a command that is not
					// executed still returns the method's columns.
					_data = SOUtils.CreateSOMethodTable(sm, _cmd.Connection.AutoAlias, null, null, null, true);

					if( _cmd.IsExecutable )
					{
						// set parameter values
						SOUtils.SetPropertiesFromParameters(sm, _cmd.Parameters);

						// Execute the SO Method.
						retVal = _cmd.Connection.SOClientServer.ExecuteScalar(so);
					}
				}
				catch( SmartObjectException soex )
				{
					SOUtils.HandleSOError(_cmd, soex);
				}

				if( retVal != null )
					SOUtils.PopulateSOTable(_data, retVal, _cmd.Connection.AutoAlias);
			}
			else
			{
				// m.Length - 1 is the index of the last character the pattern consumed; a
				// 20-character partial match reports position 19.
				throw new SODataProviderException(string.Format(
					System.Globalization.CultureInfo.CurrentCulture,
					Resources.ADP_E_SyntaxAtPosition, "INSERT", (m.Length > 0) ? (m.Length - 1) : 8));
			}
		}

		///<summary>
		///</summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		///<summary>
		///</summary>
		protected virtual void Dispose(bool disposing)
		{
			if( _disposed )
				return;

			// Only references are dropped; the command belongs to the caller and is not disposed
			// here.
			_cmd = null;
			_data = null;
			_query = null;

			_disposed = true;
		}
	}
}
