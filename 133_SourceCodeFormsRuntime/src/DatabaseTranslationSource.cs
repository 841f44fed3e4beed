/*
 * Exposes translations stored in the forms database as a translation source. Each instance is
 * bound to one store and one system-or-user flag, and every locale lookup is passed straight to
 * that store.
 */
using System.Collections.Generic;
using SourceCode.Forms.Translation;

namespace SourceCode.Forms.Runtime
{
    internal class DatabaseTranslationSource : ITranslationSource
    {
        private readonly FormsStore _store;
        private readonly bool _isSystem;

        internal DatabaseTranslationSource(FormsStore store, bool isSystem)
        {
            _store = store;
            _isSystem = isSystem;
            Name = _isSystem ? "System" : "User";
        }

        public string Name
        {
            get;
            private set;
        }

        public Dictionary<string, string> GetTranslations(string locale)
        {
            return _store.GetTranslations(locale, _isSystem);
        }
    }
}
