/*
 * Lists the current realm's issuers flagged UseForLogin and sends the browser to the chosen
 * issuer's sign-in message. On first load, no issuers shows a single "None" entry and exactly one
 * redirects at once. Several issuers are bound to a drop-down that posts back when the selection
 * changes. Errors during first load are written into the response as plain text.
 */
using System;
using System.IdentityModel.Services;
using System.Linq;
using SourceCode.Security.Claims.Web.Shared;

namespace SourceCode.Security.Claims.Web._trust
{
    public partial class debuglogin : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!Page.IsPostBack)
                {
                    var issuers = ConnectionClass.GetClaimsManagement().GetRealm(FederatedAuthentication.WSFederationAuthenticationModule.Realm).Issuers.Where(iss => iss.UseForLogin == true).ToList();

                    if (issuers.Count().Equals(0))
                        ddlIssuers.Items.Add("None");

                    else if (issuers.Count().Equals(1))
                        RedirectToSts(issuers.First().IssuerName);

                    else
                    {
                        ddlIssuers.DataSource = issuers;
                        ddlIssuers.DataTextField = "Name";
                        ddlIssuers.DataValueField = "IssuerName";
                        ddlIssuers.DataBind();
                        ddlIssuers.AutoPostBack = true;

                        // The blank entry at index 0 is the initial selection, and the change
                        // handler ignores index 0, so choosing it does nothing.
                        ddlIssuers.Items.Insert(0, " ");
                        ddlIssuers.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Response.Write(ex.Message);
            }
        }

        protected void ddlIssuers_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ddlIssuers.SelectedIndex > 0)
            {
                RedirectToSts(ddlIssuers.SelectedValue);
            }
        }

        private void RedirectToSts(string issuerName)
        {
            // The realm is looked up again for the chosen issuer, this time with single sign-out
            // enabled.
            var claimsSettings = new ConfiguredClaims(ConnectionClass.GetClaimsManagement().GetRealm(FederatedAuthentication.WSFederationAuthenticationModule.Realm, issuerName), enableSingleSignOut: true);
            var returnUrl = Request["ReturnUrl"];
            Response.Redirect(claimsSettings.GetSignInMessage());
        }
    }
}
