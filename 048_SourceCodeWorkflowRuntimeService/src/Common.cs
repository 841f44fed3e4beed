/*
 * Shared helpers for the runtime functions. They look up named fields in workflow field
 * collections, ignoring case. They translate "issuer|user" names into the server's security-label
 * form before impersonating that user on an open connection. They also detect claims-based callers
 * from the current HTTP request. ImpersonateUserIfRequired is called by the client-event functions
 * right after they open a connection, and it relies on the label lookup.
 */
using System;
using System.Security.Principal;
using System.Web;
using Identity = System.Security.Principal.WindowsIdentity;
using SourceCode.Workflow.Client;
using Identity2 = System.Security.Principal.IIdentity;


namespace SourceCode.Workflow.RuntimeServices.Functions
{
    /// <summary>
    /// Common application agnostic functions
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Gets an XML field from a collection of CALRELIO fields as defined on a view or form
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="name"></param>
        /// <returns>A XMLField object</returns>
        public static XmlField GetXmlField(XmlFields fields, string name)
        {
            // A null or empty name returns null before the loop runs, so no field can match it.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            foreach (XmlField xmlfield in fields)
            {
                // Both names are trimmed and compared ignoring case, so " Amount " finds "amount";
                // the first match wins and null entries are skipped.
                if (xmlfield != null && string.Compare(xmlfield.Name.Trim(), name.Trim(), true) == 0)
                {
                    return xmlfield;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets an DataField field from a collection of CALRELIO fields as defined on a view or form
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="name"></param>
        /// <returns>A DataField object</returns>
        public static DataField GetDataField(DataFields fields, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            foreach (DataField datafield in fields)
            {
                // Same rule as GetXmlField: trimmed, case-insensitive, and the first match is
                // returned.
                if (datafield != null && string.Compare(datafield.Name.Trim(), name.Trim(), true) == 0)
                {
                    return datafield;
                }
            }

            return null;
        }

        //Impersonates as a CALRELIO user
        public static void ImpersonateUserIfRequired(ref Connection cnn, ref string userName)
        {
            if (!string.IsNullOrEmpty(userName))
            {
                // The caller's variable is updated through ref, so later code in the caller sees
                // the translated name.
                userName = ReplaceOriginalIssuerWithSecurityLabel(cnn, userName);
                // Impersonation is skipped when translation gave an empty name or when the
                // connection already runs as that user, compared ignoring case.
                if (userName != string.Empty && !cnn.User.FQN.Equals(userName, StringComparison.OrdinalIgnoreCase))
                {
                    cnn.ImpersonateUser(userName);
                }
            }
        }

        internal static string ReplaceOriginalIssuerWithSecurityLabel(Connection cnn, string userName)
        {
            if (!string.IsNullOrEmpty(userName) && userName.Contains("|"))
            {
                // Only the first two segments are used. "iss|jdoe" becomes "L:jdoe" when the
                // server maps iss to label L, or plain "jdoe" when no label comes back. Names
                // without '|' are returned unchanged.
                string[] fqn = userName.Split('|');

                string securityLabel = cnn.GetSecurityLabelFromOriginalIssuer(fqn[0]);
                if (string.IsNullOrEmpty(securityLabel))
                {
                    userName = fqn[1];
                }
                else
                {
                    userName = securityLabel + ":" + fqn[1];
                }
            }

            return userName;
        }

        public static string ReplaceOriginalIssuerWithSecurityLabel(string connectionString, string userName)
        {
            string retVal = string.Empty;
            // Opens a short-lived connection just for the lookup; the using block disposes it even
            // when Open or the lookup throws.
            using (Connection cnn = new Connection())
            {
                ConnectionSetup cSetup = new ConnectionSetup();
                cSetup.ConnectionString = connectionString;
                cnn.Open(cSetup);
                retVal = ReplaceOriginalIssuerWithSecurityLabel(cnn, userName);
                cnn.Close();
            }

            return retVal;

        }
        /// <summary>
        /// returns if this is a claims authentication header. returns false if windows authentication
        /// </summary>
        public static bool IsClaims
        {
            get
            {
                // Needs an active HTTP request, since HttpContext.Current is dereferenced without
                // a null check; a request with no User yields false.
                return HttpContext.Current.User != null && IsClaimsIdentity(HttpContext.Current.User.Identity); 
            }
        }
        /// <summary>
        /// Determines if Request User is claims
        /// </summary>
        /// <param name="identity"></param>
        /// <returns></returns>

        private static bool IsClaimsIdentity(Identity2 identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }
            // True when the authentication type is Federation on a non-Windows identity, or when
            // the identity's full type name contains "claimsidentity" in any case.
            return (identity.AuthenticationType.Equals("Federation", StringComparison.OrdinalIgnoreCase) && !(identity is Identity)) ||  identity.GetType().ToString().ToLowerInvariant().Contains("claimsidentity");
        }

        /// <summary>
        /// Gets the FQN label of the user
        /// </summary>
        /// <param name="userName">user name</param>
        /// <returns> user Label</returns>
        public static string GetFQNLabel(string userName)
        {
            SourceCode.Hosting.Server.Interfaces.FQName fqn = null;
            // Parses the name into an FQName and returns only its Label.
            fqn = new SourceCode.Hosting.Server.Interfaces.FQName(userName);
            return fqn.Label;
        }
    }
}
