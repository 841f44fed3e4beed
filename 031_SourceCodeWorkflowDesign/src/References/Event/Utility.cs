/*
 * Produces a string from a field by working on a clone, so the caller's field keeps its settings.
 * The clone's list and value types are normalized first, and the clone is then passed to the
 * getter. Fixup also HTML-encodes the result.
 */
using System;
using System.Web;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.References.Event
{
    class Utility
    {
        internal static string FixupNoEncode(K2Field k2Field, Type targetType, Func<IRuntimeDataProvider, string> getter)
        {
            var clonedK2Field = k2Field.Clone<K2Field>();
            FixupImpl(clonedK2Field);
            clonedK2Field.ValueType = targetType;
            return getter(clonedK2Field);
        }

        internal static string Fixup(K2Field k2Field, Type targetType, Func<IRuntimeDataProvider, string> getter)
        {
            var clonedK2Field = k2Field.Clone<K2Field>();
            FixupImpl(clonedK2Field);

            // Unlike FixupNoEncode, a null targetType keeps the value type that FixupImpl set.
            if (targetType != null) { clonedK2Field.ValueType = targetType; }

            return HttpUtility.HtmlEncode(getter(clonedK2Field));
        }

        private static void FixupImpl(K2Field k2Field)
        {
            // A field with exactly one part takes that part's list and value settings, after
            // normalizing the part first when it is itself a nested field. Any other count, zero
            // included, makes the field a single String value with ListType.None.
            if (k2Field.Parts.Count == 1)
            {
                var part = k2Field.Parts[0];

                var nastedK2Field = part as K2Field;
                if (nastedK2Field != null)
                {
                    FixupImpl(nastedK2Field);
                }

                k2Field.ListType = part.ListType;
                k2Field.ValueType = part.ValueType;
                k2Field.IsList = part.IsList;
            }
            else
            {
                k2Field.IsList = false;
                k2Field.ListType = SourceCode.Framework.Data.ListType.None;
                k2Field.ValueType = typeof(String);
            }
        }
    }
}
