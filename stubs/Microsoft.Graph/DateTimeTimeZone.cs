// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class DateTimeTimeZone
    {
        public string DateTime { get; set; }

        public string TimeZone { get; set; }
    }
}
