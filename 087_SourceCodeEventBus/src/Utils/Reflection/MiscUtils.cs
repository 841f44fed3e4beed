using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

namespace SourceCode.EventBus.Utils.Reflection
{
    /// <summary>
    /// Data Type used in operations that want to return a list of available Class Names
    /// </summary>
    [Serializable]
    public class TypesInfo : System.Collections.CollectionBase
    {
        /// <summary>
        /// Gets or sets the type info at the specified index
        /// </summary>
        public TypeInfo this[int index]
        {
            get
            {
                return ((TypeInfo)(List[index]));
            }
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// Adds a TypeInfo to underlying list structure
        /// </summary>
        public int Add(TypeInfo value)
        {
            return (List.Add(value));
        }

        /// <summary>
        /// Gets index of the specified TypeInfo
        /// </summary>
        public int IndexOf(TypeInfo value)
        {
            return (List.IndexOf(value));
        }

        /// <summary>
        /// Inserts a TypeInfo into the underlying list at the specified index
        /// </summary>
        public void Insert(int index, TypeInfo value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Removes the specified TypeInfo from the underlying list
        /// </summary>
        public void Remove(TypeInfo value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Checks if the specified TypeInfo is part of the underlying list
        /// </summary>
        public bool Contains(TypeInfo value)
        {
            return (List.Contains(value));
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (TypeInfo ti in List)
            {
                // Children are written without their own <data> wrapper so the whole list sits
                // inside one <data> element.
                sb.Append(ti.ToString(false));
            }
            return  string.Format("{0}{1}{2}", "<data>", sb.ToString(), "</data>");
        }
    }

    /// <summary>
    /// Data Type representing type info
    /// </summary>
    [Serializable]
    public class TypeInfo
    {
        /// <summary>
        /// Class TypeInfo private data members
        /// </summary>
        private string _moduleName;
        private string _nameSpace;
        private string _name;
        private string _fullName;

        /// <summary>
        /// Constructors
        /// </summary>
        public TypeInfo(string fullName, string moduleName, string nameSpace, string name)
        {
            _fullName = fullName;
            _moduleName = moduleName;
            _nameSpace = nameSpace;
            _name = name;
        }

        /// <summary>
        /// Class TypeInfo accessors / mutators
        /// </summary>
        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string NameSpace
        {
            get { return _nameSpace; }
            set { _nameSpace = value; }
        }

        public string ModuleName
        {
            get { return _moduleName; }
            set { _moduleName = value; }
        }

        public override string ToString()
        {
            return ToString(true);
        }

        internal string ToString(bool addDocElement)
        {
            // Values are inserted without XML escaping, so quotes or angle brackets in names yield
            // malformed XML.
            string info = string.Format("<typeinfo modulename=\"{0}\" namespace=\"{1}\" name=\"{2}\" fullname=\"{3}\" />", _moduleName, _nameSpace, _name, _fullName);
            if (addDocElement)
            {
                return string.Format("{0}{1}{2}", "<data>", info, "</data>");
            }
            return info;
        }
    }
}
