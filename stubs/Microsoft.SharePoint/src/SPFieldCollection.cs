// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The columns of a list, found by title or internal name.
    /// </summary>
    public class SPFieldCollection : IEnumerable
    {
        readonly List<SPField> _fields = new List<SPField>();

        public int Count
        {
            get { return _fields.Count; }
        }

        public SPField this[string name]
        {
            get
            {
                SPField field = GetField(name);
                if (field == null)
                    throw new ArgumentException("Value does not fall within the expected range: no field " + name + ".");
                return field;
            }
        }

        public SPField this[Guid id]
        {
            get
            {
                SPField field = _fields.Find(f => f.Id == id);
                if (field == null)
                    throw new ArgumentException("Value does not fall within the expected range: no field " + id + ".");
                return field;
            }
        }

        public SPField GetFieldByInternalName(string internalName)
        {
            SPField field = _fields.Find(f => string.Equals(f.InternalName, internalName, StringComparison.Ordinal));
            if (field == null)
                throw new ArgumentException("Value does not fall within the expected range: no field " + internalName + ".");
            return field;
        }

        public SPField GetField(string name)
        {
            foreach (SPField field in _fields)
                if (string.Equals(field.InternalName, name, StringComparison.Ordinal) || string.Equals(field.Title, name, StringComparison.Ordinal))
                    return field;
            return null;
        }

        public bool ContainsField(string name)
        {
            return GetField(name) != null;
        }

        public string Add(string displayName, SPFieldType type, bool required)
        {
            if (ContainsField(displayName))
                throw new ArgumentException("A field named " + displayName + " already exists.");
            _fields.Add(new SPField(displayName, type, required));
            // Returns the display name as given. SharePoint instead returns the new field's
            // internal name, which encodes characters such as spaces (Due Date becomes
            // Due_x0020_Date).
            return displayName;
        }

        public IEnumerator GetEnumerator()
        {
            return _fields.GetEnumerator();
        }
    }
}
