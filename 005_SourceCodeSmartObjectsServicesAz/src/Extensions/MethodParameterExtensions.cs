using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions
{
    /// <summary>
    /// General extension methods for the Method Parameter class.
    /// </summary>
    public static class MethodParameterExtensions
    {
        /// <summary>
        /// Get the derived <see cref="ValueBehaviour"/> for the given parameter.
        /// </summary>
        /// <param name="parameter">The parameter you are checking.</param>
        /// <returns>The derived <see cref="ValueBehaviour"/>.</returns>
        public static ValueBehaviour GetDerivedValueBehaviour(this MethodParameter parameter)
        {
            // Non-string values are treated the same as null here and count as Omit.
            var value = parameter.Value as string;
            // The "SCNULL" marker, compared case-insensitively, asks for the value to be cleared.
            if (string.Equals(value, "SCNULL", StringComparison.CurrentCultureIgnoreCase))
                return ValueBehaviour.Clear;

            if (value == null)
                return ValueBehaviour.Omit;

            return ValueBehaviour.User;
        }

        /// <summary>
        /// Get the an empty value for the given parameter.
        /// </summary>
        /// <param name="parameter">The parameter you are checking.</param>
        /// <returns>The empty value.</returns>
        public static object GetEmptyValue(this MethodParameter parameter)
        {
            // DateTime has no empty value and returns null.
            switch (parameter.SoType)
            {
                case SoType.Guid:
                    return Guid.Empty;
                case SoType.Number:
                case SoType.Decimal:
                case SoType.Price:
                    return 0;
                case SoType.DateTime:
                    return null;
                case SoType.YesNo:
                    return false;
                case SoType.Text:
                case SoType.Memo:
                case SoType.Image:
                case SoType.File:
                default:
                    return string.Empty;

            }
        }

        /// <summary>
        /// Get the actual value that relates to the given <see cref="MethodParameter"/>.
        /// Converts the null values to the appropriate values for the Property.SoType.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>The value.</returns>
        public static object GetValue(this MethodParameter parameter)
        {
            // Clear maps to the type's empty value and SetNull to null, as in the Property version.
            switch (parameter.GetDerivedValueBehaviour())
            {
                case ValueBehaviour.Clear:
                    return parameter.GetEmptyValue();
                case ValueBehaviour.SetNull:
                    return null;
                case ValueBehaviour.Omit:
                case ValueBehaviour.User:
                default:
                    return parameter.Value;
            }
        }
    }
}
