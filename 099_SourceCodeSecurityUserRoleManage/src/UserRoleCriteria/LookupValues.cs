using System;
using System.Collections.Generic;

namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
    /// <summary>
    /// Gets / Sets a List of  <see cref="LookUpValue" />
    /// </summary>
    [Serializable]
    public class LookUpValues : List<LookUpValue>
    {
        /// <summary>
        /// A list of lookup values, each pairing a stored value with a display name.
        /// </summary>
        public LookUpValues()
        {
        }
    }

    /// <summary>
    /// Gets / Sets a look up value.  
    /// Example: 1 = 'Online' - 2 = 'Released'
    /// </summary>
    [Serializable]
    public class LookUpValue
    {
        private object _lookupvalue;
        private string _lookupitem;

        public LookUpValue()
        {
        }

        /// <summary>
        /// The int is stored boxed in an object field. The parameterless constructor and the
        /// LookupValue setter let XmlSerializer rebuild instances.
        /// </summary>
        public LookUpValue(int LookupValue, string LookupItem)
        {
            _lookupvalue = LookupValue;
            _lookupitem = LookupItem;
        }

        /// <summary>
        /// Gets / Sets the Lookup Value
        /// </summary>
        public object LookupValue
        {
            get { return _lookupvalue; }
            set { _lookupvalue = value; }
        }

        /// <summary>
        /// Gets / Sets the Name of Item to look for in the Column Collection
        /// </summary>
        public string Name
        {
            get { return _lookupitem; }
            set { _lookupitem = value; }
        }
    }
}
