/*
 * Looks up service objects in a collection by display name and derives object names not yet used
 * in it.
 */
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.ConnectService.Extensions
{
    public static class ServiceObjectsExtensions
    {
        /// <summary>
        /// Returns the first object whose display name matches exactly, or null.
        /// </summary>
        public static ServiceObject GetOnDisplayName(this ServiceObjects serviceObjects, string displayName)
        {
            return
                serviceObjects
                .Where(i => i.MetaData.DisplayName == displayName)
                .FirstOrDefault();
        }

        /// <summary>
        /// Names are matched case-insensitively, and a clash appends 1, 2 and so on until a name is
        /// free: with base and base1 both taken, base2 is returned.
        /// </summary>
        public static string GetUniqueName(this ServiceObjects serviceObjects, string name)
        {
            name = FormatText.SystemName(name);

            int i = 1;
            string newName = name;
            while (serviceObjects.OfType<ServiceObject>().Any(o => string.Compare(o.Name, newName, true) == 0))
            {
                newName = name + i;
                i++;
            }

            return newName;
        }

    }
}
