/*
 * Value type pairing a reflected PropertyInfo with an IsNonEntityComplexProperty flag, both
 * settable.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Helpers
{
    using System.Reflection;

    internal struct PropertyInfoExtension
    {
        #region Properties        

        internal bool IsNonEntityComplexProperty { get; set; }

        internal PropertyInfo PropertyInfo { get; set; }

        #endregion
    }
}
