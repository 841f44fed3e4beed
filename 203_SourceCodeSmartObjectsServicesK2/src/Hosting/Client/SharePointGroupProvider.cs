using System;

using Properties = SourceCode.SmartObjects.Services.K2Management.Properties;

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    /// <summary>
    /// Provider for the SharePoint CALRELIO groups
    /// </summary>
    /// <code>
    /// <provider type="SourceCode.Security.Providers.SharePoint.GroupProvider">
    ///   <name>SharePointGroupProvider</name>
    ///   <managed>true</managed>
    ///   <filter />
    ///   <init>
    ///     <server name="http://{SITE}" label="SP" />
    ///   </init>
    /// </provider>
    /// </code>
    public class SharePointGroupProvider
    {
        private string _name = string.Empty;

        /// <summary>
        /// The SharePoint group provider type: "SourceCode.Security.Providers.SharePoint.GroupProvider".
        /// </summary>
        public const string ProviderType = "SourceCode.Security.Providers.SharePoint.GroupProvider";

        /// <summary>
        /// The name of the provider.
        /// </summary>
        public string Name
        {
            get => _name;
            set => _name = value ?? string.Empty;
        }

        /// <summary>
        /// The label of the security label.
        /// </summary>
        public string SecurityLabel { get; set; }

        /// <summary>
        /// The URL to the SharePoint server.
        /// </summary>
        public Uri SiteUrl { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="SharePointGroupProvider"/>
        /// </summary>
        /// <param name="name">Tha provider name</param>
        /// <param name="providerInit">Tha provider init xml</param>
        public static SharePointGroupProvider Create(string name, GroupProviderInit providerInit)
        {
            if (providerInit == null)
            {
                throw new ArgumentNullException(nameof(providerInit));
            }

            try
            {
                // If Server is null, reading it throws NullReferenceException, which is not caught
                // here.
                return new SharePointGroupProvider
                {
                    Name = name,
                    SecurityLabel = providerInit.Server.SecurityLabel,
                    SiteUrl = Uri.TryCreate(providerInit.Server.SiteUrl, UriKind.Absolute, out Uri uri) ? uri : new Uri(Properties.Resources.UrlErrorLabel)
                };
            }
            catch (UriFormatException e)
            {
                throw new InvalidOperationException(Properties.Resources.ErrorInvalidUrlErrorLabel, e);
            }
        }
    }
}
