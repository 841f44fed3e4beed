using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Common.Extensions
{
    public static class K2FieldExtensions
    {
        /// <summary>
        /// Detrmins if the field is not empty
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static bool IsNotEmpty(this K2Field field)
        {
            // A null field and a field with no parts both count as empty.
            return field != null && field.Parts.Count > 0;
        }

        /// <summary>
        /// Checks to see if all the parts in the field are value types.
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static bool IsOnlyValueTypes(this K2Field field)
        {
            // Unlike IsNotEmpty, this throws on a null field. An empty field gives false rather
            // than true.
            return field.Parts.Count > 0 && field.Parts<ValueTypePart>().Count() == field.Parts.Count;
        }

        /// <summary>
        /// Gets all the parts in a specified field.
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static IEnumerable<K2FieldPart> Parts(this K2Field field)
        {
            return field.Parts.Cast<K2FieldPart>();
        }

        /// <summary>
        /// Gets a list of parts of a specified type.
        /// </summary>
        /// <typeparam name="TPart"></typeparam>
        /// <param name="field"></param>
        /// <returns></returns>
        public static IEnumerable<TPart> Parts<TPart>(this K2Field field) where TPart : K2FieldPart
        {
            // OfType skips parts of other types instead of throwing, so the count is only of
            // matching parts.
            return field.Parts.Cast<K2FieldPart>().OfType<TPart>();
        }

        /// <summary>
        /// Determines if the contents of the field is of the specified type
        /// </summary>
        /// <param name="field"></param>
        /// <param name="type"></param>
        /// <returns>Returns true when the field content is of the provided type.</returns>
        public static bool IsTypeOf(this K2Field field, Type type)
        {
            var parts = field.Parts();
            // Only the first part's ValueType is checked, and only by exact type equality. For
            // example, a string part followed by an int part counts as typeof(string), and a
            // derived type does not match its base.
            return parts.Count() > 0 && field.Parts[0].ValueType == type;
        }

        /// <summary>
        /// Determines if the contents of the field is of the specified type
        /// </summary>
        /// <param name="field"></param>
        /// <returns>Returns true when the field content is of the provided type.</returns>
        public static bool IsTypeOf<T>(this K2Field field)
        {
            // Same check as IsTypeOf(Type), with the type given as a type argument.
            return field.IsTypeOf(typeof(T));
        }
    }
}
