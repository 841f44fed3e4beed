/*
 * Writes the identity-claims configuration (issuers, claim types, mappings, realms, audiences and
 * realm-issuer links) into the [Identity] tables reached through [HOSTSERVERCONNECTIONSTRING].
 * Populate reads the ClaimsType parameter first. Execute then refreshes the [IDENTITY_WS],
 * [IDENTITY_RT] and [IDENTITY_DE] variables, turns either the built-in XML or a generated
 * Identity-realm XML into ClaimsConfig objects and runs their scripts one at a time. Each script
 * has its variables replaced and its ID tokens resolved against the database. Extra audience URIs
 * are then added for the other site bindings, and the claim tables are logged.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Actions.Security;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using ClaimsConfig = SourceCode.Install.Package.Actions.Security.ClaimsConfig;
using DBQuery = SourceCode.Install.SQL.DBQuery;

namespace SourceCode.Install.Package.Actions.K2
{
    /// <summary>
    /// Installer action with two modes chosen by the ClaimsType target value. All database work
    /// goes through DBQuery and every setting comes from the shared variable Store, so the action
    /// depends on earlier steps having set those variables.
    /// </summary>
    public class DoClaimsConfig : SimpleAction
    {
        /// <summary>
        /// One required string parameter, ClaimsType, with "General" as its default; Populate
        /// parses it into _claimsType.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; }
        = new TargetParameterCollection
        {
            new TargetParameter(Constants.ClaimsType, true) { DesiredvalueType = DesiredValueType.String, Required = true, DefaultValue = "General" },
        };

        /// <summary>
        /// Holds the parameter name, so the declaration and the lookup in Populate use the same
        /// key.
        /// </summary>
        private class Constants
        {
            public const string ClaimsType = "ClaimsType";
        }

        /// <summary>
        /// Elements run in document order, and later ones find earlier rows through
        /// [FINDID:schema|table&gt;column=value&amp;column=value] tokens; reordering can make a
        /// lookup resolve to 0. [LASTID:Identity|ClaimRealm] takes MAX(ID) of ClaimRealm when its
        /// element runs, right after the ViewFlow realm element. Inside a FINDID value, a nested
        /// FINDID writes ':', '&gt;', '|' and '=' as '$', '%', '^' and '*' so the outer split
        /// leaves it whole. A FINDID that finds no row becomes 0, which conditions test with "=0"
        /// or "=!0".
        /// </summary>
        private const string ClaimsConfigData = "<claims> <ClaimIssuer Name=\"K2 Windows STS\" Issuer=\"WindowsSTS\" ThumbPrint=\"[STS_THUMBPRINT]\" Description=\"Windows Authentication\" Uri=\"[K2SITEURL_SSL]/Identity/sts/Windows/wsfed\" UseForLogin=\"1\" Condition=\"[USRMGRTYPE]=UMTYPE_ADUM\" /><ClaimIssuer Name=\"K2 Windows STS\" Issuer=\"WindowsSTS\" ThumbPrint=\"[STS_THUMBPRINT]\" Description=\"Windows Authentication\" Uri=\"[K2SITEURL_SSL]/Identity/sts/Windows/wsfed\" UseForLogin=\"0\" Condition=\"[USRMGRTYPE]=UMTYPE_SQLUM\" /><ClaimIssuer Name=\"K2 Forms STS\" Issuer=\"FormsSTS\" ThumbPrint=\"[STS_THUMBPRINT]\" Description=\"Forms Authentication\" Uri=\"[K2SITEURL_SSL]/Identity/sts/Forms/wsfed\" UseForLogin=\"0\" Condition=\"[USRMGRTYPE]=UMTYPE_ADUM\" /><ClaimIssuer Name=\"K2 Forms STS\" Issuer=\"FormsSTS\" ThumbPrint=\"[STS_THUMBPRINT]\" Description=\"Forms Authentication\" Uri=\"[K2SITEURL_SSL]/Identity/sts/Forms/wsfed\" UseForLogin=\"1\" Condition=\"[USRMGRTYPE]=UMTYPE_SQLUM\" /><ClaimType ClaimType=\"IdentityClaim\" /><ClaimType ClaimType=\"IdentityProviderClaim\" /><ClaimType ClaimType=\"RoleClaim\" /><ClaimType ClaimType=\"SecurityLabelClaim\" /><ClaimTypeMapping IssuerID=\"[FINDID:Identity|ClaimIssuer&gt;Uri=[K2SITEURL_SSL]/Identity/sts/Windows/wsfed]\" SecurityLabel=\"K2\" ClaimTypeInfo=\"1\" NameIdentityIssuer=\"urn:office:idp:activedirectory\" GroupSPSTSRSTR=\"c:0+.w\" UserSPSTSRSTR=\"i:0#.w\" Condition=\"[USRMGRTYPE]=UMTYPE_ADUM\" /><ClaimTypeMapping IssuerID=\"[FINDID:Identity|ClaimIssuer&gt;Uri=[K2SITEURL_SSL]/Identity/sts/Windows/wsfed]\" SecurityLabel=\"K2\" ClaimTypeInfo=\"1\" NameIdentityIssuer=\"NULL\" GroupSPSTSRSTR=\"NULL\" UserSPSTSRSTR=\"NULL\" Condition=\"[USRMGRTYPE]=UMTYPE_ADUM&amp;[FINDID:Identity|ClaimTypeMapping&gt;SecurityLabel=K2&amp;NameIdentityIssuer=NULL]=0\" /><ClaimTypeMapping IssuerID=\"[FINDID:Identity|ClaimIssuer&gt;Uri=[K2SITEURL_SSL]/Identity/sts/Forms/wsfed]\" SecurityLabel=\"K2SQL\" ClaimTypeInfo=\"0\" NameIdentityIssuer=\"NULL\" GroupSPSTSRSTR=\"NULL\" UserSPSTSRSTR=\"NULL\" Condition=\"[USRMGRTYPE]=UMTYPE_SQLUM\" /><ClaimTypeMap ClaimTypeMappingID=\"[FINDID:Identity|ClaimTypeMapping&gt;SecurityLabel=K2&amp;NameIdentityIssuer=urn:office:idp:activedirectory]\" ClaimMappingType=\"IdentityClaim\" OriginalIssuer=\"AD AUTHORITY\" ClaimType=\"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name\" ClaimValue=\"NULL\" Condition=\"[USRMGRTYPE]=UMTYPE_ADUM\" /><ClaimTypeMap ClaimTypeMappingID=\"[FINDID:Identity|ClaimTypeMapping&gt;SecurityLabel=K2&amp;NameIdentityIssuer=urn:office:idp:activedirectory]\" ClaimMappingType=\"IdentityProviderClaim\" OriginalIssuer=\"WindowsSTS\" ClaimType=\"http://schemas.microsoft.com/identity/claims/identityprovider\" ClaimValue=\"WindowsSTS\" Condition=\"[USRMGRTYPE]=UMTYPE_ADUM\" /><ClaimTypeMap ClaimTypeMappingID=\"[FINDID:Identity|ClaimTypeMapping&gt;SecurityLabel=K2&amp;NameIdentityIssuer=NULL&amp;IssuerID=FINDID$Identity^ClaimIssuer%Uri*[K2SITEURL_SSL]/Identity/sts/Windows/wsfed]\" ClaimMappingType=\"IdentityClaim\" OriginalIssuer=\"Windows\" ClaimType=\"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name\" ClaimValue=\"NULL\" Condition=\"[USRMGRTYPE]=UMTYPE_ADUM&amp;[CLAIMS_CONFIGURED]=false\" /><ClaimTypeMap ClaimTypeMappingID=\"[FINDID:Identity|ClaimTypeMapping&gt;SecurityLabel=K2&amp;NameIdentityIssuer=NULL&amp;IssuerID=FINDID$Identity^ClaimIssuer%Uri*[K2SITEURL_SSL]/Identity/sts/Windows/wsfed]\" ClaimMappingType=\"IdentityClaim\" OriginalIssuer=\"Windows\" ClaimType=\"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name\" ClaimValue=\"NULL\" Condition=\"[CLAIMS_CONFIGURED]=true&amp;[FINDID:Identity|ClaimTypeMapping&gt;SecurityLabel=K2&amp;NameIdentityIssuer=NULL&amp;IssuerID=FINDID$Identity^ClaimIssuer%Uri*[K2SITEURL_SSL]/Identity/sts/Windows/wsfed]=!0\" /><ClaimTypeMap ClaimTypeMappingID=\"[FINDID:Identity|ClaimTypeMapping&gt;SecurityLabel=K2SQL&amp;NameIdentityIssuer=NULL]\" ClaimMappingType=\"IdentityClaim\" OriginalIssuer=\"FormsSTS\" ClaimType=\"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name\" ClaimValue=\"NULL\" Condition=\"[USRMGRTYPE]=UMTYPE_SQLUM\" /><ClaimTypeMap ClaimTypeMappingID=\"[FINDID:Identity|ClaimTypeMapping&gt;SecurityLabel=K2SQL&amp;NameIdentityIssuer=NULL]\" ClaimMappingType=\"IdentityProviderClaim\" OriginalIssuer=\"FormsSTS\" ClaimType=\"http://schemas.microsoft.com/identity/claims/identityprovider\" ClaimValue=\"FormsSTS\" Condition=\"[USRMGRTYPE]=UMTYPE_SQLUM\" /><ClaimTypeMap ClaimTypeMappingID=\"[FINDID:Identity|ClaimTypeMapping&gt;SecurityLabel=K2SQL&amp;NameIdentityIssuer=NULL]\" ClaimMappingType=\"SecurityLabelClaim\" OriginalIssuer=\"FormsSTS\" ClaimType=\"http://schemas.K2.com/identity/claims/securitylabelname\" ClaimValue=\"NULL\" Condition=\"[USRMGRTYPE]=UMTYPE_SQLUM\" /><ClaimRealm RealmUri=\"[IDENTITY_WS]/ViewFlow/\" HomeRealm=\"NULL\" Freshness=\"NULL\" SignOutReplyUri=\"NULL\" ReplyUri=\"/ViewFlow/\" PersistentCookiesOnPassiveRedirects=\"1\" /><ClaimAudience RealmID=\"[LASTID:Identity|ClaimRealm]\" AudienceUri=\"[IDENTITY_WS]/ViewFlow/\" /><ClaimRealmIssuer IssuerID=\"[FINDID:Identity|ClaimIssuer&gt;Uri=[K2SITEURL_SSL]/Identity/sts/Windows/wsfed]\" RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/ViewFlow/]\" Condition=\"[USRMGRTYPE]=UMTYPE_ADUM&amp;[VIEWFLOW_LEGACY_AUTH]=!Forms\" /><ClaimRealmIssuer IssuerID=\"[FINDID:Identity|ClaimIssuer&gt;Uri=[K2SITEURL_SSL]/Identity/sts/Forms/wsfed]\" RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/ViewFlow/]\" Condition=\"[USRMGRTYPE]=UMTYPE_SQLUM\" /><ClaimRealmIssuer IssuerID=\"[FINDID:Identity|ClaimIssuer&gt;Uri=[K2SITEURL_SSL]/Identity/sts/Forms/wsfed]\" RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/ViewFlow/]\" Condition=\"[USRMGRTYPE]=UMTYPE_ADUM&amp;[VIEWFLOW_LEGACY_AUTH]=Forms&amp;[TRUSTFOUND_VIEWFLOW]=false\" /><ClaimRealm RealmUri=\"[IDENTITY_WS]/Runtime/\" HomeRealm=\"NULL\" Freshness=\"NULL\" SignOutReplyUri=\"NULL\" ReplyUri=\"/Runtime/\" PersistentCookiesOnPassiveRedirects=\"1\" /><ClaimRealmIssuer IssuerID=\"[FINDID:Identity|ClaimIssuer&gt;Uri=[K2SITEURL_SSL]/Identity/sts/Windows/wsfed]\" RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/Runtime/]\" Condition=\"[USRMGRTYPE]=UMTYPE_ADUM&amp;[RUNTIME_LEGACY_AUTH]=!Forms&amp;[RUNTIME_LEGACY_AUTH]=!None\" /><ClaimRealmIssuer IssuerID=\"[FINDID:Identity|ClaimIssuer&gt;Uri=[K2SITEURL_SSL]/Identity/sts/Forms/wsfed]\" RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/Runtime/]\" Condition=\"[USRMGRTYPE]=UMTYPE_SQLUM\" /><ClaimRealmIssuer IssuerID=\"[FINDID:Identity|ClaimIssuer&gt;Uri=[K2SITEURL_SSL]/Identity/sts/Forms/wsfed]\" RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/Runtime/]\" Condition=\"[USRMGRTYPE]=UMTYPE_ADUM&amp;[RUNTIME_LEGACY_AUTH]=Forms&amp;[TRUSTFOUND_RUNTIME]=false\" /><ClaimAudience RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/Runtime/]\" AudienceUri=\"[IDENTITY_WS]/Runtime/\" /><ClaimRealm RealmUri=\"[IDENTITY_WS]/Designer/\" HomeRealm=\"NULL\" Freshness=\"NULL\" SignOutReplyUri=\"NULL\" ReplyUri=\"/Designer/\" PersistentCookiesOnPassiveRedirects=\"1\" /><ClaimRealmIssuer IssuerID=\"[FINDID:Identity|ClaimIssuer&gt;Uri=[K2SITEURL_SSL]/Identity/sts/Windows/wsfed]\" RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/Designer/]\" Condition=\"[USRMGRTYPE]=UMTYPE_ADUM&amp;[DESIGNER_LEGACY_AUTH]=!Forms&amp;[DESIGNER_LEGACY_AUTH]=!None\" /><ClaimRealmIssuer IssuerID=\"[FINDID:Identity|ClaimIssuer&gt;Uri=[K2SITEURL_SSL]/Identity/sts/Forms/wsfed]\" RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/Designer/]\" Condition=\"[USRMGRTYPE]=UMTYPE_SQLUM\" /><ClaimRealmIssuer IssuerID=\"[FINDID:Identity|ClaimIssuer&gt;Uri=[K2SITEURL_SSL]/Identity/sts/Forms/wsfed]\" RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/Designer/]\" Condition=\"[USRMGRTYPE]=UMTYPE_ADUM&amp;[DESIGNER_LEGACY_AUTH]=Forms&amp;[TRUSTFOUND_DESIGNER]=false\" /><ClaimAudience RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/Designer/]\" AudienceUri=\"[IDENTITY_WS]/Designer/\" /></claims>";
        /// <summary>
        /// Set only by Populate; if Populate never runs it keeps the enum default, General.
        /// </summary>
        private DoClaimsConfig.ClaimsType _claimsType;

        /// <summary>
        /// Builds the Identity-mode document: one realm, then its audiences, then its realm-issuer
        /// links, in the order RunClaimsConfigurations must insert them. The audience and issuer
        /// FINDID lookups need the realm row to exist already.
        /// </summary>
        private string SetupIdentityClaimsConfigData()
        {
            var identityClaimsConfigData = new StringBuilder();
            identityClaimsConfigData.AppendLine("<claims>");
            identityClaimsConfigData.Append(SetupIdentityClaimRealm());
            identityClaimsConfigData.Append(SetupIdentityClaimAudiences());
            identityClaimsConfigData.Append(SetupIdentityClaimRealmIssuers());
            identityClaimsConfigData.AppendLine("</claims>");
            return identityClaimsConfigData.ToString();
        }

        /// <summary>
        /// A single ClaimRealm element for "[IDENTITY_WS]/Identity/"; the other two Setup methods
        /// find it by that RealmUri.
        /// </summary>
        private string SetupIdentityClaimRealm()
        {
            var claimRealmString = new StringBuilder();
            claimRealmString.AppendLine("<ClaimRealm RealmUri=\"[IDENTITY_WS]/Identity/\" HomeRealm=\"NULL\" Freshness=\"NULL\" SignOutReplyUri=\"NULL\" ReplyUri=\"/Identity/\" PersistentCookiesOnPassiveRedirects=\"1\" />");
            return claimRealmString.ToString();
        }

        /// <summary>
        /// Three audiences under the Identity realm: the realm URI itself plus the OAuth 2
        /// authorize and token endpoints below it.
        /// </summary>
        private string SetupIdentityClaimAudiences()
        {
            var claimAudienceString = new StringBuilder();
            claimAudienceString.AppendLine("<ClaimAudience RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/Identity/]\" AudienceUri=\"[IDENTITY_WS]/Identity/\" />");
            claimAudienceString.AppendLine("<ClaimAudience RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/Identity/]\" AudienceUri=\"[IDENTITY_WS]/Identity/Authorize/OAuth/2/\" />");
            claimAudienceString.AppendLine("<ClaimAudience RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/Identity/]\" AudienceUri=\"[IDENTITY_WS]/Identity/Token/OAuth/2/\" />");
            return claimAudienceString.ToString();
        }

        /// <summary>
        /// Links the Identity realm to the same issuers that the primary Runtime realm already
        /// uses, so both realms accept tokens from the same issuers.
        /// </summary>
        private string SetupIdentityClaimRealmIssuers()
        {
            // The primary URL comes from [PRIMARY_RUNTIME], or from [PRIMARY_WORKSPACE] when the
            // first is empty or whitespace.
            var primaryEnvironmentApps = Store.GetVariable("[PRIMARY_RUNTIME]");
            if (string.IsNullOrWhiteSpace(primaryEnvironmentApps))
            {
                primaryEnvironmentApps = Store.GetVariable("[PRIMARY_WORKSPACE]");
            }
            var hostServerConnectionString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");
            var realmIdentityIdString = DBQuery.RunQuery("SELECT [ID] FROM [Identity].[ClaimRealm] WHERE [RealmUri] = @RealmUri", hostServerConnectionString, 5, true, System.Data.CommandType.Text, new SqlParameter("RealmUri", $"{primaryEnvironmentApps}/Runtime/")).FirstResult;
            // If no realm ID was found, the second query is skipped and the issuer list is empty,
            // which leads to the fallback branch below.
            var issuersList = string.IsNullOrWhiteSpace(realmIdentityIdString) ? Array.Empty<string>() : DBQuery.RunQuery("SELECT IssuerID FROM [Identity].[ClaimRealmIssuer] WHERE RealmID = @RealmID", hostServerConnectionString, 5, true, System.Data.CommandType.Text, new SqlParameter("RealmID", realmIdentityIdString)).Select(x => x["IssuerID"]);
            var claimsRealmIssuerString = new StringBuilder();
            // Each existing issuer ID is written as a literal IssuerID, with the same Active
            // Directory user-manager condition the Windows fallback row carries.
            if (issuersList.Any())
            {
                foreach (var issuer in issuersList)
                {
                    claimsRealmIssuerString.AppendLine("<ClaimRealmIssuer IssuerID=\"" + issuer + "\" RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/Identity/]\" Condition=\"[USRMGRTYPE]=UMTYPE_ADUM\" />");
                }
            }
            else
            {
                // Fallback with no existing issuers to copy. These three FINDID-based rows follow
                // the same pattern as the Designer realm rules in ClaimsConfigData.
                claimsRealmIssuerString.AppendLine("<ClaimRealmIssuer IssuerID=\"[FINDID:Identity|ClaimIssuer&gt;Uri=[K2SITEURL_SSL]/Identity/sts/Windows/wsfed]\" RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/Identity/]\" Condition=\"[USRMGRTYPE]=UMTYPE_ADUM\" />");
                claimsRealmIssuerString.AppendLine("<ClaimRealmIssuer IssuerID=\"[FINDID:Identity|ClaimIssuer&gt;Uri=[K2SITEURL_SSL]/Identity/sts/Forms/wsfed]\" RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/Identity/]\" Condition=\"[USRMGRTYPE]=UMTYPE_SQLUM\" />");
                claimsRealmIssuerString.AppendLine("<ClaimRealmIssuer IssuerID=\"[FINDID:Identity|ClaimIssuer&gt;Uri=[K2SITEURL_SSL]/Identity/sts/Forms/wsfed]\" RealmID=\"[FINDID:Identity|ClaimRealm&gt;RealmUri=[IDENTITY_WS]/Identity/]\" Condition=\"[USRMGRTYPE]=UMTYPE_ADUM&amp;[DESIGNER_LEGACY_AUTH]=Forms&amp;[TRUSTFOUND_DESIGNER]=false\" />");
            }
            return claimsRealmIssuerString.ToString();
        }

        /// <summary>
        /// Runs the full sequence in order. Any exception is logged and rethrown, so the action
        /// either throws or returns true.
        /// </summary>
        public override bool Execute()
        {
            try
            {
                // Must run first: the XML tokens and ConfigureAdditionalAudienceUris both read
                // [IDENTITY_WS], [IDENTITY_RT] and [IDENTITY_DE], which this sets.
                EnsureIdVars();
                DoAllClaimsConfig();
                //Additional Audience Uris for post auth redirect have to be configured when there are multiple audience urls
                ConfigureAdditionalAudienceUris();
                LogCurrentClaims();
            }
            catch (Exception ex)
            {
                // The full exception text is logged before rethrowing, so the installer still sees
                // the failure.
                Log.WriteError($"Could not do claims injections: {ex}");
                throw;
            }

            return true;
        }
        /// <summary>
        /// Picks the XML source for the parsed ClaimsType and passes the parsed configs to
        /// RunClaimsConfigurations.
        /// </summary>
        private void DoAllClaimsConfig()
        {
            switch (_claimsType)
            {
                case ClaimsType.General:
                    {
                        // When [PRESERVE_CLAIMS_WS] is "true" in any casing, the General injection
                        // is skipped entirely.
                        if (!Store.GetVariable("[PRESERVE_CLAIMS_WS]").Equals("true", StringComparison.OrdinalIgnoreCase))
                        {
                            var document = new XmlDocument();
                            document.LoadXml(ClaimsConfigData);
                            // Each child element of <claims> becomes one ClaimsConfig, kept in
                            // document order for the token rules described on ClaimsConfigData.
                            var claimsConfs = document.DocumentElement.ChildNodes.Cast<XmlNode>().Select(node => new ClaimsConfig(node)).ToList();

                            Log.Write("Configuring claims.");
                            RunClaimsConfigurations(claimsConfs);
                        }
                        else
                        {
                            Log.Write("General Claims configurations are preserved.");
                        }
                        break;
                    }
                case ClaimsType.Identity:
                    {
                        var document = new XmlDocument();
                        // XmlDocument decodes the "&gt;" in the generated strings to '>', which
                        // ReplaceIDTokens later splits on.
                        document.LoadXml(SetupIdentityClaimsConfigData());
                        var claimsConfs = document.DocumentElement.ChildNodes.Cast<XmlNode>().Select(node => new ClaimsConfig(node)).ToList();

                        Log.Write("Configuring Identity claims.");
                        RunClaimsConfigurations(claimsConfs);
                        break;
                    }
                // Reached when Enum.TryParse accepted a number that is not a defined member, for
                // example "5". It only logs, so Execute still continues to the audience step.
                default:
                    Log.WriteError($"No ClaimsType specified in Action.");
                    break;
            }
        }

        /// <summary>
        /// Returns a comma-joined list of the [K2SITENAME] site URLs, leaving out any URL equal to
        /// [IDENTITY_WS] (case-insensitive) and any without "http". Default ports are stripped by
        /// the web helper. It returns an empty string when nothing remains.
        /// </summary>
        private static string GetAdditionalAudienceUrls()
        {
            var k2WebsiteName = Store.GetVariable("[K2SITENAME]");
            var identityUrl = Store.GetVariable("[IDENTITY_WS]");
            var additionalBindingString = new StringBuilder();
            // The exclusion compares the URL before the default port is removed, so a binding only
            // drops out when it matches [IDENTITY_WS] exactly apart from case.
            IIS7WebFunctions.ListSiteURLs(k2WebsiteName).Where(url => !url.Equals(identityUrl, StringComparison.InvariantCultureIgnoreCase) && url.Contains("http")).ToList().ForEach(addBinding =>
            {
                additionalBindingString.Append(SourceCode.Install.Web.Helper.RemoveDefaultPortFromUrl(addBinding) + ",");
            });
            var additionalAudienceUrlsString = additionalBindingString.ToString().TrimEnd(',');
            return additionalAudienceUrlsString;
        }

        /// <summary>
        /// Adds each extra binding as an audience of the ViewFlow, Runtime and Designer realms, so
        /// sign-in can redirect back to those hosts.
        /// </summary>
        private static void ConfigureAdditionalAudienceUris()
        {
            Log.Write("Start.");

            var additionalUrlsString = GetAdditionalAudienceUrls();
            // No other bindings means there is nothing to add, so the method returns before
            // touching the database.
            if (string.IsNullOrEmpty(additionalUrlsString))
            {
                return;
            }

            Log.Write(string.Format("{0}: {1}", "Additional URLs for Audience URLs", additionalUrlsString));

            // The string from GetAdditionalAudienceUrls is split back into the individual URLs.
            var additionalUrls = additionalUrlsString.Split(',');
            var absolutePath = "/ViewFlow/";
            var realmUrl = Store.GetVariable("[IDENTITY_WS]") + absolutePath;
            AddAudienceUris(realmUrl, additionalUrls, absolutePath);
            absolutePath = "/Runtime/";
            // The Runtime realm is looked up under [IDENTITY_RT] when that is set and under
            // [IDENTITY_WS] otherwise; Designer does the same with [IDENTITY_DE]. If no realm row
            // has that exact URI, AddAudienceUris skips it.
            realmUrl = (!string.IsNullOrEmpty(Store.GetVariable("[IDENTITY_RT]")) ? Store.GetVariable("[IDENTITY_RT]") : Store.GetVariable("[IDENTITY_WS]")) + absolutePath;
            AddAudienceUris(realmUrl, additionalUrls, absolutePath);
            absolutePath = "/Designer/";
            realmUrl = (!string.IsNullOrEmpty(Store.GetVariable("[IDENTITY_DE]")) ? Store.GetVariable("[IDENTITY_DE]") : Store.GetVariable("[IDENTITY_WS]")) + absolutePath;
            AddAudienceUris(realmUrl, additionalUrls, absolutePath);
            Log.Write("Done.");
        }

        /// <summary>
        /// For each URL it adds "&lt;url&gt;&lt;absolutePath&gt;" as an audience of the realm whose
        /// RealmUri equals realmUrl. Existing audiences are left alone, and a failing insert is
        /// logged without stopping the others.
        /// </summary>
        private static void AddAudienceUris(string realmUrl, string[] audienceUrls, string absolutePath)
        {
            Log.Write($"Start for {realmUrl}");
            var hostServerConnectionString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");

            // A realm is required because the audience rows reference its ID; with no match the
            // method logs and returns.
            var dbResults = DBQuery.RunQuery("SELECT [Identity].ClaimRealm.ID FROM [Identity].ClaimRealm WHERE [RealmUri] = @RealmUri", hostServerConnectionString, 5, true, System.Data.CommandType.Text, new SqlParameter("RealmUri", realmUrl));
            var realmId = dbResults.FirstResult;
            if (string.IsNullOrEmpty(realmId))
            {
                Log.Write($"No realm ID found for {realmUrl}. Skipping.");
                return;
            }

            foreach (var url in audienceUrls)
            {
                var completeAudienceUrl = url + absolutePath;
                // IF NOT EXISTS makes reruns harmless: an audience already present for this realm
                // is not inserted again. The new row's ID comes from the GETID token, which is
                // resolved before the query runs.
                var sqlQuery = "IF NOT EXISTS (select 1 from [Identity].[ClaimAudience] WHERE [AudienceUri] = @CompleteAudienceUrl AND [RealmID] = @RealmId ) BEGIN "
                    + ClaimsConfig.GetIdentityInsertString("ClaimAudience", "INSERT [Identity].[ClaimAudience] ([ID], [RealmID], [AudienceUri]) VALUES ([GETID:Identity|ClaimAudience], @RealmId, @CompleteAudienceUrl) ")
                    + "END ";
                // Variables are replaced first, then ReplaceIDTokens turns
                // [GETID:Identity|ClaimAudience] into MAX(ID)+1; an empty table gives 1.
                // @CompleteAudienceUrl and @RealmId stay as SQL parameters.
                var tokenizedScript = ReplaceIDTokens(Store.Variables.ReplaceVariables(sqlQuery, false), hostServerConnectionString);

                try
                {
                    DBQuery.RunQuery(tokenizedScript, hostServerConnectionString, 5, true, System.Data.CommandType.Text, new SqlParameter("CompleteAudienceUrl", completeAudienceUrl), new SqlParameter("RealmId", realmId));
                    // DBQuery reports some failures through LastException instead of throwing;
                    // this turns them into an exception so the catch below logs them.
                    if (!string.IsNullOrEmpty(DBQuery.LastException))
                    {
                        throw new Exception(DBQuery.LastException);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged, so one bad URL does not stop the remaining audiences
                    // or realms.
                    Log.WriteError("Error running claims config script: " + ex);
                }
            }
        }

        /// <summary>
        /// Replaces every bracketed token with a colon (upper-cased internally) by an integer ID
        /// from the database and returns the script. Tokens without a colon, such as column names,
        /// are left as they are. GETID adds 1 to the ID, BEFORELASTID subtracts 1, and any other
        /// prefix such as LASTID uses it unchanged.
        /// </summary>
        private static string ReplaceIDTokens(string script, string connectionstring)
        {
            // Matches '[' and ']' around non-whitespace, so "[Identity].[ClaimAudience]" is one
            // match; after trimming it has no colon and is skipped.
            var matches = Regex.Matches(script, "\\[\\S+]");

            //create list to get out of collection
            var tokenList = matches.Cast<Match>().Select(match => match.Value).ToList();
            foreach (var token in tokenList)
            {
                // Upper-casing also applies to the lookup values, so
                // "[GETID:Identity|ClaimAudience]" becomes the parts "GETID" and
                // "IDENTITY|CLAIMAUDIENCE".
                var tokenParts = token.ToUpper().Trim('[', ']').Split(':');
                // A token with no colon is not an ID token and stays in the script unchanged.
                if (tokenParts.Length <= 1)
                {
                    continue;
                }

                // For non-FINDID tokens the default query is MAX(ID) of "[schema].[table]". Any
                // ']' in a name is doubled to keep the bracketed identifier intact.
                var tableParts = tokenParts[1].Split('|');
                var queryTable = $"[{tableParts[0].Replace("]", "]]")}].[{tableParts[1].Replace("]", "]]")}]";
                var queryString = $"SELECT MAX(ID) FROM {queryTable}";
                var queryParameters = new List<SqlParameter>();

                //combine all split parts incase query includes colons.
                if (tokenParts.Length > 2)
                {
                    for (var i = 2; i < tokenParts.Length; i++)
                    {
                        tokenParts[1] = tokenParts[1] + ":" + tokenParts[i];
                    }
                }

                // A FINDID token becomes "SELECT ID FROM [schema].[table] WHERE ..." built from
                // its '&'-separated column=value pairs. This replaces the MAX(ID) query.
                if (tokenParts[0].Equals("FINDID"))
                {
                    var selectString = tokenParts[1].Split('>');
                    queryTable = $"[{selectString[0].Split('|')[0]}].[{selectString[0].Split('|')[1]}]";
                    var queryConstraints = selectString[1].Split('&');
                    var conditionList = new List<string[]>();

                    foreach (var queryConstraint in queryConstraints)
                    {
                        // Example: "SECURITYLABEL=K2&NAMEIDENTITYISSUER=NULL" gives the pairs
                        // [SECURITYLABEL, K2] and [NAMEIDENTITYISSUER, NULL].
                        var splitConstraint = queryConstraint.Split('=');
                        for (var i = 0; i < splitConstraint.Length; i++)
                        {
                            if (splitConstraint[i].StartsWith("FINDID"))
                            {
                                // Decodes a nested lookup ('$'→':', '%'→'>', '^'→'|', '*'→'=') and
                                // resolves it recursively, so the column is compared with the ID
                                // that lookup returns.
                                var recursiveFindId = "[" + splitConstraint[i].Replace('$', ':').Replace('%', '>').Replace('^', '|').Replace('*', '=') + "]";
                                splitConstraint[i] = ReplaceIDTokens(recursiveFindId, connectionstring);
                            }
                        }

                        conditionList.Add(splitConstraint);
                    }

                    var sb = new StringBuilder();
                    sb.AppendFormat("SELECT ID FROM {0} WHERE ", queryTable);
                    foreach (var conditionSplit in conditionList)
                    {
                        // The literal value NULL becomes "IS NULL", because "= NULL" would never
                        // match in SQL.
                        if (conditionSplit[1] == "NULL")
                        {
                            sb.AppendFormat("{0} IS NULL", conditionSplit[0]);
                        }
                        else
                        {
                            // Other values become numbered parameters (@ConditionValue0,
                            // @ConditionValue1, ...) instead of being placed in the SQL text.
                            var parameterName = "ConditionValue" + queryParameters.Count;
                            sb.AppendFormat("{0} = @{1}", conditionSplit[0], parameterName);
                            queryParameters.Add(new SqlParameter(parameterName, conditionSplit[1]));
                        }
                        // Joins conditions with AND. The two pairs above produce "SECURITYLABEL =
                        // @ConditionValue0 AND NAMEIDENTITYISSUER IS NULL".
                        if (conditionSplit != conditionList.Last())
                        {
                            sb.Append(" AND ");
                        }
                    }

                    queryString = sb.ToString();
                }

                // Only the first column of the first row is used. No row, or a non-numeric value,
                // falls to 0 below.
                var id = DBQuery.RunQuery(queryString, connectionstring, 5, true, System.Data.CommandType.Text, queryParameters.ToArray()).FirstResult;

                int idAsInt;
                //set to 0 if false to default to first item in table
                if (!int.TryParse(id, out idAsInt))
                {
                    // For FINDID, 0 therefore means "not found", which the conditions in
                    // ClaimsConfigData test with "=0" and "=!0".
                    idAsInt = 0;
                }

                // GETID gives the next free ID: MAX(ID) 7 becomes 8, and an empty table gives 1.
                if (tokenParts[0].Equals("GETID"))
                {
                    Log.Write("Add 1 to id");
                    idAsInt++;
                }

                // BEFORELASTID gives MAX(ID) minus 1: 7 becomes 6, and an empty table gives -1.
                if (tokenParts[0].Equals("BEFORELASTID"))
                {
                    Log.Write("Remove 1 from id");
                    idAsInt--;
                }

                // Replaces every copy of the exact token text in the script, including copies met
                // later in the loop. Those later copies are then no longer found, so each is
                // resolved once.
                script = script.Replace(token, idAsInt.ToString());
            }

            return script;
        }
        /// <summary>
        /// Rewrites ClaimRealm rows whose RealmUri equals preservedCase or its port-less form so
        /// that they hold preservedCase. An empty argument does nothing.
        /// </summary>
        private static void RestoreClaimsCasing(string preservedCase)
        {
            if (!string.IsNullOrEmpty(preservedCase))
            {
                Log.Write("Preserved case variable has been set, updating case");
                // The same parameter is both the new value and a match value, so rows stored
                // without the port are given the version with the port.
                DBQuery.RunQuery("UPDATE [Identity].[ClaimRealm] SET [RealmUri] = @PreservedCase WHERE [RealmUri] = @PreservedCase OR [RealmUri] = @PreservedCaseNoPort",
                    Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]"),
                    5,
                    true,
                    System.Data.CommandType.Text,
                    new SqlParameter("PreservedCase", preservedCase),
                    new SqlParameter("PreservedCaseNoPort", Helper.RemovePortFromURL(preservedCase)));
            }
        }

        /// <summary>
        /// Looks up realm rows for Store[variableToken] + path, with or without the port. It
        /// returns the stored RealmUri that differs from that URL only in letter case, or an empty
        /// string if there is none.
        /// </summary>
        private static string PreserveClaimsUrlCasing(string variableToken, string path)
        {
            var preserveCase = string.Empty;
            Log.Write("Start PreserveClaimsUrlCasing");
            var currentUrl = Store.GetVariable(variableToken) + path;
            var currentUrlNoPort = Helper.RemovePortFromURL(currentUrl);

            var queryResult = DBQuery.RunQuery(
                "SELECT [RealmUri] FROM [Identity].[ClaimRealm] WHERE [RealmUri] = @CurrentUrl OR [RealmUri] = @PortlessUrl",
                Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]"),
                5,
                true,
                System.Data.CommandType.Text,
                new SqlParameter("CurrentUrl", currentUrl),
                new SqlParameter("PortlessUrl", currentUrlNoPort));

            // Rows are taken in query order, and the first case-only difference wins.
            foreach (var result in queryResult)
            {
                Log.Write("Found existing claims config, preserve case: {0}", result.FirstValue);
                // string.Equals here is ordinal and case-sensitive, so an exact match counts as no
                // discrepancy.
                if (result.FirstValue.Equals(currentUrl))
                {
                    continue;
                }

                // Only the full URL is compared, so a row matching just the port-less form is
                // never returned unless the two forms are the same.
                if (result.FirstValue.Equals(currentUrl, StringComparison.OrdinalIgnoreCase))
                {
                    preserveCase = result.FirstValue;
                    Log.Write("Found case discrepancy, preserve case: {0}", preserveCase);
                    break;
                }
            }

            return preserveCase;
        }

        /// <summary>
        /// For each config, it redirects site-URL tokens, resolves and checks its condition, builds
        /// its script, expands binding tokens and runs the result. Script failures are logged per
        /// script and never abort the loop.
        /// </summary>
        private static void RunClaimsConfigurations(List<ClaimsConfig> configs)
        {
            Log.WriteIndent("Start RunClaimsConfiguraitons for installed components");

            var hostServerConnectionString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");
            Log.Write("Claims configuration, pre-inject:");
            // This logging call also sets [CLAIMS_CONFIGURED] from the current ClaimIssuer rows.
            // Every condition in this run therefore sees the state from before any inserts.
            LogCurrentClaims();
            var preservedClaimsCase = String.Empty;

            foreach (var conf in configs)
            {
                // Records whether this config was switched to the non-SSL site URL, only for the
                // log message further down.
                bool sslSkipped = false;

                // Read for every config. The store is updated only after the loop, so each
                // iteration sees the same value.
                var issuerUpdateToken = Store.GetVariable("[STS_ISSUER_URL]");
                if (string.IsNullOrEmpty(issuerUpdateToken))
                {
                    // With no STS issuer URL and no SSL site URL, the config's SSL-URL token is
                    // pointed at [K2SITEURL].
                    if (string.IsNullOrEmpty(Store.GetVariable("[K2SITEURL_SSL]")))
                    {
                        conf.ReplaceToken("[K2SITEURL_SSL]", "[K2SITEURL]");
                        sslSkipped = true;
                    }
                }
                else
                {
                    // The new site URL is [K2SITEURL_SSL], or [K2SITEURL] when that is empty.
                    var shouldUpdateStsIssuerUrl = Store.GetVariable("[UPDATE_STS_ISSUER_URL]");
                    var newK2SiteUrl = Store.GetVariable("[K2SITEURL_SSL]");

                    if (string.IsNullOrEmpty(newK2SiteUrl))
                    {
                        newK2SiteUrl = Store.GetVariable("[K2SITEURL]");
                    }

                    var updateSts = false;
                    if (!string.IsNullOrEmpty(shouldUpdateStsIssuerUrl))
                    {
                        // Boolean.Parse accepts only "true" or "false" in any casing; any other
                        // non-empty value throws, and Execute logs and rethrows that.
                        updateSts = Boolean.Parse(shouldUpdateStsIssuerUrl);
                    }

                    // Without the update flag, this config's issuer URLs are built on
                    // [STS_ISSUER_URL] instead of the site URL.
                    if (!updateSts)
                    {
                        conf.ReplaceToken("[K2SITEURL_SSL]", "[STS_ISSUER_URL]");
                    }
                    else
                    {
                        // With the update flag set, every stored issuer whose URI base equals
                        // [STS_ISSUER_URL] (ignoring case) is moved to the new site URL. This runs
                        // again for each config in the list.
                        var claimsIssuerQuery = DBQuery.RunQuery("SELECT [Uri], [ID] FROM [Identity].[ClaimIssuer]",
                            Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]"),
                            5,
                            true,
                            System.Data.CommandType.Text);

                        foreach (var issuerUri in claimsIssuerQuery)
                        {
                            if (string.IsNullOrEmpty(issuerUri[0].Value))
                            {
                                Log.Write("Issuer URI empty, skip");
                                continue;
                            }

                            Log.Write($"Checking Claims Issuer URL: {issuerUri[0].Value}");

                            // The path is the rest of the URI after the helper's result is
                            // removed, both compared in lower case. The path keeps that lower-case
                            // form in the new value.
                            var issuerUriAbs = Helper.RemoveAbsolutePathFromUri(issuerUri[0].Value);
                            var issuerUriPath = issuerUri[0].Value.ToLower().Replace(issuerUriAbs.ToLower(), string.Empty);

                            // Issuers on other hosts are left untouched.
                            if (!issuerUriAbs.Equals(issuerUpdateToken, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            Log.Write("URLs match, update ClaimsIssuer URI");

                            // The new URI is the new site URL followed by the lower-cased path of
                            // the old one, written to the row with the matching ID.
                            DBQuery.RunQuery("UPDATE [Identity].[ClaimIssuer] SET [Uri] = @NewUri WHERE ID = @ID",
                                Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]"),
                                5,
                                true,
                                System.Data.CommandType.Text,
                                new SqlParameter("NewUri", newK2SiteUrl + issuerUriPath),
                                new SqlParameter("ID", issuerUri[1].Value));
                            // Remembered so that [STS_ISSUER_URL] is set to the new site URL after
                            // the loop.
                            preservedClaimsCase = newK2SiteUrl;
                        }
                    }
                }

                // Applied in both branches, so an empty [K2SITEURL_SSL] always sends the config's
                // SSL token to [K2SITEURL].
                if (string.IsNullOrEmpty(Store.GetVariable("[K2SITEURL_SSL]")))
                {
                    conf.ReplaceToken("[K2SITEURL_SSL]", "[K2SITEURL]");
                    sslSkipped = true;
                }

                // The condition is resolved the same way as scripts, so FINDID tokens in it are
                // replaced by IDs or 0 before ConditionValid is read.
                conf.Condition = ReplaceIDTokens(Store.Variables.ReplaceVariables(conf.Condition, false), hostServerConnectionString);

                // A config whose condition fails is skipped, for example Active Directory rows
                // when the user-manager type is SQL.
                if (!conf.ConditionValid)
                {
                    Log.Write("Claims config condition not valid, skipping");
                    continue;
                }

                if (sslSkipped)
                {
                    Log.Write("Using nonSSL variables for claims injection");
                }

                Log.Write("Valid claims config found");
                // Always true here, so every config's script is requested in update-allowed form.
                var allowUpdate = true;
                Log.Write("Claims config flagged for allow update: {0}", allowUpdate);
                var script = conf.GetScript(allowUpdate);
                // Handles any [K2SITEURL_SSL] still in the generated script when no SSL URL is
                // configured.
                if (string.IsNullOrEmpty(Store.GetVariable("[K2SITEURL_SSL]")))
                {
                    script = script.Replace("[K2SITEURL_SSL]", "[K2SITEURL]");
                }

                Log.Write("Tokenized script: {0}", script);
                // Variables are replaced before ID tokens, so site URLs inside FINDID values are
                // already real URLs when the lookup runs.
                var tokenizedScript = ReplaceIDTokens(Store.Variables.ReplaceVariables(script, false), hostServerConnectionString);

                var scriptList = new List<string>();

                // An [ALLBINDINGS:<variable>] token makes one copy of the script per binding of
                // the site named by that variable, each with the full URL from the site's
                // certificate hash and binding.
                if (tokenizedScript.Contains("ALLBINDINGS:"))
                {
                    // Only the first ALLBINDINGS token in the script is expanded.
                    var bindingToken = Regex.Match(tokenizedScript, @"\[ALLBINDINGS:\S*\]").ToString();
                    var website = Store.GetVariable(bindingToken.Replace("ALLBINDINGS:", string.Empty));
                    var certHash = IIS7WebFunctions.GetCertificateHash(website);

                    // A site with no bindings yields no copies, so nothing runs for this config.
                    foreach (var binding in IIS7WebFunctions.ListSiteURLs(website))
                    {
                        scriptList.Add(tokenizedScript.Replace(bindingToken, IIS7WebFunctions.GetFullUrl(certHash, new Uri(binding))));
                    }
                }
                else
                {
                    scriptList.Add(tokenizedScript);
                }

                // Each copy runs on its own. A failure in one is logged and the rest still run.
                foreach (var scriptline in scriptList)
                {
                    // Tokens are resolved again on each copy, including any text placed by the
                    // binding expansion.
                    var tokenizedScriptLine = ReplaceIDTokens(Store.Variables.ReplaceVariables(scriptline, false), hostServerConnectionString);
                    Log.Write("Running script: {0}", tokenizedScriptLine);
                    try
                    {
                        DBQuery.RunQuery(tokenizedScriptLine, hostServerConnectionString, 5, true, System.Data.CommandType.Text);
                        // Turns a failure reported only through DBQuery.LastException into an
                        // exception for the catch below.
                        if (!string.IsNullOrEmpty(DBQuery.LastException))
                        {
                            throw new Exception(DBQuery.LastException);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged without being rethrown, so a failed insert leaves the
                        // action still returning true.
                        Log.WriteError("Error running claims config script: " + ex);
                    }
                }
            }

            // Only set when issuer URIs were updated, so later steps use the new site URL as the
            // STS issuer URL.
            if (!string.IsNullOrEmpty(preservedClaimsCase))
            {
                Store.SetVariable("[STS_ISSUER_URL]", preservedClaimsCase);
            }

            Log.Write("Claims configuration, post-inject:");
            LogCurrentClaims();
            Log.WriteUnindent("End RunClaimsConfiguraitons for installed components");
        }

        /// <summary>
        /// Sets [IDENTITY_WS], [IDENTITY_RT] and [IDENTITY_DE] from the first non-empty candidate
        /// variable, after trimming leading and trailing '/'. If every candidate is empty, the
        /// identity variable keeps its old value.
        /// </summary>
        public static void EnsureIdVars()
        {
            Log.WriteIndent("Start");
            //account for upgrades using single site option
            bool.TryParse(Store.GetVariable("[CONFIGURE_SINGLE_SITE]"), out var singleSiteOption);
            // Candidates are held as variable names, not values; they are looked up in the store
            // in the loop below.
            var runtimeUrl = "[K2SITEURL]";
            var runtimeSslUrl = "[K2SITEURL_SSL]";
            var runtimeStartingUrl = runtimeUrl;
            var runtimeStartingSslUrl = runtimeSslUrl;

            var sharepointUrl = runtimeUrl;
            var sharepointSslUrl = runtimeSslUrl;
            var sharepointStartingUrl = sharepointUrl;
            var sharepointStartingSslUrl = sharepointSslUrl;

            // The separate runtime and form-site URLs are used only when their variables exist and
            // the single-site option is off; otherwise the main site URLs are used. An unparsable
            // [CONFIGURE_SINGLE_SITE] counts as false.
            if (Store.VariableExists("[K2RUNTIMESITEURL]") && !singleSiteOption)
            {
                runtimeStartingUrl = "[K2RUNTIMESITEURL]";
            }
            if (Store.VariableExists("[K2RUNTIMESITEURL_SSL]") && !singleSiteOption)
            {
                runtimeStartingSslUrl = "[K2RUNTIMESITEURL_SSL]";
            }
            if (Store.VariableExists("[K2SFSITEURL]") && !singleSiteOption)
            {
                sharepointStartingUrl = "[K2SFSITEURL]";
            }
            if (Store.VariableExists("[K2SFSITEURL_SSL]") && !singleSiteOption)
            {
                sharepointStartingSslUrl = "[K2SFSITEURL_SSL]";
            }

            // The SSL candidate is listed first for each key, so a configured SSL URL wins over
            // the plain one.
            var idVarFromOldVars = new Dictionary<string, string[]>();
            idVarFromOldVars.Add("[IDENTITY_WS]", new []{ runtimeSslUrl, runtimeUrl });
            idVarFromOldVars.Add("[IDENTITY_RT]", new[] { runtimeStartingSslUrl, runtimeStartingUrl });
            idVarFromOldVars.Add("[IDENTITY_DE]", new[] { sharepointStartingSslUrl, sharepointStartingUrl });

            foreach (var idVar in idVarFromOldVars)
            {
                Log.Write(string.Format("Ensure variable: {0} is latest", idVar.Key));
                foreach (var candidateVar in idVar.Value)
                {
                    // Trimming the slashes lets realm URIs be built as the variable plus a path
                    // such as "/Runtime/" without a double slash.
                    var cleanVarValue = Store.GetVariable(candidateVar).Trim('/');
                    if (!string.IsNullOrEmpty(cleanVarValue))
                    {
                        Log.Write(string.Format("Set variable to: {0}", cleanVarValue));
                        Store.SetVariable(idVar.Key, cleanVarValue, VariableType.Global);
                        break;
                    }
                    Log.Write(string.Format("Variable {0} not populated, moving on.", candidateVar));
                }
            }

            Log.WriteUnindent("End");
        }

        /// <summary>
        /// Logs the contents of the seven claim tables. Failures are logged and swallowed, so a
        /// logging problem never stops the action.
        /// </summary>
        private static void LogCurrentClaims()
        {
            Log.WriteIndent("Start LogCurrentClaims");
            try
            {
                var hostServerConnectionString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");

                Log.Write(DBQuery.RunQuery("SELECT * FROM [Identity].[ClaimAudience]", hostServerConnectionString, 5, true, System.Data.CommandType.Text).ToString());

                var issuerQueryResults = DBQuery.RunQuery("SELECT * FROM [Identity].[ClaimIssuer]", hostServerConnectionString, 5, true, System.Data.CommandType.Text);
                // Side effect that conditions rely on: "True" when ClaimIssuer has any rows,
                // "False" when empty. If the query throws, the variable keeps its previous value.
                Store.SetVariable("[CLAIMS_CONFIGURED]", (!issuerQueryResults.Empty).ToString());
                Log.Write(issuerQueryResults.ToString());

                Log.Write(DBQuery.RunQuery("SELECT * FROM [Identity].[ClaimRealm]", hostServerConnectionString, 5, true, System.Data.CommandType.Text).ToString());
                Log.Write(DBQuery.RunQuery("SELECT * FROM [Identity].[ClaimRealmIssuer]", hostServerConnectionString, 5, true, System.Data.CommandType.Text).ToString());
                Log.Write(DBQuery.RunQuery("SELECT * FROM [Identity].[ClaimType]", hostServerConnectionString, 5, true, System.Data.CommandType.Text).ToString());
                Log.Write(DBQuery.RunQuery("SELECT * FROM [Identity].[ClaimTypeMap]", hostServerConnectionString, 5, true, System.Data.CommandType.Text).ToString());
                Log.Write(DBQuery.RunQuery("SELECT * FROM [Identity].[ClaimTypeMapping]", hostServerConnectionString, 5, true, System.Data.CommandType.Text).ToString());
            }
            catch (Exception ex)
            {
                // Logged as a normal message, not an error, because logging the claims is not
                // required for the action to succeed.
                Log.Write("Could not log current claims DB configuration: {0}", ex.ToString());
            }
            Log.WriteUnindent("End LogCurrentClaims");
        }

        /// <summary>
        /// Parses the ClaimsType target value into _claimsType before Execute runs.
        /// </summary>
        public override bool Populate(Target target)
        {
            // Enum.TryParse is case-sensitive here, so "General" and "Identity" are accepted but
            // "general" is not. Numeric strings also parse, including undefined ones, which
            // DoAllClaimsConfig then logs as an error.
            if (!Enum.TryParse(target.GetValue(TargetParameters[Constants.ClaimsType], true), out _claimsType))
            {
                throw new ArgumentOutOfRangeException(Constants.ClaimsType, "Invalid ClaimsType");
            }

            return true;
        }

        /// <summary>
        /// General writes the full built-in configuration; Identity writes only the Identity realm,
        /// its audiences and its issuer links.
        /// </summary>
        private enum ClaimsType
        {
            General,
            Identity
        }
    }
}
