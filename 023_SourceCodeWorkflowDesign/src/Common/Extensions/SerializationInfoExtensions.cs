/*
 * Pairs write helpers that skip default values with read helpers that fall back to a default when
 * a key is absent. Skipped defaults are null or partless fields, null or empty strings, zero,
 * false, and null or empty collections. This lets OnSave and OnLoad code share one convention for
 * leaving defaults unstored.
 */
using System;
using System.Collections;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Common.Extensions
{
    public static class SerializationInfoExtensions
    {
        public static void SetPropertyIfNotEmpty(this ISerializationInfo content, string name, K2Field field)
        {
            // IsNotEmpty also returns false for a null field, so a null field is skipped rather
            // than throwing.
            if (field.IsNotEmpty())
            {
                content.SetProperty(name, field);
            }
        }

        public static void SetPropertyIfNotEmpty(this ISerializationInfo content, string name, String field)
        {
            if (!String.IsNullOrEmpty(field))
            {
                content.SetProperty(name, field);
            }
        }

        public static void SetPropertyIfNotEmpty(this ISerializationInfo content, string name, int field)
        {
            // Zero counts as unset, so a zero integer is never written and an absent key must be
            // read back as zero.
            if (field != 0)
            {
                content.SetProperty(name, field);
            }
        }

        public static void SetListPropertyIfNotEmpty(this ISerializationInfo content, string name, CollectionBase list)
        {
            if (list != null && list.Count > 0)
            {
                content.SetListProperty(name, list);
            }
        }

        public static void SetListPropertyIfNotEmpty(this ISerializationInfo content, string name, DictionaryBase list)
        {
            if (list != null && list.Count > 0)
            {
                content.SetListProperty(name, list);
            }
        }

        public static void SetPropertyIfTrue(this ISerializationInfo content, string name, bool field)
        {
            if (field)
            {
                // Only true is stored; GetBoolIfPresent turns an absent key back into false.
                content.SetProperty(name, true);
            }
        }

        public static void ExcuteIfK2PropertyIsPresent(this ISerializationInfo content, string name, Action<K2Field> action)
        {
            if (content.HasProperty(name))
            {
                // Because of the as cast, the action receives null when the stored object is not a
                // K2Field.
                action(content.GetPropertyAsPersistableObject(name) as K2Field);
            }
        }

        public static void ExcuteIfK2PropertyIsPresent(this ISerializationInfo content, string name, Action<String> action)
        {
            if (content.HasProperty(name))
            {
                action(content.GetPropertyAsString(name));
            }
        }

        public static void ExcuteIfK2PropertyIsPresent(this ISerializationInfo content, string name, Action<Int32> action)
        {
            if (content.HasProperty(name))
            {
                action(content.GetPropertyAsInteger(name));
            }
        }

        public static bool GetBoolIfPresent(this ISerializationInfo content, string name)
        {
            return (content.HasProperty(name) && content.GetPropertyAsBoolean(name));
        }

        public static string GetStringIfPresent(this ISerializationInfo content, string name)
        {
            // An absent key gives an empty string, not null.
            return content.HasProperty(name)
                    ? content.GetPropertyAsString(name)
                    : string.Empty;
        }

        public static System.Enum GetEnum(this ISerializationInfo content, string name, Type enumType)
        {
            // An absent key gives the enum's zero value from Activator.CreateInstance, for example
            // the first member of an enum numbered from zero.
            return content.HasProperty(name)
                ? content.GetPropertyAsEnum(name, enumType)
                : (System.Enum)Activator.CreateInstance(enumType);
        }
    }
}
