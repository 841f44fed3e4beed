/*
 * Reads from the database behind the given connection string the element id stored as an
 * authorization value for one OAuth resource.
 */
using System.Data;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
    
    internal class K2Data : IK2Data
    {
        private readonly string _connString;
        public K2Data(string connString)
        {
            _connString = connString;
        }

        public string GetElementIdFromOAuthResource(string oAuthResourceId)
        {
            using (Dac dac = new SourceCode.Data.Dac(_connString))
            {
                string query = @"SELECT [AuthorizationValue] 
                    FROM[Authorization].[vw_OAuthResourceValues]
                    WHERE [ResourceID] = @ResourceId AND ParameterName = 'elementid'";
                var elementID = dac.ExecuteScalar(CommandType.Text, query, "ResourceId", oAuthResourceId);
                // A null, DBNull or non-string result becomes null through the as cast; a found
                // string is returned with surrounding whitespace trimmed.
                return (elementID as string)?.Trim();
            }
        }


    }
}
