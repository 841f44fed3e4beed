/*
 * Turns a style profile reference into an Item with its type, guid, name and display name, or null
 * when no profile is found. Resolve calls GetStyleProfile, which checks the analyzer's guid cache
 * first and falls back to the forms manager. Initialize must set Analyzer before Resolve runs. A
 * profile fetched from the manager is added to both the guid and name caches.
 */
using SourceCode.Forms.Management;
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Utilities.Design
{
    class StyleProfileResolver : IResolver, IDisposable
    {
        public Analyzer Analyzer { get; set; }

        public void Initialize(Analyzer analyzer)
        {
            Analyzer = analyzer;
        }

        public void Reset()
        {
            //nothing to do here
        }

        public Item Resolve(Reference reference)
        {
            StyleProfileInfo sp = GetStyleProfile(reference.Guid);
            if (sp != null)
                return new Item
                {
                    ReferenceType = ReferenceType.StyleProfile,
                    Guid = sp.Guid,
                    Name = sp.Name,
                    DisplayName = sp.DisplayName
                };

            return null;
        }

        public IEnumerable<ReferenceTypeBase> GetSupportedTypes()
        {
            return new[] { ReferenceType.StyleProfile };
        }

        #region Get Methods
        private StyleProfileInfo GetStyleProfile(Guid guid)
        {
            string typeName = typeof(StyleProfileInfo).FullName;
            object reference;
            bool isLoaded = false;
            StyleProfileInfo sp = null;

            // An empty guid skips both lookups, so Resolve returns null.
            if (!guid.Equals(Guid.Empty))
            {
                // The key pairs the profile type's full name with the guid, so entries of other
                // types with the same guid stay separate.
                if (Analyzer.GuidLookup.TryGetValue(new Authoring.Key<string, Guid>(typeName, guid), out reference))
                {
                    isLoaded = true;
                    sp = reference as StyleProfileInfo;
                }

                if (sp == null)
                {
                    StyleProfileInfo temp = Analyzer.FormsManager.GetStyleProfile(guid);
                    if (temp != null)
                        sp = temp;
                }
            }

            if (sp != null && !isLoaded)
            {
                // Indexer assignment overwrites any existing entry instead of throwing on a
                // duplicate key.
                Analyzer.GuidLookup[new Authoring.Key<string, Guid>(typeName, sp.Guid)] = sp;
                Analyzer.NameLookup[new Authoring.Key<string, string>(typeName, sp.Name)] = sp;
            }

            return sp;
        }
        #endregion

        public void Dispose() { }
    }
}
