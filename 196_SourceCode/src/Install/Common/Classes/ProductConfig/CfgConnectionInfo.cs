/*
 * Reads token names from a connection-string XML element and pairs each with a value.
 * CfgConnectionInfo reads the "key", "server" and "dbcon" attributes as the names of the database,
 * server and connection-string tokens. It has two ways to get the connection string: one
 * constructor builds it from a template plus a database name and server, and the other takes it
 * ready-made. Both paths pass the resulting string to DatabaseFunctions.GetDBConnectionInfo to
 * fill RuntimeDbInfo, which MasterConnectionStr reads through. CfgAltConnectionInfo reads the same
 * three names but stores no values of its own; it only holds a reference to the main
 * CfgConnectionInfo.
 */
using System.Xml;
using System.Data.SqlClient;

namespace SourceCode.Install.Common.Classes.ProductConfig
{
    public class CfgConnectionInfo
    {
        private string _connectionStringTemplate;
        private string _connectionStringToken;
        private string _connectionStringTokenValue;
        private string _dbNameToken;
        private string _dbNameTokenValue;
        private string _serverToken;
        private string _serverTokenValue;
        /// <summary>
        /// Set by both loadXml overloads during construction, so MasterConnectionStr can be read as
        /// soon as the object exists.
        /// </summary>
        private DatabaseFunctions.DBConnection _runtimeDbInfo;

        public string ConnectionStringTemplate
        {
            get { return _connectionStringTemplate; }
            set { _connectionStringTemplate = value; }
        }

        /// <summary>
        /// Read-only; it is taken from RuntimeDbInfo and not stored in this class.
        /// </summary>
        public string MasterConnectionStr
        {
            get { return _runtimeDbInfo.MasterConnectionString; }
        }
        public string ConnectionStringToken
        {
            get { return _connectionStringToken; }
            set { _connectionStringToken = value; }
        }
        
        /// <summary>
        /// Holds the value that goes with ConnectionStringToken. In the template constructor this
        /// is the connection string built from the template; in the other constructor it is the
        /// caller's string unchanged.
        /// </summary>
        public string ConnectionStringTokenValue1
        { 
            get { return _connectionStringTokenValue; }
            set { _connectionStringTokenValue = value; }
        }

        public string DbNameToken
        { 
            get { return _dbNameToken; } 
            set { _dbNameToken = value; }
        }

        public string DbNameTokenValue11 
        {
            get { return _dbNameTokenValue; }
            set { _dbNameTokenValue = value; }
        }

        public string ServerToken
        { 
            get { return _serverToken; }
            set { _serverToken = value; }
        }

        public string ServerTokenValue1
        { 
            get { return _serverTokenValue; }
            set { _serverTokenValue = value; }
        }

        public DatabaseFunctions.DBConnection RuntimeDbInfo
        { 
            get { return _runtimeDbInfo; }
            set { _runtimeDbInfo = value; }
        }

        /// <summary>
        /// dbname and server are actual values, not token names. The template is parsed first, so a
        /// malformed template makes SqlConnectionStringBuilder throw before any field except the
        /// template is set.
        /// </summary>
        public CfgConnectionInfo(XmlNode connStrNode, string connectionStringTemplate, string dbname, string server)
        {
            _connectionStringTemplate = connectionStringTemplate;
            loadXml(connStrNode, dbname, server);
        }

        /// <summary>
        /// No template is applied here. connStrTokenVal is used as the connection string as-is, and
        /// connectionStringTemplate is only stored.
        /// </summary>
        public CfgConnectionInfo(XmlNode connStrNode, string connectionStringTemplate, string dbNameTokenVal, string serverTokenVal, string connStrTokenVal)
        {
            _connectionStringTemplate = connectionStringTemplate;
            loadXml(connStrNode, dbNameTokenVal, serverTokenVal, connStrTokenVal);
        }

