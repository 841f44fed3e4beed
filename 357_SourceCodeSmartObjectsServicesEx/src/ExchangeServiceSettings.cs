/*
 * Reads a service instance's configuration into the settings an Exchange client needs. These are
 * whether to use Microsoft Graph, the EWS URL, the page size, the OAuth token and an EWS
 * credentials object chosen by authentication mode. All the work happens in the constructor, which
 * throws BrokerException for an invalid EWS URL or a missing user name or password. Create is only
 * a shorthand for the constructor.
 */
using Microsoft.Exchange.WebServices.Data;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.Common.Interfaces;
using SourceCode.SmartObjects.Services.Exchange.Resources;
using System;
using System.Globalization;
using SM = SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using ST = SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Exchange
{
    public class ExchangeServiceSettings : IServiceSettings
    {
        internal Uri EwsUri { get; }
        internal int PageSize { get; }
        internal string OAuthToken { get; }
        internal string OnBehalfOfEmail { get; }
        internal bool IsServiceAccount { get; set; } = false;
        internal bool IsMSGraph { get; set; } = false;
        internal ExchangeCredentials ExchangeCredentials { get; }

        public ExchangeServiceSettings(SM.ServiceInstance serviceInstance)
        {
            bool useMStgraph = false;
            // A missing or non-boolean "Use Microsoft Graph" value leaves Graph off.
            if (bool.TryParse(serviceInstance.ServiceConfiguration.GetValue<string>("Use Microsoft Graph", false),out useMStgraph))
                IsMSGraph = useMStgraph;
            else
            {
                IsMSGraph = false;
            }
            // The EWS URL is read and validated only when Graph is off; with Graph on, EwsUri
            // stays null.
            if (!IsMSGraph) { 
                var url = serviceInstance.ServiceConfiguration.GetValue<string>(Constants.ConfigKeys.EwsUrl);

                if (!Validate.IsUrl(url))
                {
                    throw new BrokerException(string.Format(
                        CultureInfo.InvariantCulture,
                        ExceptionMessage.ConfigurationKeyInvalidFormatException,
                        Constants.ConfigKeys.EwsUrl,
                        "Url"));
                }
                this.EwsUri = new Uri(url);
            }

            // The token is copied whatever the authentication mode.
            this.OAuthToken = serviceInstance.ServiceConfiguration.ServiceAuthentication.OAuthToken;

            var pageSize = serviceInstance.ServiceConfiguration.GetValue<int>(Constants.ConfigKeys.PageSize, false);
            // A zero or negative page size is replaced by the default both here and in the
            // instance configuration, so later readers of that key see the corrected value.
            if (pageSize < 1)
            {
                serviceInstance.ServiceConfiguration[Constants.ConfigKeys.PageSize] = Constants.ConfigKeys.PageSizeDefaultValue;
                pageSize = Constants.ConfigKeys.PageSizeDefaultValue;
            }

            this.PageSize = pageSize;

            switch (serviceInstance.ServiceConfiguration.ServiceAuthentication.AuthenticationMode)
            {
                case ST.AuthenticationMode.OAuth:
                    // With OAuth, EWS calls authenticate with the token, and the "On Behalf Of
                    // Email" setting is also read; OnBehalfOfEmail stays null in every other mode.
                    ExchangeCredentials = new OAuthCredentials(serviceInstance.ServiceConfiguration.ServiceAuthentication.OAuthToken);
                    this.OnBehalfOfEmail = serviceInstance.ServiceConfiguration.GetValue<string>("On Behalf Of Email", false);
                    break;
                case ST.AuthenticationMode.Static:
                case ST.AuthenticationMode.Windows:
                    var userName = serviceInstance.ServiceConfiguration.ServiceAuthentication.UserName;
                    var password = serviceInstance.ServiceConfiguration.ServiceAuthentication.Password;

                    // Both values must be non-blank before any credentials are built.
                    if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
                    {
                        throw new BrokerException(string.Format(
                            CultureInfo.CurrentCulture,
                            ExceptionMessage.NullOrEmptyUserNameOrPassword));
                    }


                    int backSlash = userName.IndexOf('\\');
                    string domain = null;
                    if (backSlash > -1)
                    {
                        domain = userName.Substring(0, backSlash);
                        userName = userName.Substring(backSlash + 1);
                    }

                    ExchangeCredentials = new WebCredentials(userName, password, domain);
                    break;
                // Any other authentication mode leaves ExchangeCredentials null.
                default:
                    ExchangeCredentials = null;
                    break;
            }
        }

        public static ExchangeServiceSettings Create(SM.ServiceInstance serviceInstance)
        {
            return new ExchangeServiceSettings(serviceInstance);
        }
    }
}
