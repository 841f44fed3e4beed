/*
 * Builds and normalises K2Field values whose value type is T. Every CreateField overload ends in
 * CreateField(parts, isList, setPartsValueType). That overload puts the parts into a new K2Field
 * and passes it to EnsureForType. EnsureForType is the one place that sets IsList and ValueType,
 * and it adds one ValueTypePart holding default(T) when the field has no parts. The optional
 * setPartsValueType pass retypes the given parts before that check, so a field that starts empty
 * always ends up with exactly one part typed to T.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    internal class ConfigSettingFactory
    {
        #region methods
        ///<param name="field">The created field.</param>
        public static K2Field EnsureForType<T>(K2Field field, bool isList)
        {
            // IsList is overwritten on every call, so passing false clears a list flag that was
            // set earlier.
            field.IsList = isList;

            //if the current field is empty, we need to populate it.
            if (field.Parts.Count == 0)
            {
                //first add a value based on the type...
                object o = default(T);
                // An empty field gets one placeholder part holding default(T). For example,
                // EnsureForType<int> on a field with no parts adds a part whose Value is 0 boxed
                // as int; for a reference type the Value is null.
                ValueTypePart part = new ValueTypePart();
                part.Value = o;
                part.ValueType = typeof(T);
                field.Parts.Add(part);
                field.ValueType = typeof(T);
                return field;
            }

            // A field that already has parts keeps them unchanged and only the field-level
            // ValueType is set. The parts keep their own ValueType unless the three-argument
            // overload retyped them.
            field.ValueType = typeof(T);
            return field;

        }

        ///<param name="field">The created field.</param>
        public static K2Field EnsureForType<T>(K2Field field)
        {
            return EnsureForType<T>(field, false);
        }

        ///<param name="field">The created field.</param>
        public static K2Field EnsureForType<T>(K2Field field, bool isList, bool setPartsValueType)
        {
            // Retyping runs before the empty check, so it only reaches parts passed in; a
            // placeholder added afterwards is already typed to T.
            if (setPartsValueType)
            {
                foreach (K2FieldPart part in field.Parts)
                {
                    part.ValueType = typeof(T);
                }
            }
            return EnsureForType<T>(field, isList);
        }

        ///<param name="parts">The parts that will make up the field.</param>
        public static K2Field CreateField<T>(K2FieldPart[] parts)
        {
            return CreateField<T>(parts, false);
        }

        ///<param name="parts">The parts that will make up the field.</param>
        public static K2Field CreateField<T>(K2FieldPart[] parts, bool isList)
        {
            return CreateField<T>(parts, isList, false);
        }

        ///<param name="parts">The parts that will make up the field.</param>
        public static K2Field CreateField<T>(K2FieldPart[] parts, bool isList, bool setPartsValueType)
        {
            // A new K2Field is always built, so the result is never the object the parts were read
            // from.
            K2Field f = new K2Field();
            f.Parts.AddRange(parts);
            return EnsureForType<T>(f, isList, setPartsValueType);
        }

        public static K2Field CreateField<T>(K2Field k2field)
        {
            return CreateField<T>(k2field, false);
        }

        public static K2Field CreateField<T>(K2Field k2field, bool isList)
        {
            return CreateField<T>(k2field, isList, false);
        }

        public static K2Field CreateField<T>(K2Field k2field, bool isList, bool setPartsValueType)
        {
            if (k2field == null)
            {
                // A null source yields a new field holding just the default(T) placeholder part.
                return EnsureForType<T>(new K2Field(), isList, setPartsValueType);
            }
            else
            {
                // The source field's own IsList and ValueType are left alone; the result is a new
                // K2Field built from its parts.
                return CreateField<T>(k2field.Parts.ToArray(), isList, setPartsValueType);
            }
        }

        ///<param name="value">The value to add to the field.</param>
        public static K2Field CreateField<T>(T value)
        {
            return CreateField<T>(value, false);

        }

        ///<param name="value">The value to add to the field.</param>
        public static K2Field CreateField<T>(T value, bool isList)
        {
            // Wraps a single value in a ValueTypePart typed as T. Because the resulting field
            // already has one part, EnsureForType adds no placeholder.
            ValueTypePart vtp = new ValueTypePart();
            vtp.Value = value;
            vtp.ValueType = typeof(T);
            return ConfigSettingFactory.CreateField<T>(new K2FieldPart[] { vtp }, isList);
        }
        #endregion
    }
}
