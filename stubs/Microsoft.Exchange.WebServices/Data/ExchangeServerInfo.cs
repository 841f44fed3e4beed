// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The server version a response's ServerVersionInfo header gives.</summary>
    public class ExchangeServerInfo
    {
        public int MajorVersion { get; private set; }
        public int MinorVersion { get; private set; }
        public int MajorBuildNumber { get; private set; }
        public int MinorBuildNumber { get; private set; }
        public string VersionString { get; private set; }

        /// <summary>
        /// The header's values, as attributes (web services) or child elements (autodiscover); null
        /// without the header.
        /// </summary>
        internal static ExchangeServerInfo Read(XDocument response)
        {
            var header = response.Descendants().FirstOrDefault(x => x.Name.LocalName == "ServerVersionInfo");
            if (header == null)
                return null;

            return new ExchangeServerInfo
            {
                MajorVersion = Number(header, "MajorVersion"),
                MinorVersion = Number(header, "MinorVersion"),
                MajorBuildNumber = Number(header, "MajorBuildNumber"),
                MinorBuildNumber = Number(header, "MinorBuildNumber"),
                VersionString = Value(header, "Version")
            };
        }

        private static string Value(XElement header, string name)
        {
            return (string)header.Attribute(name) ?? header.Elements().Where(x => x.Name.LocalName == name).Select(x => x.Value).FirstOrDefault();
        }

        private static int Number(XElement header, string name)
        {
            int number;
            return int.TryParse(Value(header, name), out number) ? number : 0;
        }
    }
}
