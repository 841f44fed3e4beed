/*
 * Looks up a field by name with case-insensitive ordinal matching, returning the first match
 * found.
 */
namespace SourceCode.Forms.Authoring
{
    using System;
    using System.Linq;

    public static class FieldExtensions
    {
        public static bool TryGetField(this FieldCollection fields, string fieldName, out Field field)
        {
            field = fields.Cast<Field>().FirstOrDefault(f => StringComparer.OrdinalIgnoreCase.Equals(f.FieldName, fieldName));
            // No match leaves field null and returns false.
            if (field == null)
            {
                return false;
            }

            return true;
        }
    }
}
