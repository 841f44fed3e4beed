/*
 * Maps between the ConfiguredSmartFieldTypes enum and CLR types in both directions. The two
 * methods are inverses for the five concrete kinds: string, number as Int32, yesNo as bool,
 * dateTime as DateTime, and decimal. Anything else collapses to System.Object on one side and to
 * @object on the other.
 */
using System;

using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    public static class ConfiguredSmartFieldTypesConverter
    {
        public static Type ToDotNetType(ConfiguredSmartFieldTypes type)
        {
            switch (type)
            {
                case ConfiguredSmartFieldTypes.@string:
                    {
                        return typeof(string);
                    }
                // number is fixed to Int32, so fractional values need the decimal kind.
                case ConfiguredSmartFieldTypes.number:
                    {
                        return typeof(Int32);
                    }
                case ConfiguredSmartFieldTypes.yesNo:
                    {
                        return typeof(bool);
                    }
                case ConfiguredSmartFieldTypes.dateTime:
                    {
                        return typeof(DateTime);
                    }
                case ConfiguredSmartFieldTypes.@decimal:
                    {
                        return typeof(decimal);
                    }

                // object and any enum value not listed above fall through to typeof(object).
                case ConfiguredSmartFieldTypes.@object:
                default:
                    {
                        break;
                    }
            }

            return typeof(object);
        }

        public static ConfiguredSmartFieldTypes FromDotNetType(Type type)
        {
            // A null type maps to @object rather than throwing.
            if (type == null)
                return ConfiguredSmartFieldTypes.@object;

            // Matching compares full type names from ToString, so only exact types match.
            // typeof(long) falls through to @object, and so does Nullable<int>, whose name is
            // System.Nullable`1[System.Int32].
            if (type.ToString().Equals(typeof(string).ToString()))
            {
                return ConfiguredSmartFieldTypes.@string;
            }
         
            if (type.ToString().Equals(typeof(Int32).ToString()))
            {
                return ConfiguredSmartFieldTypes.number;
            }
            if (type.ToString().Equals(typeof(decimal).ToString()))
            {
                return ConfiguredSmartFieldTypes.@decimal;
            }
            if (type.ToString().Equals(typeof(bool).ToString()))
            {
                return ConfiguredSmartFieldTypes.yesNo;
            }
            if (type.ToString().Equals(typeof(DateTime).ToString()))
            {
                return (ConfiguredSmartFieldTypes.dateTime);
            }
            
            return ConfiguredSmartFieldTypes.@object;
        }
    }
}
