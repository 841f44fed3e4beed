/*
 * Reads a hash XML node: its path attribute becomes Filename, and each descendant hashvalue
 * element maps its associatedversion to its value in HashDictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Install.Common.Classes
{
	public class PreservedHash
	{
		public Dictionary<string, string> HashDictionary;
		public String Filename;

		public PreservedHash(XmlNode hashNode)
		{
			HashDictionary = new Dictionary<string, string>();
			Filename = hashNode.Attributes["path"].Value;

			foreach (XmlNode currentHash in hashNode.SelectNodes(".//hashvalue"))
			{
				string h = currentHash.Attributes["value"].Value;
				string v = currentHash.Attributes["associatedversion"].Value;
				// Add throws if two hashvalue elements share an associatedversion, and a missing
				// attribute throws on the line that reads it.
				HashDictionary.Add(v, h);
			}

		}

		public override string ToString()
		{
			return Filename;
		}

	}
}
