using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Management.BaseClasses;
using SourceCode.SmartObjects.Management.Properties;

namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// Defines a service element within a service instance configuration.
    /// </summary>
    public class ServiceElementInfo : BaseContainer
    {
        /// <summary>
        /// Both fields start empty rather than null, so a new element reports an empty name and
        /// value.
        /// </summary>
        private string _name = String.Empty;
        private string _value = String.Empty;

        #region Constructors

        internal ServiceElementInfo()
        { }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The name of the element
        /// </summary>
        public string Name
        {
            get { return this._name; }
            internal set { this._name = value; }
        }

        /// <summary>
        /// The value of the element
        /// </summary>
        public string Value
        {
            get { return this._value; }
            internal set { this._value = value; }
        }

        /// <summary>
        /// Returns the parent that this service element belongs to
        /// </summary>
        public MetaDataInfo MetaData
        {
            get
            {
                // Yields null when the element has no container or the container is not a
                // MetaDataInfo.
                return this.Container as MetaDataInfo;
            }
        }

        /// <summary>
        /// Contains a list of all service elements contained within the current implementation of the meta data.
        /// </summary>
        protected internal override System.Collections.IEnumerable ContainedList
        {
            get
            {
                // Without a parent there is no list to search, so sibling lookups see null rather
                // than an empty list.
                if (this.MetaData == null) { return null; }
                return this.MetaData.ServiceElements;
            }
        }

        #endregion Properties

        /// <summary>
        /// Sets the value of the current element
        /// </summary>
        /// <param name="value">The value to set</param>
        public void SetValue(string value)
        {
            // Unlike the internal Value setter, this is open to callers, so any code may change
            // the value after load.
            this._value = value;
        }

        public ServiceElementInfo Clone()
        {
            // The copy has no container, so its MetaData and ContainedList are null until it is
            // added somewhere.
            return new ServiceElementInfo() { Name = _name, Value = _value };
        }
    }
}
