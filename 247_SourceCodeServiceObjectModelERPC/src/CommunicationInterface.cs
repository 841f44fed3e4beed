/*
 * Connects a service-object runtime to an RFC backend through the ERPConnect library. The outer
 * class declares three connection settings and the Invoke and Query packages, and it hands out one
 * nested server object. For each call, that server builds or reuses a connection from those
 * settings and the caller's login ticket. It then either runs a remote function, copying values
 * between .NET objects and function parameters and tables, or runs a query against the backend.
 * The server keeps state across calls: the cached connection, a hold flag, a debug flag, an SSO
 * ticket and a retry counter. After HoldConnection, calls share one connection until
 * ReleaseConnection; without it, each public call closes its connection in a finally block.
 */
using System;
using System.Reflection;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Collections;
using System.IO;
using SourceCode.ServiceObjectModel.Server.Runtime.Backend;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Core.Runtime;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.Reporting;
using SourceCode.ServiceObjectModel.Selections.Query;
using SourceCode.ServiceObjectModel.Selections.Report;
using ERPConnect;
using ERPConnect.Queries;
using ERPConnect.Queries.QueryHelper;
using Query = ERPConnect.Queries.Query;

namespace SourceCode.ServiceObjectModel.ERP.Connect
{
    /// <summary>
    /// Entry point for the runtime. The constructor creates a single nested server, and
    /// GetServiceObjectModelServerInstance returns that same object every time, so all callers of
    /// one interface instance share its connection, hold flag and SSO ticket.
    /// </summary>
    public class CommunicationInterface : ICommunicationInterface
    {
        /// <summary>
        /// These three names are keys that appear on both sides. GetDefinedConnectionParameters
        /// declares them, and getSessionConnection reads them back by the same strings, so renaming
        /// one side makes the lookup find nothing.
        /// </summary>
        public const string CONNECTIONSTRING = "CONNECTIONSTRING";
        public const string LOGENABLED = "LOGENABLED";
        public const string LOGPATH = "LOGPATH";

        /// <summary>
        /// Created once in the constructor and never replaced.
        /// </summary>
        internalServiceObjectModelServer _ServiceObjectModelServer;


        public CommunicationInterface()
        {
            _ServiceObjectModelServer = new internalServiceObjectModelServer();
        }

        public SourceCode.ServiceObjectModel.Server.Runtime.Backend.ServiceObjectModelServer GetServiceObjectModelServerInstance()
        {
            return _ServiceObjectModelServer;
        }

        public SourceCode.ServiceObjectModel.Server.Runtime.Backend.SupportedPackages GetSupportedPackages()
        {
            // The flags are combined bitwise. Only Invoke and Query are advertised, which matches
            // the report methods at the end of the nested class, since each of those throws.
            return SupportedPackages.Invoke | SupportedPackages.Query;
        }

        public System.Drawing.Image GetLogoBitmap()
        {
            // Reads the logo from a manifest resource named exactly "logo.bmp". The name must
            // match how the resource is embedded, or the stream is null and the image cannot be
            // built.
            return System.Drawing.Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("logo.bmp"));
        }

        public ProxyParameterList GetCollectionByParamName(ProxyParameterList _param, string _name)
        {
            // Returns null whatever parameters and name are passed.
            return null;
        }

        /// <summary>
        /// Declares the settings that an administrator fills in. All three are typed "string".
        /// Logging defaults to the text "False", which Boolean.TryParse in getSessionConnection
        /// reads as false, and the connection string and log path default to empty.
        /// </summary>
        public ProxyParameterList GetDefinedConnectionParameters()
        {
            ProxyParameterList _list = new ProxyParameterList();

            DestinationProxyparam _p1 = new DestinationProxyparam(CONNECTIONSTRING, "string", "");
            DestinationProxyparam _p2 = new DestinationProxyparam(LOGENABLED, "string", "False");
            DestinationProxyparam _p3 = new DestinationProxyparam(LOGPATH, "string", "");


            _list.Add(_p1);
            _list.Add(_p2);
            _list.Add(_p3);

            return _list;
        }
        /// <summary>
        /// Does the actual backend work. Every public override either runs a remote function or
        /// runs a query, and they all obtain their connection through getSessionConnection, so the
        /// fields below carry over from one call to the next on the same instance.
        /// </summary>
        public class internalServiceObjectModelServer : ServiceObjectModelServer
        {
            /// <summary>
            /// The connection that was built last. getSessionConnection replaces it on every call
            /// unless the hold flag is set and a connection already exists.
            /// </summary>
            R3Connection _internalConnection;

            /// <summary>
            /// Set by HoldConnection and cleared by ReleaseConnection. The finally blocks in
            /// CallFunction, ProceedRequest and GetSSOTicket, and the query methods, test it to
            /// decide whether to close the connection after a call.
            /// </summary>
            bool bHoldConnection;
            /// <summary>
            /// Set only through SetBackendDebug. It is applied to a connection just before a
            /// function is created, and only when that connection's protocol is RFC.
            /// </summary>
            bool bAbapDebug;
            int retrycount;
            /// <summary>
            /// Filled by SetSSOTicket or GetSSOTicket. While it is non-empty, every newly built
            /// connection logs on with OpenSSO and not with the user and password in the connection
            /// string.
            /// </summary>
            private string _internalSSOTicket;

            public internalServiceObjectModelServer()
			{
            }
            
            /// <summary>
            /// This only sets the flag. If no connection is cached yet, the next
            /// getSessionConnection call still opens one, and later calls then reuse it.
            /// </summary>
            public override void HoldConnection()
            {
                bHoldConnection = true;
            }

            /// <summary>
            /// Clears the flag first, so the next call builds a fresh connection. Any exception
            /// from Close is swallowed, which keeps the finally blocks that call this method from
            /// replacing the error being reported. The field keeps its reference to the closed
            /// object.
            /// </summary>
            public override void ReleaseConnection()
            {
                bHoldConnection = false;
                if (_internalConnection != null)
                {
                    try
                    {
                        _internalConnection.Close();
                    }
                    catch
                    {
                    }
                }
            }


