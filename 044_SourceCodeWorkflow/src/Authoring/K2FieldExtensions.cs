using System;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// Provides some extension functionality to a <see cref="K2Field"/>.
    /// </summary>
    public static class K2FieldExtensions
    {
        /// <summary>
        /// Initializes a field to the type <typeparamref name="T"/> and ensures it has a part of that type.
        /// </summary>
        /// <typeparam name="T">The type we want to define for the field.</typeparam>
        /// <param name="field">The field we want to start using to ensure it has a valid part for the <typeparamref name="T"/> type.</param>
        public static K2Field EnsureForType<T>(K2Field field)
        {
            // The list flag is decided by whether T is an array, so int[] marks the field as a
            // list.
            field.IsList = typeof(T).IsArray;
            // A default part is added only to an empty field; existing parts are kept and only
            // ValueType is updated.
            if (field.Parts.Count == 0)
            {
                // The value is null for reference types and zero or false for value types.
                var value = default(T); // This initializes the default value for the type
                var defaultPart = new ValueTypePart();
                defaultPart.Value = value;
                defaultPart.ValueType = typeof(T);
                field.Parts.Add(defaultPart.Clone<ValueTypePart>());
                field.ValueType = typeof(T);
                return field;
            }

            field.ValueType = typeof(T);
            return field;
        }
    }
}
