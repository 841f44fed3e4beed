using System;
using System.Collections.Generic;

namespace SourceCode.Runtime.Services.SmartWizards.ItemReferences
{
    public class ItemReferenceRemappingSubContext
    {
        /// <summary>
        /// Keys compare case-insensitively, so a remap recorded for "Customer" also matches
        /// "customer". If two originals differ only in case, the later one overwrites the earlier.
        /// </summary>
        private readonly Dictionary<string, string> _originalToRemapped = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _remappedToOriginal = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal ItemReferenceRemappingSubContext(IEnumerable<Tuple<string, string>> remaps)
        {
            // Add remapping.
            foreach (var remap in remaps)
            {
                // When an original appears twice, the last remap wins. The reverse map keeps
                // whichever original was added last for a given remapped name.
                _originalToRemapped[remap.Item1] = remap.Item2;
                _remappedToOriginal[remap.Item2] = remap.Item1;
            }
        }

        /// <summary>
        /// Looks up a remap by the original name.
        /// </summary>
        /// <param name="original">The original item reference name.</param>
        /// <returns>The remapped item reference name.</returns>
        public string LookupRemap(string original)
        {
            string remap;
            // TryGetValue leaves the out value at null on a miss, so an unknown name returns null
            // rather than throwing.
            _originalToRemapped.TryGetValue(original, out remap);
            return remap;
        }

        /// <summary>
        /// Looks up the original name by the remapped value.
        /// </summary>
        /// <param name="remap">The remapped item reference name.</param>
        /// <returns>The original item reference name.</returns>
        public string LookupOriginal(string remap)
        {
            string original;
            _remappedToOriginal.TryGetValue(remap, out original);
            return original;
        }

        /// <summary>
        /// Runs an action if the original is remapped, passing along the remap.
        /// Will not run if the original did not change.
        /// </summary>
        /// <param name="original">The original item reference name.</param>
        /// <param name="ifRemapped">The action to execute if the original is remapped.</param>
        public void IfRemapped(string original, Action<string> ifRemapped)
        {
            string remapped;
            // Null or empty names are filtered out first because a null key would make the
            // dictionary lookup throw.
            if (!String.IsNullOrEmpty(original) && _originalToRemapped.TryGetValue(original, out remapped))
            {
                ifRemapped(remapped);
            }
        }
    }
}
