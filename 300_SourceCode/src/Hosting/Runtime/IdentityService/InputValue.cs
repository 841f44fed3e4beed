/*
 * Pairs one input value with a RoleItemType, set only by the constructors: a string with a chosen
 * type, a string typed Constant, or a SmartObjectRoleItem typed SmartObject.
 */
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Runtime.IdentityService
{
    public sealed class InputValue
    {
        private RoleItemType _type;
        private object _value;

        public InputValue(string value, RoleItemType type)
        {
            _value = value;
            _type = type;
        }

        public InputValue(string value)
        {
            _value = value;
            _type = RoleItemType.Constant;
        }

        public InputValue(SmartObjectRoleItem so)
        {
            _value = so;
            _type = RoleItemType.SmartObject;

        }

        public RoleItemType Type
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// Returned as object, so callers cast it according to Type; only the SmartObjectRoleItem
        /// constructor stores a non-string value.
        /// </summary>
        public object Item
        {
            get
            {
                return _value;
            }
        }
    }
}
