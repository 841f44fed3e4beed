/*
 * Returns an app-only access token built from a dictionary of named parameters.
 */
using System.Collections.Generic;

namespace SourceCode.Sync.Interfaces
{
	public interface IAccessTokenService
	{
		string GetAppOnlyAccessToken(IDictionary<string, object> parameters);
	}
}
