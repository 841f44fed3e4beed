using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Exchange;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using Xunit;

namespace SourceCode.SmartObjects.Services.Directory.Tests
{
    /// <summary>
    /// The Exchange Online broker's (357) settings, read from the service instance before each call: its broker
    /// and clients stay out of the build until the EWS and Graph stand-ins hold what they call.
    /// </summary>
    public class ExchangeOnlineSettingsTests
    {
        static ServiceInstance Instance(string ewsUrl, string userName, string password)
        {
            var instance = new ServiceInstance();
            instance.ServiceConfiguration.Add("EwsUrl", true, ewsUrl);
            instance.ServiceConfiguration.Add("PageSize", false, 0);
            instance.ServiceConfiguration.ServiceAuthentication.UserName = userName;
            instance.ServiceConfiguration.ServiceAuthentication.Password = password;
            instance.ServiceConfiguration.ServiceAuthentication.AuthenticationMode = AuthenticationMode.Static;
            return instance;
        }

        [Fact]
        public void Settings_RefuseANonHttpEwsUrl_AndStoredCredentialsWithoutAPassword_AndDefaultThePageSize()
        {
            Assert.Throws<BrokerException>(() => ExchangeServiceSettings.Create(Instance("ftp://127.0.0.1/ews", "CORP\\ann", "pw")));
            Assert.Throws<BrokerException>(() => ExchangeServiceSettings.Create(Instance("http://127.0.0.1:1/ews/exchange.asmx", "CORP\\ann", " ")));

            var instance = Instance("http://127.0.0.1:1/ews/exchange.asmx", "CORP\\ann", "pw");
            ExchangeServiceSettings.Create(instance);
            Assert.Equal(100, instance.ServiceConfiguration["PageSize"]);
        }
    }
}
