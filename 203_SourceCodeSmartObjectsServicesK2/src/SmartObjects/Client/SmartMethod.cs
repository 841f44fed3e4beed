/*
 * Maps SmartObject client method definitions onto a flat SmartMethod record holding the name,
 * display name, description and method type as text. Convert copies one SmartMethodBase, and
 * GetEnumerable applies it lazily over a sequence.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Management;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Client
{
    public class SmartMethod
    {
        #region "Properties"

        public string Description { get; set; }

        public string DisplayName { get; set; }

        public string MethodType { get; set; }

        public string Name { get; set; }

        #endregion

        #region "Methods"

        /// <summary>
        /// Reads Metadata for the display name and description, so both value and its Metadata must
        /// be non-null. Type is stored as its enum name through ToString.
        /// </summary>
        internal static SmartMethod Convert(SourceCode.SmartObjects.Client.SmartMethodBase value)
        {
            return new SmartMethod()
            {
                Name = value.Name,
                DisplayName = value.Metadata.DisplayName,
                Description = value.Metadata.Description,
                MethodType = value.Type.ToString()
            };
        }

        /// <summary>
        /// Uses yield, so no item is converted until the result is enumerated. The input goes
        /// through EmptyIfNull first.
        /// </summary>
        internal static IEnumerable<SmartMethod> GetEnumerable(IEnumerable<SourceCode.SmartObjects.Client.SmartMethodBase> values)
        {
            foreach (SourceCode.SmartObjects.Client.SmartMethodBase value in values.EmptyIfNull())
            {
                yield return Convert(value);
            }
        }

        #endregion
    }
}
