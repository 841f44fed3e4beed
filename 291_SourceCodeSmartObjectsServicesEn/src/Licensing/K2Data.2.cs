using System.Data;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Licensing
{
	public class K2Data : IK2Data
	{
		private readonly string _connString;

		public K2Data(string connString)
		{
			_connString = connString;
		}

		public string GetElementIdFromOAuthResource(string oAuthResourceId)
		{
			// A new connection is opened and disposed per lookup.
			using (Dac dac = new Dac(_connString))
			{
				string safe = string.Format(@"SELECT [AuthorizationValue] 
                    FROM[Authorization].[vw_OAuthResourceValues]
                    WHERE [ResourceID] = @ResourceId AND ParameterName = '{0}'", "elementid");

				// Executing a null result from the expression below, will result in a unknown schema error, so to avoid the error, we'll change to null instead if it's not there.
				return dac.ExecuteScalar(CommandType.Text, safe, "ResourceId", oAuthResourceId) as string;
			}
		}
	}
}
