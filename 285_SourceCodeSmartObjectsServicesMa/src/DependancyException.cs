/*
 * Attaches a list of class-name and system-name pairs to an exception. DependancyExceptionData
 * holds one pair, DependancyExceptionDataCollection gathers the pairs, and DependancyException
 * carries the collection alongside its message. Only code in the same assembly can build the data
 * objects or add them, because those constructors and Add are internal.
 */
using System;
using System.Collections;

namespace SourceCode.SmartObjects.Services.Management
{
	public class DependancyExceptionData
	{
        private string _className;
        private string _systemName;

        internal DependancyExceptionData() { }

        public string ClassName
        {
            get{return _className;}
            set{_className = value;}
        }
        public string SystemName
        {
            get{return _systemName;}
            set{_systemName = value;}
        }
	}
    
    public class DependancyExceptionDataCollection : CollectionBase
    {
        internal DependancyExceptionDataCollection() { }

        /// <summary>
        /// Returns the zero-based index at which the item was stored.
        /// </summary>
        internal int Add(DependancyExceptionData data)
        {
            return this.InnerList.Add(data);
        }
    }
    
    public class DependancyException : System.Exception 
    {
        DependancyExceptionDataCollection _data;

        public DependancyException(string message, DependancyExceptionDataCollection data) : base(message)
        { _data = data; }

        public DependancyExceptionDataCollection DependancyData
        {
            get{return _data;}
        }
    }
}
