/*
 * Pairs one input value with its role item kind: a string, tagged TextValue unless a kind is
 * given, or a SmartObjectRoleItem tagged SmartObject.
 */
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Runtime
{
    public sealed class InputValue
    {
        RoleItemType _type;
        object _value;

        public InputValue(string value, RoleItemType type)
        {
            // The kind is stored as given, so a string may carry any kind, not only TextValue.
            _value = value;
            _type = type;
        }

        public InputValue(string value)
        {
            _value = value;
            _type = RoleItemType.TextValue;
        }

        public InputValue(SmartObjectRoleItem so)
        {
            _value = so;
            _type = RoleItemType.SmartObject;
        }

        public RoleItemType Type
        {
            get { return _type; }
        }

        public object Item
        {
            get { return _value; }
        }
    }
}
