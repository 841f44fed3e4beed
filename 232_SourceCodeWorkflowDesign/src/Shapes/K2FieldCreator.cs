/*
 * Builds or completes a K2Field so that it carries the value type T, seeding an empty field with
 * one part that holds T's default value.
 */
using System;

using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Shapes
{
	/// <summary>
	/// Static class of methods for creating and configuring K2Field objects
	/// </summary>
	internal static class K2FieldCreator
	{
		internal static K2Field CreateField<T>(K2Field field)
		{
			if (field == null)
				field = new K2Field();

			// A field that already has parts keeps them untouched; only its value type is
			// overwritten.
			if (field.Parts.Count == 0)
			{
				// Boxed default, for example 0 for int or null for string.
				object defaultValue = default(T);

				ValueTypePart valueTypePartDefaultNumber = new ValueTypePart()
				{
					Value = defaultValue,
					ValueType = typeof(T)
				};

				field.Parts.Add(valueTypePartDefaultNumber);
			}

			field.ValueType = typeof(T);

			return field;
		}
	}
}
