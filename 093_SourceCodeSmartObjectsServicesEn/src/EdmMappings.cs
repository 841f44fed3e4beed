/*
 * Maps the names of OData primitive types, such as Edm.Int32, to the .NET types used for them, in
 * one read-only table. IEdmTypeReferenceExtensions.GetResolvedType consults this table before it
 * looks a name up in the proxy assembly.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Method parameters may be mapped onto these Edm types.
    /// </summary>
    /// <remarks>Based upon, http://msdn.microsoft.com/en-us/library/system.data.entity.infrastructure.iobjectcontextadapter.createobjectset.aspx#Y0, 
    /// found, http://msdn.microsoft.com/en-us/library/dd541204(v=VS.100).aspx.</remarks>
    internal static class EdmMappings
    {
        /// <summary>
        /// Keys are full Edm names compared with the default case-sensitive comparer, so
        /// "edm.int32" is not found. Several names share a .NET type: Edm.Float and Edm.Single both
        /// give Single, and Edm.Duration and Edm.TimeOfDay both give TimeSpan, so the table cannot
        /// be read backwards to a single Edm name. Edm.Date maps to DateTime and Edm.Binary to a
        /// byte array. The inner dictionary is referenced only by this wrapper, so the entries are
        /// fixed once static initialization ends.
        /// </summary>
        private static readonly ReadOnlyDictionary<string, Type> _readOnlyTypes =
            new ReadOnlyDictionary<string, Type>(new Dictionary<string, Type>()
                                                     {
                                                         {"Edm.Int16", typeof (Int16)},
                                                         {"Edm.Int32", typeof (Int32)},
                                                         {"Edm.Int64", typeof (Int64)},
                                                         {"Edm.Boolean", typeof (Boolean)},
                                                         {"Edm.Decimal", typeof (Decimal)},
                                                         {"Edm.Float", typeof (Single)},
                                                         {"Edm.Single", typeof (Single)},
                                                         {"Edm.Double", typeof (Double)},
                                                         {"Edm.Guid", typeof (Guid)},
                                                         {"Edm.Byte", typeof (Byte)},
                                                         {"Edm.SByte", typeof (SByte)},
                                                         {"Edm.String", typeof (String)},
                                                         {"Edm.Duration", typeof (TimeSpan)},
                                                         {"Edm.TimeOfDay", typeof (TimeSpan)},
                                                         {"Edm.Date", typeof (DateTime)},
                                                         {"Edm.DateTimeOffset", typeof(DateTimeOffset)},
                                                         {"Edm.Binary", typeof(Byte[])},
                                                     });

        /// <summary>
        /// Gets the known OData primitive types and the equivalent type in .NET.
        /// </summary>
        internal static ReadOnlyDictionary<string, Type> Mappings
        {
            // Every call returns the same shared instance, which callers can read but cannot add
            // to.
            get { return _readOnlyTypes; }
        }
    }
}
