/*
 * Gives the debugger a flattened view of an IdentityProperty: its name, its kind split from the
 * List flag, and its value as read through GetValue.
 */
using System;
using SourceCode.Sync.Enums;

namespace SourceCode.Identity.Sync
{
    partial class IdentityProperty
    {
        internal sealed class IdentityPropertyDebugView
        {
            private readonly IdentityProperty _property;

            public string Name => _property.Name;

            /// <summary>
            /// Clears the List bit, so a list-flagged kind shows only its element kind here while
            /// IsList reports the flag.
            /// </summary>
            public PropertyType Type => _property.PropertyType & ~PropertyType.List;

            public bool IsList => _property.PropertyType.HasFlag(PropertyType.List);

            public object Value => _property.Value;

            public IdentityPropertyDebugView(IdentityProperty property)
            {
                _property = property;
            }
        }
    }
}
