/*
 * Records a protocol entry describing one backend operation when the coordinator's framework
 * configuration has protocolling enabled. SetInformation opens a coordinator layer and copies the
 * connection details, document type, extra text and duration into a
 * ServiceObjectModelDocumentInformation. It serializes that record to XML and stores the UTF-8
 * bytes through a ProtocolEntry that shares the server's connection. The nested record class also
 * reads such XML back, returning an empty record when it cannot.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using SourceCode.ServiceObjectModel.Server.DataStorage;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using SourceCode.ServiceObjectModel.Core.Platform;

namespace SourceCode.ServiceObjectModel.Core.Reporting
{
    /// <summary>
    /// Summary description for Protocol.
    /// </summary>
    public class Protocol
    {
        public static void SetInformation(
            BackendConnectionInformation RemoteConnectionInfo,
            int Type,
            string AdditionalInfo,
            long TimeDuration)
        {
            try
            {
                // The inner try/finally closes the layer even when Open, the server lookup or the
                // write fails. The outer catch sends the message to the event log, whose writer
                // swallows its own errors, so SetInformation never throws.
                ServiceObjectModelCoordinatorLayer cl = new ServiceObjectModelCoordinatorLayer();
                try
                {
                    cl.Open();
                    ServiceObjectModelIntegrator smo = cl.GetServiceObjectModelServer(true);
                    // When protocolling is off, nothing is written and the call only opens and
                    // closes the layer.
                    if (smo.FrameworkConfig.ProtocollingEnabled)
                    {

                        ServiceObjectModelDocumentInformation ServiceObjectModelData = new ServiceObjectModelDocumentInformation();

                        ServiceObjectModelData.ApplicationServer = RemoteConnectionInfo.ApplicationServerName;
                        ServiceObjectModelData.ApplicationName = RemoteConnectionInfo.ApplicationInstanceName;
                        ServiceObjectModelData.ComponentPath = RemoteConnectionInfo.CodebasePath;
                        ServiceObjectModelData.ModuleName = RemoteConnectionInfo.GetModuleName();
                        ServiceObjectModelData.System = RemoteConnectionInfo.GetDestinationName();
                        // The same Type value is stored both inside the XML and as the entry's own
                        // type argument.
                        ServiceObjectModelData.DocType = Type;
                        ServiceObjectModelData.AdditionalInformation = AdditionalInfo;
                        // The measured duration is stored under TimeRemaining, and that is the
                        // element name GetSerializedObject reads it back from.
                        ServiceObjectModelData.TimeRemaining = TimeDuration;


                        ProtocolEntry pe = new ProtocolEntry();
                        // Set before AddEntry so the entry is written over the server object's
                        // internal connection.
                        pe._internalConn = smo._internalConn;


                        UTF8Encoding en2 = new UTF8Encoding();
                        // The XML text declares UTF-8 (see GetSerializedXml), which matches the
                        // encoding of these bytes.
                        Byte[] encodedBytes = en2.GetBytes(ServiceObjectModelDocumentInformation.GetSerializedXml(ServiceObjectModelData));

                        // The entry carries the framework config Id, the fixed category
                        // 'iNet.Document', the type, the XML bytes and the current user; that user
                        // value is an '<unknown:...>' marker rather than an exception when the
                        // identity cannot be read.
                        pe.AddEntry(
                            smo.FrameworkConfig.Id,
                            "iNet.Document",
                            Type,
                            encodedBytes,
                            Win32Api.GetCurrentUser());
                    }
                }
                finally
                {
                    cl.Close();
                }
            }
            catch(Exception pe)
            {
                EventLog.WriteEvent("Error writing Protocol Entry: " + pe.Message);
            }
        }

        #region Document class
		/// <summary>
		/// Each public property becomes an XML element of the same name under a root named after
		/// the class; renaming one changes the stored XML and stops older entries from filling that
		/// property when read back.
		/// </summary>
		[Serializable]
        public class ServiceObjectModelDocumentInformation
        {
            private int _DocType;
            private string _ApplicationServer;
            private string _ApplicationName;
            private string _ModuleName;
            private string _ComponentPath;
            private string _System;
            private long _TimeRemaining;
            private string _AdditionalInformation;

            /// <summary>
            /// documentType
            /// </summary>
            public int DocType
            {
                get
                {
                    return _DocType;
                }
                set
                {
                    _DocType = value;
                }
            }

            /// <summary>
            /// AppServer
            /// </summary>
            public string ApplicationServer
            {
                get
                {
                    return _ApplicationServer;
                }
                set
                {
                    _ApplicationServer = value;
                }
            }

            /// <summary>
            /// AppName
            /// </summary>
            public string ApplicationName
            {
                get
                {
                    return _ApplicationName;
                }
                set
                {
                    _ApplicationName = value;
                }
            }

            /// <summary>
            /// Method
            /// </summary>
            public string ComponentPath
            {
                get
                {
                    return _ComponentPath;
                }
                set
                {
                    _ComponentPath = value;
                }
            }

            /// <summary>
            /// ClassName
            /// </summary>
            public string ModuleName
            {
                get
                {
                    return _ModuleName;
                }
                set
                {
                    _ModuleName = value;
                }
            }

            /// <summary>
            /// Inside this class a bare System resolves to this property rather than the namespace,
            /// so framework types here need full qualification.
            /// </summary>
            public string System
            {
                get
                {
                    return _System;
                }
                set
                {
                    _System = value;
                }
            }

            /// <summary>
            /// time that the operation took
            /// </summary>
            public long TimeRemaining
            {
                get
                {
                    return _TimeRemaining;
                }
                set
                {
                    _TimeRemaining = value;
                }
            }

            /// <summary>
            /// Additional information sent from the operation.. for example sql statements.
            /// </summary>
            public string AdditionalInformation
            {
                get
                {
                    return _AdditionalInformation;
                }
                set
                {
                    _AdditionalInformation = value;
                }
            }

            /// <summary>
            /// Gets the XML string for a ServiceObjectModelDocumentInformation object
            /// </summary>
            /// <param name="info">The ServiceObjectModelDocumentInformation object</param>
            /// <returns>the XML string for a ServiceObjectModelDocumentInformation object</returns>
            public static string GetSerializedXml(ServiceObjectModelDocumentInformation info)
            {
                XmlSerializer ser = new XmlSerializer(typeof(ServiceObjectModelDocumentInformation));
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);

                XmlTextWriter writer = new XmlTextWriter(sw);
                // With no indentation, the whole record is written as one line.
                writer.Formatting = Formatting.None;

                // Writing the declaration by hand moves the writer past its start state, so the
                // serializer adds none of its own. The text therefore states UTF-8, matching how
                // SetInformation encodes it, where a StringWriter would otherwise report utf-16.
                writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                ser.Serialize(writer, info);

                return sb.ToString();
            }

            /// <summary>
            /// Returns a ServiceObjectModelDocumentInformation object from an XML serialized string, returns an empty record if an error occurs.
            /// </summary>
            /// <param name="xml">The XML serialized string</param>
            /// <returns>A ServiceObjectModelDocumentInformation object</returns>
            public static ServiceObjectModel.Core.Reporting.Protocol.ServiceObjectModelDocumentInformation GetSerializedObject(string xml)
            {
                try
                {
                    XmlSerializer ser = new XmlSerializer(typeof(ServiceObjectModelDocumentInformation));
                    StringReader sr = new StringReader(xml);
                    XmlTextReader writer = new XmlTextReader(sr);
                    // With a null resolver, external DTDs or entities referenced by the text are
                    // not fetched.
                    writer.XmlResolver = null;
                    return (ServiceObjectModel.Core.Reporting.Protocol.ServiceObjectModelDocumentInformation)ser.Deserialize(writer);
                }
                catch
                {
                    // Malformed text, a different root element or a null argument all end here,
                    // giving a record with DocType and TimeRemaining at 0 and every string null.
                    return new ServiceObjectModel.Core.Reporting.Protocol.ServiceObjectModelDocumentInformation();
                }
            }

        }
        #endregion
    }
}
