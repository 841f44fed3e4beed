/*
 * Converts authoring SmartObject method definitions into records carrying the name, the metadata
 * display name and description, the Inconsistent flag and the method type as text. GetEnumerable
 * converts lazily and treats a null sequence as empty.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SAUTHORING = SourceCode.SmartObjects.Authoring;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring
{
    public class SmartMethodDefinition
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        public bool Inconsistent { get; set; }

        internal static IEnumerable<SmartMethodDefinition> GetEnumerable(IEnumerable<SAUTHORING.SmartMethodDefinition> values)
        {
            foreach (var value in values.EmptyIfNull())
            {
                yield return Convert(value);
            }
        }

        internal static SmartMethodDefinition Convert(SAUTHORING.SmartMethodDefinition value)
        {
            // A null element converts to null, so the enumerated sequence can contain null
            // entries.
            if (value == null)
            {
                return null;
            }

            // The display name and description come from Metadata, not from the definition itself.
            var result = new SmartMethodDefinition()
            {
                DisplayName = value.Metadata.DisplayName,
                Description = value.Metadata.Description,
                Name = value.Name,
                Inconsistent = value.Inconsistent,
                Type = value.Type.ToString()
            };

            return result;
        }
    }
}
