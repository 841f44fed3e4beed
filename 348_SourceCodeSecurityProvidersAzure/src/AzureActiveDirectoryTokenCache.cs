/*
 * Subclasses the ADAL token cache so that item reads come from an in-memory list that each
 * instance creates empty.
 */
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Collections.Generic;

namespace SourceCode.Security.Providers.AzureActiveDirectory 
{
	public class AzureActiveDirectoryTokenCache : TokenCache {
		readonly List<TokenCacheItem> _tokenCacheItems;

		public AzureActiveDirectoryTokenCache() {
			_tokenCacheItems = new List<TokenCacheItem>();
		}

		public override IEnumerable<TokenCacheItem> ReadItems() {
			// Returns the list itself, not a copy, so callers see its current contents.
			return _tokenCacheItems;
		}

		public override void DeleteItem(TokenCacheItem item) {
		}

		public override void Clear() {
		}
	}
}
