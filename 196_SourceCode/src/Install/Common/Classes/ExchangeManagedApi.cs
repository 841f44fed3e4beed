/*
 * Finds an Exchange mailbox's EWS endpoint, its SMTP servers and its server version from an email
 * address and password. Unless online mode is forced, the constructor first looks the user up in
 * Active Directory, which sets _userPrinciple and may replace Email with the directory's address.
 * Each later lookup builds its own ExchangeService or AutodiscoverService and picks credentials
 * the same way: a domain NetworkCredential when the domain validates the account's SAM name and
 * password and online mode is off, otherwise WebCredentials with the email address. Failures
 * inside the lookup methods are traced and turned into empty strings, empty lists or null instead
 * of being thrown.
 */
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace SourceCode.Install.Common.Classes
{
    public class ExchangeManagedApi
    {
        /// <summary>
        /// Null when the domain cannot be reached or no principal is found. Later methods either
        /// test it or let the resulting exception fall into a catch that switches to
        /// WebCredentials.
        /// </summary>
        private UserPrincipal _userPrinciple;
        /// <summary>
        /// Public and mutable. GetAdUserInfo overwrites it with the directory's EmailAddress when
        /// it finds a principal, and GetAutoDiscoverService parses it again on every call, so both
        /// stay in step.
        /// </summary>
        public string Email;
        private readonly string _password;
        /// <summary>
        /// Host serves as the NetworkCredential domain and as the domain for autodiscover domain
        /// settings. User is the account name tried first against AD. GetAutoDiscoverService sets
        /// it to null when it fails, so later uses of Host throw inside the callers' try blocks.
        /// </summary>
        private MailAddress _mailAddress;

        /// <summary>
        /// When true, the constructor skips AD completely and every credential choice uses
        /// WebCredentials, even where domain validation would succeed.
        /// </summary>
        private bool ForceOnline;

        public ExchangeManagedApi(string email, string password, bool forceOnline)
        {
            SC_Trace.Write("Create management api wrapper for: {0}", email);
            Email = email;
            _password = password;
            ForceOnline = forceOnline;

            // A malformed address makes MailAddress throw FormatException here, outside any try,
            // so construction fails.
            _mailAddress = new MailAddress(Email);

            SC_Trace.Write("Force Online: {0}", forceOnline);

            if (!ForceOnline)
            {
                // When the domain is reachable, this placeholder principal keeps _userPrinciple
                // non-null even if GetAdUserInfo finds nobody. A lookup that returns null still
                // overwrites it.
                try
                {
                    _userPrinciple = new UserPrincipal(new PrincipalContext(ContextType.Domain));
                }
                catch (Exception domainException)
                {
                    SC_Trace.Write("Error: {0}, assuming no domain connection", domainException.ToString());
                }
                // This runs even when the placeholder above could not be created, because
                // GetAdUserInfo catches its own domain failures.
                GetAdUserInfo(email);
            }

            SC_Trace.Write("Wrapper created for: {0}", email);
        }

        /// <summary>
        /// Listed newest first. ValidateEwsConnection compares ActualName, ignoring case, with the
        /// server's version string. Service-pack entries share the major version of their base
        /// release.
        /// </summary>
        public static readonly List<SupportedExchange> SupportedExchangeVersions = new List<SupportedExchange>
        {
            new SupportedExchange("Exchange2016", "Exchange 2016", ExchangeMajorVersion.Exchange2016),
            new SupportedExchange("Exchange2013_SP1", "Exchange 2013 SP1", ExchangeMajorVersion.Exchange2013),
            new SupportedExchange("Exchange2013", "Exchange 2013", ExchangeMajorVersion.Exchange2013),
            new SupportedExchange("Exchange2010_SP3", "Exchange 2010 SP3", ExchangeMajorVersion.Exchange2010),
            new SupportedExchange("Exchange2010_SP2", "Exchange 2010 SP2", ExchangeMajorVersion.Exchange2010),
            new SupportedExchange("Exchange2010_SP1", "Exchange 2010 SP1", ExchangeMajorVersion.Exchange2010),
            new SupportedExchange("Exchange2010", "Exchange 2010", ExchangeMajorVersion.Exchange2010),
            new SupportedExchange("Exchange2007", "Exchange 2007", ExchangeMajorVersion.Exchange2007),
        };

        /// <summary>
        /// Returns null unless both the email key and the password key are present. A missing
        /// online key means on-premises (forceOnline false). A present online key must satisfy
        /// bool.Parse ("true" or "false" in any case), or FormatException escapes to the caller.
        /// </summary>
        public static ExchangeManagedApi GetExchangeManagedApiFromVars(
            Dictionary<string, string> configVariables)
        {
            if (!configVariables.ContainsKey("[EXCHANGEEMAIL]") || !configVariables.ContainsKey("[EXCHANGEPASS]"))
            {
                SC_Trace.Write("Could not get exchange API from vars.");
                return null;
            }

            if (!configVariables.ContainsKey("[EXCHANGEONLINE]"))
            {
                SC_Trace.Write("Assume on-prem");
                return new ExchangeManagedApi(
                    configVariables["[EXCHANGEEMAIL]"],
                    configVariables["[EXCHANGEPASS]"],
                    false);
            }

            SC_Trace.Write("EXCHANGEONLINE variable exists");
            return new ExchangeManagedApi(
                    configVariables["[EXCHANGEEMAIL]"],
                    configVariables["[EXCHANGEPASS]"],
                    bool.Parse(configVariables["[EXCHANGEONLINE]"]));
        }

        /// <summary>
        /// Returns the autodiscovered EWS URL as text, or an empty string when discovery yields no
        /// URL or any step throws.
        /// </summary>
        public string GetEws()
        {
            try
            {
                SC_Trace.Write("Start Ews AutoDiscover");
                SC_Trace.Write("Discovery user: {0}", Email);

                if (_userPrinciple != null)
                {
                    SC_Trace.Write("Discovery user 2: {0}", _userPrinciple.SamAccountName);
                }

                var service = new ExchangeService(ExchangeVersion.Exchange2007_SP1);

                try
                {
                    // If opening the domain context or validating the credentials throws, the
                    // catch below chooses WebCredentials.
                    using (var context = new PrincipalContext(ContextType.Domain))
                    {
                        if (_userPrinciple != null &&
                            context.ValidateCredentials(_userPrinciple.SamAccountName, _password) &&
                            !ForceOnline)
                        {
                            try
                            {
                                // Takes the text after the first '@' in the UPN. A UPN without '@'
                                // raises IndexOutOfRangeException and a null UPN raises
                                // NullReferenceException, and both lead to the email host being
                                // used as the domain instead.
                                var domainName = _userPrinciple.UserPrincipalName.Split('@')[1];
                                SC_Trace.Write("Using domain context, with domain name from UPN: {0}", domainName);
                                service.Credentials = new NetworkCredential(_userPrinciple.SamAccountName, _password, domainName);
                            }
                            catch (Exception upnException)
                            {
                                SC_Trace.Write("Could not use the domain name from the UPN. Exception: {0}", upnException.Message);
                                SC_Trace.Write("Using domain context, with domain name from email address: {0}", _mailAddress.Host);
                                service.Credentials = new NetworkCredential(_userPrinciple.SamAccountName, _password, _mailAddress.Host);
                            }
                        }
                        else
                        {
                            SC_Trace.Write("Using online context");
                            service.Credentials = new WebCredentials(Email, _password);
                        }
                    }
                }
                catch (Exception)
                {
                    SC_Trace.Write("Using online context ex");
                    service.Credentials = new WebCredentials(Email, _password);
                }

                // Keeps the process's own Windows login from being sent in place of the
                // credentials chosen above.
                service.UseDefaultCredentials = false;

                SC_Trace.Write("Start Discovery");
                // The callback accepts only https redirects, so discovery refuses to follow an
                // http redirection.
                service.AutodiscoverUrl(Email, RedirectionUrlValidationCallback);
                SC_Trace.Write("End Discovery");

                if (service.Url != null)
                {
                    SC_Trace.Write("Autodiscover of EWS url successful: {0}", service.Url);
                    return service.Url.ToString();
                }

                SC_Trace.Write("Ews URL not discovered!");
                return string.Empty;
            }
            catch (Exception ewsException)
            {
                SC_Trace.Write("Error getting EWS: {0}", ewsException.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns distinct "host:port" strings in first-seen order. Internal connections are
        /// queried only when the external setting is absent (null), not when it exists with no
        /// connections. Example: external connections a:587, a:587, b:25 produce ["a:587", "b:25"].
        /// The list is empty on any failure.
        /// </summary>
        public List<string> GetMailServersSmtpVar()
        {
            var ret = new List<string>();

            try
            {
                SC_Trace.Write("Attempt ExternalSmtpConnections");
                var connectionSetting = GetExchangeUserSetting("ExternalSmtpConnections");

                if (connectionSetting == null)
                {
                    SC_Trace.Write("Connections not found, using InternalSmtpConnections");
                    connectionSetting = GetExchangeUserSetting("InternalSmtpConnections");
                }

                if (connectionSetting != null)
                {
                    // If the setting holds another type, the cast throws InvalidCastException,
                    // which the catch below traces, leaving the list empty.
                    var connectionsSetting = (ProtocolConnectionCollection)connectionSetting;

                    if (connectionsSetting.Connections != null && connectionsSetting.Connections.Count > 0)
                    {
                        SC_Trace.Write("Found connections");
                        // The set only detects duplicates; ret keeps the order in which the server
                        // listed the connections.
                        var hashset = new HashSet<string>();

                        foreach (var connectionConnection in connectionsSetting.Connections)
                        {
                            string value = connectionConnection.Hostname + ":" + connectionConnection.Port;
                            if (!hashset.Contains(value))
                            {
                                hashset.Add(value);
                                ret.Add(value);
                            }
                        }
                    }
                    else
                    {
                        SC_Trace.Write("Setting found, no connecitons found for setting");
                    }
                }
                else
                {
                    SC_Trace.Write("No setting for mailserver found.");
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not get mailservers: {0}", ex.ToString());
            }

            return ret;
        }

        //We have to check with out service impersonation, as we may not have access to the root of the mailbox with basic permission
        public string ValidateEwsConnection(string ewsUrl)
        {
            string responseError;

            // Discards the no-mailbox message. The result is a version name, or empty when
            // validation fails.
            return ValidateEwsConnection(ewsUrl, out responseError);
        }

        //We have to check with out service impersonation, as we may not have access to the root of the mailbox with basic permission
        public string ValidateEwsConnection(string ewsUrl, out string error)
        {
            // Stays empty on every path except the no-mailbox ServiceResponseException handled
            // below.
            error = string.Empty;

            try
            {
                SC_Trace.Write("Validate ews url: {0}", ewsUrl);

                // ServicePointManager's callback applies to the whole process, so from here on
                // every HTTPS connection accepts only certificates without SSL policy errors.
                ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;

                var service = new ExchangeService(ExchangeVersion.Exchange2007_SP1)
                {
                    Url = new Uri(ewsUrl)
                };

                try
                {
                    using (var context = new PrincipalContext(ContextType.Domain))
                    {
                        // A null _userPrinciple throws here and the catch picks WebCredentials.
                        // Unlike GetEws, the domain is always the email host, never the UPN
                        // suffix.
                        if (context.ValidateCredentials(_userPrinciple.SamAccountName, _password) && !ForceOnline)
                        {
                            SC_Trace.Write("Using domain context");
                            service.Credentials = new NetworkCredential(_userPrinciple.SamAccountName, _password, _mailAddress.Host);
                        }
                        else
                        {
                            SC_Trace.Write("Using online context");
                            service.Credentials = new WebCredentials(Email, _password);
                        }
                    }
                }
                catch (Exception)
                {
                    SC_Trace.Write("Using online context ex");
                    service.Credentials = new WebCredentials(Email, _password);
                }

                service.UseDefaultCredentials = false;

                SC_Trace.Write("Start folder query for WellKnownFolderName.Root");
                // This single-item query proves that the URL and the credentials work, and it
                // fills service.ServerInfo, which the version checks below read. Bad credentials
                // or a bad URL throw to the catches.
                var folders = service.FindFolders(WellKnownFolderName.Root, new FolderView(1));
                SC_Trace.Write("Query complete");

                string versionString = null;

                // A server reporting 14.3 is mapped straight to the Exchange2010_SP3 entry. Any
                // other server uses its reported VersionString, which is null when ServerInfo is
                // null.
                if (service.ServerInfo?.MajorVersion == 14 && service.ServerInfo.MinorVersion == 3)
                {
                    versionString = "Exchange2010_SP3";
                }
                else
                {
                    versionString = service.ServerInfo?.VersionString;
                } 

                // When no entry's ActualName matches, the version is requested again through
                // autodiscover domain settings.
                if(SupportedExchangeVersions.Count(supportedVersion => supportedVersion.ActualName.EqualsIgnoreCase(versionString)) == 0)
                {
                    SC_Trace.Write("Could not get supported version for verion string '{0}', trying alternative method.", versionString);

                    //Getting the version string from the service might not be 100% accurate, let's double check with autodiscover
                    versionString = GetExchangeVersionString();
                }

                // Example: "exchange2015" becomes "Exchange2016", which matches the first list
                // entry. The result is not checked against the list again, so an unlisted name
                // from autodiscover is returned unchanged.
                versionString = versionString.Equals("Exchange2015", StringComparison.OrdinalIgnoreCase) ? "Exchange2016" : versionString;

                SC_Trace.Write("Found version string: '{0}'", versionString);

                return versionString ?? string.Empty;
            }
            catch (ServiceResponseException ex)
            {
                // Only this message sets error. Other service errors fall through to the empty
                // return with error left empty.
                if(ex.Message.Contains("When making a request as an account that does not have a mailbox"))
                {
                    error = string.Format("No Mailbox found for address: {0}", Email);
                    SC_Trace.Write(error);
                }
            }
            catch (Exception validateEwsException)
            {
                SC_Trace.Write("Could not validate EWS connection: {0}", validateEwsException.ToString());
            }

            SC_Trace.Write("Could not validate EWS");
            return string.Empty;
        }

        /// <summary>
        /// Asks autodiscover for the EWS domain settings of the email host. Only
        /// ServerInfo.VersionString from that call is used. A null service from
        /// GetAutoDiscoverService throws inside the try, so any failure returns an empty string.
        /// </summary>
        private string GetExchangeVersionString()
        {
            var versionString = string.Empty;

            try
            {
                SC_Trace.Write("Start getting the exchange version string for exchange autodiscover service.");

                var autodiscoverService = GetAutoDiscoverService();

                autodiscoverService.GetDomainSettings(
                    _mailAddress.Host,
                    ExchangeVersion.Exchange2010,
                    new[] { DomainSettingName.ExternalEwsUrl, DomainSettingName.ExternalEwsVersion });

                versionString = autodiscoverService.ServerInfo.VersionString;
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not retrieve the exchange version. Exception: {0}", ex.Message);
            }

            SC_Trace.Write("Done retrieving version string from exchange: {0}", versionString);

            return versionString;
        }

        private bool CertificateValidationCallBack(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            SC_Trace.Write("Recieved exchange certificate");
            // Accepts a certificate only when there are no SSL policy errors.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Uses two searches. First it validates the local part of the address, as an account name,
        /// with the password and looks that identity up. If validation returns false or throws, it
        /// asks UserAccounts for a UPN by the full address and looks that up. When validation
        /// succeeds but FindByIdentity returns null, the second search is not tried.
        /// </summary>
        private void GetAdUserInfo(string email)
        {
            SC_Trace.WriteIndent("Start Domain based discovery for: {0}", email);

            var notFound = false;
            try
            {
                // Throws when no domain is reachable. The outer catch traces the error and leaves
                // _userPrinciple and Email as they were.
                var context = new PrincipalContext(ContextType.Domain);

                try
                {
                    // For an address of the form name@host, _mailAddress.User is "name", the part
                    // before '@'.
                    if (context.ValidateCredentials(_mailAddress.User, _password))
                    {
                        SC_Trace.Write("Found user on domain, detecting UPN");

                        // Replaces the constructor's placeholder principal. A null result leaves
                        // _userPrinciple null.
                        _userPrinciple = UserPrincipal.FindByIdentity(context, _mailAddress.User);

                        if (_userPrinciple != null)
                        {
                            SC_Trace.Write("UPN Found");
                            Email = _userPrinciple.EmailAddress;
                        }
                        else
                        {
                            SC_Trace.Write("No UPN Found");
                        }
                    }
                    else
                    {
                        notFound = true;
                        SC_Trace.Write("User credentials could not validate agains AD");
                    }
                }
                catch (Exception)
                {
                    SC_Trace.Write("Unable to query user info from domain.  Try secondary search method");
                    notFound = true;
                }

                if (notFound)
                {
                    try
                    {
                        SC_Trace.Write("Could not get user with normal search, trying alternate search");
                        // The result is used as an identity only when it is non-empty. Otherwise
                        // _userPrinciple keeps the value it had.
                        var upn = UserAccounts.FindUserPricipalNameByEmail(email);
                        if (!string.IsNullOrEmpty(upn))
                        {
                            _userPrinciple = UserPrincipal.FindByIdentity(context, upn);
                            if (_userPrinciple != null)
                            {
                                SC_Trace.Write("UPN Found");
                                Email = _userPrinciple.EmailAddress;
                            }
                            else
                            {
                                SC_Trace.Write("No UPN Found");
                            }
                        }
                    }
                    catch (Exception altSearchEx)
                    {
                        SC_Trace.Write("Error: {0}, assuming no domain connection", altSearchEx.ToString());
                    }
                }
                else
                {
                    SC_Trace.Write("User already found, skipping");
                }

                context.Dispose();
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Error: {0}, assuming no domain connection", ex.ToString());
            }

            SC_Trace.Write("Using Email address: {0}", Email);
            SC_Trace.WriteUnindent("End Domain based discovery for: {0}", email);
        }

        /// <summary>
        /// settingName must be the exact name of a UserSettingName member, since Enum.Parse is
        /// case-sensitive here. An unknown name throws ArgumentException and yields null. The raw
        /// setting object is returned for the caller to cast, and the query uses Email, which AD
        /// may have replaced.
        /// </summary>
        public object GetExchangeUserSetting(string settingName)
        {
            try
            {
                SC_Trace.Write("Query exchange for setting: {0}", settingName);

                var autodiscoverService = GetAutoDiscoverService();

                var userSettingName = (UserSettingName)Enum.Parse(typeof(UserSettingName), settingName);

                var userSettings = autodiscoverService.GetUserSettings(
                    Email,
                    new[]
                    {
                        userSettingName
                    });

                // An empty collection means the server did not return the setting, so the method
                // falls through to null.
                if (userSettings.Settings.Count > 0)
                {
                    SC_Trace.Write("Setting found.");
                    return userSettings.Settings[userSettingName];
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not get user setting url: {0}", ex.ToString());
            }

            SC_Trace.Write("Setting not found");
            return null;
        }

        /// <summary>
        /// Parses Email again on every call because GetAdUserInfo may have changed it, and installs
        /// the process-wide certificate callback. Returns null, and clears _mailAddress, when
        /// anything outside the inner try throws.
        /// </summary>
        private AutodiscoverService GetAutoDiscoverService()
        {
            try
            {
                SC_Trace.Write("Get Autodiscover service for query.");
                _mailAddress = new MailAddress(Email);

                ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;

                var autodiscoverService = new AutodiscoverService
                {
                    RedirectionUrlValidationCallback = RedirectionUrlValidationCallback
                };

                bool validDomainCreds = false;

                using (var context = new PrincipalContext(ContextType.Domain))
                {
                    try
                    {
                        // The empty catch covers a null _userPrinciple or a failed validation
                        // call, leaving validDomainCreds false so WebCredentials is used.
                        validDomainCreds = context.ValidateCredentials(_userPrinciple.SamAccountName, _password);
                    }
                    catch
                    {
                    }
                }

                if (validDomainCreds && !ForceOnline)
                {
                    autodiscoverService.Credentials = new NetworkCredential(_userPrinciple.SamAccountName, _password, _mailAddress.Host);
                }
                else
                {
                    autodiscoverService.Credentials = new WebCredentials(Email, _password);
                }

                SC_Trace.Write("Service found.");

                return autodiscoverService;
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Exception getting Autodiscover service: {0}", ex.ToString());
                _mailAddress = null;
                return null;
            }
        }

        /// <summary>
        /// Accepts a redirect only when its scheme is https; Uri reports the scheme in lower case.
        /// A malformed redirection URL makes the Uri constructor throw.
        /// </summary>
        private bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            SC_Trace.Write("Redirection Validation on query");

            var result = false;
            var redirectionUri = new Uri(redirectionUrl);
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }

            SC_Trace.Write("Redirection validation result: {0}", result);

            return result;

        }
    }
}
