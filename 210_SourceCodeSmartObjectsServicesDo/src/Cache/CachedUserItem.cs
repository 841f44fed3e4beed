/*
 * An immutable pair of a user identity and base Uri, set once in the constructor and stored in an
 * account's user cache.
 */
using System;

namespace SourceCode.SmartObjects.Services.DocuSign.Cache
{
    internal class CachedUserItem
    {
        internal CachedUserItem(string identity, Uri baseUri)
        {
            Identity = identity;
            BaseUri = baseUri;
        }

        public string Identity { get; private set; }
        public Uri BaseUri { get; private set; }
    }
}
