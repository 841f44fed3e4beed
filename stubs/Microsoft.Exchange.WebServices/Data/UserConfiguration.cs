// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>A named configuration object kept in a folder (such as the master category list).</summary>
    public class UserConfiguration
    {
        private UserConfiguration()
        {
        }

        public byte[] XmlData { get; private set; }

        public static UserConfiguration Bind(ExchangeService service, string name, FolderId parentFolderId, UserConfigurationProperties properties)
        {
            return new UserConfiguration { XmlData = service.GetUserConfigurationXmlData(name, parentFolderId, properties) };
        }
    }
}
