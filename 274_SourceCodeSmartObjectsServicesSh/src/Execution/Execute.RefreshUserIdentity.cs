using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// This will refresh the identity from the SSP (Secure Store Provider) 
        /// </summary>
        /// <param name="service">ServiceInstance</param>
        private void RefreshUserIdentity(ServiceInstance service)
        {
            // The call is made only for its side effect of refreshing cached group memberships;
            // the returned identity is discarded. The service user name must be a label-qualified
            // name that FQName can parse.
            IIdentityService identityService = this._serviceMarshalling.GetHostedService(typeof(IIdentityService)) as IIdentityService;
            // CALRELIO Label Qualified Name
            FQName k2FQN = new FQName(service.ServiceConfiguration.ServiceAuthentication.UserName);
            // User or a Group
            IdentityType identityType = IdentityType.User;
            // Get Latest CALRELIO Group Membership from Secure Store Provider
            identityService.GetIdentityFromName(k2FQN, identityType, string.Empty, IdentitySearchOptions.FillMemberships | IdentitySearchOptions.IncludeGroups | IdentitySearchOptions.ResolveADUser);
        }
    }
}
