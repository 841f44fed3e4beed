/*
 * Holds shared lookup tables: a map from CLR primitive types and their nullable forms to SoType
 * categories, and a list of types kept out of serialization objects. The static constructor seeds
 * that list with DataTable. Both collections are exposed directly, so every caller reads, and can
 * change, the same instances for the whole process.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Common
{
    using System;
    using System.Collections.Generic;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;

    public static class StaticProperties
    {
        /// <summary>
        /// Filled in the static constructor, which runs before the first access to either property.
        /// </summary>
        private static readonly List<Type> _nonSerializationObjectTypes = new List<Type>();

        /// <summary>
        /// Every integer width, signed or unsigned, maps to Number. Float, double and decimal map
        /// to Decimal, and char, string and Uri map to Text. Types absent from the map, such as
        /// enums or TimeSpan, have no entry.
        /// </summary>
        private static readonly Dictionary<Type, SoType> _typeMappings = new Dictionary<Type, SoType>
        {
            {typeof(short), SoType.Number},
            {typeof(int), SoType.Number},
            {typeof(long), SoType.Number},
            {typeof(ushort), SoType.Number},
            {typeof(uint), SoType.Number},
            {typeof(ulong), SoType.Number},
            {typeof(bool), SoType.YesNo},
            {typeof(char), SoType.Text},
            {typeof(DateTime), SoType.DateTime},
            {typeof(decimal), SoType.Decimal},
            {typeof(float), SoType.Decimal},
            {typeof(double), SoType.Decimal},
            {typeof(Guid), SoType.Guid},
            {typeof(byte), SoType.Number},
            {typeof(sbyte), SoType.Number},
            {typeof(string), SoType.Text},
            {typeof(Uri), SoType.Text},
            {typeof(short?), SoType.Number},
            {typeof(int?), SoType.Number},
            {typeof(long?), SoType.Number},
            {typeof(ushort?), SoType.Number},
            {typeof(uint?), SoType.Number},
            {typeof(ulong?), SoType.Number},
            {typeof(bool?), SoType.YesNo},
            {typeof(char?), SoType.Text},
            {typeof(DateTime?), SoType.DateTime},
            {typeof(decimal?), SoType.Decimal},
            {typeof(float?), SoType.Decimal},
            {typeof(double?), SoType.Decimal},
            {typeof(Guid?), SoType.Guid},
            {typeof(byte?), SoType.Number},
            {typeof(sbyte?), SoType.Number}
        };

        static StaticProperties()
        {
            // This list starts with a single entry, DataTable.
            _nonSerializationObjectTypes.Add(typeof(System.Data.DataTable));
        }

        public static List<Type> NonSerializationObjectTypes
        {
            get { return _nonSerializationObjectTypes; }
        }

        public static Dictionary<Type, SoType> TypeMappings
        {
            get { return _typeMappings; }
        }
    }
}
