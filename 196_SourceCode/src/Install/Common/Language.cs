/*
 * Holds an installer's localized strings as a token-to-value dictionary, with an optional
 * ResourceManager as fallback. Load(string, int) records the language code and reads an XML file.
 * Every child of the root is added to the language list as a name/LCID pair. Then the
 * VARIABLES/add entries under the LANG node whose LCID matches the code fill the dictionary.
 * GetVariable consults the dictionary first and then the resource manager, and returns a message
 * text instead of throwing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Resources;

namespace SourceCode.Install.Common
{
    public class Language
    {
        private Dictionary<string, string> _languageVariables = new Dictionary<string, string>();
        /// <summary>
        /// 1033 is the starting code and also the value GetLanguageCode returns when no name
        /// matches.
        /// </summary>
        private int _languageCode = 1033;

        private ResourceManager _resource;
        public ResourceManager Resource
        {
            get { return this._resource; }
            set { this._resource = value; }
        }

        /// <summary>
        /// Each entry is a two-element array: [0] is the language name and [1] is its LCID as text.
        /// </summary>
        private List<string[]> _languages = new List<string[]>();

        #region Class Constructors
        public Language()
        {
            // Do nothing
        }

        /// <summary>
        /// Throws when the file does not exist, so construction fails rather than yielding an empty
        /// instance.
        /// </summary>
        public Language(string configFile, int iLangCode)
        {
            Load(configFile, iLangCode);
        }

        public Language(ResourceManager configFile)
        {
            Load(configFile);
        }
        #endregion

        #region Class Properites
        ///<summary>
        ///Langauge Variables for this Instance of an Installation
        ///</summary>
        public Dictionary<string, string> LanguageVariables
        {
            get { return _languageVariables; }
            set { _languageVariables = value; }
        }

        /// <summary>
        /// Current Language Code
        /// </summary>
        public int LanguageCode
        {
            get { return _languageCode; }
            set { _languageCode = value; }
        }

        /// <summary>
        /// Returns the current list of languages based on the lanaguge configuration xml
        /// </summary>
        public List<string[]> Languages
        {
            get { return _languages; }
        }
        #endregion

        #region Class Methods
        #region Language Based

        /// <summary>
        /// Returns a new list of languages
        /// </summary>
        /// <param name="iIndex">Associated index of the item</param>
        /// <returns>Returns name of the language that is in the current collection</returns>
        
        public string GetLanguageName(int iIndex)
        {
            // An index past the end falls back to the first language. A negative index or an empty
            // list still throws.
            if (iIndex >= _languages.Count)
                iIndex = 0;

            return _languages[iIndex][0];
        }

        /// <summary>
        /// Returns the current languages code, assuming no lanauges exists with code 1033 
        /// </summary>
        /// <param name="sLanguage">Language to find the code for</param>
        /// <returns>The langauges code</returns>
        
        public int GetLanguageCode(string sLanguage)
        {
            for (int i = 0; i < _languages.Count; i++)
            {
                string[] sLanguageItem;
                sLanguageItem = _languages[i];
                // Exact, case-sensitive comparison against the trimmed argument; a null argument
                // throws.
                if (sLanguageItem[0] == sLanguage.Trim())
                    return Convert.ToInt32(sLanguageItem[1]);
            }
            return 1033;
        }
        #endregion

        #region Variables

        /// <summary>
        /// Sets the Variable or Variables based on the parameter with a token and value into the configurationVariables dictionary
        /// </summary>
        /// <param name="sItem">An array of strings that must have 2 items associated with it</param>
        
        public void SetVariable(string[] sItem)
        {
            // The array needs at least two elements: [0] is the token and [1] is the value.
            SetVariable(sItem[0], sItem[1]);
        }

        /// <summary>
        /// Sets the Variable or Variables based on the parameter with a token and value into the configurationVariables dictionary
        /// </summary>
        /// <param name="sToken">The token for the given registry name</param>
        /// <param name="sValue">The values to be given to the token</param>
        
        public void SetVariable(string sToken, string sValue)
        {
            string sCurrentValue = string.Empty;

            // An existing token is overwritten, so the last assignment wins and Add never sees a
            // duplicate key.
            if (_languageVariables.TryGetValue(sToken, out sCurrentValue))
            {
                _languageVariables[sToken] = sValue;
                return;
            }

            _languageVariables.Add(sToken, sValue);
        }

        /// <summary>
        /// Returns the variable mathcing the specific token value acccociated in the configurationVariables dictionary
        /// </summary>
        /// <param name="sToken">The token to return the values for</param>
        /// <returns>The value associated with the token, otherwise returns null</returns>
        
        public string GetVariable(string sToken)
        {
            try
            {
                string sValue;
                if (_languageVariables.TryGetValue(sToken, out sValue))
                    return sValue;
                // With no Resource set, the null dereference is caught and reported as not found.
                // ResourceManager.GetString returns null for an unknown name.
                return Resource.GetString(sToken);
            }
            catch
            {
                // Any lookup failure becomes readable text, so callers always get a string back.
                return "Variable [" + sToken + "] not found";
            }
        }
        #endregion
        #endregion

        #region Methods

        #region Load Items
        public void Load(ResourceManager configFile)
        {
            _resource = configFile;
        }
        /// <summary>
        /// Loads the configuration xml associated with the specific product
        /// </summary>
        /// <param name="configFile">The configuration Xml File stream</param>
        
        public void Load(string configFile, int langCode)
        {
            // The code is stored before the file check, so it stays changed even when the load
            // throws.
            _languageCode = langCode;

            if (File.Exists(configFile))
            {
                XmlDocument xmlInstall = new XmlDocument();
                // A null resolver stops the XmlDocument from fetching external DTDs or entities
                // while loading.
                xmlInstall.XmlResolver = null;
                xmlInstall.Load(configFile);

                try
                {
                    parseConfigXml(xmlInstall.DocumentElement, _languageCode.ToString());
                }
                catch
                {
                    throw;
                }
                finally
                {
                    xmlInstall = null;
                }
            }
            else
                throw new Exception(string.Format("Config file not found: {0}", configFile));
        }

        /// <summary>
        /// Parsed the root node from the file and sets the class attributes with the associated variables
        /// </summary>
        /// <param name="root">The XML Node</param>
        
        private void parseConfigXml(XmlNode root, string sLanguageCode)
        {
            // Every child of the root must carry name and LCID attributes; a missing one throws
            // NullReferenceException.
            foreach (XmlNode node in root)
            {
                // assigns the name and LCID to the _languages collection
                string[] sValue = new string[2];
                sValue[0] = node.Attributes.GetNamedItem("name").Value.ToString();
                sValue[1] = node.Attributes.GetNamedItem("LCID").Value.ToString();
                // Entries are appended, so calling Load again adds the languages a second time.
                _languages.Add(sValue);
            }
            // Builds an XPath such as LANG [@LCID='1033']. If no LANG node has that LCID,
            // SelectSingleNode returns null and the call throws.
            XmlNodeList xmlVariables = root.SelectSingleNode("LANG [@LCID='" + sLanguageCode + "']").SelectNodes("VARIABLES/add");

            foreach (XmlNode node in xmlVariables)
            {
                string sNodeType = node.GetType().ToString();
                string[] sValue = new string[2];
                sValue[0] = node.Attributes.GetNamedItem("key").Value.ToString();
                sValue[1] = node.Attributes.GetNamedItem("value").Value.ToString();
                // Goes through SetVariable, so a repeated key keeps the later value.
                SetVariable(sValue);
            }
        }
        #endregion
        #endregion
    }
}