            /// <summary>
            /// Builds the connection string from the stored settings and the login ticket, then
            /// opens or reuses a connection. The mode is chosen by the ticket: with no ticket, the
            /// configured string is used unchanged; with a ticket that starts with USER, the
            /// configured string loses its own credentials and the ticket is appended; with any
            /// other ticket, the ticket becomes the whole string.
            /// </summary>
            R3Connection getSessionConnection(BackendConnectionInformation _connectionInformation)
            {
                ERPConnect.LIC.SetLic("YOUR-ERPCONNECT-LICENSE-KEY");

                // Settings are looked up by the key constants. The null checks below treat a
                // setting that comes back null as an empty string or as logging turned off.
                ProxyParameterList _cells = _connectionInformation.GetConnectionSettings();
                DestinationProxyparam _cstr = _cells[CommunicationInterface.CONNECTIONSTRING];
                DestinationProxyparam _enabled = _cells[CommunicationInterface.LOGENABLED];
                DestinationProxyparam _logpath = _cells[CommunicationInterface.LOGPATH];
                bool internalenabled = false;
                string internalpath = "";
                // The log path is read only when the logging setting exists. If that setting's
                // text does not parse as a boolean, TryParse leaves internalenabled false.
                if (_enabled != null)
                {
                    Boolean.TryParse(_enabled.Value, out internalenabled);

                    if(_logpath != null)
                        internalpath = _logpath.Value;
                }
                String loginconnstr = "";
                // Get the Login Ticket to determine if we are currently Logged in.
                String loginTicket = _connectionInformation.GetLoginticket();
                if (string.IsNullOrEmpty(loginTicket))
                {
                    loginconnstr += _cstr == null ? "" : _cstr.Value;
                }
                else
                {
                    // Leading spaces are trimmed before the test, and the comparison is
                    // case-sensitive. For example, a ticket " USER=u2 PASSWD=p2" with a configured
                    // "ASHOST=h USER=u PASSWD=p" gives the string "ASHOST=h" followed by blank
                    // spaces and " USER=u2 PASSWD=p2", so the ticket's credentials take the place
                    // of the configured ones.
                    if (loginTicket.TrimStart(' ').StartsWith("USER"))
                    {
                        String baseconnstr = _cstr == null ? "" : _cstr.Value;
                        loginconnstr = RemoveCredentials(baseconnstr);
                        loginconnstr += " " + loginTicket;
                    }
                    else
                        loginconnstr = loginTicket;

                }
                GetParameter(loginconnstr, "HttpUrl");
                // A new connection is created on every call unless the hold flag is set and a
                // connection already exists. The new object replaces the field, and the previous
                // object is not closed here.
                if (!bHoldConnection || _internalConnection == null)
                {
                    _internalConnection = new R3Connection(loginconnstr);
                    // Every new connection uses the NetWeaver RFC protocol, caches function
                    // metadata and runs in multithreading mode. Logging and the log directory come
                    // from the settings parsed above.
                    _internalConnection.Protocol = ClientProtocol.NWRFC;
                    _internalConnection.MultithreadingEnvironment = true;
                    _internalConnection.CacheMetadata = true;
                    _internalConnection.Logging = internalenabled;
                    _internalConnection.LogDir = internalpath;

                    // With an SSO ticket, every USER= token is stripped first. The loop is needed
                    // because RemoveCredentials removes only the first USER= occurrence and its
                    // password on each pass.
                    if (_internalSSOTicket != null && _internalSSOTicket != String.Empty)
                    {
                        while (_internalConnection.ConnectionString.IndexOf("USER=", StringComparison.OrdinalIgnoreCase) >= 0)
                            _internalConnection.ConnectionString = RemoveCredentials(_internalConnection.ConnectionString);

                        _internalConnection.OpenSSO(_internalSSOTicket);
                    }
                    else
                        for (int _i = 0; _i < 5; _i++)
                        {
                            try
                            {
                                _internalConnection.Open();
                                break;
                            }
                            catch (IOException)
                            {
                                System.Threading.Thread.Sleep(50);
                                continue;
                            }
                        }
                }
                return _internalConnection;
            }

