/*
 * Finds a form field by name, ignoring case.
 */
namespace SourceCode.Forms.Authoring
{
    using System;
    using System.Linq;

    public static class FieldExtensions
    {
        public static bool TryGetField(this FieldCollection fields, string fieldName, out Field field)
        {
            // The first case-insensitive match wins.
            field = fields.Cast<Field>().FirstOrDefault(f => StringComparer.OrdinalIgnoreCase.Equals(f.FieldName, fieldName));
            if (field == null) return false;
            else return true;
        }
    }
}
