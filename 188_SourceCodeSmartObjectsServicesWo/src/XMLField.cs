/*
 * Holds one workflow XML field (workflow name, field name, string value, parsed XmlSchema and
 * XPaths), and XMLFields keeps these entries in a CollectionBase list with typed add, remove and
 * index access. The string indexer and Contains compare lower-cased names, so "Order" and "ORDER"
 * match the same entry. The indexer's get and set act on the first match and throw when there is
 * none, while Contains returns false instead of throwing.
 */
using System.Collections;
using System.Xml.Schema;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Workflow
{
    public class XMLField
    {
        private string _workflowName;

        private string _name;

        private string _value;

        private XmlSchema _schema;

        private XPaths _paths;

        public string WorkflowName
        {
            get { return _workflowName; }
            set { _workflowName = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public XmlSchema Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        public XPaths XPaths
        {
            get { return this._paths; }
            set { this._paths = value; }
        }
    }

    public class XMLFields : CollectionBase
    {
        public void Add(XMLField item)
        {
            this.InnerList.Add(item);
        }

        public void Remove(XMLField item)
        {
            this.InnerList.Remove(item);
        }

        public XMLField this[int i]
        {
            get { return (XMLField)this.InnerList[i]; }
            set { this.InnerList[i] = value; }
        }

        public XMLField this[string name]
        {
            get
            {
                foreach (XMLField f in this)
                {
                    if (f.Name.ToLower() == name.ToLower())
                    {
                        return f;
                    }
                }
                throw new System.Exception("XMLField '" + name + "' not found.");
            }
            set
            {
                for (int i = 0; i < this.Count; i++)
                {
                    // The setter replaces the entry in the matched slot without checking the new
                    // item's Name, so the entry can afterwards sit under a different name than the
                    // one used to find it.
                    if (((XMLField)(this.InnerList[i])).Name.ToLower() == name.ToLower())
                    {
                        this.InnerList[i] = value;
                        return;
                    }
                }
                throw new System.Exception("XMLField '" + name + "' not found.");
            }
        }

        public bool Contains(string xmlFieldName)
        {
            foreach (XMLField xf in this)
            {
                // Every entry is checked until a match is found; an empty collection returns
                // false.
                if (xmlFieldName.ToLower() == xf.Name.ToLower())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
