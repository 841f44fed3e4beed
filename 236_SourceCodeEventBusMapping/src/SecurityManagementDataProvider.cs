/*
 * Supplies a fixed runtime-data value, the name of a SecurityManagementContexts member for
 * subject, body, sender or recipient. The same value serves for both reading and writing under
 * this provider's resolver id.
 */
using System;
using SourceCode.EventBus.Common;
using SourceCode.EventBus.Utils.Reflection;
using SourceCode.Framework.Data;

namespace SourceCode.EventBus.Mapping
{
    public class SecurityManagementDataProvider : RuntimeDataProviderBase
    {
        #region Values Enum

        public enum SecurityManagementContexts
        {
            Subject,
            Body,
            From,
            To
        }
        #endregion
        #region private members
        private string _value;
        #endregion
        #region Public Properties
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Leaves Value null until it is set.
        /// </summary>
        public SecurityManagementDataProvider()
        {
        }

        /// <summary>
        /// Stores the member name, so SecurityManagementContexts.Body gives "Body".
        /// </summary>
        public SecurityManagementDataProvider(SecurityManagementContexts value)
        {
            Value = value.ToString();
        }
        #endregion
        #region RuntimeDataProviderBase Overrides
        public override string OnGetGetRuntimeData()
        {
            return Value;
        }

        public override string OnGetSetRuntimeData()
        {
            return Value;
        }

        public override string ResolverId
        {
            get { return "3962580F-A473-4AE9-A407-7376892B7BFD"; }
        }

        #endregion
    }
}
