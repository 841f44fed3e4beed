using System;
using System.Xml.Serialization;

namespace SourceCode.Security.UserRoleManager.Management
{
    /// <summary>
    /// Role item that holds a value.
    /// </summary>
    [Serializable]
    public class ValueItem : RoleItem
    {
        #region Fields

        private string _value;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new instance of <see cref="ValueItem"/>.
        /// </summary>
        public ValueItem()
        {
        }

        /// <summary>
        /// Constructs a new instance of <see cref="ValueItem"/> with the specified value and name.
        /// </summary>
        /// <param name="value">The value for this role.</param>
        /// <param name="name">The name fo the value.</param>
        public ValueItem(string value, string name)
            : base(name)
        {
            _value = value;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets / Sets the value of his role.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Name of the item in Xml.
        /// </summary>
        protected internal override string Item
        {
            get
            {
                // This is the element name used for this item when roles are written to XML.
                return "value";
            }
        }
        #endregion


        #region Data Members

        /// <summary>
        /// This method gets the serialized role text.
        /// </summary>
        /// <returns>Returns value.</returns>
        public override string GetData()
        {
            // The value is returned unchanged, with no XML wrapping or escaping, so GetData and
            // LoadData round-trip exactly.
            return Value;
        }

        /// <summary>
        /// Set object values from xml data.
        /// </summary>
        /// <param name="data">The xml data to use to fill properties.</param>
        public override void LoadData(string data)
        {
            Value = data;
        }
        #endregion
    }
}
