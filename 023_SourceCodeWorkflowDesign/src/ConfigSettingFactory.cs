/*
 * Builds and normalizes K2Field objects for a given type T. Every CreateField overload ends in the
 * parts-array overload, which puts the parts on a new field and hands it to EnsureForType. The
 * shorter overloads only default isList and setPartsValueType to false. EnsureForType stamps
 * typeof(T) onto the field and, when the field has no parts, adds a placeholder part holding
 * default(T).
 */
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    internal class ConfigSettingFactory
    {
        /// <summary>
        /// Mutates and returns the same field. With no parts, one ValueTypePart holding default(T)
        /// is added, so CreateField&lt;int&gt;(new K2FieldPart[0]) yields a field with one part of
        /// value 0. Existing parts are kept, and only the field's ValueType changes.
        /// </summary>
        public static SourceCode.Workflow.Authoring.K2Field EnsureForType<T>(K2Field field, bool isList)
        {
            field.IsList = isList;

            if (field.Parts.Count == 0)
            {
                T value = default(T);
                ValueTypePart part = new ValueTypePart();
                part.Value = value;
                part.ValueType = typeof(T);
                field.Parts.Add(part);

                field.ValueType = typeof(T);

                return field;
            }
            else
            {
                field.ValueType = typeof(T);

                return field;
            }
        }

        public static SourceCode.Workflow.Authoring.K2Field EnsureForType<T>(K2Field field)
        {
            return EnsureForType<T>(field, false);
        }

        public static SourceCode.Workflow.Authoring.K2Field EnsureForType<T>(K2Field field, bool isList, bool setPartsValueType)
        {
            // Part types are rewritten before EnsureForType runs, so only parts already present
            // are changed here.
            if (setPartsValueType)
            {
                foreach (K2FieldPart part in field.Parts)
                    part.ValueType = typeof(T);
            }

            return EnsureForType<T>(field, isList);
        }

        public static SourceCode.Workflow.Authoring.K2Field CreateField<T>(K2FieldPart[] parts)
        {
            return CreateField<T>(parts, false);
        }

        public static SourceCode.Workflow.Authoring.K2Field CreateField<T>(K2FieldPart[] parts, bool isList)
        {
            return CreateField<T>(parts, isList, false);
        }

        public static SourceCode.Workflow.Authoring.K2Field CreateField<T>(K2FieldPart[] parts, bool isList, bool setPartsValueType)
        {
            SourceCode.Workflow.Authoring.K2Field field = new SourceCode.Workflow.Authoring.K2Field();
            field.Parts.AddRange(parts);

            return EnsureForType<T>(field, isList, setPartsValueType);
        }

        public static SourceCode.Workflow.Authoring.K2Field CreateField<T>(K2Field k2field)
        {
            return CreateField<T>(k2field, false);
        }

        public static SourceCode.Workflow.Authoring.K2Field CreateField<T>(K2Field k2field, bool isList)
        {
            return CreateField<T>(k2field, isList, false);
        }

        public static SourceCode.Workflow.Authoring.K2Field CreateField<T>(K2Field k2field, bool isList, bool setPartsValueType)
        {
            // A null source gives a new field with just the default(T) part. Otherwise a new field
            // is built from the source's parts; the source's IsList and ValueType are not carried
            // over.
            if (k2field == null)
                return EnsureForType<T>(new SourceCode.Workflow.Authoring.K2Field(), isList, setPartsValueType);
            else
                return CreateField<T>(k2field.Parts.ToArray(), isList, setPartsValueType);
        }

        public static SourceCode.Workflow.Authoring.K2Field CreateField<T>(T value)
        {
            return CreateField<T>(value, false);
        }

        public static SourceCode.Workflow.Authoring.K2Field CreateField<T>(T value, bool isList)
        {
            // The field starts with this one part, so it never gets the default(T) placeholder.
            ValueTypePart part = new ValueTypePart();
            part.Value = value;
            part.ValueType = typeof(T);

            return CreateField<T>(new K2FieldPart[] { part }, isList);
        }
    }
}
