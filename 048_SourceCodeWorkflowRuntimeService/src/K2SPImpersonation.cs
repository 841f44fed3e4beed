using System;
using System.Security.Principal;
using System.Threading;

namespace SourceCode.Workflow.RuntimeServices.Functions
{
	/// <summary>
	/// Runs a delegate as the process identity, also swapping the thread principal when the caller
	/// holds a claims identity.
	/// </summary>
	public class K2SPImpersonation
	{
        public delegate void K2TokenSecurityMethod();

		public static void RunWithElevatedIdentity(K2TokenSecurityMethod method)
		{
			IPrincipal orginat = Thread.CurrentPrincipal;
			bool changePrincipal = false;
            try {
			
			// Decided before impersonating so the check sees the caller's own identity.
			changePrincipal = ((orginat != null) && (orginat.Identity != null) && IsClaimsIdentity(orginat.Identity));


            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (WindowsIdentity wI = WindowsIdentity.GetCurrent())
                {
                    //Switch the principal if the identity is claims based.
                    //This causes the hosting client to use windows athentication
                    //since it does not understand non-windows identities
                    if (changePrincipal)
                    {
                        // Claims principals are replaced with a Windows principal for the service
                        // identity because the hosting client only understands Windows identities.
                        Thread.CurrentPrincipal = new WindowsPrincipal(wI);
                    }

                    method();
                }
            }
            } finally {
                //Allways make sure to put the original principal back when done
                if (changePrincipal)
                {
                    // Only restored when it was changed, so a non-claims principal is never
                    // touched.
                    Thread.CurrentPrincipal = orginat;
                }
            }
		}
		
		private static bool IsClaimsIdentity(IIdentity identity)
		{
		    if (identity == null)
		    {
		        throw new ArgumentNullException("identity");
		    }
		
		    // True for a non-Windows identity with "Federation" authentication, or for any
		    // identity type whose name contains "claimsidentity".
		    return (string.Equals(identity.AuthenticationType, "Federation", StringComparison.OrdinalIgnoreCase) && !(identity is WindowsIdentity) || identity.GetType().ToString().ToLowerInvariant().Contains("claimsidentity"));
		}
  
	}
}
