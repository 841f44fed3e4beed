/*
 * Copies the ASP.NET request's user into WCF's authorization context, so a WCF service running
 * inside ASP.NET sees the same caller. When WCF calls Evaluate, the first policy adds the user's
 * identity under "Identities" and a claim set holding one name claim. The second policy stores the
 * whole principal under "Principal". Both do nothing when there is no current HttpContext.
 */
using System.Collections.Generic;
using System.IdentityModel.Claims;
using System.IdentityModel.Policy;
using System.Security.Principal;
using System.ServiceModel;
using System.Web;

namespace SourceCode.Services.Authentication
{
    public class HttpContextIdentityPolicy : IAuthorizationPolicy
    {
        public bool Evaluate(EvaluationContext evaluationContext, ref object state)
        {
            HttpContext context = HttpContext.Current;
            // HttpContext.Current is null outside an ASP.NET request, so nothing is added, but the
            // method still reports that it has finished.
            if (context != null)
            {
                evaluationContext.Properties["Identities"] = new List<IIdentity>() { context.User.Identity };
                Claim claim = Claim.CreateNameClaim(context.User.Identity.Name);
                ClaimSet claimSet = new DefaultClaimSet(new Claim[] { claim });
                evaluationContext.AddClaimSet(this, claimSet);
            }
            // Returning true tells WCF that this policy needs no further evaluation rounds.
            return true;
        }

        public ClaimSet Issuer
        {
            get { return ClaimSet.System; }
        }

        public string Id
        {
            get { return "CALRELIO HttpContextIdentityPolicy"; }
        }
    }

	public class HttpContextPrincipalPolicy : IAuthorizationPolicy
	{
		public bool Evaluate(EvaluationContext evaluationContext, ref object state)
		{
			HttpContext context = HttpContext.Current;
			if (context != null)
			{
				evaluationContext.Properties["Principal"] = context.User;
			}
			return true;
		}

		public ClaimSet Issuer
		{
			get { return ClaimSet.System; }
		}

		public string Id
		{
			get { return "CALRELIO HttpContextPrincipalPolicy"; }
		}
	}
}
