/*
 * Parses one database element. It reads name, guid, optional altguid, schema and a
 * connection-string template, then builds the main connection with the database name and the local
 * machine name as the server. Scripts are grouped per release into a SortedList keyed by Version,
 * so iteration runs in ascending version order. Alternate connections are keyed by their "dbcon"
 * attribute. LoadScripts can merge more releases after construction and skips versions already
 * present, whereas the constructor's load throws on a duplicate version. SortedCfgScriptInfoList
 * adds a lookup that gathers the scripts of one ScriptType across all versions.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data.SqlClient;

namespace SourceCode.Install.Common.Classes.ProductConfig
{
    public class CfgDatabaseInfo
    {
        private string _name;
        private string _guid;
        private string _altGuid;
        private string _schema;
        private string _connStrTemplate;
        private CfgConnectionInfo _mainconnection;
        /// <summary>
        /// Version compares numerically, so the keys "1.10" and "1.9" sort as 1.9 first, then 1.10.
        /// </summary>
        private SortedCfgScriptInfoList _scripts = new SortedCfgScriptInfoList();
        /// <summary>
        /// Keyed by the "dbcon" attribute. Dictionary.Add throws ArgumentException if two alternate
        /// connections share that value.
        /// </summary>
        private Dictionary<string, CfgAltConnectionInfo> _altconnections = new Dictionary<string, CfgAltConnectionInfo>();

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string DbGuid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public string AltGuid
        {
            get { return _altGuid; }
            set { _altGuid = value; }
        }

        public string Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        public string ConnStrTemplate
        {
            get { return _connStrTemplate; }
            set { _connStrTemplate = value; }
        }

        public CfgConnectionInfo MainConnection
        {
            get { return _mainconnection; }
            set { _mainconnection = value; }
        }

        public SortedCfgScriptInfoList Scripts
        {
            get { return _scripts; }
            set { _scripts = value; }
        }

        public Dictionary<string, CfgAltConnectionInfo> AltConnections
        {
            get { return _altconnections; }
            set { _altconnections = value; }
        }

        public CfgDatabaseInfo(XmlNode dbNode)
        {
            loadXml(dbNode);
        }

        private void loadXml(XmlNode dbNode)
        {
            SC_Trace.WriteIndent("Loading DatabaseInfo from xml node \"" + dbNode.LocalName + "\"...");
            _name = Helper.GetAttributeValue(dbNode, "name");
            _guid = Helper.GetAttributeValue(dbNode, "guid");
            _altGuid = Helper.GetAttributeValue(dbNode, "altguid", false);
            _schema = Helper.GetAttributeValue(dbNode, "schema");
            SC_Trace.Write("Name: {0} Guid: {1} AltGuid: {2} Schema: {3}", _name, _guid, _altGuid, _schema);
            _connStrTemplate = Helper.GetAttributeValue(dbNode, "connectionstrTemplate");
            SC_Trace.Write("Connectionstring template: " + _connStrTemplate);
            // The server is always Environment.MachineName, so the built connection string targets
            // the local machine by name. If there is no "connectionstring" child, SelectSingleNode
            // returns null and CfgConnectionInfo throws NullReferenceException when it reads
            // LocalName.
            _mainconnection = new CfgConnectionInfo(dbNode.SelectSingleNode("connectionstring"), _connStrTemplate, _name, Environment.MachineName);
            SC_Trace.Write("Main connectionstring: " + _mainconnection.ConnectionStringToken);

            foreach (XmlNode scriptReleaseNode in dbNode.SelectNodes("scripts/release"))
            {
                string currentVersionvalue = Helper.GetAttributeValue(scriptReleaseNode, "version");
                string completeVersion = string.Empty;
                
                // completeVersion is optional. Any exception while reading it is swallowed, which
                // leaves the empty string.
                try { completeVersion = Helper.GetAttributeValue(scriptReleaseNode, "completeVersion"); }
                catch { }

                XmlNodeList scriptNodes = scriptReleaseNode.SelectNodes("script");
                List<CfgScriptInfo> scripts = new List<CfgScriptInfo>();

                SC_Trace.Write("Loading {0} script nodes", scriptNodes.Count);
                foreach (XmlNode scriptNode in scriptNodes)
                {
                    // The "file" attribute is read directly for tracing. If it is missing,
                    // Attributes["file"] is null and this throws before CfgScriptInfo is built.
                    SC_Trace.Write("Loading: {0}", scriptNode.Attributes["file"].Value);

                    scripts.Add(new CfgScriptInfo(scriptNode));
                    // CfgScriptInfo resets CompleteVersion to empty while loading, so the release
                    // value must be assigned after construction. Setting it earlier would be
                    // overwritten.
                    scripts[scripts.Count - 1].CompleteVersion = completeVersion;
                }
                // new Version needs at least major.minor, so "1" throws. SortedList.Add throws
                // ArgumentException on a version that is already present; LoadScripts checks for
                // this first instead.
                _scripts.Add(new Version(currentVersionvalue), scripts);
            }
            // Altconnections
            XmlNodeList altConnNodes = dbNode.SelectNodes("altconnectionstrings/connectionstring");
            foreach (XmlNode AltConnStrNode in altConnNodes)
            {
                CfgAltConnectionInfo connInfo = new CfgAltConnectionInfo(AltConnStrNode, _mainconnection);
                _altconnections.Add(Helper.GetAttributeValue(AltConnStrNode, "dbcon"), connInfo);
                SC_Trace.Write("Alternative connectionstring: " + connInfo.ConnectionStringToken);
            }
            SC_Trace.Write("Alternative connections added: " + altConnNodes.Count);
            SC_Trace.WriteUnindent("Finished loading DatabaseInfo.");
        }

        /// <summary>
        /// scriptsNode is the scripts element itself, since "release" is selected directly under
        /// it. A version already loaded, either at construction or by an earlier call, keeps its
        /// first script list; later duplicates are only traced.
        /// </summary>
        public void LoadScripts(XmlNode scriptsNode)
        {
            var releaseNodes = scriptsNode.SelectNodes("release");
            SC_Trace.Write("Release nodes: {0}", releaseNodes.Count);
            foreach (XmlNode scriptReleaseNode in releaseNodes)
            {
                string currentVersionvalue = Helper.GetAttributeValue(scriptReleaseNode, "version");
                string completeVersion = string.Empty;
                
                try { completeVersion = Helper.GetAttributeValue(scriptReleaseNode, "completeVersion"); } 
                catch { }
                
                SC_Trace.Write("Version: {0}", currentVersionvalue);
                XmlNodeList scriptNodes = scriptReleaseNode.SelectNodes("script");
                List<CfgScriptInfo> scripts = new List<CfgScriptInfo>();

                SC_Trace.Write("Loading {0} script nodes", scriptNodes.Count);
                foreach (XmlNode scriptNode in scriptNodes)
                {
                    SC_Trace.Write("Loading: {0}", scriptNode.Attributes["file"].Value);

                    scripts.Add(new CfgScriptInfo(scriptNode));
                    scripts[scripts.Count - 1].CompleteVersion = completeVersion;
                }

                // Versions are compared by all their parts. "1.0" and "1.0.0" are different keys
                // because an omitted build number is -1, not 0.
                Version key = new Version(currentVersionvalue);
                if(!_scripts.ContainsKey(key))
                    _scripts.Add(key, scripts);
                else
                    SC_Trace.Write("Did not load duplicate scripts, a version key {0}, has already been loaded", key.ToString());
            }
        }
    }

    /// <summary>
    /// Overloads the SortedList indexer with a ScriptType key. It returns a new list each call,
    /// ordered by ascending version and then by document order within each release. The list is
    /// empty if no script matches.
    /// </summary>
    public class SortedCfgScriptInfoList : SortedList<Version, List<CfgScriptInfo>>
    {
        public List<CfgScriptInfo> this[ScriptType index]
        {
            get 
            {
                List<CfgScriptInfo> retval = new List<CfgScriptInfo>();
                foreach (Version key in Keys)
                {
                    foreach (CfgScriptInfo si in base[key])
                    {
                        if (si.ScriptType == index)
                        {
                            retval.Add(si);
                        }
                    }
                }
                return retval;
            }
        }
    }
}