        /// <summary>
        /// Builds the connection string by overriding two keys of the parsed template. Example:
        /// template "Integrated Security=True", dbName "Db1", server "SRV" gives a string with
        /// Integrated Security=True plus Data Source=SRV and Initial Catalog=Db1. Any Data Source
        /// or Initial Catalog already in the template is replaced.
        /// </summary>
        private void loadXml(XmlNode connStrNode, string dbName, string server)
        {
            SC_Trace.WriteIndent("Loading ConnectionInfo from xml node \"" + connStrNode.LocalName + "\"...");

            //These values are replaced in the connectionstr template
            SqlConnectionStringBuilder sqlConnStrBuil = new SqlConnectionStringBuilder(_connectionStringTemplate);
            // Only the token name comes from XML; the value stored beside it is the constructor
            // argument.
            _dbNameToken = Helper.GetAttributeValue(connStrNode, "key");
            _dbNameTokenValue = dbName;
            _serverToken = Helper.GetAttributeValue(connStrNode, "server");
            _serverTokenValue = server;
            sqlConnStrBuil.DataSource = server;
            sqlConnStrBuil.InitialCatalog = dbName;
            
            //This value is replaced throughout the script
            _connectionStringToken = Helper.GetAttributeValue(connStrNode, "dbcon");
            _connectionStringTokenValue = sqlConnStrBuil.ConnectionString;
            
            // Built from the final string, so the runtime info reflects the overridden server and
            // catalog, not the raw template.
            _runtimeDbInfo = DatabaseFunctions.GetDBConnectionInfo(sqlConnStrBuil.ConnectionString);
            
            SC_Trace.Write("ConnStr: {0} DbName: {1} Server: {2}", _connectionStringToken, _dbNameToken, _serverToken);
            SC_Trace.WriteUnindent("Finished loading ConnectionInfo.");
        }

        private void loadXml(XmlNode connStrNode, string dbNameTokenVal, string serverTokenVal, string connStrTokenVal)
        {
            SC_Trace.WriteIndent("Loading ConnectionInfo from xml node \"" + connStrNode.LocalName + "\"...");
            _dbNameToken = Helper.GetAttributeValue(connStrNode, "key");
            _dbNameTokenValue = dbNameTokenVal;
            _serverToken = Helper.GetAttributeValue(connStrNode, "server");
            _serverTokenValue = serverTokenVal;
            _connectionStringToken = Helper.GetAttributeValue(connStrNode, "dbcon");
            _connectionStringTokenValue = connStrTokenVal;
            // Calling ToString on a string returns the same string, so a null connStrTokenVal
            // throws NullReferenceException here.
            _runtimeDbInfo = DatabaseFunctions.GetDBConnectionInfo(connStrTokenVal.ToString());
            SC_Trace.Write("ConnStr: {0} DbName: {1} Server: {2}", _connectionStringToken, _dbNameToken, _serverToken);
            SC_Trace.WriteUnindent("Finished loading ConnectionInfo.");
        }
    }

    /// <summary>
    /// Holds token names only. Values for an alternate connection are not stored here; the main
    /// connection info is kept beside it for callers.
    /// </summary>
    public class CfgAltConnectionInfo
    {
        private string _connectionStringToken;
        private string _dbNameToken;
        private string _serverToken;
        private CfgConnectionInfo _mainConnectionInfo;

        public string ConnectionStringToken
        {
            get { return _connectionStringToken; }
            set { _connectionStringToken = value; }
        }
        
        public string DbNameToken
        {
            get { return _dbNameToken; }
            set { _dbNameToken = value; }
        }
        
        public string ServerToken 
        {
            get { return _serverToken; }
            set { _serverToken = value; }
        }

        public CfgConnectionInfo MainConnectionInfo 
        {
            get { return _mainConnectionInfo; }
            set { _mainConnectionInfo = value; }
        }

        /// <summary>
        /// The main connection is stored before the XML is read, so it is available even if loadXml
        /// throws partway.
        /// </summary>
        public CfgAltConnectionInfo(XmlNode connStrNode, CfgConnectionInfo mainConnectionInfo)
        {
            _mainConnectionInfo = mainConnectionInfo;
            loadXml(connStrNode);
        }

        
        private void loadXml(XmlNode connStrNode)
        {
            SC_Trace.WriteIndent("Loading ConnectionInfo from xml node \"" + connStrNode.LocalName + "\"...");

            _dbNameToken = Helper.GetAttributeValue(connStrNode, "key");
            _serverToken = Helper.GetAttributeValue(connStrNode, "server");
            _connectionStringToken = Helper.GetAttributeValue(connStrNode, "dbcon");

            SC_Trace.Write("ConnStr: {0} DbName: {1} Server: {2}", _connectionStringToken, _dbNameToken, _serverToken);
            SC_Trace.WriteUnindent("Finished loading ConnectionInfo.");
        }
    }
}
