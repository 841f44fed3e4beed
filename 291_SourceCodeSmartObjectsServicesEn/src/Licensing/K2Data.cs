using System.Data;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Licensing
{
    /// <summary>
    /// Class for working with objects in CALRELIO database.
    /// </summary>
    public class K2Data : IK2Data
    {
        private readonly string _connString;

        /// <summary>
        /// Instantiates new CALRELIO Data with the given connection string.
        /// </summary>
        /// <param name="connString">The connection string to bind this instance.</param>
        public K2Data(string connString)
        {
            _connString = connString;
        }

        /// <summary>
        /// Gets the elementid for the given OAuth Resource.
        /// </summary>
        /// <param name="oAuthResourceId">Id value from OAuth service.</param>
        /// <returns>The elementid when available, otherwise null.</returns>
        public string GetElementIdFromOAuthResource(string oAuthResourceId)
        {
            // Opens a new Dac for every lookup and disposes it when the query ends.
            using (var dac = new Dac(_connString))
            {
                // Only the fixed literal "elementid" is formatted into the SQL; the resource id
                // goes in as the @ResourceId parameter.
                string qry = string.Format(
                    @"SELECT [AuthorizationValue] 
                    FROM[Authorization].[vw_OAuthResourceValues]
                    WHERE [ResourceID] = @ResourceId AND ParameterName = '{0}'",
                    "elementid");

                // Gives null when no row matches or the value is not a string.
                return dac.ExecuteScalar(CommandType.Text, qry,
                    "ResourceId", oAuthResourceId) as string;
            }
        }
    }
}
