/*
 * Loads installer settings from an encrypted XML data file as soon as the object is constructed.
 * Load reads the whole file and hands the text to Encryption for decryption. It parses the result
 * as XML, then copies the element names under COMPONENTS into Components and the key and value
 * attributes of each VARIABLES child into Variables. A missing file leaves both lists empty and
 * raises no error. Loading never sets UiLevel or InstallDir; callers assign them.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using SourceCode.Install.Common;

namespace SourceCode.Install.Common
{
	public class ConfigData
	{
		private List<string> _components = new List<string>();
		public List<string> Components
		{
			get
			{
				return _components;
			}
		}
        
        /// <summary>
        /// Each entry is a string[2] with the key at index 0 and the value at index 1, kept in file
        /// order.
        /// </summary>
        private ArrayList _variables = new ArrayList();
		public ArrayList Variables
		{
			get
			{
				return _variables;
			}
		}

		private int _uiLevel;
		public int UiLevel
		{
			get
			{
				return this._uiLevel;
			}
			set
			{
				this._uiLevel = value;
			}
		}

		private string _installDir;
		public string InstallDir
		{
			get
			{
				return this._installDir;
			}
			set
			{
				this._installDir = value;
			}
		}

		public ConfigData(string dataFile)
		{
			this.Load(dataFile);
		}

		private void Load(string dataFile)
		{
			if(File.Exists(dataFile))
			{
				// Read the data file from disk
				StreamReader sr = new StreamReader(dataFile);

				// Decrypt the file data
				Encryption encryption = new Encryption();
				encryption.EncryptedText = sr.ReadToEnd();

				StringReader reader = new StringReader(encryption.DecryptedText);

				// Parse the file contents to XML
				XmlDocument doc = new XmlDocument();
				// With no resolver, DTDs and external entities named in the decrypted text are not
				// fetched.
				doc.XmlResolver = null;
				doc.Load(reader);

				XmlNode root = doc.DocumentElement;

				// Move through the components
				foreach(XmlNode node in root.SelectSingleNode("COMPONENTS"))
					_components.Add(node.Name);

				// Move through the variables
				foreach(XmlNode node in root.SelectSingleNode("VARIABLES"))
				{
					string[] variable = new string[2];
					variable[0] = node.Attributes.GetNamedItem("key").Value;
					variable[1] = node.Attributes.GetNamedItem("value").Value;
					_variables.Add(variable);
				}

				// Finish with closing the reader
				sr.Close();
			}
		}
	}
}
