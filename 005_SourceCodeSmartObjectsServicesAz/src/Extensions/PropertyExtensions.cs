using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions
{
    /// <summary>
    /// General extension methods for the Property class.
    /// </summary>
    public static class PropertyExtensions
    {
        /// <summary>
        /// Get the derived <see cref="ValueBehaviour"/> for the given property.
        /// </summary>
        /// <param name="property">The property you are checking.</param>
        /// <returns>The derived <see cref="ValueBehaviour"/>.</returns>
        public static ValueBehaviour GetDerivedValueBehaviour(this Property property)
        {
            // An explicit behaviour set on the property takes precedence over IsClear and the
            // value.
            if (property.ValueBehaviour != ValueBehaviour.User)
                return property.ValueBehaviour;

            if (property.IsClear)
                return ValueBehaviour.Clear;

            if (property.Value == null)
                return ValueBehaviour.Omit;

            return ValueBehaviour.User;
        }

        /// <summary>
        /// Get an empty value for the given property.
        /// </summary>
        /// <param name="property">The property you are checking.</param>
        /// <returns>The empty value.</returns>
        public static object GetEmptyValue(this Property property)
        {
            switch (property.SoType)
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
        /// Get the actual value that relates to the given <see cref="Property"/>.
        /// Converts the null values to the appropriate values for the Property.SoType.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <returns>The value.</returns>
        public static object GetValue(this Property property)
        {
            // Omit and SetNull both return null, so the caller cannot tell them apart from the
            // result alone.
            switch (property.GetDerivedValueBehaviour())
            {
                case ValueBehaviour.Clear:
                    return property.GetEmptyValue();
                case ValueBehaviour.SetNull:
                    return null;
                case ValueBehaviour.Omit:
                    return null;
                case ValueBehaviour.User:
                default:
                    if (property.Value == null)
                        return null;

                    //This will handle any conversion required for the value.
                    property.FormatValue();

                    switch (property.SoType)
                    {
                        case SoType.Number:
                        case SoType.Decimal:
                        case SoType.Price:
                            // Decimal and Price are also converted with ToInt32, which rounds
                            // fractions, for example 2.5 becomes 2 and 3.5 becomes 4.
                            return Convert.ToInt32(property.Value);
                        case SoType.DateTime:
                            return Convert.ToDateTime(property.Value);
                        default:
                            return property.Value;
                    }
            }
        }
    }
}
