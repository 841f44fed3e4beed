/*
 * Names the two kinds of field part data, numbered from one, so zero matches neither.
 */
using System.Xml.Serialization;
using SourceCode.Security.UserRoleManager.Client;

namespace SourceCode.EventBus.Mapping
{
    public static class Enumerators
    {
        public enum FieldPartType
        {
            SmartObjectData = 1,
            ValueTypeData = 2,
        }

    }
}
