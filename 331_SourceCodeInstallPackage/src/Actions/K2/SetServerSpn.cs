/*
 * Registers Kerberos service principal names for the service account in [USERSNAME] by running
 * setspn.exe. Check enables the action from [SETSERVERSPN]. Execute first lists the account's
 * existing SPNs with "-l", splits the host names into short and fully qualified forms, and adds
 * with "-a" only the SPNs that are missing from that listing, and only when [SERVICEUSERCHANGED]
 * is true. [ISNLB] chooses between the local host name and the load-balanced host name. One
 * ProcessWrapper is created lazily and reused, with its Arguments replaced before each run.
 */
using System;
using System.Configuration;
using System.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions.K2
{
    public class SetServerSpn : AnalyzableAction
    {
        private ProcessWrapper _spnProcess;

        /// <summary>
        /// Created on first use and reused for every setspn call. Output logging is off, and the
        /// captured output is read from Output instead.
        /// </summary>
        private ProcessWrapper SpnProcess
        {
            get
            {
                if (_spnProcess == null)
                {
                    _spnProcess = new ProcessWrapper
                    {
                        ProcessFilename = DefaultFolderPaths.SpnExePath,
                        Timeout = Settings.ShortProcessTimeOutInMilliseconds,
                        LogOutput = false
                    };
                }
                return _spnProcess;
            }
        }

        public override bool Check()
        {
            bool RetValue;
            // A missing or non-boolean [SETSERVERSPN] fails TryParse and leaves the result false.
            bool.TryParse(Store.GetVariable("[SETSERVERSPN]"), out RetValue);
            return RetValue;
        }

        public override bool Execute()
        {
            bool retVal = true;
            Log.Write("Start.");

            if (File.Exists(DefaultFolderPaths.SpnExePath))
            {
                try
                {
                    string serviceAccount = Store.GetVariable("[USERSNAME]");
                    string accountArgument = QuoteArgument(serviceAccount);

                    // The listing is taken once, before any addition, and every later existence
                    // check searches this one captured output.
                    SpnProcess.Arguments = "-l " + accountArgument;

                    SpnProcess.Execute();

                    string getSpnOutput = SpnProcess.Output;

                    string fqdn = Store.GetVariable("[FQDN]");
                    string netbiosName = Store.GetVariable("[NETBIOSNAME]");

                    // When [FQDN] is empty, the domain's DNS name is looked up from the NetBIOS
                    // name. If the lookup fails, the NetBIOS name itself is used.
                    if (string.IsNullOrEmpty(fqdn))
                    {
                        fqdn = FriendlyDomainToLdapDomain(netbiosName);
                    }

                    string hostSpn;
                    string fqdnHostName;
                    string localSpn;
                    string fqdnLocalName;

                    // Find out if the hostservername has the domain at the end, if it does pass that as the
                    // fqdnLocalName and the first part of the host as the localspn. This is because spn doesn't
                    // like having the fqdn added onto the host name at the end for the server spn's. But obviously
                    // we want http spn's added to the server, so for no http spn creation and concatenate the full
                    // host name and domain.
                    if (Store.GetVariable("[HOSTSERVERNAME]").ToLower().EndsWith("." + fqdn.ToLower()))
                    {
                        // Example: with HOSTSERVERNAME "srv01.corp.local" and fqdn "corp.local",
                        // the length is 16 - 10 - 1 = 5, so localSpn is "srv01" and fqdnLocalName
                        // stays "srv01.corp.local". The plain name "srv01" gives fqdnLocalName
                        // "srv01.corp.local".
                        fqdnLocalName = Store.GetVariable("[HOSTSERVERNAME]");
                        localSpn = Store.GetVariable("[HOSTSERVERNAME]").Substring(0,
                            Store.GetVariable("[HOSTSERVERNAME]").Length - fqdn.Length - 1);
                    }
                    else
                    {
                        localSpn = Store.GetVariable("[HOSTSERVERNAME]");
                        fqdnLocalName = $"{Store.GetVariable("[HOSTSERVERNAME]")}.{fqdn}";
                    }

                    // The load-balanced name is split in the same way, giving hostSpn and
                    // fqdnHostName.
                    if (Store.GetVariable("[LBHOSTSERVERNAME]").ToLower().EndsWith("." + fqdn.ToLower()))
                    {
                        fqdnHostName = Store.GetVariable("[LBHOSTSERVERNAME]");
                        hostSpn = Store.GetVariable("[LBHOSTSERVERNAME]").Substring(0,
                            Store.GetVariable("[LBHOSTSERVERNAME]").Length - fqdn.Length - 1);
                    }
                    else
                    {
                        hostSpn = Store.GetVariable("[LBHOSTSERVERNAME]");
                        fqdnHostName = $"{Store.GetVariable("[LBHOSTSERVERNAME]")}.{fqdn}";
                    }
                    Log.Write("Adding new SPN settings, using the following parameters:");
                    Log.Write($"FqdnLocalName : {fqdnLocalName}");
                    Log.Write($"LocalSPN : {localSpn}");
                    Log.Write($"FqdnHostName : {fqdnHostName}");
                    Log.Write($"HostSPN : {hostSpn}");
                    Log.Write($"FQDN : {fqdn}");
                    Log.Write($"NETBIOSNAME : {netbiosName}");

                    // A missing or unparsable value counts as false, so no SPNs are added.
                    bool.TryParse(Store.GetVariable("[SERVICEUSERCHANGED]"), out bool serviceUserChanged);
                    Log.Write($"Service User Changed: {serviceUserChanged}");

                    // if the service user hasn't changed, no spn's need to be modified so skip the checks.
                    if (serviceUserChanged)
                    {
                        // not a lbhost
                        bool.TryParse(Store.GetVariable("[ISNLB]"), out bool isLbHost);
                        // An unparsable [ISNLB] counts as false, which selects the local server
                        // names.
                        if (isLbHost == false)
                        {
                            if ((string.IsNullOrEmpty(Store.GetVariable("[HOSTSERVERNAME]")) == false) &&
                                (string.IsNullOrEmpty(Store.GetVariable("[HOSTSERVERPORT]")) == false) &&
                                (string.IsNullOrEmpty(serviceAccount) == false))
                            {
                                // Each check lowercases the listing and does a substring search.
                                // For example, a listed "K2HostServer/SRV01:5555" matches
                                // "k2hostserver/srv01:5555" and is not added again. Because the
                                // search is a substring match, an existing http/srv01.corp.local
                                // also counts as http/srv01.
                                Log.Write("Adding Local Host Server SPN's");
                                //   setspn -A K2HostServer/%Local Comp%:%Host Server Port% <$(User.Account)/$(User.Name)>
                                if (getSpnOutput.ToLower().Contains(
                                        $@"k2hostserver/{localSpn.ToLower()}:{Store.GetVariable("[HOSTSERVERPORT]")}") ==
                                    false)
                                    RunSpn(
                                        $"-a {QuoteArgument($"K2HostServer/{localSpn}:{Store.GetVariable("[HOSTSERVERPORT]")}")} {accountArgument}");

                                //   setspn -A K2HostServer/%Local Comp_FQDN%:%Host Server Port% <$(User.Account)/$(User.Name)>
                                if (getSpnOutput.ToLower().Contains(
                                        $@"k2hostserver/{fqdnLocalName.ToLower()}:{Store.GetVariable("[HOSTSERVERPORT]")}") ==
                                    false)
                                    RunSpn(
                                        $"-a {QuoteArgument($"K2HostServer/{fqdnLocalName}:{Store.GetVariable("[HOSTSERVERPORT]")}")} {accountArgument}");

                                //   setspn -A http/%Local Comp% <$(User.Account)/$(User.Name)>
                                if (getSpnOutput.ToLower().Contains($"http/{localSpn.ToLower()}") == false)
                                    RunSpn($"-a {QuoteArgument($"http/{localSpn}")} {accountArgument}");

                                //   setspn -A http/%Local Comp_FQDN% <$(User.Account)/$(User.Name)>
                                if (getSpnOutput.ToLower().Contains($"http/{fqdnLocalName.ToLower()}") == false)
                                    RunSpn($"-a {QuoteArgument($"http/{fqdnLocalName}")} {accountArgument}");
                            }

                            // The K2Server entries use the workflow port and have no http
                            // counterparts. They also need a host name, a port and an account.
                            if ((string.IsNullOrEmpty(Store.GetVariable("[HOSTSERVERNAME]")) == false) &&
                                (string.IsNullOrEmpty(Store.GetVariable("[WORKFLOWSERVERPORT]")) == false) &&
                                (string.IsNullOrEmpty(serviceAccount) == false))
                            {
                                Log.Write("Adding Local K2 Server SPN's");
                                if (getSpnOutput.ToLower().Contains(
                                        $@"k2server/{localSpn.ToLower()}:{Store.GetVariable("[WORKFLOWSERVERPORT]")}") ==
                                    false)
                                    RunSpn(
                                        $"-a {QuoteArgument($"K2Server/{localSpn}:{Store.GetVariable("[WORKFLOWSERVERPORT]")}")} {accountArgument}");

                                if (getSpnOutput.ToLower().Contains(
                                        $@"k2server/{fqdnLocalName.ToLower()}:{Store.GetVariable("[WORKFLOWSERVERPORT]")}") ==
                                    false)
                                    RunSpn(
                                        $"-a {QuoteArgument($"K2Server/{fqdnLocalName}:{Store.GetVariable("[WORKFLOWSERVERPORT]")}")} {accountArgument}");
                            }
                        }
                        else
                        {
                            // Same four additions as the local branch, but with the load-balanced
                            // names hostSpn and fqdnHostName.
                            if ((string.IsNullOrEmpty(Store.GetVariable("[LBHOSTSERVERNAME]")) == false) &&
                                (string.IsNullOrEmpty(Store.GetVariable("[HOSTSERVERPORT]")) == false) &&
                                (string.IsNullOrEmpty(serviceAccount) == false))
                            {
                                Log.Write("Adding NLB Host Server SPN's");
                                if (getSpnOutput.ToLower().Contains(
                                        $@"k2hostserver/{hostSpn.ToLower()}:{Store.GetVariable("[HOSTSERVERPORT]")}") ==
                                    false)
                                    RunSpn(
                                        $"-a {QuoteArgument($"K2HostServer/{hostSpn}:{Store.GetVariable("[HOSTSERVERPORT]")}")} {accountArgument}");

                                if (getSpnOutput.ToLower().Contains(
                                        $@"k2hostserver/{fqdnHostName.ToLower()}:{Store.GetVariable("[HOSTSERVERPORT]")}") ==
                                    false)
                                    RunSpn(
                                        $"-a {QuoteArgument($"K2HostServer/{fqdnHostName}:{Store.GetVariable("[HOSTSERVERPORT]")}")} {accountArgument}");

                                if (getSpnOutput.ToLower().Contains($"http/{hostSpn.ToLower()}") == false)
                                    RunSpn($"-a {QuoteArgument($"http/{hostSpn}")} {accountArgument}");

                                if (getSpnOutput.ToLower().Contains($"http/{fqdnHostName.ToLower()}") == false)
                                    RunSpn($"-a {QuoteArgument($"http/{fqdnHostName}")} {accountArgument}");
                            }

                            // Adds K2Server entries on the workflow port for the load-balanced
                            // names.
                            if ((string.IsNullOrEmpty(Store.GetVariable("[LBHOSTSERVERNAME]")) == false) &&
                                (string.IsNullOrEmpty(Store.GetVariable("[WORKFLOWSERVERPORT]")) == false) &&
                                (string.IsNullOrEmpty(serviceAccount) == false))
                            {
                                Log.Write("Adding NLB K2 Server SPN's");
                                if (getSpnOutput.ToLower().Contains(
                                        $@"k2server/{hostSpn.ToLower()}:{Store.GetVariable("[WORKFLOWSERVERPORT]")}") ==
                                    false)
                                    RunSpn(
                                        $"-a {QuoteArgument($"K2Server/{hostSpn}:{Store.GetVariable("[WORKFLOWSERVERPORT]")}")} {accountArgument}");

                                if (getSpnOutput.ToLower().Contains(
                                        $@"k2server/{fqdnHostName.ToLower()}:{Store.GetVariable("[WORKFLOWSERVERPORT]")}") ==
                                    false)
                                    RunSpn(
                                        $"-a {QuoteArgument($"K2Server/{fqdnHostName}:{Store.GetVariable("[WORKFLOWSERVERPORT]")}")} {accountArgument}");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as a failing setspn run or a host name shorter than the
                    // domain, ends the remaining additions and is logged as a warning.
                    retVal = false;
                    Log.WriteWarning($"Exception occurred while setting SPN's. Exception: {ex.Message}");
                }
            }
            else
            {
                retVal = false;
                Log.WriteWarning(
                    $"{DefaultFolderPaths.SpnExePath} not found. Could not register SPN's.");
            }

            if (retVal)
            {
                Log.Write("Setting Server SPN's successful.");
            }

            // The caller gets true in every case; retVal only decides whether the success line is
            // logged.
            return true;
        }

        public override bool Populate(Target target)
        {
            // Returns true without reading the target.
            return true;
        }

        private void RunSpn(string args)
        {
            // The output of "-a" runs is not inspected, so a rejected addition goes unnoticed
            // here.
            SpnProcess.Arguments = args;
            SpnProcess.Execute();

        }

        private static string QuoteArgument(string value)
        {
            // Null or empty is returned unchanged. Otherwise embedded quotes are removed and the
            // whole value is wrapped in quotes, so my"svc becomes "mysvc".
            if (string.IsNullOrEmpty(value))
                return value;

            return "\"" + value.Replace("\"", string.Empty) + "\"";
        }

        /// <summary>
        /// Find the Domain from Friendly Name.
        /// </summary>
        /// <param name="friendlyDomainName"></param>
        private string FriendlyDomainToLdapDomain(string friendlyDomainName)
        {
            // Asks Active Directory for the domain's DNS name using the given name as the target.
            // Any failure, such as an unreachable domain, falls back to returning the input
            // unchanged.
            try
            {
                return System.DirectoryServices.ActiveDirectory.Domain.GetDomain(
                    new System.DirectoryServices.ActiveDirectory.DirectoryContext(
                        System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, friendlyDomainName)).Name;
            }
            catch
            {
                return friendlyDomainName;
            }
        }
    }
}
