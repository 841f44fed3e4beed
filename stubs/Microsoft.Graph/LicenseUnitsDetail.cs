// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class LicenseUnitsDetail
    {
        public int? Enabled { get; set; }
    }
}
