using System;

// Stand-in (see the project file): the JSON schema types; a schema may allow several.
namespace NJsonSchema
{
    [Flags]
    public enum JsonObjectType
    {
        None = 0,
        Array = 1,
        Boolean = 2,
        Integer = 4,
        Null = 8,
        Number = 16,
        Object = 32,
        String = 64,
        File = 128
    }
}
