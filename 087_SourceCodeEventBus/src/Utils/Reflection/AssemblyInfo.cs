using System;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.EventBus.Utils.Reflection
{
    /// <summary>
    /// Data Type used in operations that want to return a list of available Assemblies
    /// </summary>
    [Serializable]
    public class AssembliesInfo : System.Collections.CollectionBase
    {
        /// <summary>
        /// Gets or sets the AssemblyInfo at the specified index
        /// </summary>
        public AssemblyInfo this[int index]
        {
            get
            {
                return ((AssemblyInfo)(List[index]));
            }
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// Adds an AssemblyInfo to underlying list structure
        /// </summary>
        public int Add(AssemblyInfo value)
        {
            return (List.Add(value));
        }

        /// <summary>
        /// Gets index of the specified AssemblyInfo
        /// </summary>
        public int IndexOf(AssemblyInfo value)
        {
            return (List.IndexOf(value));
        }

        /// <summary>
        /// Inserts an AssemblyInfo into the underlying list at the specified index
        /// </summary>
        public void Insert(int index, AssemblyInfo value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Removes the specified AssemblyInfo from the underlying list
        /// </summary>
        public void Remove(AssemblyInfo value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Checks if the specified AssemblyInfo is part of the underlying list
        /// </summary>
        public bool Contains(AssemblyInfo value)
        {
            return (List.Contains(value));
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (AssemblyInfo ai in List)
            {
                sb.Append(ai.ToString(false));
            }
            return string.Format("{0}{1}{2}", "<data>", sb.ToString(), "</data>");
        }
    }

    /// <summary>
    /// Data Type representing assembly info
    /// </summary>
    [Serializable]
    public class AssemblyInfo
    {
        /// <summary>
        /// Class AssemblyInfo private data members
        /// </summary>
        private string _displayName;
        private string _fullName;
        private string _lastUpdated;

        /// <summary>
        /// Constructors
        /// </summary>
        public AssemblyInfo(string displayName, string fullName)
        {
            _displayName = displayName;
            _fullName = fullName;
        }

        public string LastUpdated
        {
            get { return _lastUpdated; }
            set { _lastUpdated = value; }
        }

        /// <summary>
        /// Class AssemblyInfo accessors / mutators
        /// </summary>
        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public override string ToString()
        {
            return ToString(true);
        }

        internal string ToString(bool addDocElement)
        {
            string info = string.Format(
                "<assemblyinfo lastupdated=\"{0}\" fullname=\"{1}\" displayname=\"{2}\" />",
                _lastUpdated, _fullName, _displayName);
            if (addDocElement)
            {
                return string.Format("{0}{1}{2}", "<data>", info, "</data>");
            }
            return info;
        }
    }
}
