/*
 * Holds a name as a namespace part and a value part joined by a dot, and gives it value semantics.
 * Equality, hashing, ordering, ToString and the implicit string conversion all work on the
 * combined full name rather than on the parts. The public constructor builds the full name from
 * both parts. A derived class can instead use the protected constructor and then call Split, which
 * derives the parts from a full name by cutting at the last dot.
 */
using System.Collections.Generic;
using System.Text;

namespace SourceCode.Forms.Utilities.Design
{
    // HACK: This is quite the opposite of 'type-safe' but we need to cater for :
    // GenericReference:
    //    <GenericReference><Namespace>SmartObjectName</Namespace><Value>FirstName</Value><ID>...</ID></GenericReference>
    // EnvironmentField:
    //    <GenericReference><Namespace>.</Namespace><Value>UserName</Value><ID>...</ID></GenericReference>
    // View:
    //    <GenericReference><Namespace>ViewName</Namespace><Value>SERVER</Value><ID>...</ID></GenericReference>
    // Field:
    //    <GenericReference><Namespace>|ORDERS|DELORHIRE</Namespace><Value>DELORHIRE</Value><ID>...</ID></GenericReference>
    public class NamespaceValue
    {
        #region Protected Constructors

        protected NamespaceValue()
        {
            // Hiding ctor
        }

        #endregion Protected Constructors

        #region Public Constructors

        /// <summary>
        /// Empty parts are allowed, only null is rejected; ("", "UserName") gives "UserName", while
        /// (".", "UserName") gives "..UserName" because any non-empty namespace gets the dot.
        /// </summary>
        public NamespaceValue(string @namespace, string value)
        {
            // Validate
            if (@namespace == null)
                throw new System.ArgumentNullException("namespace");
            if (value == null)
                throw new System.ArgumentNullException("value");

            __Namespace = @namespace;
            __Value = value;

            // Only add the '.' if there's a namespace
            if (!string.IsNullOrEmpty(__Namespace))
                __FullName = __Namespace + "." + __Value;
            else __FullName = __Value;
        }

        #endregion Public Constructors

        #region Internal Properties

        internal string __Namespace
        {
            get;
            private set;
        }

        internal string __Value
        {
            get;
            private set;
        }

        internal string __FullName
        {
            get;
            private set;
        }

        /// <summary>
        /// The value without its namespace.
        /// </summary>
        public string Value
        {
            get { return __Value; }
        }
        #endregion Internal Properties

        #region Public Methods

        /// <summary>
        /// The runtime type must match exactly, so a derived instance never equals a plain
        /// NamespaceValue with the same full name.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != GetType())
                return false;

            return Equals((NamespaceValue)obj);
        }

        private bool Equals(NamespaceValue other)
        {
            // The default string comparer is ordinal and case-sensitive, so "Orders.Name" and
            // "orders.Name" are not equal.
            return EqualityComparer<string>.Default.Equals(__FullName, other.__FullName);
        }

        public override int GetHashCode()
        {
            // Hashing uses the same full name as Equals, so equal instances share a hash code.
            return EqualityComparer<string>.Default.GetHashCode(__FullName);
        }

        public override string ToString()
        {
            // __FullName is null only after the protected constructor and before Split has run;
            // ToString then returns an empty string.
            return __FullName ?? string.Empty;
        }

        #endregion Public Methods

        #region Operators

        public static implicit operator string(NamespaceValue me)
        {
            // Yields the full name, not Value, wherever a string is expected.
            return me.__FullName;
        }

        public static bool operator <(NamespaceValue a, NamespaceValue b)
        {
            // Ordering uses the default string comparer on full names, which is culture-sensitive,
            // while equality is ordinal.
            return Comparer<string>.Default.Compare(a.__FullName, b.__FullName) < 0;
        }

        public static bool operator >(NamespaceValue a, NamespaceValue b)
        {
            return b < a;
        }

        public static bool operator <=(NamespaceValue a, NamespaceValue b)
        {
            // == goes through static object.Equals, which treats two nulls as equal and one null
            // as unequal before calling the override.
            return a < b || a == b;
        }

        public static bool operator >=(NamespaceValue a, NamespaceValue b)
        {
            return a > b || a == b;
        }

        public static bool operator ==(NamespaceValue a, NamespaceValue b)
        {
            return Equals(a, b);
        }

        public static bool operator !=(NamespaceValue a, NamespaceValue b)
        {
            return !(a == b);
        }

        #endregion Operators

        #region Protected Methods

        /// <summary>
        /// Cuts at the last dot: "Orders.Customer.Name" gives namespace "Orders.Customer" and value
        /// "Name"; "Name" gives a null namespace; "Orders." gives value "" and full name "Orders".
        /// Null or empty input leaves both parts null and the full name empty.
        /// </summary>
        protected void Split(string fullName)
        {
            __Namespace = null;
            __Value = null;
            if (!string.IsNullOrEmpty(fullName))
            {
                int lastIndexOf = fullName.LastIndexOf(".", System.StringComparison.OrdinalIgnoreCase);
                if (lastIndexOf >= 0)
                {
                    string before = fullName.Substring(0, lastIndexOf);
                    string after = fullName.Substring(lastIndexOf + 1, fullName.Length - lastIndexOf - 1);
                    __Namespace = before;
                    __Value = after;
                }
                else
                {
                    __Value = fullName;
                }
            }

            // The full name is rebuilt from the parts. The dot is added only when both parts are
            // non-empty, unlike the public constructor.
            StringBuilder sb = new StringBuilder();
            sb.Append(__Namespace ?? string.Empty);
            if (!string.IsNullOrEmpty(__Namespace) && !string.IsNullOrEmpty(__Value))
                sb.Append(".");
            sb.Append(__Value ?? string.Empty);
            __FullName = sb.ToString();
        }

        #endregion Protected Methods
    }
}
