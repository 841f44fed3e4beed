/*
 * Maps a SmartObject SoType to the full CLR type name, as a string, used to carry its values.
 */
using System;

using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK
{
    /// <summary>
    /// Extensions to the <see cref="SoType"/>
    /// </summary>
    public static class SoTypeExtensions
    {
        /// <summary>
        /// Gets the CLR type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetNetType(this SoType type)
        {
            switch (type)
            {
                case SoType.Guid:
                case SoType.AutoGuid:
                    // Both Guid kinds are carried as System.Guid, and Number and Autonumber below
                    // are both carried as System.Int32.
                    return typeof(Guid).FullName;

                case SoType.Number:
                case SoType.Autonumber:
                    return typeof(int).FullName;

                case SoType.Decimal:
                    // Decimal is carried as System.Double here.
                    return typeof(double).FullName;

                case SoType.DateTime:
                    return typeof(DateTime).FullName;

                case SoType.YesNo:
                    return typeof(bool).FullName;

                case SoType.Text:
                case SoType.Memo:
                case SoType.File:
                case SoType.HyperLink:
                case SoType.Image:
                case SoType.MultiValue:
                case SoType.Default:
                    return typeof(string).FullName;

                // Any other SoType value also falls back to System.String, so the method returns a
                // type name for every input instead of throwing.
                default:
                    return typeof(string).FullName;
            }
        }
    }
}
