/*
 * Reads the property list of the first SmartObject in an explorer into records holding name,
 * display name and type.
 */
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Management
{
    public class SmartObjectPropertyInfo
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Type { get; set; }

        internal static List<SmartObjectPropertyInfo> Convert(SourceCode.SmartObjects.Management.SmartObjectExplorer smartObjects)
        {
            var result = new List<SmartObjectPropertyInfo>();

            // A null or empty SmartObjects collection gives an empty list. When there are several
            // SmartObjects, only index 0 is read.
            if (smartObjects.SmartObjects == null || smartObjects.SmartObjects.Count == 0)
            {
                return result;
            }

            // Metadata may be null, in which case DisplayName stays null.
            result.AddRange(smartObjects.SmartObjects[0].Properties
                .Cast<SourceCode.SmartObjects.Management.SmartPropertyInfo>()
                .Select(item => new SmartObjectPropertyInfo()
                {
                    DisplayName = item.Metadata?.DisplayName,
                    Name = item.Name,
                    Type = item.Type.ToString(),
                }));

            return result;
        }
    }
}
