using System;
using System.Linq;
using System.Security.Principal;
using System.Web;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    ///<summary>
    ///<para>K2SPSecurityFunctions contains the various security functions that can be used by a SmartObject Method.</para>
    /// <para>The SourceCode.SharePoint.WebService.K2SPFunctions.K2SPSecurityFunctions class contains all the functions that need to be accessed to execute the SmartObject Methods related to the Configure Security function of the SourceCode SharePoint Extensions.</para> 
    ///</summary>
    public class K2SPSecurityFunctions
    {
        private WindowsIdentity _windowsIdentity;
        private WindowsImpersonationContext _windowsImpersonationContext;
        IIdentity _IIdentity = HttpContext.Current.User.Identity;


        /// <summary>
        /// Field initializer reads HttpContext.Current.User.Identity during construction, so this
        /// class can only be created while a web request is in progress; outside one the
        /// constructor throws.
        /// </summary>
        public K2SPSecurityFunctions()
        {

        }

        ///<summary>
        ///Impersonate the current contextual user in the HttpContext.Current.User.Identity object.
        ///</summary>
        public void ImpersonateContextualUser()
        {
            // Claims principals are skipped by type-name match and no impersonation happens for
            // them; only non-claims users are impersonated.
            if (!HttpContext.Current.User.GetType().ToString().ToLower().Contains("microsoft.identitymodel.claims.claimsprincipal"))
            {
                // The cast assumes a non-claims identity is a WindowsIdentity; any other identity
                // type throws InvalidCastException here.
                _windowsIdentity = (WindowsIdentity)HttpContext.Current.User.Identity;
                // The process now runs as the caller until Close is called, so pair every
                // ImpersonateContextualUser with Close, for example in a finally block.
                _windowsImpersonationContext = _windowsIdentity.Impersonate();
            }
        }

        public void Close()
        {
            // Null when impersonation was skipped or never requested, so Close is safe to call in
            // every case.
            if (_windowsImpersonationContext != null)
            {
                _windowsImpersonationContext.Undo();
            }
        }

    }
}
