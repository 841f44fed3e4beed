/*
 * Holds one script element's settings. "file" and "type" are read as required; "runonce",
 * "executeOn" and "schema" are optional. Runonce defaults to true and ExecuteOn defaults to any.
 * CompleteVersion is reset to empty during load, so the caller sets it afterwards from the release
 * element.
 */
using System;
using System.Xml;

namespace SourceCode.Install.Common.Classes.ProductConfig
{
    public class CfgScriptInfo
    {
        private string _file;
        private ScriptType _scriptType;
        private Version _releaseVersion;
        /// <summary>
        /// Stays true when "runonce" is absent, empty or not a valid bool.
        /// </summary>
        private bool _runonce = true;
        private ExecuteOnScenario _executeOn = ExecuteOnScenario.any;
        private string _schema;
        
        public string File
        {
            get { return _file; }
            set { _file = value; }
        }

        public ScriptType ScriptType
        {
            get { return _scriptType; }
            set { _scriptType = value; }
        }

        public Version ReleaseVersion
        {
            get { return _releaseVersion; }
            set { _releaseVersion = value; }
        }

        public bool Runonce
        {
            get { return _runonce; }
            set { _runonce = value; }
        }

        public ExecuteOnScenario ExecuteOn
        {
            get { return _executeOn; }
            set { _executeOn = value; }
        }

        public string CompleteVersion { get; set; }

        public string Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        public CfgScriptInfo(XmlNode scriptNode)
        {
            loadXml(scriptNode);
        }

        private void loadXml(XmlNode scriptNode)
        {
            _file = Helper.GetAttributeValue(scriptNode, "file", true);
            CompleteVersion = string.Empty;
        
            // The text is lowercased before a case-sensitive Enum.Parse. For example, "Sql"
            // becomes "sql", so only lowercase-named members, or numeric text, can match.
            _scriptType = (ScriptType)Enum.Parse(typeof(ScriptType), Helper.GetAttributeValue(scriptNode, "type", true).ToLower());
            string tempValue = Helper.GetAttributeValue(scriptNode, "runonce", false);
            
            // bool.TryParse sets the out value to false on failure, so it is reset. "yes" ends as
            // true; "False" parses and stays false.
            if (!string.IsNullOrEmpty(tempValue) && !bool.TryParse(tempValue, out _runonce))
                _runonce = true;

            string tempValues = Helper.GetAttributeValue(scriptNode, "executeOn", false);
            
            if (!string.IsNullOrEmpty(tempValues))
            {
                // The first name replaces the default any, and each later name is OR-ed in, so
                // "X|Y" gives X | Y. An empty segment, such as from a trailing "|", makes
                // Enum.Parse throw ArgumentException.
                string[] enumStrings = tempValues.Split(new string[]{"|"}, StringSplitOptions.None);
                for (int i = 0; i < enumStrings.Length; i++)
                {
                    string tempvalue = enumStrings[i];
                    _executeOn = i == 0 ? (ExecuteOnScenario)Enum.Parse(typeof(ExecuteOnScenario), tempvalue.Trim()) : _executeOn | (ExecuteOnScenario)Enum.Parse(typeof(ExecuteOnScenario), tempvalue.Trim());
                }
            }
            _schema = Helper.GetAttributeValue(scriptNode, "schema", false);
        }
    }
}
