using System;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.EventBus.Utils.Reflection
{
    /// <summary>
    /// Data Type used in operations that want to return a list of Parameters
    /// </summary>
    [Serializable]
    public class ParametersInfo : System.Collections.CollectionBase
    {
        /// <summary>
        /// Gets or sets the ParameterInfo at the specified index
        /// </summary>
        public ParameterInfo this[int index]
        {
            get
            {
                return ((ParameterInfo)(List[index]));
            }
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// Adds a ParameterInfo to underlying list structure
        /// </summary>
        public int Add(ParameterInfo value)
        {
            return (List.Add(value));
        }

        /// <summary>
        /// Gets index of the specified ParameterInfo
        /// </summary>
        public int IndexOf(ParameterInfo value)
        {
            return (List.IndexOf(value));
        }

        /// <summary>
        /// Inserts a ParameterInfo into the underlying list at the specified index
        /// </summary>
        public void Insert(int index, ParameterInfo value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Removes the specified ParameterInfo from the underlying list
        /// </summary>
        public void Remove(ParameterInfo value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Checks if the specified ParameterInfo is part of the underlying list
        /// </summary>
        public bool Contains(ParameterInfo value)
        {
            return (List.Contains(value));
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (ParameterInfo pi in List)
            {
                sb.Append(pi.ToString(false));
            }
            return string.Format("{0}{1}{2}", "<data>", sb.ToString(), "</data>");
        }
    }

    /// <summary>
    /// Data Type representing parameter info
    /// </summary>
    [Serializable]
    public class ParameterInfo
    {
        /// <summary>
        /// Class ParameterInfo private data members
        /// </summary>
        private string _name;
        private string _typeFullName;
        private bool _isOptional;
        private bool _isByRef;
        private string _dataType;
        /// <summary>
        /// True only for arrays; other collection types read as false.
        /// </summary>
        private bool _isList;
        private bool _isValueType;

        /// <summary>
        /// Constructors
        /// </summary>
        public ParameterInfo(string name, string typeFullName, bool isOptional, bool isByRef, string dataType, bool isList, bool isValueType)
        {
            _name = name;
            _typeFullName = typeFullName;
            _isOptional = isOptional;
            _isByRef = isByRef;
            _dataType = dataType;
            _isList = isList;
            _isValueType = isValueType;
        }

        /// <summary>
        /// Class ParameterInfo accessors / mutators
        /// </summary>
        public bool IsValueType
        {
            get { return _isValueType; }
            set { _isValueType = value; }
        }

        public bool IsList
        {
            get { return _isList; }
            set { _isList = value; }
        }

        public string DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        public bool IsByRef
        {
            get { return _isByRef; }
            set { _isByRef = value; }
        }

        public bool IsOptional
        {
            get { return _isOptional; }
            set { _isOptional = value; }
        }

        public string TypeFullName
        {
            get { return _typeFullName; }
            set { _typeFullName = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public override string ToString()
        {
            return ToString(true);
        }

        internal string ToString(bool addDocElement)
        {
            // Booleans format as "True"/"False", and the value-type attribute is camel-cased
            // unlike the others.
            string info = string.Format("<parameterinfo name=\"{0}\" typefullname=\"{1}\" isoptional=\"{2}\" isbyref=\"{3}\" datatype=\"{4}\" islist=\"{5}\" isValueType=\"{6}\" />", _name, _typeFullName, _isOptional, _isByRef, _dataType, _isList, _isValueType);
            if (addDocElement)
            {
                return string.Format("{0}{1}{2}", "<data>", info, "</data>");
            }
            return info;
        }
    }
}
