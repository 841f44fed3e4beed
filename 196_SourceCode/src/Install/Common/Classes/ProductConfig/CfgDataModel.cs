/*
 * Loads the database layout of an install from XML. CfgDataModel takes a file path, a node, or the
 * default "Product.Config" file, and builds one CfgDataStructure for each datamodel/structure
 * element. Each structure parses its "type" attribute into StructureType and builds a
 * CfgDatabaseInfo for each databases/database child. Two list types add lookup indexers that
 * search in order and return the first match, or null if nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Install.Common.Classes.ProductConfig
{
    public class CfgDataModel
    {
        private CfgDataStructuresList _dataStructures = new CfgDataStructuresList();

        public CfgDataStructuresList DataStructures
        {
            get { return _dataStructures; }
            set { _dataStructures = value; }
        }

        public CfgDataModel()
        {
            // A relative file name, so XmlDocument.Load resolves it against the process's current
            // directory.
            loadXml("Product.Config");
        }

        public CfgDataModel(string configFile)
        {
            loadXml(configFile);
        }

        /// <summary>
        /// The XPath "datamodel/structure" is relative to this node, so the caller must pass the
        /// parent of the datamodel element, not the datamodel element itself.
        /// </summary>
        public CfgDataModel(XmlNode dataModelNode)
        {
            loadXml(dataModelNode);
        }

        /// <summary>
        /// Loads the whole file and delegates to the node overload with the document element. That
        /// means the root element must contain the datamodel child. A missing file or malformed XML
        /// throws out of Load with nothing caught, so WriteUnindent is not reached.
        /// </summary>
        private void loadXml(string configFile)
        {
            SC_Trace.WriteIndent("Loading DataModel from " + configFile + "...");
            XmlDocument xd = new XmlDocument();
            xd.Load(configFile);
            loadXml(xd.DocumentElement);
            xd = null;
            SC_Trace.WriteUnindent("Finished loading DataModel.");
        }

        private void loadXml(XmlNode dataModelNode)
        {
            SC_Trace.WriteIndent("Loading DataModel from xml node \"" + dataModelNode.LocalName + "\"...");
            // If no structure matches, the list stays empty and the trace reports 0.
            XmlNodeList dataStructNodes = dataModelNode.SelectNodes("datamodel/structure");

            foreach (XmlNode structNode in dataStructNodes)
            {
                _dataStructures.Add(new CfgDataStructure(structNode));
            }
            SC_Trace.WriteUnindent("Finished loading DataModel from node. Loaded " + dataStructNodes.Count + " data structures.");
        }
    }

    public class CfgDataStructure
    {
        private StructureType _structureType;
        private CfgDatabaseInfoList _databases = new CfgDatabaseInfoList();
        private string _connectionString;

        public StructureType StructureType
        {
            get { return _structureType; }
            set { _structureType = value; }
        }

        public CfgDatabaseInfoList Databases
        {
            get { return _databases; }
            set { _databases = value; }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public CfgDataStructure(XmlNode xStructNode)
        {
            loadXml(xStructNode);
        }

        private void loadXml(XmlNode xStructNode)
        {
            SC_Trace.WriteIndent("Loading DataStructure from node \"" + xStructNode.LocalName + "\"...");
            // Enum.Parse is case-sensitive and throws ArgumentException when the "type" text names
            // no StructureType member.
            _structureType = (StructureType)Enum.Parse(typeof(StructureType), Helper.GetAttributeValue(xStructNode, "type"));

            SC_Trace.Write("Structure type: " + _structureType.ToString());
            
            //Databases
            XmlNodeList dbInfoNodes = xStructNode.SelectNodes("databases/database");
            foreach (XmlNode dbNode in dbInfoNodes)
            {
                _databases.Add(new CfgDatabaseInfo(dbNode));
            }
            SC_Trace.Write("Database definitions loaded: " + dbInfoNodes.Count);
            SC_Trace.WriteUnindent("Finished loading DataStructure.");
        }
    }

    /// <summary>
    /// Adds a string overload beside List's int indexer. It does a linear search comparing each
    /// MainConnection.DbNameToken with case-sensitive Equals. When two entries share a token, the
    /// earlier one wins; when none match, it returns null.
    /// </summary>
    public class CfgDatabaseInfoList : List<CfgDatabaseInfo>
    {
        public CfgDatabaseInfo this[string index]
        {
            get 
            {
                foreach (CfgDatabaseInfo cfgDb in this)
                {
                    if (cfgDb.MainConnection.DbNameToken.Equals(index))
                    {
                        return cfgDb;
                    }
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Finds a structure by type with a linear search. If the same type appears twice, the first
    /// one loaded wins; if the type is absent, it returns null.
    /// </summary>
    public class CfgDataStructuresList : List<CfgDataStructure>
    {
        public CfgDataStructure this[StructureType index]
        {
            get 
            {
                foreach (CfgDataStructure cfgDb in this)
                {
                    if (cfgDb.StructureType == index)
                    {
                        return cfgDb;
                    }
                }
                return null;
            }
        }
    }
}
