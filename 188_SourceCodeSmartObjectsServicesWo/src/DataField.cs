/*
 * Holds one workflow data field (workflow name, field name, string value and byte type code), and
 * DataFields keeps these entries in a CollectionBase list with typed add, remove and index access.
 * Name lookups lower-case both sides, so "Amount" and "AMOUNT" match the same entry. The string
 * indexer returns or replaces the first match and throws when no entry matches. Contains only
 * reports whether a match exists and never throws.
 */
using System.Collections;

namespace SourceCode.SmartObjects.Services.Workflow
{
    public class DataField
    {
        private string _workflowName;

        private string _name;

        private string _value;

        private byte _type;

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

        public byte Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }

    public class DataFields : CollectionBase
    {
        public void Add(DataField item)
        {
            this.InnerList.Add(item);
        }

        public void Remove(DataField item)
        {
            this.InnerList.Remove(item);
        }

        public DataField this[int i]
        {
            get { return (DataField)this.InnerList[i]; }
            set { this.InnerList[i] = value; }
        }

        public DataField this[string name]
        {
            get
            {
                foreach (DataField f in this)
                {
                    if (f.Name.ToLower() == name.ToLower())
                    {
                        return f;
                    }
                }

                throw new System.Exception("Datafield '" + name + "' not found.");
            }
            set
            {
                // The setter puts the given object in the matched slot and does not check its
                // Name, so a lookup by the old name can fail afterwards.
                for (int i = 0; i < this.Count; i++)
                {
                    if (((DataField)(this.InnerList[i])).Name.ToLower() == name.ToLower())
                    {
                        this.InnerList[i] = value;
                        return;
                    }
                }
                throw new System.Exception("Datafield '" + name + "' not found.");
            }
        }

        public bool Contains(string dataFieldName)
        {
            foreach (DataField df in this)
            {
                if (dataFieldName.ToLower() == df.Name.ToLower())
                {
                    return true;
                }
            }

            return false;
        }
    }
}
