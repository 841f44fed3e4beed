using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2007
{
    /// <summary>
    /// The EWS helper for Exchange 2007: the same SOAP calls as the 2010 helper, sent with the
    /// configured 2007 request version (Exchange2007 or Exchange2007_SP1).
    /// </summary>
    public class EWSHelper : Exchange2010.EWSHelper
    {
        public EWSHelper(ServiceConfiguration serviceConfiguration, string asUser, string emailToAutodiscover)
            : base(serviceConfiguration, asUser, emailToAutodiscover)
        {
        }

        public EWSHelper(ServiceConfiguration serviceConfiguration, string emailToAutodiscover)
            : base(serviceConfiguration, emailToAutodiscover)
        {
        }
    }
}
