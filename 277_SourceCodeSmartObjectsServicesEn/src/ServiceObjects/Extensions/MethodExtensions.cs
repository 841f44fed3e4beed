/*
 * Adds a named input property to a method and, when isRequired is true, also lists it among the
 * method's required properties for validation.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions
{
    internal static class MethodExtensions
    {
        #region Internal Methods

        internal static void AddInputProperty(this Method method, string propertyName, bool isRequired = false)
        {
            method.InputProperties.Add(propertyName);
            if (isRequired)
            {
                method.Validation.RequiredProperties.Add(propertyName);
            }
        }

        #endregion
    }
}
