using System;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.EventBus.Utils.Reflection
{
    /// <summary>
    /// Data Type used in operations that want to return a list of Methods for a given type
    /// </summary>
    [Serializable]
    public class MethodsInfo : System.Collections.CollectionBase
    {
        /// <summary>
        /// Gets or sets the method info at the specified index
        /// </summary>
        public MethodInfo this[int index]
        {
            get
            {
                return ((MethodInfo)(List[index]));
            }
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// Adds a MethodInfo to underlying list structure
        /// </summary>
        public int Add(MethodInfo value)
        {
            return (List.Add(value));
        }

        /// <summary>
        /// Gets index of the specified MethodInfo
        /// </summary>
        public int IndexOf(MethodInfo value)
        {
            return (List.IndexOf(value));
        }

        /// <summary>
        /// Inserts a MethodInfo into the underlying list at the specified index
        /// </summary>
        public void Insert(int index, MethodInfo value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Removes the specified MethodInfo from the underlying list
        /// </summary>
        public void Remove(MethodInfo value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Checks if the specified MethodInfo is part of the underlying list
        /// </summary>
        public bool Contains(MethodInfo value)
        {
            return (List.Contains(value));
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (MethodInfo mi in List)
            {
                sb.Append(mi.ToString(false));
            }
            return string.Format("{0}{1}{2}", "<data>", sb.ToString(), "</data>");
        }
    }

    /// <summary>
    /// Data Type representing method info
    /// </summary>
    [Serializable]
    public class MethodInfo
    {
        /// <summary>
        /// Class MethodInfo private data members
        /// </summary>
        private string _methodName;
        private string _parametersDescription;
        private string _methodSignature;

        /// <summary>
        /// Constructors
        /// </summary>
        public MethodInfo(string methodName, string parametersDescription, string methodSignature)
        {
            _methodName = methodName;
            _parametersDescription = parametersDescription;
            _methodSignature = methodSignature;
        }

        /// <summary>
        /// Class MethodInfo accessors / mutators
        /// </summary>
        public string ParametersDescription
        {
            get { return _parametersDescription; }
            set { _parametersDescription = value; }
        }

        public string MethodName
        {
            get { return _methodName; }
            set { _methodName = value; }
        }

        public string MethodSignature
        {
            get { return _methodSignature; }
            set { _methodSignature = value; }
        }

        public override string ToString()
        {
            return ToString(true);
        }

        internal string ToString(bool addDocElement)
        {
            // Values are not XML-escaped; the signature can carry generic brackets that break the
            // markup.
            string info = string.Format("<methodinfo methodname=\"{0}\" parametersdescription=\"{1}\" methodsignature=\"{2}\" />", _methodName, _parametersDescription, _methodSignature);
            if (addDocElement)
            {
                return string.Format("{0}{1}{2}", "<data>", info, "</data>");
            }
            return info;
        }
    }
}
