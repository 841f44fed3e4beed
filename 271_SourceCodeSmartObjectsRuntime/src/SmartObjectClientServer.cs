/*
 * Runs SmartObject calls for remote clients and returns the results as binary archives. A request
 * archive is decoded into broker packages, run by a service broker inside a new database
 * transaction, and turned into a reply. Single-instance calls read every row into the reply. List
 * and SQL-query calls run on a pool thread that writes gzip-compressed XML pages into a double
 * buffer; the caller blocks only until the first page is ready, and ReturnResultsText hands out
 * the rest. The broker, store, factory, result reader and page buffer are per-instance fields
 * reused from call to call. Static settings control optional logging of request and reply packages
 * to files and the raising of execute events, which run on a pool thread after each call.
 */
using System.Diagnostics;
using SourceCode.Logging;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Runtime.Extensions;
using SourceCode.SmartObjects.ServiceBroker;
using SourceCode.SmartObjects.ServiceBrokerStore;
using SourceCode.SmartObjects.ServiceBrokerStore.Model;
using SmartObject=SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject;
using DirectSmartObject=SourceCode.SmartObjects.ServiceBrokerStore.Model.DirectSmartObject;
using DirectSmartProperty=SourceCode.SmartObjects.ServiceBrokerStore.Model.DirectSmartProperty;
using ValueBehaviour=SourceCode.SmartObjects.Services.ServiceSDK.Types.ValueBehaviour;
using SourceCode.Serialization;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml;
using System.Threading;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Globalization;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Runtime
{
	public partial class SmartObjectClientServer : IHostableServer
	{
		#region Logging Variables

		/// <summary>
		/// Serialises WriteToLog across every instance, because the log file paths and overwrite
		/// flags it uses are static.
		/// </summary>
		static readonly object _logFileLock = new object();
		/// <summary>
		/// Receives the execute event that RaiseEventsAndLog builds when _raiseevents is set.
		/// </summary>
		static Interfaces.Events _executeEvents = null;
		/// <summary>
		/// Path of the request-package log file, taken from configuration by SetLoggingVariables
		/// when logging for that direction is switched on.
		/// </summary>
		static string _logPackageInFilePath = null;
		/// <summary>
		/// Path of the reply-package log file, set the same way as the request path.
		/// </summary>
		static string _logPackageOutFilePath = null;
		/// <summary>
		/// When true, WriteToLog deletes the request log file before each write, so the file holds
		/// only the newest entry.
		/// </summary>
		static bool _overwriteIN = false;
		/// <summary>
		/// Same as _overwriteIN but for the reply log file.
		/// </summary>
		static bool _overwriteOUT = false;
        /// <summary>
        /// True only when configuration says Log is yes and gives a non-empty path; it also makes
        /// the execute methods clone the request bytes.
        /// </summary>
        static bool _logPackageIn = false;
		/// <summary>
		/// True only when configuration says Log is yes and gives a non-empty path; it also makes
		/// the execute methods clone the reply bytes.
		/// </summary>
		static bool _logPackageOut = false;
        /// <summary>
        /// Default rows per result page; GetTransferRecords uses it whenever a caller asks for 0.
        /// </summary>
        static int _transferRecords = 20000;

		#endregion

		#region Private Vars
        /// <summary>
        /// Held by ReturnResultsText while it takes a page and by Unload while it tears down, so an
        /// instance is not unloaded in the middle of a page read.
        /// </summary>
        readonly object _executionLock = new object();
        /// <summary>
        /// Guards CreateResultFile so that only one producer at a time replaces and fills
        /// _resultController.
        /// </summary>
        readonly object _createResultLock = new object();
        /// <summary>
        /// Returned by RequiresAuthenticaton; no code here changes it.
        /// </summary>
        bool _authRequired = true;
        /// <summary>
        /// Client protocol version of the current call: SetRuntimeData takes it from the request
        /// archive header, and ExecuteSQLQuery sets it to Latest.
        /// </summary>
        Client.SmartObjectVersion _currentSmartObjectVersion;
        /// <summary>
        /// Rows per page for the current list or query call, chosen by GetTransferRecords; Unload
        /// sets it back to 0.
        /// </summary>
        int _currentTransferRecords;
        /// <summary>
        /// Reader from the most recent broker execution. It is shared by the executing pool thread,
        /// the page writer and ReturnResultsText, and each Execute call replaces it.
        /// </summary>
        SmartObjectResultReader _resultReader;
        /// <summary>
        /// Queue of compressed result pages: CreateResultFile writes pages into it and
        /// ReturnResultsText dequeues them.
        /// </summary>
        DoubleBufferController _resultController;
        /// <summary>
        /// Copied from configuration at the start of each CreateResultFile; when true, double
        /// values are rewritten through decimal so that exponent notation is expanded.
        /// </summary>
        bool _allowExponent;
        /// <summary>
        /// Row counter of the last page written by CreateResultFile, reported in the page-send log
        /// entry of ExecuteList and ExecuteSQLQuery.
        /// </summary>
        int _rowCount;
        /// <summary>
        /// Created on first use by GetServiceBroker and cleared before every later use.
        /// </summary>
        ServiceBroker.Broker _broker;
        /// <summary>
        /// Shared database settings, used to create the Dac for each transaction and the broker
        /// store.
        /// </summary>
        static DacSettings _dacSettings;
        /// <summary>
        /// Created on first use by GetRuntimeObjectFactory over the broker store; Unload disposes
        /// it.
        /// </summary>
        SmartObjectFactory _factory;
		/// <summary>
		/// Name, file version and last write time of this assembly, computed once and then reused
		/// by DisplayAssemblyInformation.
		/// </summary>
		static string[] _assemblyInfoParameters;
		static bool _gotConfiguration;
		/// <summary>
		/// RSA key size given to RegisterRSAKeyPair and used when SetCredentials builds the RSA
		/// provider.
		/// </summary>
		int _KeySize;

		/// <summary>
		/// A reference to the source code logging facilities.
		/// </summary>
		static ILogger _logger;

		/// <summary>
		/// When set, RaiseEventsAndLog renders both packages and raises an execute event whatever
		/// the file logging flags say.
		/// </summary>
		static bool _raiseevents;

        ISecurityManager _securityManager;
		/// <summary>
		/// Server-side marshalling context, passed to the broker and the store and read by
		/// SessionID for the current session cookie.
		/// </summary>
		static IServerMarshaling _serverMarchaling;
		/// <summary>
		/// Service-side marshalling context, passed to the broker and the store;
		/// ExecuteSQLQueryReader also takes the security manager from it.
		/// </summary>
		static IServiceMarshalling _serviceMarshalling;

        /// <summary>
        /// Used only by RefreshEventing to broadcast a refresh request.
        /// </summary>
        ILoadBalancedServerManager _nlbManager;
		/// <summary>
		/// Session cookie of the caller; SessionID reads it lazily and RegisterSession replaces it.
		/// </summary>
		string _sessionID;

		/// <summary>
		/// Broker store, created on first use by GetServiceBrokerStore with the current session
		/// cookie; it fetches SmartObject definitions for execution.
		/// </summary>
		SourceCode.SmartObjects.ServiceBrokerStore.Store _store;
		/// <summary>
		/// RSA key pair in XML form. SetCredentials imports it to decrypt credentials and hashes it
		/// to name the key when it asks for them.
		/// </summary>
		string _XMLKeyPair;

        #region Messages

        /// <summary>
        /// Message number that LogDebugMessage passes to the logger.
        /// </summary>
        const long DEBUGMESSAGENUMBER = 10101;
        /// <summary>
        /// Message number that LogErrorMessage passes to the logger.
        /// </summary>
        const long ERRORMESSAGENUMBER = 10102;
        /// <summary>
        /// Message number that LogInfoMessage passes to the logger.
        /// </summary>
        const long INFOMESSAGENUMBER = 10100;

        #endregion

        /// <summary>
        /// Used to revert the session user, to read primary credentials and to fetch encrypted
        /// credentials; ExecuteSQLQueryReader sets it before Init.
        /// </summary>
        protected ISecurityManager SecurityManager
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _securityManager;
            }
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                _securityManager = value;
            }
        }

		#region Server Constants

		/// <summary>
		/// Message source for the entry, exit and exception log lines.
		/// </summary>
		const string SERVER_NAME = "SmartObject Runtime";
		/// <summary>
		/// Type name reported by GetServerInfo.
		/// </summary>
		const string TYPE = "SourceCode.SmartObjects.Runtime";
		/// <summary>
		/// Namespace of the DataType and InstanceType attributes that are checked in a bulk insert
		/// table's XML.
		/// </summary>
		const string InsertTableTypeNamespace = "urn:schemas-microsoft-com:xml-msdata";
		/// <summary>
		/// Types an insert table column or value may declare. Array types are checked by their
		/// element type, so System.Byte[] is allowed because byte is listed.
		/// </summary>
		static readonly HashSet<Type> InsertTableTypes = new HashSet<Type> { typeof(bool), typeof(char), typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal), typeof(DateTime), typeof(DateTimeOffset), typeof(TimeSpan), typeof(string), typeof(Guid), typeof(object), typeof(Uri),
			typeof(System.Data.SqlTypes.SqlBinary), typeof(System.Data.SqlTypes.SqlBoolean), typeof(System.Data.SqlTypes.SqlByte), typeof(System.Data.SqlTypes.SqlBytes), typeof(System.Data.SqlTypes.SqlChars), typeof(System.Data.SqlTypes.SqlDateTime), typeof(System.Data.SqlTypes.SqlDecimal), typeof(System.Data.SqlTypes.SqlDouble),
			typeof(System.Data.SqlTypes.SqlGuid), typeof(System.Data.SqlTypes.SqlInt16), typeof(System.Data.SqlTypes.SqlInt32), typeof(System.Data.SqlTypes.SqlInt64), typeof(System.Data.SqlTypes.SqlMoney), typeof(System.Data.SqlTypes.SqlSingle), typeof(System.Data.SqlTypes.SqlString) };
		#endregion
		#endregion

		#region Log and Raise event Methods

		/// <summary>
		/// Runs on a pool thread after an execution and returns at once when no package logging or
		/// eventing is configured. With eventing on, both packages are rendered to XML, the event
		/// is raised, and each rendering is then written to file if its flag is set. With eventing
		/// off, only the enabled directions are rendered, written to file and sent to the logger.
		/// Null package bytes are replaced by a fixed message instead of being rendered.
		/// </summary>
		private void RaiseEventsAndLog(bool isList, byte[] packageInBytes, byte[] packageOutBytes, bool hasReturnRows, int threadId, Guid threadGuid, long elapsedMilliseconds)
		{
			if(!(_logPackageIn || _logPackageOut || _raiseevents)) {
				return;
			}

            // Thread id, thread guid and elapsed time go into the file header so that the request
            // and reply entries of one call can be matched.
            string header = string.Format("Broker Package (ThreadId: {0}; ThreadGuid: {1}; Execution Time: {2}ms)", threadId, threadGuid, elapsedMilliseconds);
			string LogData = string.Empty;
            string EventData = string.Empty;

			if(_raiseevents) {
				if(packageInBytes != null) {
					LogData = CreateBrokerPackageIN(packageInBytes);
                } else {
                    LogData = "Broker Package IN is NULL";
                }

				if(packageOutBytes != null) {
					// The reply is first cut down by GetPackageOut to at most one row and then
					// rendered; a list reply renders only its record count.
					EventData = CreateBrokerPackageOUT( isList, GetPackageOut(packageOutBytes, isList, hasReturnRows ));
                } else {
                    EventData = "Broker Package OUT is NULL";
                }

				// A failure while raising the event is logged and swallowed, so the file logging
				// below still runs.
				try {
					SourceCode.SmartObjects.Interfaces.ExecuteEventArgs ex = new SourceCode.SmartObjects.Interfaces.ExecuteEventArgs(Interfaces.ExecutePackageType.Out, LogData, EventData);
					_executeEvents.RaiseExecute(ex);
					ex = null;

                    LogMessage(Properties.Resources.SmartObjectRuntimeSource, "ExecuteScalar", 10046, new string[] {});
				}
				catch(Exception e) {
                    LogMessage("SmartObject Runtime Server", "RaiseEventsAndLog", 10023, new string[] { e.Message });
				}

				if(_logPackageIn) {
					WriteToLog("IN", LogData, header);
				}
				if(_logPackageOut) {
					WriteToLog("OUT", EventData, header);
				}
			}
			else {
				if(_logPackageIn) {
					if(packageInBytes != null) {
						LogData = CreateBrokerPackageIN(packageInBytes);
					} else {
                        LogData = "Broker Package IN is NULL";
                    }

					WriteToLog("IN", LogData, header);
					LogMessage(Properties.Resources.SmartObjectRuntimeSource, "ExecuteScalar", 10047, new string[] { "BrokerPackage IN", LogData });
				}
				if(_logPackageOut) {
					if(packageOutBytes != null) {
						EventData = CreateBrokerPackageOUT(isList, GetPackageOut(packageOutBytes, isList, hasReturnRows));
					} else {
                        EventData = "Broker Package OUT is NULL";
                    }

					WriteToLog("OUT", EventData, header);
					LogMessage(Properties.Resources.SmartObjectRuntimeSource, "ExecuteScalar", 10047, new string[] { "BrokerPackage OUT", EventData });
				}
			}
		}

		#endregion

		#region Create Package Methods

		/// <summary>
		/// Renders a reply archive as XML, reading in the order GetRuntimeData writes: a success
		/// flag, then either the error XML or a single-result flag, a record count (Int64) and a
		/// total count (Int32). A list reply stops after the count attribute. A single reply
		/// renders the first row as name, guid, result name and name/value pairs, and the
		/// multi-object form renders the first row with four strings per property.
		/// </summary>
		string CreateBrokerPackageOUT(bool isList, byte[] packageOutBytes)
		{
            // An empty buffer is rendered as an empty string instead of being parsed.
            if (packageOutBytes.Length == 0)
                return String.Empty;
            var archive = new ArchiveX(packageOutBytes);

			var strOut = new System.Text.StringBuilder();
			var settings = new XmlWriterSettings {OmitXmlDeclaration = true};

			using (XmlWriter writer = XmlWriter.Create(strOut, settings))
			{
				writer.WriteStartElement("brokerpackage");
				// On failure the next string is the broker's error document, so it is written raw
				// and not escaped.
				bool success = archive.GetBool();
				if(!success) {
					writer.WriteRaw(archive.GetString()); //exception
				}
				else {
					// This flag is the single-result flag that GetRuntimeData writes, true for the
					// single branch and false for the multi-object one.
					bool containsReturnRows = archive.GetBool();

					writer.WriteStartAttribute("numberofrecords");
					long recordCount = archive.GetInt64();//number of records
					// The total count is read only to move past it; only the record count is
					// shown.
					archive.GetInt32(); //totalrecords
					writer.WriteValue(recordCount);
					writer.WriteEndAttribute();

					// For a list reply nothing after the counts is read, because the rows travel
					// as separate pages.
					if(!isList) {
                        if (containsReturnRows)
                        {
                            // The loop runs at most once. A null or empty name is what
                            // GetRuntimeData writes when it had no row, and then no smartobject
                            // element is emitted.
                            for (long i = 0; i < 1; i++) // Only return the first record
                            {
                                string name = archive.GetString();
                                if (string.IsNullOrEmpty(name))
                                    break;

                                writer.WriteStartElement("smartobject");
                                writer.WriteAttributeString("name", name);
                                writer.WriteAttributeString("guid", archive.GetString());
                                writer.WriteAttributeString("resultname", archive.GetString());

                                // Each property is a pair of strings, and the pair's name becomes
                                // the attribute while its value becomes the element text.
                                long propCount = archive.GetInt64();
                                for (long j = 0; j < propCount; j++)
                                {
                                    writer.WriteStartElement("property");
                                    writer.WriteAttributeString("name", archive.GetString());
                                    writer.WriteString(archive.GetString());
                                    writer.WriteEndElement();
                                }

                                writer.WriteEndElement();
                            }
                        }
                        else 
                        {
                            // Runs exactly once, reading the first row of the multi-object form.
                            for (long i = 0; i < 1; i++) // Only one iteration expected by process mgmt
                            {
                                writer.WriteStartElement("smartobject");
                                writer.WriteAttributeString("name", archive.GetString());
                                writer.WriteAttributeString("guid", archive.GetString());

                                long propcount = archive.GetInt64();
                                // Four strings per property, in the order GetPackageOut copies
                                // them; they are written as the name attribute, the element text,
                                // the sid attribute and the resultname attribute.
                                for (long j = 0; j < propcount; j++)
                                {
                                    string propName = archive.GetString();
                                    string propValue = archive.GetString();
                                    string propsGuid = archive.GetString();
                                    string resultName = archive.GetString();

                                    writer.WriteStartElement("property");
                                    writer.WriteAttributeString("name", propName);
                                    writer.WriteAttributeString("sid", propsGuid);
                                    writer.WriteAttributeString("resultname", resultName);
                                    writer.WriteString(propValue);
                                    writer.WriteEndElement();
                                }
                                writer.WriteEndElement();
                            }
                        }
					}
				}
				writer.WriteEndElement();
			}

            archive.Reset();
            archive = null;

			return strOut.ToString();
		}

		/// <summary>
		/// Renders a request archive as XML, reading in the same order SetRuntimeData and
		/// ExecuteSmartObject use. For each object it reads a leading Int64, the name, guid,
		/// version and result name, typed properties up to an empty class-type string, the method
		/// name, an optional filter, order-by pairs when the archive version is 4 or higher, and
		/// the method parameters. A joins string comes last.
		/// </summary>
		string CreateBrokerPackageIN(byte[] packageInBytes)
		{
			var archive = new ArchiveX(packageInBytes);
			var strOut = new System.Text.StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;

			using (XmlWriter writer = XmlWriter.Create(strOut, settings))
			{
				writer.WriteStartElement("brokerpackage");

				// Count of objects in the request; each one becomes a smartobject element.
				long totalSOs = archive.GetInt64();
				for(int jj = 0; jj < totalSOs; ++jj) {
					// This leading Int64 is skipped; SetRuntimeData also reads it but takes the
					// client version from the archive header.
					archive.GetInt64(); //version
					writer.WriteStartElement("smartobject");
					writer.WriteAttributeString("name", archive.GetString());
					writer.WriteAttributeString("guid", archive.GetString());
					writer.WriteAttributeString("version", archive.GetInt64().ToString());
					writer.WriteAttributeString("resultname", archive.GetString());

					string classType = archive.GetString();
					// The property list has no count: it ends at the first null or empty
					// class-type string.
					while(!string.IsNullOrEmpty(classType)) {
						BuildBrokerProperty(classType, archive).WriteInXml(writer);
						classType = archive.GetString();
					}
					writer.WriteStartElement("method");
					writer.WriteAttributeString("name", archive.GetString());
					bool hasFilter = archive.GetBool();
					if(hasFilter) {
						// Filter and joins strings are XML fragments, so they are written raw
						// instead of escaped.
						writer.WriteRaw(archive.GetString());
					}

					// Order-by entries exist only from archive version 4. Each is two strings
					// joined by a space, and entries are separated by a comma and a line break, so
					// the pairs (a, b) and (c, d) give "a b,\r\nc d".
					if(archive.Version >= 4) {
						int count = archive.GetInt32();
						string delim = string.Empty;
						string orderBy = string.Empty;
						for(int j = 0; j < count; j++) {
							orderBy += delim + archive.GetString() + " " + archive.GetString();
							delim = ",\r\n";
						}

						if(!string.IsNullOrEmpty(orderBy)) {
							writer.WriteRaw(orderBy);
						}
					}

					// Parameters are counted, unlike properties, and each one starts with its own
					// class-type string.
					long methodParams = archive.GetInt64();
					if(methodParams > 0) {
						writer.WriteStartElement("parameters");
						for(int kk = 0; kk < methodParams; ++kk) {
							classType = archive.GetString();
							BuildBrokerProperty(classType, archive).WriteInXml(writer);
						}
						writer.WriteEndElement();
					}
					// The two end calls close the method element and then the smartobject element.
					writer.WriteEndElement(); // foreach SO
					writer.WriteEndElement();
				}
				// The joins string comes after the last object, the same place ExecuteSmartObject
				// reads it.
				string joins = archive.GetString();
				if(!string.IsNullOrEmpty(joins)) {
					writer.WriteRaw(joins);
				}
				writer.WriteEndElement();
			}

            archive.Reset();
            archive = null;

			return strOut.ToString();
		}

		/// <summary>
		/// Copies a reply archive for logging. List replies, and replies without returned rows, are
		/// wrapped over the same bytes unchanged. Otherwise the header is copied and only the first
		/// row is kept, with two strings per property when the single flag is set and four
		/// otherwise, so that CreateBrokerPackageOUT never meets more than one row.
		/// </summary>
		byte[] GetPackageOut(byte[] packageOutBytes, bool isList, bool hasReturnRows)
		{
			if(packageOutBytes == null) {
				// Callers check for null before calling, so this is reached only if a new caller
				// skips that check.
				throw new Exception("Package out is empty");
			}
			ArchiveX retVal = new ArchiveX();
			// hasReturnRows comes from the result reader's HasReturnRows, captured before the
			// reader was disposed.
			if(isList || !hasReturnRows) {
				retVal = new ArchiveX(packageOutBytes);
			}
			else {
				ArchiveX archive = new ArchiveX(packageOutBytes);
				archive.Reset();

				bool success = archive.GetBool();
				retVal.AddBool(success);
				if(!success) {
					retVal.AddString(archive.GetString());
				}
				else {
					bool containsSingleRow = archive.GetBool();
					retVal.AddBool(containsSingleRow);

					long numberOfSmartObjects = archive.GetInt64();
					retVal.AddInt64(numberOfSmartObjects);

					// The total record count (Int32) is copied through unchanged.
					retVal.AddInt32(archive.GetInt32());

					string name = archive.GetString(); //smartobject name
					// A null name is the no-row marker that GetRuntimeData writes in its single
					// branch; when it is seen nothing more is copied.
					if(name != null) {
						if(containsSingleRow) {
							for(long kk = 0; kk < 1; kk++) {
								retVal.AddString(name);
								retVal.AddString(archive.GetString());
								retVal.AddString(archive.GetString());
								long propCount = archive.GetInt64();
								retVal.AddInt64(propCount);
								for(long jj = 0; jj < propCount; ++jj) {
									retVal.AddString(archive.GetString());
									retVal.AddString(archive.GetString());
								}
							}
						}
						else {
							for(long ii = 0; ii < 1; ii++) {
								retVal.AddString(name);
								retVal.AddString(archive.GetString());
								long totalProps = archive.GetInt64();
								retVal.AddInt64(totalProps);
								for(long jj = 0; jj < totalProps; jj++) {
									retVal.AddString(archive.GetString());
									retVal.AddString(archive.GetString());
									retVal.AddString(archive.GetString());
									retVal.AddString(archive.GetString());
								}
							}
						}
					}
				}
			}
			return retVal.Buffer;
		}

		#endregion

		#region IHostableServerBase Implementation



        /// <summary>
        /// Used for Transacted Calls
        /// </summary>
        public byte[] ExecuteInstance(byte[] brokerPackageAx)
        {
            // Same as the two-argument form, with no bulk insert table.
            return ExecuteInstance(brokerPackageAx, null);
        }

        /// <summary>
        /// Used for Transacted Calls
        /// </summary>
        public byte[] ExecuteInstance(byte[] brokerPackageAx, byte[] insertTable)
        {
            // Runs one transacted single-instance call and reads every result row into the reply
            // synchronously. An optional bulk insert table is checked against allowed types,
            // deserialised and handed to the broker. The reply layout is the one GetRuntimeData
            // builds.
            const string methodName = "ExecuteInstance(byte[] brokerPackageAx, byte[] insertTable)";

            // InitializeMethod reverts the session user to self and logs entry; it runs before the
            // transaction is opened.
            InitializeMethod(methodName);

            byte[] packageINbytes = null;
            byte[] packageOUTbytes = null;
            bool hasRows = false;
            ArchiveX returnRuntimeData = null;
            ServiceBroker.Broker broker = null;

            // Each call gets its own Dac and a new ambient transaction. Commit is called only
            // after the reply has been built, so an exception anywhere before that skips the
            // commit.
            using (Dac dac = _dacSettings.Create())
            {
                dac.ExecuteInTransaction(AmbientTransactionOption.New, tran =>
                {
                    Stopwatch s = Stopwatch.StartNew();
                    int threadId = Thread.CurrentThread.ManagedThreadId;
                    Guid threadGuid = Guid.NewGuid();
                    try
                    {
                        // The request bytes are cloned only when logging or eventing will need
                        // them, because that work runs later on another thread.
                        if (_logPackageIn || _raiseevents)
                        {
                            packageINbytes = (byte[])brokerPackageAx.Clone();
                        }

                        DataTable dt = null;
                        if (insertTable != null)
                        {
                            // The insert table arrives as an archive holding one byte array: a
                            // gzip-compressed XmlSerializer form of a DataTable. Its schema and values
                            // can name a .NET type; only the plain value types are read.
                            var archive = new ArchiveX(insertTable);
                            dt = new DataTable();
                            using (var ms = new MemoryStream(archive.GetByteArray()))
                            using (var gz = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress))
                            using (var xml = new MemoryStream())
                            {
                                // The whole XML is copied into memory so it can be scanned once
                                // for type names and then rewound for deserialisation.
                                gz.CopyTo(xml);
                                xml.Position = 0;
                                // DTDs are ignored and no resolver is set while the XML is
                                // scanned.
                                using (var reader = XmlReader.Create(xml, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                                {
                                    while (reader.Read())
                                    {
                                        // Both the DataType and InstanceType attributes of every
                                        // node are checked. A name that does not resolve, or that
                                        // resolves to a type outside InsertTableTypes, stops the
                                        // call with a SerializationException before XmlSerializer
                                        // runs. For example, System.Int32 passes, and
                                        // System.Byte[] passes through its element type.
                                        foreach (string typeName in new[] { reader.GetAttribute("DataType", InsertTableTypeNamespace), reader.GetAttribute("InstanceType", InsertTableTypeNamespace) })
                                        {
                                            Type type = typeName == null ? null : Type.GetType(typeName, false);
                                            if (typeName != null && (type == null || !InsertTableTypes.Contains(type.IsArray ? type.GetElementType() : type)))
                                                throw new System.Runtime.Serialization.SerializationException(string.Format(CultureInfo.CurrentCulture, "The type {0} is not allowed in an insert table.", typeName));
                                        }
                                    }
                                }
                                // The stream is rewound after the scan so the serializer reads
                                // from the start.
                                xml.Position = 0;
                                dt = (DataTable)new System.Xml.Serialization.XmlSerializer(typeof(DataTable)).Deserialize(xml);
                            }
                        }

                        // GetServiceBroker returns the shared broker after clearing it, so no
                        // state from a previous call is carried in.
                        broker = GetServiceBroker();
                        broker.ThreadGuid = threadGuid;

                        // A using block on a null DataTable is allowed in C# and does nothing, so
                        // the path with no table shares this block.
                        using (dt)
                        {
                            ExecuteSmartObject(brokerPackageAx, broker, false, dt);
                        }

                        // Reads the rows from the reader that ExecuteSmartObject has just stored
                        // in _resultReader.
                        returnRuntimeData = GetRuntimeData(broker.ReturnSmartObjectDoc, _resultReader);

                        if (_logPackageOut || _raiseevents)
                        {
                            // The reply is cloned before the method returns, because the logging
                            // thread reads it later.
                            packageOUTbytes = (byte[])returnRuntimeData.Buffer.Clone();
                        }

                        if (_resultReader != null)
                        {
                            hasRows = _resultReader.HasReturnRows;
                        }
                        
                        tran.Commit();
                        s.Stop();
                    }
                    catch (Exception e)
                    {
                        s.Stop();
                        // LogException returns the exception to throw; a plain Exception comes
                        // back wrapped, with the logged details as its message.
                        throw LogException(e, methodName);
                    }
                    finally
                    {
                        // Logging scopes are closed in finally, so they end even when execution
                        // failed, provided a reader was produced. A position of -1 marks that no
                        // reply archive was built.
                        if (broker != null && _resultReader != null)
                        {
                            broker.SmoLogger.ExecuteSmartObjectStop(_resultReader.LoggerScope, (_resultReader.Reader == null ? 0 : _resultReader.Reader.FieldCount));
                            broker.SmoLogger.SmartObjectResultPageSend(_resultReader.LoggerScope, (returnRuntimeData == null ? -1 : returnRuntimeData.Position), _resultReader.Count);
                            // The batch scope is stopped only when it carries an activity id.
                            if (((LoggingScope)_resultReader.BatchLoggerScope).ActivityId != Guid.Empty)
                            {
                                broker.SmoLogger.SmartObjectBatchStop(_resultReader.BatchLoggerScope);
                            }
                        }

                        // Capturing the reader keeps the queued work tied to this call's reader
                        // even if a later call on this instance replaces _resultReader first.
                        var localReader = _resultReader; // Don't reference class vars in closures
                        // Disposing the reader and logging the packages happen on a pool thread,
                        // so the reply is not held up; errors there are only logged.
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            try
                            {
                                if (localReader != null)
                                {
                                    localReader.Dispose();
                                }
                                RaiseEventsAndLog(false, packageINbytes, packageOUTbytes, hasRows, threadId, threadGuid, s.ElapsedMilliseconds);
                            }
                            catch (Exception e)
                            {
                                LogException(e, methodName);
                            }
                        });

                        FinalizeMethod(methodName);
                    }
                });
            }
            // returnRuntimeData is set only on the success path; on failure the exception thrown
            // above has already left the method.
            return returnRuntimeData.Buffer;
        }

        public byte[] ExecuteList(byte[] brokerPackageAx, byte[] optionsAx)
        {
            // Options arrive as an archive and are loaded before the call is handed on.
            ArchiveX archive = new ArchiveX(optionsAx);
            ExecuteListReaderOptions options = new ExecuteListReaderOptions();
            options.Load(archive);

            return ExecuteList(brokerPackageAx, options);
        }

        public byte[] ExecuteList(byte[] brokerPackageAx, ExecuteListReaderOptions options)
        {
            // Runs a list call on a pool thread and blocks on an AutoResetEvent until the first
            // result page has been written or the worker has failed. The worker keeps writing
            // later pages after it signals, and ReturnResultsText drains them. The reply holds the
            // success flag, single flag, counts, column descriptors and page size, with the first
            // page appended last.
            const string methodName = "ExecuteList(byte[] brokerPackageAx, ExecuteListReaderOptions options)";
            InitializeMethod(methodName);

            var returnData = new ArchiveX();
            Exception returnException = null;
            bool isSuccessful = false;
            var broker = GetServiceBroker(); // We do this here because we need to be able to dispose the logscopes in the calling thread in the case of an error
            int fieldCount = 0;
            try
            {
                // The event is handed to the worker as its state object and is signalled when the
                // first page is ready or the worker gives up.
                using (var events = new AutoResetEvent(false))
                {
                    ThreadPool.QueueUserWorkItem(stateInfo =>
                    {
                        try
                        {
                            var threadReaderReady = (EventWaitHandle)stateInfo;

                            using (var dac = _dacSettings.Create())
                            {
                                dac.ExecuteInTransaction(AmbientTransactionOption.New, tran =>
                                {
                                    // Passed by ref to CreateResultFile, which signals it after
                                    // the first page and then sets it to null, so the finally
                                    // below signals only when no page was written.
                                    var localReaderReady = threadReaderReady;

                                    byte[] packageINbytes = null;
                                    byte[] packageOUTbytes = null;
                                    bool hasRows = false;

                                    var s = Stopwatch.StartNew();
                                    int threadId = Thread.CurrentThread.ManagedThreadId;
                                    Guid threadGuid = Guid.NewGuid();
                                    try
                                    {
                                        if (_logPackageIn || _raiseevents)
                                        {
                                            packageINbytes = (byte[])brokerPackageAx.Clone();
                                        }

                                        // The list options are applied to the broker before
                                        // execution; the broker was fetched on the calling thread
                                        // so the logging scopes can be closed there.
                                        broker.SetBrokerOptions(options);
                                        broker.ThreadGuid = threadGuid;

                                        ExecuteSmartObject(brokerPackageAx, broker, true, null);

                                        // Success is read from the successful attribute of the
                                        // broker's result element; Boolean.Parse accepts only true
                                        // or false, in any letter case.
                                        isSuccessful = Boolean.Parse(broker.ReturnSmartObjectDoc.SelectSingleNode("brokerpackage/result").Attributes["successful"].Value);
                                        returnData.AddBool(isSuccessful);

                                        if (!isSuccessful)
                                        {
                                            returnData.AddString(broker.ReturnSmartObjectDoc.DocumentElement.OuterXml); //error
                                        }
                                        else
                                        {
                                            // The single flag tells the client whether the column
                                            // descriptors below are plain names or name, type and
                                            // object triples.
                                            returnData.AddBool(_resultReader.IsSingle);

                                            if (_resultReader.Reader != null)
                                            {
                                                fieldCount = _resultReader.Reader.FieldCount; 
                                                // Count goes in as Int64, TotalRecordCount as Int32
                                                // and the field count as Int64.
                                                returnData.AddInt64(_resultReader.Count);
                                                returnData.AddInt32(_resultReader.TotalRecordCount);
                                                returnData.AddInt64(fieldCount);
                                                for (int i = 0; i < _resultReader.Reader.FieldCount; ++i)
                                                {
                                                    // Single results and SQL queries send plain column
                                                    // names; joined list results send three strings per
                                                    // column: property name, type and owning object.
                                                    if (_resultReader.IsSingle || _resultReader.IsSQLQuery)
                                                    {
                                                        returnData.AddString(_resultReader.Reader.GetName(i));
                                                    }
                                                    else
                                                    {
                                                        // The mapping name splits on dots into an alias, a
                                                        // type and a property name. The owning object is the
                                                        // SoJoin entry whose value matches the alias once
                                                        // brackets are removed. For example,
                                                        // "T1.String.Name" with the entry ("Customer",
                                                        // "[T1]") yields Name, String and Customer. With no
                                                        // match the object name is empty, and with several
                                                        // matches the last one wins.
                                                        string[] s123 = _resultReader.ReturnColumns.GetMappingName(_resultReader.Reader.GetName(i)).Split('.');

                                                        string propValue = s123[0];
                                                        string propType = s123[1];
                                                        string propName = s123[2];
                                                        string soName = string.Empty;
                                                        foreach (var item in _resultReader.SoJoin.Names)
                                                        {
                                                            if (item.Value.Replace("[", "").Replace("]", "") == propValue)
                                                            {
                                                                soName = item.Key;
                                                            }
                                                        }

                                                        returnData.AddString(propName);
                                                        returnData.AddString(propType);
                                                        returnData.AddString(soName);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With no reader, three zero counts keep the layout
                                                // the client expects.
                                                returnData.AddInt64(0); //total records
                                                returnData.AddInt32(0); //returned records
                                                returnData.AddInt64(0); //field count
                                            }
                                        }

                                        // The reply is cloned before the page size and first page
                                        // are appended, so the log shows only the header and
                                        // columns.
                                        if (_logPackageOut || _raiseevents)
                                        {
                                            packageOUTbytes = (byte[])returnData.Buffer.Clone();
                                        }
                                        
                                        if (_resultReader != null)
                                            hasRows = _resultReader.HasReturnRows;
                                
                                        if (_resultReader.ReturnResultException != null)
                                            returnException = _resultReader.ReturnResultException;

                                        // Only on success is the page size fixed, added to the
                                        // reply and the first page written. CreateResultFile
                                        // returns only after it has read every row, so the commit
                                        // follows the whole read while the caller may already be
                                        // returning the first page.
                                        if (isSuccessful)
                                        {
                                            GetTransferRecords(options.TransferRecords);

                                            returnData.AddInt32(_currentTransferRecords); //Transfer Records

                                            CreateResultFile(ref localReaderReady);

                                            tran.Commit();
                                        }

                                        s.Stop();
                                    }
                                    catch (Exception e)
                                    {
                                        s.Stop();
                                        // The exception is kept rather than thrown so the calling
                                        // thread can rethrow it after it wakes.
                                        returnException = e;
                                    }
                                    finally
                                    {
                                        // Signals the waiting caller on every path, so it never
                                        // waits for a page that will not come.
                                        if (localReaderReady != null)
                                        {
                                            localReaderReady.Set();
                                        }

                                        // Package logging is queued to another pool thread so it
                                        // does not hold up this worker.
                                        ThreadPool.QueueUserWorkItem(state =>
                                        {
                                            try
                                            {
                                                RaiseEventsAndLog(true, packageINbytes, packageOUTbytes, hasRows, threadId, threadGuid, s.ElapsedMilliseconds);
                                            }
                                            catch (Exception e)
                                            {
                                                LogException(e, methodName);
                                            }
                                        });

                                        FinalizeMethod(methodName);
                                    }
                                });
                            }
                        }
                        catch (Exception e)
                        {
                            // Catches failures outside the transaction body, such as creating the
                            // Dac. An ObjectDisposedException while signalling is ignored, since
                            // the caller disposes the event once WaitOne returns.
                            LogException(e, methodName);
                            if (returnException == null)
                                returnException = e;
                            try
                            {
                                ((EventWaitHandle)stateInfo).Set();
                            }
                            catch (ObjectDisposedException)
                            {
                            }
                        }
                    }, events);
                    // Blocks until the first page is ready or the worker has failed.
                    events.WaitOne();
                }
            }
            catch (Exception e)
            {
                returnException = e;
            }

            // An exception recorded by the page writer takes precedence over the one captured
            // above.
            if (_resultReader != null && _resultReader.ReturnResultException != null)
                returnException = _resultReader.ReturnResultException;

            if (returnException != null)
            {
                // Disposing the controller drops any pages already buffered, so no later
                // ReturnResultsText call returns stale data.
                if (_resultController != null)
                    _resultController.Dispose();

                throw LogException(returnException, methodName);
            }

            if (isSuccessful)
            {
                // ReturnResultsText returns the first page with a leading byte that tells whether
                // more pages follow.
                returnData.AddByteArray(ReturnResultsText(_currentTransferRecords));
            }

            if (broker != null && _resultReader != null)
            {
                // The page-send entry uses the reply size and _rowCount from the last page
                // written.
                broker.SmoLogger.ExecuteSmartObjectStop(_resultReader.LoggerScope, fieldCount);
                broker.SmoLogger.SmartObjectResultPageSend(_resultReader.LoggerScope, returnData.Position, _rowCount);
                if (((LoggingScope)_resultReader.BatchLoggerScope).ActivityId != Guid.Empty)
                {
                    broker.SmoLogger.SmartObjectBatchStop(_resultReader.BatchLoggerScope);
                }
            }

            return returnData.Buffer;
        }

        public byte[] ExecuteSQLQuery(string query, byte[] optionsAx, List<SmartObjectSQLParameter> parameters)
        {
            // Options arrive as an archive and are loaded before the call is handed on.
            var archive = new ArchiveX(optionsAx);
            var options = new ExecuteSQLQueryReaderOptions();
            options.Load(archive);

            return ExecuteSQLQuery(query, options, parameters);
        }

        public byte[] ExecuteSQLQuery(string query, ExecuteSQLQueryReaderOptions options, List<SmartObjectSQLParameter> parameters)
        {
            // Same threading shape as ExecuteList but for SQL text. Client parameters become Dac
            // parameters, the private overload parses the query into SmartObject calls and runs
            // them, and the reply holds the field count, counts, page size and a name and type
            // pair for each column ahead of the first page.
            InitializeMethod("ExecuteSQLQuery(string query, ExecuteSQLQueryReaderOptions options,List<SmartObjectSQLParameter> parameters)");

            //Give the SQL path the latest SmartObject client version so that the XML result page is sent uncompressed
            _currentSmartObjectVersion = Client.SmartObjectVersion.Latest;

            Exception returnException = null;
            var returnData = new ArchiveX();

            bool isSuccessful = false;
            int fieldCount = 0;

            try // SQL Queries don't need to set a thread for a Reader,  Reader isn't compressed.
            {
                using (var events = new AutoResetEvent(false))
                {
                    ThreadPool.QueueUserWorkItem(stateInfo =>
                    {
                        try
                        {
                            var threadReaderReady = (EventWaitHandle)stateInfo;

                            using (var dac = _dacSettings.Create())
                            {
                                dac.ExecuteInTransaction(AmbientTransactionOption.New, tran =>
                                {
                                    var localReaderReady = threadReaderReady;

                                    //Do This all inside a try/catch
                                    try
                                    {
                                        // Each client parameter is copied onto a SqlParameter and
                                        // converted with ToDacParameter; a null parameters list
                                        // throws here and is reported as the call's exception.
                                        var parameterList = new DacParameterCollection();
                                        foreach (var parameter in parameters)
                                        {
                                            var sqlParameter = new SqlParameter();
                                            sqlParameter.DbType = parameter.DbType;
                                            sqlParameter.Direction = parameter.Direction;
                                            sqlParameter.IsNullable = parameter.IsNullable;
                                            sqlParameter.ParameterName = parameter.ParameterName;
                                            sqlParameter.Size = parameter.Size;
                                            sqlParameter.SourceColumn = parameter.SourceColumn;
                                            sqlParameter.SourceVersion = parameter.SourceVersion;
                                            sqlParameter.Value = parameter.Value;

                                            parameterList.Add(sqlParameter.ToDacParameter());
                                        }

                                        // The private overload fetches the broker, runs the parsed
                                        // packages and leaves the reader in _resultReader.
                                        var soResultDoc = ExecuteSQLQuery(query, parameterList, options);

                                        isSuccessful = Boolean.Parse(soResultDoc.SelectSingleNode("brokerpackage/result").Attributes["successful"].Value);
                                        returnData.AddBool(isSuccessful);

                                        if (!isSuccessful)
                                        {
                                            returnData.AddString(soResultDoc.DocumentElement.OuterXml); //error
                                        }
                                        else
                                        {
                                            if (_resultReader.Reader != null)
                                            {
                                                fieldCount = _resultReader.Reader.FieldCount;
                                            }

                                            // Unlike ExecuteList, every count here is Int32 and
                                            // there is no single flag; the field count stays 0
                                            // when there is no reader, so the column loop below
                                            // does nothing.
                                            returnData.AddInt32(fieldCount);
                                            returnData.AddInt32(_resultReader.Count);
                                            returnData.AddInt32(_resultReader.TotalRecordCount);
                                            GetTransferRecords(options.TransferRecords);

                                            returnData.AddInt32(_currentTransferRecords); //Transfer Records

                                            for (int ii = 0; ii < fieldCount; ++ii)
                                            {
                                                returnData.AddString(_resultReader.Reader.GetName(ii));
                                                // Field types are sent as their .NET type names, for
                                                // example System.Int32.
                                                returnData.AddString(_resultReader.Reader.GetFieldType(ii).ToString());
                                            }

                                            // Passing the handle by ref lets CreateResultFile
                                            // signal the caller after the first page and clear it.
                                            CreateResultFile(ref localReaderReady);
                                        }
                                    }
                                    catch(Exception e)
                                    {
                                        returnException = e;
                                    }
                                    finally
                                    {
                                        // Signals the waiting caller on every path, including
                                        // failure and an empty result.
                                        if (localReaderReady != null)
                                        {
                                            localReaderReady.Set();
                                        }
                                    }

                                });
                            }
                        }
                        catch (Exception e)
                        {
                            LogException(e, "ExecuteSQLQuery(string query, ExecuteSQLQueryReaderOptions options,List<SmartObjectSQLParameter> parameters)");
                            if (returnException == null)
                                returnException = e;
                            try
                            {
                                ((EventWaitHandle)stateInfo).Set();
                            }
                            catch (ObjectDisposedException)
                            {
                            }
                        }
                    }, events);
                    events.WaitOne();
                }
            }
            catch (Exception e)
            {
                returnException = e;
            }

            // An exception recorded by the page writer takes precedence over one captured above.
            if (_resultReader != null && _resultReader.ReturnResultException != null)
                returnException = _resultReader.ReturnResultException;

            if (returnException != null)
            {
                if (_resultController != null)
                    _resultController.Dispose();

                throw LogException(returnException, "ExecuteSQLQuery(string query, ExecuteSQLQueryReaderOptions options,List<SmartObjectSQLParameter> parameters)");
            }

            if (isSuccessful)
            {
                returnData.AddByteArray(ReturnResultsText(_currentTransferRecords));
            }

            // The broker is fetched again only so its logger can close the scopes held by
            // _resultReader.
            var broker = GetServiceBroker();
            if (broker != null && _resultReader != null)
            {
                broker.SmoLogger.ExecuteSmartObjectStop(_resultReader.LoggerScope, fieldCount);
                broker.SmoLogger.SmartObjectResultPageSend(_resultReader.LoggerScope, returnData.Position, _rowCount);
                if (((LoggingScope)_resultReader.BatchLoggerScope).ActivityId != Guid.Empty)
                {
                    broker.SmoLogger.SmartObjectBatchStop(_resultReader.BatchLoggerScope);
                }
            }

            FinalizeMethod("ExecuteSQLQuery(string query, ExecuteSQLQueryReaderOptions options,List<SmartObjectSQLParameter> parameters)");

            return returnData.Buffer;
        }

        /// <summary>
        /// Static entry point that builds a fresh server instance for the given session, runs the
        /// query on the calling thread without paging, and returns the live data reader. Disposing
        /// the reader is left to the caller; the instance is not unloaded here.
        /// </summary>
        public static IDataReader ExecuteSQLQueryReader(string query, DacParameterCollection parameters, bool autoAlias, String sessionCookie)
        {
            SmartObjectClientServer soc = new SmartObjectClientServer();
            // The security manager is taken from the service marshalling context and set before
            // Init, which receives both static marshalling objects.
            soc.SecurityManager = _serviceMarshalling.GetSecurityManagerContext();
            ((IHostableType)soc).Init(_serviceMarshalling, _serverMarchaling);
            // Registering the cookie means the broker and store created during the query carry
            // this session.
            soc.RegisterSession(sessionCookie);

            var options = new ExecuteSQLQueryReaderOptions { AutoAlias = autoAlias };

            var doc = soc.ExecuteSQLQuery(query, parameters, options);

            var result = doc.SelectSingleNode("brokerpackage/result").Attributes["successful"].Value;
            if (!Boolean.Parse(result))
            {
                new Client.SmartObjectClientServer();
                // On failure the broker's error document is turned into a SmartObjectException.
                throw new SmartObjectException(Client.SmartObjectClientServer.GetExceptionData(doc.DocumentElement.OuterXml));
            }

            return soc._resultReader.Reader;
        }

        public int GetNumberOfRecords(byte[] brokerPackageAx)
        {
            // Runs the list path with default options and returns only the reader's Count; no rows
            // are paged, and the reader is disposed before the method returns.
            int retval = 0;

            using (var dac = _dacSettings.Create())
            {
                dac.ExecuteInTransaction(AmbientTransactionOption.Required, tran =>
                {
                    InitializeMethod("GetNumberOfRecords(byte[] brokerPackageAx)");

                    try
                    {
                        var broker = GetServiceBroker();

                        broker.SetBrokerOptions(new ExecuteListReaderOptions());
                        broker.ThreadGuid = Guid.NewGuid();

                        ExecuteSmartObject(brokerPackageAx, broker, true, null);

                        if (broker != null && _resultReader != null)
                        {
                            broker.SmoLogger.ExecuteSmartObjectStop(_resultReader.LoggerScope, _resultReader.Reader == null ? 0 : _resultReader.Reader.FieldCount);
                            // The page-send entry is logged with a fixed size of 4 and the
                            // reader's count.
                            broker.SmoLogger.SmartObjectResultPageSend(_resultReader.LoggerScope, 4, _resultReader.Count);
                            if (((LoggingScope)_resultReader.BatchLoggerScope).ActivityId != Guid.Empty)
                            {
                                broker.SmoLogger.SmartObjectBatchStop(_resultReader.BatchLoggerScope);
                            }
                        }

                        if (_resultReader != null)
                        {
                            retval = _resultReader.Count;
                        }
                    }
                    catch (Exception e)
                    {
                        throw LogException(e, "GetNumberOfRecords(byte[] brokerPackageAx)");
                    }
                    finally
                    {
                        // The reader is disposed in finally, so it is released even when execution
                        // or logging throws.
                        if (_resultReader != null)
                        {
                            _resultReader.Dispose();
                        }

                        FinalizeMethod("GetNumberOfRecords(byte[] brokerPackageAx)");
                    }
                });
            }

            return retval;
        }

        public byte[] ReturnResultsText(int transferRecords)
        {
            // Returns null without logging once the reader is gone, the usual end of paging.
            if (_resultReader == null || _resultReader.IsDisposed)
                return null; 

            // Returns the next compressed result page with one extra leading byte: 1 while the
            // writer is still reading or more pages are queued, 0 for the last page. When the
            // reader is finished and nothing is queued it disposes the controller and reader and
            // returns null. ExecuteList and ExecuteSQLQuery call it for the first page.
            string methodText = string.Format("ReturnResultsText(int transferRecords) [{0}]", transferRecords);
            InitializeMethod(methodText);

            lock (_executionLock)
            {
                try
                {
                    // A writer failure recorded before the first wait is rethrown here, after the
                    // buffered pages are dropped.
                    if (_resultReader.ReturnResultException != null)
                    {
                        _resultController.Dispose();
                        throw _resultReader.ReturnResultException;
                    }

                    // Changing the page size affects pages the writer has not yet finished, since
                    // its loop rereads _currentTransferRecords; 0 selects the default.
                    GetTransferRecords(transferRecords);

                    Stream s = null;
                    while (s == null)
                    {
                        // Waits in 15 ms slices while the writer is still reading and nothing is
                        // queued, then rechecks for errors and disposal after each wait.
                        if (!_resultReader.IsFinished && !_resultController.HasPendingStreams)
                            _resultReader.ResultReady.WaitOne(15);

                        if (_resultReader.ReturnResultException != null)
                        {
                            _resultController.Dispose();
                            throw _resultReader.ReturnResultException;
                        }

                        // A reader disposed by another call, such as Unload, ends paging with
                        // null.
                        if(_resultReader.IsDisposed) 
                        {
                            _resultController.Dispose();
                            return null;
                        }

                        //If finished and the last page is the only one left
                        if (_resultReader.IsFinished && (_resultController == null || !_resultController.HasPendingStreams))
                        {
                            if (_resultController != null)
                                _resultController.Dispose();

                            _resultReader.Dispose();

                            return null;
                        }

                        // The dequeued stream is disposed once copied; when no page was ready, the
                        // loop waits again.
                        using (s = _resultController.TryDequeueStream())
                        {
                            if (s != null)
                            {
                                // One extra byte at the front carries the more-pages flag; a
                                // 500-byte page yields a 501-byte array whose byte 0 is 1 if
                                // another page may follow.
                                var buffer = new byte[s.Length + 1];
                                if (!_resultReader.IsFinished || _resultController.HasPendingStreams)
                                { buffer[0] = 1; } else { buffer[0] = 0; }
                                var length = buffer.Length - 1;
                                // Stream.Read can return fewer bytes than asked, so reading
                                // repeats; each read starts at offset 1 plus the bytes already
                                // copied.
                                while (length > 0)
                                {
                                    length -= s.Read(buffer, buffer.Length - length, length);
                                }
                                return buffer;
                            }
                        }
                    }

                    return null;

                }
                finally
                {
                    FinalizeMethod(methodText);
                }
            }
        }

        #region Execute private methods
        /// <summary>
        /// Parses SQL text into SmartObject calls and runs them as one direct execution. Each
        /// parsed object becomes a broker package with its property values and the parameters of
        /// its chosen list method. The parsed SQL, order-by and return columns are then attached to
        /// the package collection.
        /// </summary>
        private XmlDocument ExecuteSQLQuery(string query, DacParameterCollection parameterList, ExecuteSQLQueryReaderOptions options)
        {
            var broker = GetServiceBroker();
            // SetBrokerOptions returns a flag that the parser takes as isSmoList.
            bool isSmoList = broker.SetBrokerOptions(options);

            var parser = new SelectParserSQL(query, parameterList, options.AutoAlias, isSmoList, GetRuntimeObjectFactory());

            parser.Parse();

            var bpc = new BrokerPackageCollection();
            foreach (var so in parser.GetSmartObjects())
            {
                var package = CreateBrokerPackage(so.SmartObject, so.MethodToExecute);
                package.ResultName = so.ResultName;

                foreach (DirectSmartProperty smartProp in so.Properties)
                {
                    var prop = new BrokerProperty();
                    prop.Name = smartProp.Name;
                    prop.Value = smartProp.Value;

                    package.Properties.Add(prop);
                }

                // ListMethods is indexed by the name of the method the parser chose for this
                // object.
                foreach (DirectSmartProperty smartProp in so.ListMethods[so.MethodToExecute].Parameters)
                {
                    var prop = new BrokerProperty();
                    prop.Name = smartProp.Name;
                    prop.Value = smartProp.Value;

                    package.Method.Parameters.Add(prop);
                }

                bpc.Add(package);
            }

            // A query naming no SmartObject stops here, before anything is executed.
            if (bpc.Count == 0)
            {
                throw new Exception("SmartObject(s) could not be extracted from query");
            }

            bpc.SetDirectExecutionParameters(parser.SqlQuery, parser.OrderBy, parser.ReturnColumns);

            broker.BrokerPackages = bpc;
            broker.ParameterList = parameterList;

            // Credentials needed by the broker are decrypted into place before execution.
            SetCredentials(broker.Credentials.Values);

            // Executes as a list against the store's database settings with no insert table, and
            // keeps the reader for paging.
            _resultReader = broker.Execute(GetServiceBrokerStore().DacSettings, true, null);

            return broker.ReturnSmartObjectDoc;
        }

        private void ExecuteSmartObject(byte[] brokerPackageAx, ServiceBroker.Broker broker, bool isList, DataTable bulkInsertTable)
        {
            // Decodes the request archive into packages, reads the joins string that follows them,
            // decrypts credentials and executes. The reader is kept in _resultReader for the
            // caller, and the packages are cleared in finally once the broker has run.
            var archive = new ArchiveX(brokerPackageAx);
            // SetRuntimeData must read every object first, because the joins string sits after the
            // last object in the archive.
            var bpc = SetRuntimeData(archive, broker);

            try
            {
                string joins = archive.GetString();
                if (!String.IsNullOrEmpty(joins))
                {
                    bpc.JoinDetails = joins;
                }

                broker.BrokerPackages = bpc;

                SetCredentials(broker.Credentials.Values);

                LogMessage(Properties.Resources.SmartObjectRuntimeSource, "ExecuteSmartObject()", 10042, new string[] { });

                _resultReader = broker.Execute(GetServiceBrokerStore().DacSettings, isList, bulkInsertTable); 
            }
            finally
            {
                if (archive != null)
                {
                    archive = null;
                }
                if (bpc != null && bpc.Count > 0)
                {
                    // The packages are cleared only after Execute has returned, because the broker
                    // holds the same collection.
                    bpc.Clear();
                }
            }
        }

        /// <summary>
        /// Builds a single-instance reply by reading every row of the reader into an archive.
        /// Layout: the success flag, then either the error XML or the single flag, Count (Int64),
        /// TotalRecordCount (Int32) and the rows. Single rows carry name, guid, result name, field
        /// count and name/value pairs; multi-object rows carry name, guid, field count and four
        /// strings per field.
        /// </summary>
        private ArchiveX GetRuntimeData(XmlDocument soResultDoc, SmartObjectResultReader soResult)
        {
            var valAx = new ArchiveX();
            bool isSuccessful = Boolean.Parse(soResultDoc.SelectSingleNode("brokerpackage/result").Attributes["successful"].Value);
            valAx.AddBool(isSuccessful);

            if (!isSuccessful)
            {
                valAx.AddString(soResultDoc.DocumentElement.OuterXml); //error
            }
            else if (soResult.IsSingle)
            {
                valAx.AddBool(true);
                valAx.AddInt64(soResult.Count);
                valAx.AddInt32(soResult.TotalRecordCount);

                // A missing or finished reader is marked by a single null name string, which
                // GetPackageOut and CreateBrokerPackageOUT test for.
                if (soResult != null && soResult.Reader != null && !soResult.IsFinished)
                {
                    while (soResult.Reader.Read())
                    {
                        valAx.AddString(soResult.SmartObjectName);
                        valAx.AddString(soResult.SmartObjectGuid.ToString());
                        valAx.AddString(soResult.ResultName);

                        valAx.AddInt64(soResult.Reader.FieldCount);

                        for (int ii = 0; ii < soResult.Reader.FieldCount; ii++)
                        {
                            string proName = soResult.Reader.GetName(ii);
                            valAx.AddString(proName);

                            // DateTime values use the sortable format yyyy-MM-ddTHH:mm:ss; other
                            // values use ToString, and DBNull gives an empty string.
                            if (soResult.Reader[ii].GetType() == typeof(DateTime))
                            {
                                string formatValue = string.Format("{0:s}", soResult.Reader[ii]);
                                valAx.AddString(formatValue);
                            }
                            else
                            {
                                string getValue = soResult.Reader[ii].ToString();
                                valAx.AddString(getValue);
                            }
                        }
                    }
                }
                else
                {
                    valAx.AddString(null);
                }
            }
            else
            {
                valAx.AddBool(false);
                valAx.AddInt64(soResult.Count);
                valAx.AddInt32(soResult.TotalRecordCount);

                while (soResult != null && soResult.Reader != null && soResult.Reader.Read())
                {
                    valAx.AddString(soResult.SmartObjectName);
                    valAx.AddString(soResult.SmartObjectGuid.ToString());

                    valAx.AddInt64(soResult.Reader.FieldCount);

                    for (int ii = 0; ii < soResult.Reader.FieldCount; ii++)
                    {
                        var temp = soResult.Reader.GetName(ii);
                        // The column name has the form alias.type.property; its owning object is
                        // the SoJoin entry whose value equals the alias wrapped in brackets, with
                        // the last match winning and an empty name when none matches.
                        string[] s123 = temp.Split('.');

                        string propValue = s123[0];
                        string propType = s123[1];
                        string propName = s123[2];

                        string soName = string.Empty;
                        foreach (KeyValuePair<string, string> item in soResult.SoJoin.Names)
                        {
                            if (item.Value == string.Format("[{0}]", propValue))
                            {
                                soName = item.Key;
                            }
                        }

                        valAx.AddString(propName);

                        // Values in this branch are read by column name, not by index.
                        if (soResult.Reader[temp].GetType() == typeof(DateTime))
                        {
                            string formatValue = string.Format("{0:s}", soResult.Reader[temp]);
                            valAx.AddString(formatValue);
                        }
                        else
                        {
                            valAx.AddString(soResult.Reader[temp].ToString());
                        }

                        valAx.AddString(propType);
                        valAx.AddString(soName);
                    }
                }
            }

            return valAx;
        }
        #endregion

        private void GetTransferRecords(int tranferRecords)
        {
            // 0 selects the default page size; any other value is used as given.
            if (tranferRecords == 0)
                _currentTransferRecords = _transferRecords;
            else
                _currentTransferRecords = tranferRecords;
        }

        private void CreateResultFile(ref EventWaitHandle are)
        {
            // Producer for paging. It reads every remaining row and writes pages of up to
            // _currentTransferRecords rows as result/l/r XML, each gzip-compressed into a stream
            // from a new DoubleBufferController. After each page it signals ResultReady for
            // ReturnResultsText and, once only, the caller's handle. Errors are stored on the
            // reader before being rethrown, and the reader is always marked finished.
            lock(_createResultLock)
            {
                // Returns without signalling; the caller's finally signals its own handle.
                if (_resultReader == null || _resultReader.IsDisposed || _resultReader.IsFinished)
                    return;

                // A controller left by an earlier call is disposed, so its stale pages are
                // dropped.
                if (_resultController != null)
                {
                    _resultController.Dispose();
                }

                _resultController = new DoubleBufferController();

                //Cache Some XML Writer Settings Values
                _allowExponent = Configuration.ConfigurationManager.SmartObjectsRuntimeConfiguration.AllowExponent;

                try
                {
                    int fieldCount = _resultReader.Reader.FieldCount;
                    // The first row is read before the loop, so a page is started only when a row
                    // exists; an empty result writes no page.
                    bool readSuccess = _resultReader.Reader.Read();
                    while (readSuccess)
                    {
                        var s = _resultController.GetWriteableStream();
                        int transferRecords = 0;
                        try
                        {
                            // leaveOpen is true so the stream stays usable for CompleteWrite after
                            // the gzip stream has been flushed and closed.
                            using (var gz = new System.IO.Compression.GZipStream(s, System.IO.Compression.CompressionLevel.Fastest, true))
                            using (var bs = new System.IO.BufferedStream(gz))
                            {
                                // CheckCharacters is off, so values holding characters that are
                                // invalid in XML reach the writer without the check.
                                var settings = new XmlWriterSettings() { CheckCharacters = false };
                                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(bs, settings))
                                {
                                    writer.WriteStartElement("result");

                                    // The size test runs only while a row is pending, so a page
                                    // size of 2 with 5 rows gives pages of 2, 2 and 1 rows.
                                    while (readSuccess && transferRecords++ < _currentTransferRecords)
                                    {
                                        writer.WriteStartElement("l");
                                        for (int ii = 0; ii < fieldCount; ++ii)
                                        {
                                            string value;
                                            if (_resultReader.Reader[ii] == null)
                                            {
                                                // A null value is written as
                                                // DBNull.Value.ToString(), which is an empty string.
                                                value = DBNull.Value.ToString();
                                            }
                                            else if (_resultReader.Reader[ii].GetType() == typeof(DateTime))
                                            {
                                                value = String.Format("{0:s}", _resultReader.Reader[ii]);
                                            }
                                            else if (_allowExponent && _resultReader.Reader[ii].GetType() == typeof(double))
                                            {
                                                // Doubles are reparsed as decimal so exponent
                                                // notation is expanded: 1E-05 becomes 0.00001. Both
                                                // parsing and formatting use the current culture,
                                                // and a double outside the decimal range throws
                                                // here.
                                                value = Decimal.Parse(_resultReader.Reader[ii].ToString(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, NumberFormatInfo.CurrentInfo).ToString();
                                            }
                                            else
                                            {
                                                value = _resultReader.Reader[ii].ToString();
                                            }

                                            writer.WriteElementString("r", value);
                                        }
                                        writer.WriteEndElement();

                                        readSuccess = _resultReader.Reader.Read();
                                    }

                                    writer.WriteEndElement();
                                }
                            }
                            _rowCount = transferRecords;
                        }
                        catch
                        {
                            // On a write failure the page stream is disposed before the exception
                            // reaches the outer catch.
                            s.Dispose();
                            throw;
                        }
                        // CompleteWrite runs after the gzip stream and writer are closed, so the
                        // queued page holds the complete compressed document.
                        s.CompleteWrite();

                        _resultReader.ResultReady.Set();
                        // The caller is signalled after the first page only; setting the handle to
                        // null through ref also clears the caller's local copy.
                        if (are != null)
                        {
                            are.Set();
                            are = null;
                        }
                    }
                }
                catch (Exception e)
                {
                    // The stored exception is what ExecuteList, ExecuteSQLQuery and
                    // ReturnResultsText check before returning data.
                    _resultReader.ReturnResultException = e;
                    throw;
                }
                finally
                {
                    // The reader is marked finished even after a failure, so ReturnResultsText
                    // stops waiting for pages.
                    _resultReader.Finished();
                }
            }
        }


        private BrokerPackageCollection SetRuntimeData(ArchiveX ax, ServiceBroker.Broker broker)
        {
            // Decodes the request archive into broker packages, one per object. Each object brings
            // a leading Int64, its name, guid, definition version and result name, properties up
            // to an empty class-type string, the method name, an optional filter, an order-by
            // count with its pairs, and a parameter count with typed parameters. The definition is
            // fetched from the store by guid and version; the name appears only in the error
            // message.
            var bpc = new BrokerPackageCollection();

            long soCount = ax.GetInt64();
            for (int i = 0; i < soCount; i++)
            {
                var version = ax.GetInt64();

                // The client version is taken from the archive header, not from the Int64 read
                // just before it. Clients newer than the latest version are refused.
                _currentSmartObjectVersion = (Client.SmartObjectVersion)ax.Version;
                // Stops the call before anything is read for a client that announces a version
                // above Latest.
                if (_currentSmartObjectVersion > Client.SmartObjectVersion.Latest)
                    throw new Exception("Client not supported.  Upgrade the server to accomodate the client.");

                string soName = ax.GetString();
                // The guid travels as a string; a malformed value makes the Guid constructor
                // throw.
                Guid soGuid = new Guid(ax.GetString());
                long soVersion = ax.GetInt64();
                string resultName = ax.GetString();

                Dictionary<string, BrokerProperty> globalProps = new Dictionary<string, BrokerProperty>();

                var classType = ax.GetString();
                while (!String.IsNullOrEmpty(classType))
                {
                    BrokerProperty property = BuildBrokerProperty(classType, ax);
                    // A later property with the same name replaces an earlier one, so each name
                    // reaches the package once.
                    globalProps[property.Name] = property;

                    classType = ax.GetString();
                }

                string methodName = ax.GetString();

                // Looks up the stored definition by guid and version; Exists is false when the
                // store has none.
                DirectSmartObject dso = _store.GetSmartObjectForExecute(soGuid, soVersion);

                if (!dso.Exists)
                {
                    throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNoSODefInStore, soName, methodName, soVersion));
                }

                var soP = CreateBrokerPackage(dso.SmartObject, methodName);
                soP.ResultName = resultName;
                soP.Properties = new BrokerPropertyCollection(globalProps.Values.ToList());

                bool hasFilter = ax.GetBool();
                if (hasFilter)
                {
                    soP.Method.Filter = ax.GetString();
                }

                int orderCount = ax.GetInt32();
                for (int j = 0; j < orderCount; j++)
                {
                    // Each order-by entry is two strings read in order and added as a pair.
                    soP.Method.OrderBy.Add(ax.GetString(), ax.GetString());
                }

                long methodParams = ax.GetInt64();
                if (methodParams > 0)
                {
                    for (long j = 0; j < methodParams; j++)
                    {
                        classType = ax.GetString();

                        BrokerProperty methodProp = BuildBrokerProperty(classType, ax);
                        soP.Method.Parameters.Add(methodProp);
                    }
                }

                bpc.Add(soP);
            }

            return bpc;
        }

        /// <summary>
        /// The method is matched by exact, case-sensitive name. The broker loads the package's
        /// service objects, instances and types for that one method when it takes the package.
        /// </summary>
        BrokerPackage CreateBrokerPackage(SmartObject smartObject, string methodName)
        {
            // An unknown method name throws with the object's name and version, before any package
            // is built.
            var method = smartObject.Methods.FirstOrDefault(j => j.Name == methodName);

            if (method == null)
            {
                throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorMethodNotInSO, smartObject.Name, smartObject.Version, methodName));
            }

            // Both callers call GetServiceBroker before reaching here, so _broker is the broker
            // about to execute this package.
            var package = new BrokerPackage(_broker) { Name = smartObject.Name, Version = smartObject.Version };
            package.Method.Name = method.Name;
            return package;
        }

        void SetCredentials(IEnumerable<Credential> credSet)
        {
            // For each credential the broker needs, fetches the session's encrypted user name and
            // password for that provider and decrypts them with the registered RSA key using
            // PKCS#1 v1.5 padding (fOAEP false). Does nothing when the set is empty.
            if (credSet.Any())
            {
                System.Security.Cryptography.CspParameters cspParameter = new System.Security.Cryptography.CspParameters();
                // The machine key store keeps the key container out of any user profile.
                cspParameter.Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore;

                using (System.Security.Cryptography.RSACryptoServiceProvider RSA = new System.Security.Cryptography.RSACryptoServiceProvider(_KeySize, cspParameter))
                {
                    // The imported XML must hold the private key, since it is used to decrypt.
                    RSA.FromXmlString(_XMLKeyPair);

                    using (var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
                    {
                        byte[] hashdative = System.Text.Encoding.UTF8.GetBytes(_XMLKeyPair);
                        // The key pair is named by an upper-case hex MD5 of its XML, 32 characters
                        // once the dashes are removed; the security manager looks up the
                        // credentials with it and the session id.
                        string hash = BitConverter.ToString(md5.ComputeHash(hashdative)).Replace("-", "");

                        foreach (var item in credSet)
                        {
                            var sesCredentials = SecurityManager.GetEncryptedCredentials(SessionID,item.Provider,hash );

                            item.User = System.Text.Encoding.UTF8.GetString(RSA.Decrypt(Convert.FromBase64String(sesCredentials.EncryptedUserName), false));
                            item.Password = System.Text.Encoding.UTF8.GetString(RSA.Decrypt(Convert.FromBase64String(sesCredentials.EncryptedPassword), false));
                        }
                    }
                }
            }
        }

		#endregion

		#region Server Info Accessors

		internal string SessionID
		{
			get 
			{
				// Read lazily from the current session cookie when empty; the null-conditional
				// calls leave it null when the marshalling context or session manager is missing.
				if (string.IsNullOrEmpty(_sessionID))
				    _sessionID = _serverMarchaling?.GetSessionManagerContext()?.CurrentSessionCookie;
			    return _sessionID;
			}
			set
			{
				// RegisterSession sets the id through here when the cookie changes.
				_sessionID = value;
			}
		}

        /// <summary>
        /// Returns the discovered SmartObjects serialized in an archive
        /// </summary>
        public byte[] GetDiscoveredSmartObjects(string[] names)
        {
            // Uses the latest client serialisation format.
            return GetDiscoveredSmartObjects(names, Client.SmartObjectVersion.Latest);
        }

        public byte[] GetDiscoveredSmartObjects(Guid[] guids)
        {
            // Uses the latest client serialisation format.
            return GetDiscoveredSmartObjects(guids, Client.SmartObjectVersion.Latest);
        }

        public byte[] GetDiscoveredSmartObjects(string[] names, Client.SmartObjectVersion smartObjectVersion)
        {
			// Looks up each name and silently skips any that throws or returns null. It writes the
			// count of objects found, followed by each object's SaveInstance output in the
			// requested client version. Duplicate names give duplicate entries.
			const string methodName = "GetDiscoveredSmartObjects(string[] names)";
			InitializeMethod(methodName);

            try
            {
                List<Client.SmartObject> list = new List<Client.SmartObject>();

                foreach (string name in names)
                {
                    try
                    {
                        Client.SmartObject so = GetRuntimeObjectFactory().GetSmartObject(name);
                        if (so != null)
                        {
                            list.Add(so);
                        }
                    }
                    catch { } // name incorrect in list, ignore it
                }

                ArchiveX ax = new ArchiveX();
                ax.AddInt64(list.Count);

                foreach (Client.SmartObject so in list)
                {
                    so.SaveInstance(ax, smartObjectVersion);
                }

                return ax.Buffer;
            }
            catch (SqlException sqlerr)
            {
                LogMessage(Properties.Resources.SmartObjectRuntimeSource, "GetDiscoveredSmartObjects", 10032, new string[] { "SQL Exception", sqlerr.Message });
                throw sqlerr;
            }
            catch (Exception e)
            {
                LogMessage(Properties.Resources.SmartObjectRuntimeSource, "GetDiscoveredSmartObjects", 10032, new string[] { "Exception", e.Message });
                throw e;
            }
            finally
            {
                FinalizeMethod(methodName);
            }
        }

        public byte[] GetDiscoveredSmartObjects(Guid[] guids, Client.SmartObjectVersion smartObjectVersion)
        {
			// Same as the name overload, looking objects up by guid instead.
			const string methodName = "GetDiscoveredSmartObjects(Guid[] guids)";
			InitializeMethod(methodName);

            try
            {
                List<Client.SmartObject> list = new List<Client.SmartObject>();

                foreach (Guid guid in guids)
                {
                    try
                    {
                        Client.SmartObject so = GetRuntimeObjectFactory().GetSmartObject(guid);
                        if (so != null)
                        {
                            list.Add(so);
                        }
                    }
                    catch { } // name incorrect in list, ignore it
                }

                ArchiveX ax = new ArchiveX();
                ax.AddInt64(list.Count);

                foreach (Client.SmartObject so in list)
                {
                    so.SaveInstance(ax, smartObjectVersion);
                }

                return ax.Buffer;
            }
            catch (SqlException sqlerr)
            {
                LogMessage(Properties.Resources.SmartObjectRuntimeSource, "GetDiscoveredSmartObjects", 10032, new string[] { "SQL Exception", sqlerr.Message });
                throw sqlerr;
            }
            catch (Exception e)
            {
                LogMessage(Properties.Resources.SmartObjectRuntimeSource, "GetDiscoveredSmartObjects", 10032, new string[] { "Exception", e.Message });
                throw e;
            }
            finally
            {
                FinalizeMethod(methodName);
            }
        }

		/// <summary>
		/// Returns the server information of the remote object
		/// </summary>
		public string GetServerInfo()
		{
			// Reports the type name, the file version and last write time (as ticks) of the
			// executing assembly, and the signatures of the public methods found by reflection, as
			// ServerInfo XML.
			var methodName = "GetServerInfo()";
			InitializeMethod(methodName);
			try
			{
				var fn = Assembly.GetExecutingAssembly().Location;
			    var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(fn).FileVersion;
				var lastwritetime = File.GetLastWriteTime(fn);

				var methods = new List<string>();
				foreach(var mi in GetType().GetMethods())
				{
					if(mi.IsPublic) 
					{
						methods.Add(mi.ToString());
					}
				}

				return new Client.ServerInfo(TYPE, version, lastwritetime.Ticks, methods).ToXml();
			}
			catch(Exception e)
			{
			    throw LogException(e, methodName);
			}
			finally
			{
                FinalizeMethod(methodName);
			}
		}

		public int GetCheckSum()
		{
			// Returns the store's checksum.
			const string methodName = "GetUserVersions()";
			InitializeMethod(methodName);
			try
			{
                return GetServiceBrokerStore().GetCheckSum(); 
			}
			catch(Exception e)
			{
                throw LogException(e, methodName);
			}
			finally
			{
				FinalizeMethod(methodName);
			}
		}

		#endregion Server Info Accessors

		#region Get Definition Methods

		#region GetSmartObject

        //Version 3.1 Client
		public byte[] GetSmartObject(string name)
		{
            // Uses the latest client serialisation format.
            return GetSmartObject(name, Client.SmartObjectVersion.Latest);
		}

        //Version 3.2 Client
		public byte[] GetSmartObject(Guid guid)
		{
			// Uses the latest client serialisation format.
			return GetSmartObject(guid, Client.SmartObjectVersion.Latest);
		}

        public byte[] GetSmartObject(string name, Client.SmartObjectVersion smartObjectVersion)
        {
			// Serialises the definition found by name in the requested client version; returns
			// null when the factory finds nothing, and logs which case happened.
			string methodName = string.Format("GetSmartObject([{0}])", name);
			InitializeMethod(methodName);
			try
			{
				ArchiveX ax = new ArchiveX();
				if(GetRuntimeObjectFactory().GetSmartObjectAx(name, ax, smartObjectVersion))
				{
					LogMessage(Properties.Resources.SmartObjectRuntimeSource, "GetSmartObject", 10031, new string[] { "an instance" });
					return ax.Buffer;
				}
				LogMessage(Properties.Resources.SmartObjectRuntimeSource, "GetSmartObject", 10031, new string[] { "null" });
				return null;
			}
			catch(SqlException sqlerr)
			{
				LogMessage(Properties.Resources.SmartObjectRuntimeSource, "GetSmartObject", 10032, new string[] { "SQL Exception", sqlerr.Message });
				throw;
			}
			catch(Exception e)
			{
				LogMessage(Properties.Resources.SmartObjectRuntimeSource, "GetSmartObject", 10032, new string[] { "Exception", e.Message });
				throw;
			}
			finally 
			{
				FinalizeMethod(methodName);
			}
        }

        public byte[] GetSmartObject(string name, long version)
        {
            // Uses the latest client serialisation format.
            return GetSmartObject(name, version, Client.SmartObjectVersion.Latest);
        }

        public byte[] GetSmartObject(Guid guid, Client.SmartObjectVersion smartObjectVersion)
		{
			// Same as the name overload but looked up by guid, and only failures are logged.
			string methodName = string.Format("GetSmartObject([{0}])", guid);
			InitializeMethod(methodName);
			try
			{
				ArchiveX ax = new ArchiveX();
				if(GetRuntimeObjectFactory().GetSmartObjectAx(guid, ax, smartObjectVersion))
				{
					return ax.Buffer;
				}
				return null;
			}
			catch(SqlException sqlerr)
			{
				LogMessage(Properties.Resources.SmartObjectRuntimeSource, "GetSmartObject", 10032, new string[] { "SQL Exception", sqlerr.Message });
				throw;
			}
			catch(Exception e)
			{
				LogMessage(Properties.Resources.SmartObjectRuntimeSource, "GetSmartObject", 10032, new string[] { "Exception", e.Message });
				throw;
			}
			finally 
			{
				FinalizeMethod(methodName);
			}
		}

        public byte[] GetSmartObject(Guid guid, long version)
        {
            // Uses the latest client serialisation format.
            return GetSmartObject(guid, version, Client.SmartObjectVersion.Latest); 
        }

        public byte[] GetSmartObject(string name, long version, Client.SmartObjectVersion smartObjectVersion)
		{
			// Fetches one specific version of the definition by name; returns null when the
			// factory finds nothing.
			string methodName = string.Format("GetSmartObject([{0}]:[{1}])", name, version);
			InitializeMethod(methodName);
			try
			{
				ArchiveX ax = new ArchiveX();
				if(GetRuntimeObjectFactory().GetSmartObjectAx(name, version, ax, smartObjectVersion))
				{
					return ax.Buffer;
				}
				return null;
			}
			catch(SqlException sqlerr)
			{
				LogMessage(Properties.Resources.SmartObjectRuntimeSource, "GetSmartObject", 10032, new string[] { "SQL Exception", sqlerr.Message });
				throw;
			}
			catch(Exception e)
			{
				LogMessage(Properties.Resources.SmartObjectRuntimeSource, "GetSmartObject", 10032, new string[] { "Exception", e.Message });
				throw;
			}
			finally 
			{
				FinalizeMethod(methodName);
			}
		}

        public byte[] GetSmartObject(Guid guid, long version, Client.SmartObjectVersion smartObjectVersion)
        {
            // Fetches one specific version of the definition by guid; returns null when the
            // factory finds nothing.
            string methodName = string.Format("GetSmartObject([{0}]:[{1}])", guid, version);
            InitializeMethod(methodName);
            try
            {
                ArchiveX ax = new ArchiveX();
                if (GetRuntimeObjectFactory().GetSmartObjectAx(guid, version, ax, smartObjectVersion))
                {
                    return ax.Buffer;
                }
                return null;
            }
            catch (SqlException sqlerr)
            {
                LogMessage(Properties.Resources.SmartObjectRuntimeSource, "GetSmartObject", 10032, new string[] { "SQL Exception", sqlerr.Message });
                throw;
            }
            catch (Exception e)
            {
                LogMessage(Properties.Resources.SmartObjectRuntimeSource, "GetSmartObject", 10032, new string[] { "Exception", e.Message });
                throw;
            }
            finally
            {
                FinalizeMethod(methodName);
            }
        }
		#endregion

		#endregion Get Definition Methods

        #region NLB Methods

        public void RegisterRSAKeyPair(string XMLKeyPair, int KeySize)
        {
            // Stores the key pair and key size that SetCredentials uses to decrypt credentials.
            _XMLKeyPair = XMLKeyPair;
            _KeySize = KeySize;
        }

        public void RegisterSession(string SessionCookie)
        {
            // Registering the same cookie again does nothing. A new one is pushed into the store
            // and broker if they exist; objects created later read SessionID themselves.
            if (!string.Equals(SessionCookie, SessionID))
            {
                SessionID = SessionCookie;
                if (_store != null) 
                {
                    _store.SessionCookie = SessionCookie;
                }

                if (_broker != null)
                {
                    _broker.SessionCookie = SessionCookie;
                }

            }
        }

        public bool RequiresAuthenticaton()
        {

            // Nothing here changes _authRequired.
            return _authRequired;
        }

        public void Unload()
        {
            // Releases the broker, factory, result controller and reader under the execution lock,
            // so it waits for a ReturnResultsText already in progress. InitializeMethod, which
            // reverts the session user, runs only when a session id is known.
            const string methodName = "Unload()";
            try
            {
                lock (_executionLock)
                {
                    if (!string.IsNullOrEmpty(SessionID))
                    {
                        InitializeMethod(methodName);
                    }

                    if (_broker != null)
                    {
                        // The reply document is cleared before the broker is unloaded.
                        _broker.ReturnSmartObjectDoc = null;
                        _broker.Unload();
                        _broker = null;
                    }

                    if (_factory != null)
                    {
                        _factory.Dispose();
                        _factory = null;
                    }

                    if (_resultController != null)
                    {
                        _resultController.Dispose();
                        _resultController = null;
                    }

                    if (_resultReader != null)
                    {
                        _resultReader.Dispose();
                        _resultReader = null;
                        // The page size is reset with the reader, so the next call starts from the
                        // default.
                        _currentTransferRecords = 0;
                    }

                    if (_store != null)
                    {
                        _store = null;
                    }
                }
            }
            catch(Exception e)
            {
                throw LogException(e, methodName);
            }
            finally
            {
                FinalizeMethod(methodName);
            }
        }

		#endregion NLB Methods

		#region Helper Methods

		private BrokerProperty BuildBrokerProperty(string classType, ArchiveX ax)
		{
			// Reads one typed property after its class-type string: the name, a value type string,
			// then the value. Image and file properties read a file name and content, hyperlinks
			// read a link and display text, and each is turned into one value string by
			// SerializeValue; any other class reads a single string. From archive version 4 a
			// value-behaviour name follows, parsed ignoring case, and an unknown name throws
			// ArgumentException.
			var property = new BrokerProperty();
			property.Name = ax.GetString();

			var valueType = ax.GetString();

			// The class type is compared with the full type name, namespace included, that
			// typeof(...).ToString() produces.
			if(classType == typeof(SmartImageProperty).ToString()) 
			{
				var imageValue = new SmartImageProperty();
				imageValue.FileName = ax.GetString();
				imageValue.Content = ax.GetString();
				property.Value = imageValue.SerializeValue();
			}
			else if(classType == typeof(SmartFileProperty).ToString())
			{
				var fileValue = new SmartFileProperty();
				fileValue.FileName = ax.GetString();
				fileValue.Content = ax.GetString();
				property.Value = fileValue.SerializeValue();
			}
			else if(classType == typeof(SmartHyperlinkProperty).ToString()) 
			{
				var hyperlinkValue = new SmartHyperlinkProperty();
				hyperlinkValue.Link = ax.GetString();
				hyperlinkValue.Display = ax.GetString();
				property.Value = hyperlinkValue.SerializeValue();
			}
			else 
			{
				property.Value = ax.GetString();
			}

			if(ax.Version >= 4)
			{
				string valueBehaviour = ax.GetString();
			    property.ValueBehaviour = (ValueBehaviour) Enum.Parse(typeof (ValueBehaviour), valueBehaviour, true);
			}

			return property;
		}

		private void DisplayAssemblyInformation(string methodName)
		{
			// The assembly details are computed on the first call and reused afterwards.
			if(_assemblyInfoParameters == null)
			{
				var exe = Assembly.GetExecutingAssembly();
			    var fn = exe.Location;
				var name = exe.GetName().Name;
				var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(fn).FileVersion;
				var lastwritetime = File.GetLastWriteTime(fn).ToString();
				_assemblyInfoParameters = new[] { name, version, lastwritetime };
			}
			LogMessage(string.Empty, methodName, 10514, _assemblyInfoParameters);
		}

		private void FinalizeMethod(string methodName)
		{
			// Logs exit with the time of day cut to eight characters, so "13:05:09.1234567"
			// becomes "13:05:09".
			LogMessage(SERVER_NAME, methodName, 10531, string.Format("{0} {1}", DateTime.Now.TimeOfDay.ToString().Substring(0, 8), methodName));
		}

		private static Exception GetInnerException(Exception ex)
		{
			// Follows InnerException recursively and returns the innermost exception, or ex itself
			// when it has none.
			if(ex.InnerException != null)
			{
				return GetInnerException(ex.InnerException);
			}
			return ex;
		}

        private ServiceBroker.Broker GetServiceBroker()
        {
            // The broker is created once per instance with the current session cookie; later calls
            // clear and return the same object, so each execution starts from a cleared broker.
            if (_broker == null)
            {
                _broker = new ServiceBroker.Broker(GetServiceBrokerStore(), _serviceMarshalling, _serverMarchaling);
                _broker.SessionCookie = this.SessionID; 
            }
            else
            {
                _broker.ClearAll();
            }
            return _broker;
        }

		private SourceCode.SmartObjects.ServiceBrokerStore.Store GetServiceBrokerStore()
		{
            // Created once per instance with the shared database settings and the current session
            // cookie.
            if (_store == null)
			{
                _store = new SourceCode.SmartObjects.ServiceBrokerStore.Store(_dacSettings, _serviceMarshalling, _serverMarchaling);
				_store.SessionCookie = this.SessionID; 
			}
            return _store;
		}

		private string GetUsername()
		{
            var credentials = SecurityManager.GetSessionPrimaryCredentials(SessionID);
            // Null when the session has no primary credentials.
            return credentials?.FullyQualifiedName.FQN;
		}

		private void InitializeMethod(string methodName)
		{
			// Every entry point reverts the session user to self before doing any work, then logs
			// entry with the time of day.
			RevertSessionUserToSelf();
			LogMessage(SERVER_NAME, methodName, 10530, string.Format("{0} {1}", DateTime.Now.TimeOfDay.ToString().Substring(0, 8), methodName));
		}

		private object LoadRecorder(string file, string classname)
		{
			// Loads the assembly from the given path and creates the named type through its
			// default constructor; Assembly.CreateInstance returns null when no such type exists.
			var asm = Assembly.LoadFile(file);
			var isNew = asm == null;

			return asm.CreateInstance(classname);
            
        }

		private static void LogDebugMessage(string methodName, string message)
		{
			LogMessage(Properties.Resources.SmartObjectRuntimeSource, methodName, DEBUGMESSAGENUMBER, new[] { message });
		}

		private static void LogErrorMessage(string methodName, string message)
		{
			LogMessage(Properties.Resources.SmartObjectRuntimeSource, methodName, ERRORMESSAGENUMBER, new[] { message });
		}

		private static Exception LogException(Exception ex, string methodName)
		{
			// Classifies the exception: a SqlException as the outer or innermost exception, or a
			// TargetInvocationException, is logged as a database or service request error with the
			// same message number; anything else is logged as general, with its type name.
			var innerException = GetInnerException(ex);
			if(ex is SqlException || (innerException != null && innerException is SqlException))
				return LogException(ex, methodName, 10044, "DataBase Exception");

		    if(ex is TargetInvocationException)
				return LogException(ex, methodName, 10044, "Service Request Exception");
		    return LogException(ex, methodName, 10045, "General Exception:", ex.GetType().ToString());
		}

		private static Exception LogException(Exception ex, string methodName, int messageNumber, params string[] premessages)
		{
			// Logs the message together with every non-null Data entry of the innermost exception,
			// after the premessages. A plain System.Exception comes back replaced by a new
			// Exception that carries those details and wraps the original; derived types come back
			// unchanged for the caller to throw.
			var exceptionDetailsText = new StringBuilder();
			var ix = GetInnerException(ex);
			exceptionDetailsText.AppendLine(ex.Message);
			foreach (System.Collections.DictionaryEntry item in ix.Data)
			{
			    if (item.Value != null)
                {
                    exceptionDetailsText.AppendLine(item.Key + " = '" + item.Value);
                }
			}

		    var parameters = new List<string>();
			for (var i = 0; i < premessages.Length; i++)
			{
			    parameters.Add(premessages[i]);
			}
			
			parameters.Add(exceptionDetailsText.ToString());

            LogMessage(SERVER_NAME, methodName, messageNumber, parameters.ToArray());

            return (ex.GetType() == typeof(Exception)) ? new Exception(exceptionDetailsText.ToString(), ex) : ex;
		}

		private static void LogInfoMessage(string methodName, string message)
		{
			LogMessage(Properties.Resources.SmartObjectRuntimeSource, methodName, INFOMESSAGENUMBER, new[] { message });
		}

        private static void LogMessage(String messageSource, String methodName, long messageCode, String messageParameter)
        {
            LogMessage(messageSource, methodName, messageCode, new String[] { messageParameter });
        }

        private static void LogMessage(String messageSource, String methodName, long messageCode, String[] messageParameters)
        {
            // Any exception from the logger is swallowed, so logging never stops the calling
            // operation.
            try
            {
                if (_logger != null)
                {
                    if (!string.IsNullOrEmpty(messageSource))
                    {
                        // The method name is added in brackets after the source; an empty source
                        // falls back to the runtime namespace.
                        _logger.LogMessage(messageSource + " [" + methodName + "]", messageCode, messageParameters);
                    }
                    else
                    {
                        _logger.LogMessage("SourceCode.SmartObjects.Runtime [" + methodName + "]", messageCode, messageParameters);
                    }
                }
            }
            catch { }
        }

		private void RevertSessionUserToSelf()
		{
            SecurityManager.RevertSessionUserToSelf(SessionID);
		}

		private void WriteToLog(string direction, string LogData, string header)
		{
			// Writes a separator, a sortable timestamp with the header, and the package text to
			// the file for that direction. With overwrite on, the file is deleted first so it
			// keeps only the newest entry. IO errors are logged and swallowed.
			lock(_logFileLock)
			{
				try
				{
					// Get logfile path based on direction.
					// Get filemode depending on configuration setting
					var fileName = string.Empty;
					var fileMode = FileMode.Append;

					// "IN" selects the request file; any other direction selects the reply file.
					if(direction == "IN")
					{
						fileName = _logPackageInFilePath;
						if(_overwriteIN)
						{
							fileMode = FileMode.OpenOrCreate;
							File.Delete(fileName);
						}
						else
						{
							fileMode = FileMode.Append;
						}
					}
					else
					{
						fileName = _logPackageOutFilePath;
						if(_overwriteOUT)
						{
							fileMode = FileMode.OpenOrCreate;
							File.Delete(fileName);
						}
						else
						{
							fileMode = FileMode.Append;
						}
					}

					using(FileStream fs = new FileStream(fileName, fileMode))
					{
						using(StreamWriter file = new StreamWriter(fs))
						{
							file.WriteLine("---------------------------------------------------------");
							file.WriteLine(string.Format("{0}, {1}", DateTime.Now.ToString("s"), header));
							file.WriteLine(LogData);
							file.WriteLine();
						}
					}
				}
				catch(Exception e)
				{
					LogMessage(Properties.Resources.SmartObjectRuntimeSource, "WriteToLog", 10048, new string[] { e.GetType().ToString(), e.Message });			
				}
			}
		}

        internal SmartObjectFactory GetRuntimeObjectFactory()
        {
            // Created once per instance over the broker store and reused until Unload disposes it.
            if (_factory == null) 
            {
                _factory = new SmartObjectFactory(GetServiceBrokerStore());
            }

            return _factory;
        }

		//to be executed on start and when configuration changes
		private void SetLoggingVariables()
		{
			// Reads the BrokerPackageIn and BrokerPackageOut settings. Logging for a direction is
			// on only when Log is yes, in any letter case, and a path is given, and Overwrite yes
			// turns on deletion before each write. Inside the yes branch the flags are only ever
			// set to true; both are set to false only when Log is something else.
			var logging = Configuration.ConfigurationManager.SmartObjectsRuntimeConfiguration.Logging;
			if(logging != null)
			{
				var brokerPackageIn = logging.BrokerPackageIn;
				if(brokerPackageIn != null)
				{
					var log = brokerPackageIn.Log.ToLowerInvariant();
					if(log == "yes")
					{
						_logPackageInFilePath = brokerPackageIn.Path;
						if(!string.IsNullOrEmpty(_logPackageInFilePath))
						{
							_logPackageIn = true;
						}
						if(brokerPackageIn.Overwrite.ToLowerInvariant() == "yes")
						{
							_overwriteIN = true;
						}
					}
					else
					{
						_logPackageIn = false;
						_overwriteIN = false;
					}
				}

				var brokerPackageOut = logging.BrokerPackageOut;
				if(brokerPackageOut != null)
				{
					var log = brokerPackageOut.Log.ToLowerInvariant();
					if(log == "yes")
					{
						_logPackageOutFilePath = brokerPackageOut.Path;
						if(!string.IsNullOrEmpty(_logPackageOutFilePath))
						{
							_logPackageOut = true;
						}
						if(brokerPackageOut.Overwrite.ToLowerInvariant() == "yes")
						{
							_overwriteOUT = true;
						}
					}
					else
					{
						_logPackageOut = false;
						_overwriteOUT = false;
					}
				}
			}
		}

		#endregion

		public void RefreshEventing(bool broadcast)
		{
			// Reloads the runtime configuration section and reapplies the logging flags. When
			// broadcast is true it sends a message naming this type and method with the argument
			// false, so a server that runs it refreshes without broadcasting again.
			Configuration.ConfigurationManager.RefreshSection("sourcecode.smartobjects.runtime");
			SetLoggingVariables();
            if (broadcast && _nlbManager != null)
            {
                _nlbManager.BroadcastMessage(typeof(SmartObjectClientServer).FullName, "RefreshEventing", new object[] { false }, new Type[] { typeof(bool) }, DateTime.Now, 0, false);
            }
		}
	}
}
