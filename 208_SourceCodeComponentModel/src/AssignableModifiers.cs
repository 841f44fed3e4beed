using System;

namespace SourceCode.ComponentModel
{
    [Flags]
    public enum AssignableModifiers
    {
        /// <summary>
        /// There is no zero member; ReadWrite is 3, both flags set.
        /// </summary>
        ReadOnly = 1,
        WriteOnly = 2,
        ReadWrite = ReadOnly | WriteOnly,
        Immutable = 4,
        Static = 8,
        /// <summary>
        /// Readable and settable by all: the name the persistable objects give ReadWrite.
        /// </summary>
        Public = ReadWrite,

        // The names the SharePoint runtime services (part 260) give these modifiers, and the
        // markings of theirs that no other modifier stands for.
        Read = ReadOnly,
        Readable = ReadOnly,
        Output = ReadOnly,
        Input = WriteOnly,
        Assignable = WriteOnly,
        Create = WriteOnly,
        Editable = ReadWrite,
        Property = ReadWrite,
        Key = 16,
        Active = 32,
        Visible = 64,
        Optional = 128,
        IsRequired = 256,
        Content = 512,
        // The names the web designer runtime service (part 136) gives its markings.
        SettableGetSet = ReadWrite,
        Abstract = 1024,
        End = 2048,
        // The names the management controls (part 113) use, each with its own value.
        Default = 0x1000,
        Get = 0x2000,
        Literal = 0x4000,
        Readonly = 0x8000,
        // The names the forms runtime service (part 251) gives; Constant and DescendantsReadWriteSettable are markings of its own.
        Out = ReadOnly,
        Inout = ReadWrite,
        ReadableOnly = ReadOnly,
        Constant = 0x10000,
        DescendantsReadWriteSettable = 0x20000,
    }
}
