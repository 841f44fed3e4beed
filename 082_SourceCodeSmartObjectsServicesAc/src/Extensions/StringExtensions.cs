using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The field type a custom property's soType element names, in any case ("text",
        /// "YesNo"); a name that is no field type throws ArgumentException.
        /// </summary>
        public static SoType ToSoType(this string value)
        {
            return (SoType)Enum.Parse(typeof(SoType), value.Trim(), true);
        }
    }
}