            /// <summary>
            /// Removes the first USER=value token and, if there is one, the first PASSWD=value
            /// token. Each token ends at the next space, and the search ignores case. For example,
            /// "A=1 USER=u PASSWD=p" becomes "A=1 USER=u PASSWD=p " and then "A=1  PASSWD=p " and
            /// then "A=1   ". The extra spaces are left in place. A string without USER= comes back
            /// unchanged, even if it contains PASSWD=.
            /// </summary>
            string RemoveCredentials(string ConnStr)
            {
                if (ConnStr.IndexOf("USER=", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // The trailing space makes sure IndexOf(" ") finds an end even when the token
                    // is the last one in the string. Without it, the length would be computed from
                    // -1 and Remove would throw.
                    ConnStr += " ";
                    int _i1 = ConnStr.IndexOf("USER=", StringComparison.OrdinalIgnoreCase);
                    ConnStr = ConnStr.Remove(_i1, ConnStr.IndexOf(" ", _i1, ConnStr.Length - _i1) - _i1);

                    int _i2 = ConnStr.IndexOf("PASSWD=", StringComparison.OrdinalIgnoreCase);
                    if (_i2 >= 0)
                        ConnStr = ConnStr.Remove(_i2, ConnStr.IndexOf(" ", _i2, ConnStr.Length - _i2) - _i2);
                }
                return ConnStr;
            }

            /// <summary>
            /// Opens a connection with the current settings and stores the ticket returned by the
            /// backend in _internalSSOTicket, so that later connections log on with OpenSSO. Any
            /// failure is rethrown as a plain Exception that carries only the message. The
            /// connection is released unless the hold flag is set.
            /// </summary>
            public override Object GetSSOTicket(BackendConnectionInformation _connectionInformation)
            {
                try
                {
                    _internalConnection = getSessionConnection(_connectionInformation);

                    _internalSSOTicket = _internalConnection.GetSSOTicket();
                }
                catch (Exception _ex)
                {
                    throw new Exception(_ex.Message);
                }
                finally
                {
                    if (!bHoldConnection)
                    {
                        ReleaseConnection();
                    }
                }
                return _internalSSOTicket;
            }

            /// <summary>
            /// A value that is not a string becomes null through the as cast, which switches later
            /// connections back to logging on with credentials. The method returns true in every
            /// case.
            /// </summary>
            public override bool SetSSOTicket(Object SSOTicket)
            {
                _internalSSOTicket = SSOTicket as String;
                return true;
            }

            /// <summary>
            /// Finds Parameter in the string without regard to case, skips the name plus one
            /// character (the '='), and takes the text up to the next space or the end of the
            /// string. For example, "ASHOST=h HttpUrl=x CLIENT=1" with "HttpUrl" gives "x". Because
            /// the match is a plain substring search, a longer key that contains the name also
            /// matches. When the name is absent, the result is an empty string.
            /// </summary>
            String GetParameter(String ConnectionString, String Parameter)
            {
                int _i1 = ConnectionString.ToLower().IndexOf(Parameter.ToLower());
                if (_i1 > -1)
                {
                    _i1 = _i1 + Parameter.Length + 1;
                    string _return = String.Empty;
                    int _i2 = ConnectionString.IndexOf(' ', _i1);
                    if (_i2 > -1)
                    {
                        _return = ConnectionString.Substring(_i1, _i2 - _i1);
                    }
                    else
                    {
                        _return = ConnectionString.Substring(_i1);
                    }
                    return ReplaceConnectionStringParameter(_return, Parameter + "=", String.Empty, StringComparison.OrdinalIgnoreCase);
                }
                return String.Empty;
            }

            String ReplaceConnectionStringParameter(String Source, String Pattern, String Replacement, StringComparison CompType)
            {
                // A null source gives null, and an empty pattern returns the source unchanged.
                if (Source == null)
                    return null;

                if (String.IsNullOrEmpty(Pattern))
                    return Source;

                int _len = Pattern.Length;
                int _Start = -1;
                int _LastEnd = 0;
                System.Text.StringBuilder _sb = new System.Text.StringBuilder();

                while (true)
                {
                    _len = Source.IndexOf(Pattern, _Start + 1, CompType);
                    if (_Start < 0)
                    {
                        _sb.Append(Source, _LastEnd, Source.Length - _LastEnd);
                        break;
                    }
                    _sb.Append(Source, _LastEnd, _Start - _LastEnd);
                    _sb.Append(Replacement);
                    _LastEnd = _Start + _len;
                }

                return _sb.ToString();
            }

            // Convert for Parameter BEFORE Sendindg TO SAP
            Object ConvertParameter_Set(Object param, int Length, int Decimals, Object DefaultValue)
            {
                if (param == null)
                {
                    return DefaultValue;
                }
                else
                {
                    if (param is TimeSpan)
                    {
                        TimeSpan _time = (TimeSpan)param;
                        return String.Format("{0}{1}{2}", _time.Hours.ToString("d2"), _time.Minutes.ToString("d2"), _time.Seconds.ToString("d2"));
                    }
                    if (param is DateTime)
                    {
                        DateTime _date = (DateTime)param;

                        // The minimum DateTime, that is day 1 of month 1 of year 1, is sent as
                        // "00000000". RfcDateToDateTime maps that text back to the minimum date,
                        // so an empty date survives the round trip.
                        if (_date.Year == 1 && _date.Month == 1 && _date.Day == 1)
                            return "00000000";

                        return String.Format("{0}{1}{2}", _date.Year.ToString("d4"), _date.Month.ToString("d2"), _date.Day.ToString("d2"));
                    }
                    // When the field currently holds a string, the bytes are decoded with the
                    // system default code page. ConvertParameter_Get encodes System.Byte[] results
                    // with the same encoding.
                    if (param is byte[] && DefaultValue is String)
                        return System.Text.Encoding.Default.GetString(param as byte[]);

                    // Byte arrays are padded with zeros up to the field length. A longer array
                    // keeps its own length. For example, 3 bytes sent to a field of length 8 give
                    // 8 bytes, and the last 5 are zero. An empty array sent to a field of length 0
                    // is returned as it is.
                    if (param is byte[])
                    {
                        byte[] _bytes = param as byte[];
                        if (_bytes.Length > Length)
                            Length = _bytes.Length;

                        if (Length < 1)
                            return param;

                        byte[] _bytes2 = new byte[Length];
                        
                        (param as byte[]).CopyTo(_bytes2, 0);

                        return _bytes2;
                    }

                    // Every other type, including numbers and booleans, is sent as its ToString
                    // text, so numeric formatting follows the current culture.
                    return param.ToString();
                }
            }

            // Convert for Backend to .NET CLR TYPES

            TimeSpan RfcTimeToTimeSpan(string rfcTime)
            {
                int _Hours = 0;
                int _Minutes = 0;
                int _Seconds = 0;

                if (rfcTime.Length != 6)
                    rfcTime = "000000";
                int.TryParse(rfcTime.Substring(0, 2), out _Hours);
                int.TryParse(rfcTime.Substring(2, 2), out _Minutes);
                int.TryParse(rfcTime.Substring(4, 2), out _Seconds);
                return new TimeSpan(_Hours, _Minutes, _Seconds);
            }

            /// <summary>
            /// Parses the same HHMMSS text but returns a DateTime on day 1 of month 1 of year 1
            /// carrying that time. RfcDateToDateTime uses it for six-character input.
            /// </summary>
            DateTime RfcTimeToDateTime(string rfcTime)
            {
                int _Hours = 0;
                int _Minutes = 0;
                int _Seconds = 0;

                if (rfcTime.Length != 6)
                    rfcTime = "000000";
                int.TryParse(rfcTime.Substring(0, 2), out _Hours);
                int.TryParse(rfcTime.Substring(2, 2), out _Minutes);
                int.TryParse(rfcTime.Substring(4, 2), out _Seconds);
                return new DateTime(1, 1, 1, _Hours, _Minutes, _Seconds);
            }

            /// <summary>
            /// Dashes are removed first, so "YYYY-MM-DD" is read like "YYYYMMDD". After that, six
            /// characters are treated as a time, and any length other than eight, or an all-zero
            /// value, becomes the minimum date. A zero year, month or day is raised to 1. A
            /// combination that is still invalid, such as month 13, falls into the catch and also
            /// gives the minimum date.
            /// </summary>
            DateTime RfcDateToDateTime(string rfcDate)
            {
                rfcDate = rfcDate.Replace("-", "");

                if (rfcDate.Length == 6)
                    return RfcTimeToDateTime(rfcDate);

                int _Year = 0;
                int _Month = 0;
                int _Day = 0;

                if (rfcDate.Length != 8 || rfcDate.TrimStart('0') == "")
                    rfcDate = "00010101";

                if (rfcDate.TrimStart('0') == "")
                    rfcDate = "99991231";

                int.TryParse(rfcDate.Substring(0, 4), out _Year);
                int.TryParse(rfcDate.Substring(4, 2), out _Month);
                int.TryParse(rfcDate.Substring(6, 2), out _Day);

                try
                {
                    return new DateTime(_Year == 0 ? 1 : _Year, _Month == 0 ? 1 : _Month, _Day == 0 ? 1 : _Day, 0, 0, 0);
                }
                catch
                {
                    return new DateTime(1, 1, 1, 0, 0, 0);
                }
            }

            /// <summary>
            /// Converts a value read from the backend to the .NET type expected by the target. The
            /// "&amp;" is removed so that by-ref parameter types, such as the type of an out
            /// parameter, match the plain type names below. Numeric types read from a string treat
            /// an empty string as 0. For example, Int32 from "000123" gives 123, and from "" gives
            /// 0.
            /// </summary>
            Object ConvertParameter_Get(System.Type expected, Object param)
            {
                string _type = expected.ToString().Replace("&", "");
                if (_type == "System.TimeSpan" && param is string)
                    return RfcTimeToTimeSpan((string)param);

                if (_type == "System.DateTime" && param is string)
                    return RfcDateToDateTime((string)param);

                if (_type == "System.Byte" && param is string)
                    return Convert.ToByte((string)param == "" ? 0 : param);

                if (_type == "System.SByte" && param is string)
                    return Convert.ToSByte((string)param == "" ? 0 : param);

                if (_type == "System.SByte" && param is int)
                    return Convert.ToSByte(param);

                if (_type == "System.SByte" && param is byte)
                    return Convert.ToSByte(param);

                if (_type == "System.Int16" && param is string)
                    return Convert.ToInt16((string)param == "" ? 0 : param);

                if (_type == "System.Int32" && param is string)
                    return Convert.ToInt32((string)param == "" ? 0 : param);

                if (_type == "System.Int64" && param is string)
                    return Convert.ToInt64((string)param == "" ? 0 : param);

                if (_type == "System.UInt16" && param is string)
                    return Convert.ToUInt16((string)param == "" ? 0 : param);

                if (_type == "System.UInt32" && param is string)
                    return Convert.ToUInt32((string)param == "" ? 0 : param);

                if (_type == "System.Decimal" && param is string)
                    return Convert.ToDecimal((string)param == "" ? 0 : param);

                // Mirrors the byte[] handling in ConvertParameter_Set, using the same default code
                // page.
                if (_type == "System.Byte[]" && param is string)
                    return System.Text.Encoding.Default.GetBytes(param.ToString());

                // Any other mismatch is left to Convert.ChangeType. A value whose runtime type
                // name already equals the expected name is returned unchanged.
                if (param.GetType().ToString() != _type)
                    return Convert.ChangeType(param, expected);

                return param;
            }

            /// <summary>
            /// Removes only the trailing spaces, so the blank padding that fixed-length character
            /// fields carry does not reach the objects. Leading spaces and values that are not
            /// strings are left as they are.
            /// </summary>
            private Object TrimStringValue(Object str)
            {
                if (str is string)
                    str = ((string)str).TrimEnd(' ');

                return str;
            }

            // CALL
            public override bool CallFunction(BackendConnectionInformation _connectionInformation, string rfcFunctionName, ParamStructureCollection importParameters, ref ParamStructureCollection exportParameters)
            {
                try
                {
                    R3Connection _con = getSessionConnection(_connectionInformation);

                    if (_con.Protocol == ClientProtocol.RFC)
                        _con.SetAbapDebug(bAbapDebug);

                    RFCFunction _fnc = _con.CreateFunction(rfcFunctionName);

                    if (importParameters != null)
                        foreach (ParamStructure _prm in importParameters)
                        {
                            // A parameter without a Definition is a scalar. A null or DBNull value
                            // is skipped, so the field keeps the default that the function
                            // metadata gives it.
                            if (_prm.Definition == null)              // EXPORT
                            {
                                if (_prm.Value != null && !(_prm.Value is System.DBNull))
                                {
                                    RFCParameter _exp = _fnc.Exports[_prm.Name];

                                    // The field's current value is passed as the default, which
                                    // ConvertParameter_Set uses to choose between the string and
                                    // byte forms for byte arrays.
                                    _exp.ParamValue = ConvertParameter_Set(_prm.Value, _exp.Length, _exp.Decimals, _exp.ParamValue);

                                }
                            }
                            else                               // TABLE
                            {
                                if (_prm.Datatable != null)
                                    if (_prm.IsTable)          // TABLE
                                    {
                                        RFCTable _table;
                                        // A table is looked up in Tables first. If that throws,
                                        // the method looks for a parameter of the same name in
                                        // Exports and uses it only when its type is ITAB.
                                        // Otherwise it repeats the Tables lookup, so the original
                                        // error surfaces.
                                        try
                                        {
                                            _table = _fnc.Tables[_prm.Name];
                                        }
                                        catch
                                        {
                                            RFCParameter param = _fnc.Exports[_prm.Name];
                                            if (param.Type == RFCTYPE.ITAB)
                                            {
                                                _table = param.ToTable();
                                            }
                                            else
                                            {
                                                _table = _fnc.Tables[_prm.Name];
                                            }
                                        }

                                        // Each DataRow adds one table row. Only the columns named
                                        // in Definition are copied, and null or DBNull cells keep
                                        // the field's default value.
                                        foreach (DataRow _r in _prm.Datatable.Rows)
                                        {
                                            RFCStructure _str = _table.AddRow();
                                            foreach (ParamStructure _ps in _prm.Definition)
                                            {
                                                Object _val = _r[_ps.Name];
                                                if (_val != null && !(_val is System.DBNull))
                                                    _str[_ps.Name] = ConvertParameter_Set(_val, _str.Columns[_ps.Name].Length, _str.Columns[_ps.Name].Decimals, _str[_ps.Name]);
                                            }
                                        }
                                    }
                                    else                       // STRUCTURE
                                    {
                                        // For a structure, every DataRow writes into the same
                                        // structure, so when several rows are given, the values of
                                        // the later rows replace those of the earlier ones.
                                        RFCStructure _str = _fnc.Exports[_prm.Name].ToStructure();

                                        foreach (DataRow _r in _prm.Datatable.Rows)
                                        {
                                            foreach (ParamStructure _ps in _prm.Definition)
                                            {
                                                Object _val = _r[_ps.Name];
                                                if (_val != null && !(_val is System.DBNull))
                                                    _str[_ps.Name] = ConvertParameter_Set(_val, _str.Columns[_ps.Name].Length, _str.Columns[_ps.Name].Decimals, _str[_ps.Name]);
                                            }
                                        }
                                    }

                            }
                        }

                    _fnc.Execute();

                    if (exportParameters != null)
                        foreach (SourceCode.ServiceObjectModel.Server.Runtime.Backend.ParamStructure _prm in exportParameters)
                        {
                            // Scalar outputs are read from Imports and converted to the
                            // parameter's declared datatype. Unlike in ProceedRequest, the strings
                            // here are not trimmed.
                            if (_prm.Definition == null)
                            {
                                _prm.Value = (ConvertParameter_Get(_prm.Datatype.Datatype, _fnc.Imports[_prm.Name].ParamValue));
                            }
                            else
                            {
                                if (_prm.IsTable)
                                {
                                    RFCTable _table;
                                    try
                                    {
                                        _table = _fnc.Tables[_prm.Name];
                                    }
                                    catch
                                    {
                                        RFCParameter param = _fnc.Imports[_prm.Name];
                                        if (param.Type == RFCTYPE.ITAB)
                                        {
                                            _table = param.ToTable();
                                        }
                                        else
                                        {
                                            _table = _fnc.Tables[_prm.Name];
                                        }
                                    }

                                    // Rows are appended to whatever the DataTable already holds,
                                    // and the DataTable must already have columns with the names
                                    // used in Definition.
                                    if (_table.RowCount > 0)
                                        foreach (RFCStructure _str in _table.Rows)
                                        {
                                            DataRow _r = (_prm.Datatable.NewRow());

                                            foreach (ParamStructure _ps in _prm.Definition)
                                            {
                                                _r[_ps.Name] = (ConvertParameter_Get(_ps.Datatype.Datatype, _str[_ps.Name]));
                                            }
                                            _prm.Datatable.Rows.Add(_r);
                                        }
                                }
                                else
                                {
                                    // A structure output always produces exactly one new row.
                                    RFCStructure _str = _fnc.Imports[_prm.Name].ToStructure();

                                    DataRow _r = (_prm.Datatable.NewRow());

                                    foreach (ParamStructure _ps in _prm.Definition)
                                    {
                                        _r[_ps.Name] = (ConvertParameter_Get(_ps.Datatype.Datatype, _str[_ps.Name]));
                                    }
                                    _prm.Datatable.Rows.Add(_r);
                                }
                            }
                        }
                    return true;
                }
                catch (ERPException _ex)
                {
                    throw new Exception(_ex.Message);
                }
                finally
                {
                    // Without a held connection, every call closes its connection, whether it
                    // succeeded or failed.
                    if (!bHoldConnection)
                    {
                        ReleaseConnection();
                    }
                }
            }

            /// <summary>
            /// Takes effect on later calls, where it is applied only to connections whose protocol
            /// is RFC.
            /// </summary>
            public override void SetBackendDebug(bool SwitchOn)
            {
                bAbapDebug = SwitchOn;
            }

            // PROCEED
            public override object[] ProceedRequest(BackendConnectionInformation _connectionInformation, String MethodName, ParameterInfo[] ParameterInfoList, ref object[] Parameters)
            {
                object[] _TargetParameters = null;

                try
                {
                    // Ticks are taken before the connection is opened, so the reported duration
                    // includes opening the connection, the call itself and the mapping of the
                    // results.
                    long _timestamp = DateTime.Now.Ticks;

                    R3Connection _con = getSessionConnection(_connectionInformation);

                    if (_con.Protocol == ClientProtocol.RFC)
                    _con.SetAbapDebug(bAbapDebug);

                    RFCFunction _fnc = _con.CreateFunction(MethodName);

                    /* Input -------------------------- */

                    ArrayList _expparam = new ArrayList();

                    ArrayList _impparam = new ArrayList();

                    ArrayList _tableparam = new ArrayList();

                    // Every parameter must carry the attribute, because index [0] throws when it
                    // is missing. InOut parameters go into both _expparam and _tableparam, so they
                    // are sent before the call and read back after it.
                    foreach (ParameterInfo _pi in ParameterInfoList)
                    {
                        ServiceObjectModelMethodParameter _sompam = (ServiceObjectModelMethodParameter)_pi.GetCustomAttributes(typeof(ServiceObjectModelMethodParameter), false)[0];

                        if (_sompam.Direction == InterfaceDirection.In || _sompam.Direction == InterfaceDirection.InOut)
                        {
                            _expparam.Add(_pi);
                        }

                        if (_sompam.Direction == InterfaceDirection.Out)
                        {
                            _impparam.Add(_pi);
                        }

                        if (_sompam.Direction == InterfaceDirection.InOut)
                        {
                            _tableparam.Add(_pi);
                        }
                    }


                    // Parameters[i] is paired with _expparam[i] by position, so the caller must
                    // pass exactly the input values, in the same order as the In and InOut
                    // declarations.
                    for (int _sopi = 0; _sopi < Parameters.Length; _sopi++)
                    {
                        // In dieser Schleife schleife alle Parameter
                        // vom Typ Input und vom Typ InputOutput

                        ServiceObjectModelMethodParameter _soExpMpam = (ServiceObjectModelMethodParameter)((ParameterInfo)_expparam[_sopi]).GetCustomAttributes(typeof(ServiceObjectModelMethodParameter), false)[0];

                        object _ServiceObjectModelParameter = Parameters[_sopi];

                        // A null input is skipped entirely, so the field keeps its default.
                        if (_ServiceObjectModelParameter != null)
                        {
                            // Only a type whose direct base class is ServiceObjectModelCollection
                            // counts as a table. A type that inherits from it through another
                            // class falls through to the scalar branch below.
                            if (_ServiceObjectModelParameter.GetType().BaseType == typeof(ServiceObjectModelCollection))
                            {
                                // Tabelle wird vom Backend benötigt

                                RFCTable _rfcTable;
                                try
                                {
                                    _rfcTable = _fnc.Tables[_soExpMpam.Name];
                                }
                                catch
                                {
                                    RFCParameter param = _fnc.Exports[_soExpMpam.Name];
                                    if (param.Type == RFCTYPE.ITAB)
                                    {
                                        _rfcTable = param.ToTable();
                                    }
                                    else
                                    {
                                        _rfcTable = _fnc.Tables[_soExpMpam.Name];
                                    }
                                }

                                // es wird die Collection verwendet

                                ServiceObjectModelCollection _soCollection = ((ServiceObjectModelCollection)_ServiceObjectModelParameter);

                                for (int _Entry = 0; _Entry < _soCollection.Count; _Entry++)
                                {
                                    // es wird für jeden Datensatz der Collection eine eigene RFC-Zeile
                                    // erzeugt das Ende der Schleife befindet sich unmittelbar vor dem Ende
                                    // des Code-Abschnittes !!!


                                    // create a new Line in the rfcTable
                                    RFCStructure _strEntry = _rfcTable.AddRow();

                                    // now take a look at the Attributes of the Entry
                                    Object _Object = _soCollection.GetAt(_Entry);

                                    // Properties listed by GetExcludedParams are skipped. For
                                    // every other property, each ServiceObjectModelProperty
                                    // attribute on it names a column of the row, and the value is
                                    // converted to fit that column's length and decimals.
                                    foreach (PropertyInfo _ObjectProperty in _Object.GetType().GetProperties())
                                    {
                                        if (!ServiceObjectModelInvokeEnhancements.Excluded.Find(_soCollection.GetExcludedParams(), _ObjectProperty.Name))
                                        {
                                            object[] _PropertyAttributeList = _ObjectProperty.GetCustomAttributes(typeof(ServiceObjectModelProperty), false);
                                            if (_PropertyAttributeList != null)
                                            {
                                                for (int _AttributeID = 0; _AttributeID < _PropertyAttributeList.Length; _AttributeID++)
                                                {
                                                    // Get a reference to the Definition of the Attribute (Name, ...)
                                                    ServiceObjectModelProperty _ObjectPropertyAttribute = (ServiceObjectModelProperty)_PropertyAttributeList[_AttributeID];

                                                    // Get a reference to the actual value of the property
                                                    object _ActualObjectPropertyValue = _Object.GetType().GetProperty(_ObjectProperty.Name).GetValue(_Object, null);

                                                    // set the reference in the RFCStructure to the actual value
                                                    _strEntry[_ObjectPropertyAttribute.Name] = ConvertParameter_Set(_ActualObjectPropertyValue, _strEntry.Columns[_ObjectPropertyAttribute.Name].Length, _strEntry.Columns[_ObjectPropertyAttribute.Name].Decimals, _strEntry[_ObjectPropertyAttribute.Name]);
                                                }
                                            }
                                        }
                                    }
                                }
                            } // END of table
                            if (_ServiceObjectModelParameter.GetType().BaseType == typeof(ServiceObjectModelStructure))
                            {
                                // Struktur wird vom Backend benötigt

                                ServiceObjectModelStructure _soStruct = (ServiceObjectModelStructure)_ServiceObjectModelParameter;
                                RFCStructure _rfcStruct = _fnc.Exports[_soExpMpam.Name].ToStructure();
                                // now take a look at the Attributes of the Entry

                                foreach (PropertyInfo _ObjectProperty in _ServiceObjectModelParameter.GetType().GetProperties())
                                {
                                    if (!ServiceObjectModelInvokeEnhancements.Excluded.Find(_soStruct.GetExcludedParams(), _ObjectProperty.Name))
                                    {
                                        object[] _PropertyAttributeList = _ObjectProperty.GetCustomAttributes(typeof(ServiceObjectModelProperty), false);
                                        // Only the first attribute on a property is used here,
                                        // while the collection branch above writes the value once
                                        // for every attribute the property has.
                                        if (_PropertyAttributeList != null && _PropertyAttributeList.Length > 0)
                                        {
                                            // Get a reference to the Definition of the Attribute (Name, ...)
                                            ServiceObjectModelProperty _ObjectPropertyAttribute = (ServiceObjectModelProperty)_PropertyAttributeList[0];

                                            // Get a reference to the actual value of the property
                                            object _ActualObjectPropertyValue = _ServiceObjectModelParameter.GetType().GetProperty(_ObjectProperty.Name).GetValue(_ServiceObjectModelParameter, null);

                                            // set the reference in the RFCStructure to the actual value
                                            _rfcStruct[_ObjectPropertyAttribute.Name] = ConvertParameter_Set(_ActualObjectPropertyValue, _rfcStruct.Columns[_ObjectPropertyAttribute.Name].Length, _rfcStruct.Columns[_ObjectPropertyAttribute.Name].Decimals, _rfcStruct[_ObjectPropertyAttribute.Name]);

                                        }
                                    }
                                }
                            } // END of Structure

                            if (_ServiceObjectModelParameter.GetType().BaseType != typeof(ServiceObjectModelCollection) && _ServiceObjectModelParameter.GetType().BaseType != typeof(ServiceObjectModelStructure))
                            {
                                // reigoniert wird hier das Ablaufverhalten 
                                // des Backends von R/3

                                if (string.Compare(_soExpMpam.Name,"NONE_UNICODE_LENGTH",true)==0)
                                {
                                    try
                                    {
                                        RFCParameter exp = _fnc.Exports[_soExpMpam.Name];
                                        exp.ParamValue = ConvertParameter_Set(_ServiceObjectModelParameter, exp.Length, exp.Decimals, exp.ParamValue);
                                    }
                                    catch
                                    {
                                        // ignore
                                    }
                                }
                                else
                                {
                                    RFCParameter exp = _fnc.Exports[_soExpMpam.Name];
                                    exp.ParamValue = ConvertParameter_Set(_ServiceObjectModelParameter, exp.Length, exp.Decimals, exp.ParamValue);
                                }
                               
                            }

                        }
                    }
                    _fnc.Execute();

                    /* Output ------------------------- */
                    _TargetParameters = new object[_impparam.Count + _tableparam.Count];

                    for (int _soi = 0; _soi < _impparam.Count; _soi++)
                    {
                        /* Output - Read new Values from RFC --- */

                        ParameterInfo _soOutMpi = (ParameterInfo)_impparam[_soi];

                        ServiceObjectModelMethodParameter _soOutMpam = (ServiceObjectModelMethodParameter)_soOutMpi.GetCustomAttributes(typeof(ServiceObjectModelMethodParameter), false)[0];

                        object _TargetParameter = null;

                        // Out parameters are by-ref, so GetElementType gives the declared
                        // collection type, which must have a public parameterless constructor for
                        // Activator. Each returned row becomes one new element, and its attributed
                        // properties are filled from the columns named by those attributes,
                        // converted and then trimmed.
                        if (_soOutMpam.Type == ServiceObjectModelTypes.Table)
                        {
                            // create the Instance from the Type 
                            _TargetParameter = Activator.CreateInstance(_soOutMpi.ParameterType.GetElementType());

                            string _ImpTableName = (string)_soOutMpam.Name;

                            RFCTable _table;
                            try
                            {
                                _table = _fnc.Tables[_ImpTableName];
                            }
                            catch
                            {
                                RFCParameter param = _fnc.Imports[_ImpTableName];
                                if (param.Type == RFCTYPE.ITAB)
                                {
                                    _table = param.ToTable();
                                }
                                else
                                {
                                    _table = _fnc.Tables[_ImpTableName];
                                }
                            }

                            // When the table has no rows, the result is an empty collection, not
                            // null.
                            if (_table.RowCount > 0)
                                foreach (RFCStructure _str in _table.Rows)
                                {
                                    // Get the Instance of the Datatype

                                    Object _Entry = Activator.CreateInstance(((ServiceObjectModelCollection)_TargetParameter).GetElementType());

                                    foreach (PropertyInfo _ObjectProperty in ((ServiceObjectModelCollection)_TargetParameter).GetElementType().GetProperties())
                                    {
                                        object[] _PropertyAttributeList = _ObjectProperty.GetCustomAttributes(typeof(ServiceObjectModelProperty), false);
                                        if (_PropertyAttributeList != null && _PropertyAttributeList.Length > 0)
                                        {
                                            // Get a reference to the Definition of the Attribute (Name, ...)
                                            ServiceObjectModelProperty _ObjectPropertyAttribute = (ServiceObjectModelProperty)_PropertyAttributeList[0];

                                            _Entry.GetType().GetProperty(_ObjectProperty.Name).SetValue(_Entry, TrimStringValue(ConvertParameter_Get(_ObjectProperty.PropertyType, _str[_ObjectPropertyAttribute.Name])), null);
                                        }
                                    }
                                    ((ServiceObjectModelCollection)_TargetParameter).Add(_Entry);
                                }
                            _TargetParameters[_soi] = _TargetParameter;
                        }

                        // An Out structure is created in the same way, and each attributed
                        // property is filled from the matching field of the import structure.
                        if (_soOutMpam.Type == ServiceObjectModelTypes.Structure)
                        {
                            _TargetParameter = Activator.CreateInstance(_soOutMpi.ParameterType.GetElementType());

                            string _ImpTableName = (string)_soOutMpam.Name;

                            RFCStructure _str = _fnc.Imports[_soOutMpam.Name].ToStructure();

                            foreach (PropertyInfo _ObjectProperty in _TargetParameter.GetType().GetProperties())
                            {
                                object[] _PropertyAttributeList = _ObjectProperty.GetCustomAttributes(typeof(ServiceObjectModelProperty), false);
                                if (_PropertyAttributeList != null && _PropertyAttributeList.Length > 0)
                                {
                                    // Get a reference to the Definition of the Attribute (Name, ...)
                                    ServiceObjectModelProperty _ObjectPropertyAttribute = (ServiceObjectModelProperty)_PropertyAttributeList[0];

                                    _TargetParameter.GetType().GetProperty(_ObjectProperty.Name).SetValue(_TargetParameter, TrimStringValue(ConvertParameter_Get(_ObjectProperty.PropertyType, _str[_ObjectPropertyAttribute.Name])), null);
                                }
                            }
                            _TargetParameters[_soi] = _TargetParameter;
                        }

                        // Scalar outputs are converted to the declared by-ref type and then
                        // trimmed of trailing spaces.
                        if (_soOutMpam.Type == ServiceObjectModelTypes.Parameter)
                        {
                            _TargetParameters[_soi] = TrimStringValue(ConvertParameter_Get(_soOutMpi.ParameterType, _fnc.Imports[_soOutMpam.Name].ParamValue));
                        }
                    }
                    /* Tables ------------------------- */
                    foreach (ParameterInfo _soTbMpi in _tableparam)
                    {
                        ServiceObjectModelMethodParameter _soOutMpam = (ServiceObjectModelMethodParameter)_soTbMpi.GetCustomAttributes(typeof(ServiceObjectModelMethodParameter), false)[0];

                        int _InputObjectParameter = 0;

                        // Finds the input position of this InOut parameter by comparing names,
                        // because Parameters is indexed by input order and not by declaration
                        // order.
                        for (_InputObjectParameter = 0; (_InputObjectParameter < _expparam.Count); _InputObjectParameter++)
                        {
                            if (((ParameterInfo)_expparam[_InputObjectParameter]).Name == _soTbMpi.Name)
                                break;
                        }

                        object _TargetParameter = Parameters[_InputObjectParameter];

                        if (_TargetParameter != null)
                        {
                            // A structure that is passed in is filled in place. Here the SAP
                            // fields are looked up by the attribute's Name.
                            if (_soOutMpam.Type == ServiceObjectModelTypes.Structure)
                            {
                                RFCStructure _str = _fnc.Imports[_soOutMpam.Name].ToStructure();

                                ServiceObjectModelStructure _param = (ServiceObjectModelStructure)_TargetParameter;

                                foreach (PropertyInfo _ObjectProperty in _param.GetType().GetProperties())
                                {
                                    object[] _PropertyAttributeList = _ObjectProperty.GetCustomAttributes(typeof(ServiceObjectModelProperty), false);
                                    if (_PropertyAttributeList != null && _PropertyAttributeList.Length > 0)
                                    {
                                        _param.GetType().GetProperty(_ObjectProperty.Name).SetValue(_param, TrimStringValue(ConvertParameter_Get(_ObjectProperty.PropertyType, _str[((ServiceObjectModelProperty)_PropertyAttributeList[0]).Name])), null);
                                    }
                                }
                            }

                            // The caller's collection object is reused. It is cleared and then
                            // refilled, so after the call it holds exactly the rows the backend
                            // returned.
                            if (_soOutMpam.Type == ServiceObjectModelTypes.Table)
                            {
                                // remove existing collection

                                ((ServiceObjectModelCollection)_TargetParameter).Clear();

                                RFCTable _table;
                                try
                                {
                                    _table = _fnc.Tables[_soOutMpam.Name];
                                }
                                catch
                                {
                                    RFCParameter param = _fnc.Imports[_soOutMpam.Name];
                                    if (param.Type == RFCTYPE.ITAB)
                                    {
                                        _table = param.ToTable();
                                    }
                                    else
                                    {
                                        _table = _fnc.Tables[_soOutMpam.Name];
                                    }
                                }

                                if (_table.RowCount > 0)
                                    foreach (RFCStructure _str in _table.Rows)
                                    {
                                        // Get the Instance of the Datatype

                                        Object _Entry = Activator.CreateInstance(((ServiceObjectModelCollection)_TargetParameter).GetElementType());

                                        foreach (PropertyInfo _ObjectProperty in ((ServiceObjectModelCollection)_TargetParameter).GetElementType().GetProperties())
                                        {
                                            object[] _PropertyAttributeList = _ObjectProperty.GetCustomAttributes(typeof(ServiceObjectModelProperty), false);
                                            if (_PropertyAttributeList != null && _PropertyAttributeList.Length > 0)
                                            {
                                                // Get a reference to the Definition of the Attribute (Name, ...)
                                                ServiceObjectModelProperty _ObjectPropertyAttribute = (ServiceObjectModelProperty)_PropertyAttributeList[0];

                                                _Entry.GetType().GetProperty(_ObjectProperty.Name).SetValue(_Entry, TrimStringValue(ConvertParameter_Get(_ObjectProperty.PropertyType, _str[_ObjectPropertyAttribute.Name])), null);
                                            }
                                        }
                                        ((ServiceObjectModelCollection)_TargetParameter).Add(_Entry);
                                    }
                            }

                            if (_soOutMpam.Type == ServiceObjectModelTypes.Parameter)
                                _TargetParameter = TrimStringValue(ConvertParameter_Get(_soTbMpi.ParameterType, _fnc.Imports[_soOutMpam.Name].ParamValue));
                        }
                        else
                            _TargetParameter = TrimStringValue(ConvertParameter_Get(_soTbMpi.ParameterType, _fnc.Imports[_soOutMpam.Name].ParamValue));

                        // InOut results come after all the Out results, in the order in which they
                        // appear in _tableparam.
                        _TargetParameters[_impparam.Count + _tableparam.IndexOf(_soTbMpi)] = _TargetParameter;
                    }

                    // Elapsed time is reported only when the connection information identifies an
                    // application instance, by a non-zero component id or a non-null name.
                    if (_connectionInformation.ApplicationInstanceComponentID != 0 || _connectionInformation.ApplicationInstanceName != null)
                    {
                        Protocol.SetInformation(_connectionInformation, 1011, MethodName, DateTime.Now.Ticks - _timestamp);
                    }
                }
                catch (CommunicationException _ex)
                {
                    // The prefix lets callers tell a communication failure apart from a backend
                    // error by the message text alone.
                    throw new Exception("COMMUNICATIONEXCEPTION " + _ex.Message);
                }
                catch (ERPException _ex)
                {
                    throw new Exception(_ex.Message);
                }
                finally
                {
                    if (!bHoldConnection)
                    {
                        ReleaseConnection();
                    }
                }
                return _TargetParameters;
            }

            /// <summary>
            /// Sends BAPI_TRANSACTION_COMMIT. Any failure is retried recursively, while retrycount,
            /// which is shared with Rollback, stays below 3. The counter is reset when the commit
            /// succeeds or finally fails, and the last error is thrown when every attempt fails.
            /// </summary>
            public override bool CommitWork(BackendConnectionInformation _connectionInformation)
            {
                try
                {
                    R3Connection _con = getSessionConnection(_connectionInformation);

                    if (_con.Protocol == ClientProtocol.RFC)
                        _con.SetAbapDebug(bAbapDebug);

                    RFCFunction _fnc = _con.CreateFunction("BAPI_TRANSACTION_COMMIT");

                    _fnc.Execute();
                    // Reached only after a successful Execute. Each retry goes through
                    // getSessionConnection again, so a failed attempt can be followed by one on a
                    // freshly opened connection.
                    retrycount = 0;
                }
                catch (Exception)
                {
                    if (retrycount < 3)
                    {
                        retrycount++;
                        // With the counter starting at 0, the attempts run at counts 0, 1, 2 and
                        // 3, so Execute is tried at most four times. After the fourth failure the
                        // counter is reset and the error is thrown.
                        return this.CommitWork(_connectionInformation);
                    }
                    retrycount = 0;
                    throw;
                }
                return true;
            }

            /// <summary>
            /// Sends BAPI_TRANSACTION_ROLLBACK, with the same retry as CommitWork; true is returned
            /// even when every attempt fails.
            /// </summary>
            public override bool Rollback(BackendConnectionInformation _connectionInformation)
            {
                try
                {
                    R3Connection _con = getSessionConnection(_connectionInformation);

                    if (_con.Protocol == ClientProtocol.RFC)
                        _con.SetAbapDebug(bAbapDebug);


                    RFCFunction _fnc = _con.CreateFunction("BAPI_TRANSACTION_ROLLBACK");

                    _fnc.Execute();
                }
                catch (Exception)
                {
                    // Failures are retried in the same way as in CommitWork, and the result of the
                    // recursive call is ignored.
                    if (retrycount < 3)
                    {
                        retrycount++;
                        this.Rollback(_connectionInformation);
                    }
                }
                retrycount = 0;
                return true;
            }

            /// <summary>
            /// Pings the backend with RFC_PING through CallFunction, with no imports and an empty
            /// export list. A failure shows up as an exception, not as false.
            /// </summary>
            public override bool TestConnection(BackendConnectionInformation _connectionInformation)
            {
                ParamStructureCollection _temp = new ParamStructureCollection();
                return this.CallFunction(_connectionInformation, "RFC_PING", null, ref _temp);
            }

            public override string GetLastXMLString(BackendConnectionInformation _connectionInformation)
            {
                // Returns null regardless of the connection information.
                return null;
            }

            string ConvertQueryString(Object Value)
            {
                // A null value becomes an empty string. Any other value goes through
                // Convert.ToString, which uses the current culture.
                if (Value == null)
                    return string.Empty;

                return Convert.ToString(Value);
            }

            ERPConnect.Queries.Sign ConvertQuerySign(SelectionSigns Sign)
            {
                // Anything other than Include maps to E (exclude).
                if (Sign == SelectionSigns.Include)
                    return ERPConnect.Queries.Sign.I;

                return ERPConnect.Queries.Sign.E;
            }

            ERPConnect.Queries.RangeOption ConvertQueryOption(SelectionOperations Operation)
            {
                // Maps each selection operation to its range option. An operation not listed here
                // falls back to BT, so it is read as a between range.
                switch (Operation)
                {
                    case SelectionOperations.Between: return ERPConnect.Queries.RangeOption.BT;
                    case SelectionOperations.Contains: return ERPConnect.Queries.RangeOption.CP;
                    case SelectionOperations.Equal: return ERPConnect.Queries.RangeOption.EQ;
                    case SelectionOperations.Greater: return ERPConnect.Queries.RangeOption.GT;
                    case SelectionOperations.GreaterorEqual: return ERPConnect.Queries.RangeOption.GE;
                    case SelectionOperations.LessOrEqual: return ERPConnect.Queries.RangeOption.LE;
                    case SelectionOperations.Less: return ERPConnect.Queries.RangeOption.LT;
                    case SelectionOperations.NotBetween: return ERPConnect.Queries.RangeOption.NB;
                    case SelectionOperations.NotContains: return ERPConnect.Queries.RangeOption.NP;
                    case SelectionOperations.NotEqual: return ERPConnect.Queries.RangeOption.NE;
                    default: return ERPConnect.Queries.RangeOption.BT;
                }
            }

            public override void GetQueryHelpvalues(BackendConnectionInformation _ci, QueryInformation query, ref SelectionOptionsCollection _pi)
            {
                throw new Exception("Query Helpvalues are not supported by this connector.");
            }

            /// <summary>
            /// Builds the selection screen of a query. A workspace that is blank after trimming
            /// means the local workspace, and any other value means the global work area. Each
            /// selection parameter becomes a HelpValue option whose data type is derived from its
            /// ABAP type and length, with no decimals, and whose field name and description come
            /// from the backend.
            /// </summary>
            public override SelectionOptionsCollection GetQuerySelectionScreen(BackendConnectionInformation _ci, QueryInformation query)
            {
                R3Connection _con = this.getSessionConnection(_ci);

                if (_con != null)
                {
                    try
                    {
                        Query _query = _con.CreateQuery(query.Workspace.Trim() == "" ? WorkSpace.Local : WorkSpace.GlobalWorkArea, query.Usergroup, query.Name);
                        _query.Variant = query.Variant;

                        SelectionOptionsCollection _sos = new SelectionOptionsCollection();
                        foreach (QuerySelectionParameter _param in _query.SelectionParameters)
                        {
                            ServiceObjectModelType _soType = Converter.ToServiceObjectModelType(_param.ABAPType, _param.Length, 0);

                            _sos.Add(new SelectionOptions(_param.Name, _param.Name, _soType.UniqueDataTypeId, _param.Length, 0, _param.FieldName, _param.DescriptionText, SelectionTypes.HelpValue, ""));
                        }
                        return _sos;
                    }
                    finally
                    {
                        // Closed directly rather than through ReleaseConnection, so the hold flag
                        // is left unchanged.
                        if (!bHoldConnection)
                            _con.Close();
                    }
                }
                else
                    return null;
            }

            /// <summary>
            /// Lists user groups and, when IncludeQueries is set, the queries in each group,
            /// filtered by group name and function name. Without the FilterBelowRoot flag, no
            /// connection is made and an empty Usergroups is returned. A null or blank workspace
            /// means the local workspace. The connection is closed in the finally block whether or
            /// not it is held.
            /// </summary>
            public override Usergroups SearchForQueries(BackendConnectionInformation _ci, FunctionFilter Filter, QuerySearchDeep SearchDeep)
            {
                Usergroups _groups = new Usergroups();

                if ((SearchDeep & QuerySearchDeep.FilterBelowRoot) == QuerySearchDeep.FilterBelowRoot)
                {
                    R3Connection _con = this.getSessionConnection(_ci);
                    if (_con != null)
                    {
                        try
                        {
                            QueryHelper _helper = new QueryHelper(_con);
                            WorkSpace _ws = Filter.Workspace == null || Filter.Workspace.Trim() == "" ? WorkSpace.Local : WorkSpace.GlobalWorkArea;

                            foreach (SearchResultUserGroupsRow _ugrow in _helper.SearchForUserGroups(_ws, Filter.Groupname))
                            {
                                Usergroup _ug = new Usergroup();
                                _ug.Name = _ugrow.UserGroup;

                                if ((SearchDeep & QuerySearchDeep.IncludeQueries) == QuerySearchDeep.IncludeQueries)
                                {
                                    foreach (SearchResultQueryRow _row in _helper.SearchForQueries(_ws, _ugrow.UserGroup, Filter.Functionname, ""))
                                    {
                                        // The workspace stored in each result is the filter's
                                        // original text, so GetQuerySelectionScreen and
                                        // GetQueryResultset later derive the same workspace from
                                        // it.
                                        QueryInformation _qi = new QueryInformation(_row.QueryName, _row.QueryName, _ugrow.UserGroup, Filter.Workspace, "", _row.DescriptionText);

                                        _ug.Queries.Add(_qi);
                                    }
                                }

                                _groups.Add(_ug);
                            }
                        }
                        finally
                        {
                            _con.Close();
                        }
                    }
                }
                return _groups;
            }


            /// <summary>
            /// Runs a query, limited to MaxLines rows, and returns its result table. The selections
            /// are matched to the query's parameters by OriginalFieldname, and a selection whose
            /// parameter is not found is skipped. An ERPException is rethrown with only its
            /// message. The method returns null only when no connection is obtained.
            /// </summary>
            public override System.Data.DataTable GetQueryResultset(BackendConnectionInformation _ci, QueryInformation query, SelectionOptionsCollection _pi, Int32 MaxLines)
            {
                try
                {
                    R3Connection _con = getSessionConnection(_ci);

                    if (_con != null)
                    {
                        try
                        {
                            Query _query = _con.CreateQuery(query.Workspace.Trim() == "" ? WorkSpace.Local : WorkSpace.GlobalWorkArea, query.Usergroup, query.Name);
                            _query.Variant = query.Variant;
                            _query.MaxRows = MaxLines;

                            // Both casts to ArrayList require that the selection collections
                            // derive from ArrayList, or they throw InvalidCastException.
                            if (_pi != null)
                                foreach (SelectionOptions _so in (ArrayList)_pi)
                                {
                                    QuerySelectionParameter _param = _query.SelectionParameters[_so.OriginalFieldname];
                                    if (_param != null)
                                        foreach (SelectionOption _spo in (ArrayList)_so.Selections)
                                        {
                                            // A text option always receives include and equal with
                                            // the low value only, so its sign, operation and high
                                            // value are ignored.
                                            if (_param.Kind == ERPConnect.Queries.Kind.TextOption)
                                            {
                                                // text options
                                                _param.Ranges.Add(ERPConnect.Queries.Sign.I, ERPConnect.Queries.RangeOption.EQ, ConvertQueryString(_spo.LowValue));
                                            }

                                            // A select option passes its sign, operation and both
                                            // bounds through the converters above, with null
                                            // bounds sent as empty strings.
                                            if (_param.Kind == ERPConnect.Queries.Kind.SelectOption)
                                            {
                                                // select options or value sets
                                                _param.Ranges.Add(ConvertQuerySign(_spo.Sign), ConvertQueryOption(_spo.Operation), ConvertQueryString(_spo.LowValue), ConvertQueryString(_spo.HighValue));
                                            }
                                        }
                                }

                            _query.Execute();

                            return _query.Result;
                        }
                        finally
                        {
                            if (!bHoldConnection)
                                _con.Close();
                        }
                    }
                }
                catch (ERPException _ex)
                {
                    throw new Exception(_ex.Message);
                }

                return null;
            }




            #region Not Implemented

            /// <summary>
            /// All four report methods throw, which matches the packages advertised by
            /// GetSupportedPackages, where reports are not included.
            /// </summary>
            public override void GetReportHelpvalues(BackendConnectionInformation _ci, eReport report, ref SelectionOptionsCollection _pi)
            {
                throw new Exception("Reports are not supported by this connector.");
            }

            public override QuerySelectionScreen GetReportSelectionScreen(BackendConnectionInformation _ci, eReport report)
            {
                throw new Exception("Reports are not supported by this connector.");
            }

            public override eReportOutput GetReportResultset(BackendConnectionInformation _ci, eReport report, SelectionOptionsCollection _pi)
            {
                throw new Exception("Reports are not supported by this connector.");
            }

            public override eReportOutput ExecuteCommand(BackendConnectionInformation _ci, eReport report, eReportCommand Command)
            {
                throw new Exception("Reports are not supported by this connector.");
            }

            #endregion

        }
    }
}
