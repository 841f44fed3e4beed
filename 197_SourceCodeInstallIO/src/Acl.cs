/*
 * Wraps the Netsh helpers with logging and a few checks for HTTP URL reservations and SSL
 * certificate bindings. AddUserToUrlAcl gives up if netsh already lists any reservation on the
 * URL's port. Otherwise it deletes any existing reservation for that exact URL before adding the
 * new one, so a rerun replaces the entry instead of failing on it. UserOnUrlAcl asks Netsh for
 * matching users and compares them ignoring case. GetManualAddCommand only builds the netsh text
 * for a person to run and executes nothing.
 */
using SourceCode.Install.Logging;
using SourceCode.Install.Windows;

namespace SourceCode.Install.IO
{
    public static class Acl
    {
        public static bool AddSslCertReservation(string address, string certificateHash, string appId)
        {
            Log.Write("Add SSL certificate reservation");
            return Netsh.AddSslCertReservation(address, certificateHash, appId);
        }

        public static bool AddUserToUrlAcl(string url, string user)
        {
            Log.WriteIndent("Start Add user to ACL");
            Log.Write("User: {0}", user);
            Log.Write("URL: {0}", url);

            var parsedPort = Netsh.GetPortFromUrl(url);

            // If newly added url has a reserved port number, then skip Acl adding process
            if (!string.IsNullOrEmpty(parsedPort))
            {
                int port = int.Parse(parsedPort);
                var reservedPorts = Netsh.GetReservedAclPorts();
                foreach (int assignedPort in reservedPorts)
                {
                    if (port == assignedPort)
                    {
                        Log.Write("The port {0} has already been reserved.  Skipping..", port);
                        // A match with the port of any reserved URL, not only this one, ends the
                        // method with false and changes nothing.
                        return false;
                    }
                }
            }

            // Removing first lets the add below replace an existing reservation for this URL. A
            // failed removal is only logged, since usually there is nothing to remove.
            Log.Write(Netsh.RemoveAclReservation(url) ? "Removed previous ACL reservation" : "Could not remove previous ACL reservation");

            var result = Netsh.AddUserToUrlAcl(url, user);
            Log.Write("Result: {0}", result);
            Log.WriteUnindent("End Get user to ACL");
            return result;
        }

        public static string GetManualAddCommand(string url, string user)
        {
            Log.WriteIndent("Start Get Manual ACL Add Command");
            // The URL and user are inserted as given, without the quote wrapping that
            // Netsh.QuoteArgument applies to the real command.
            var command = string.Format("netsh http add urlacl url={0} user={1}", url, user);
            Log.WriteUnindent("End Get Manual ACL Add Command");
            return command;
        }

        public static bool UserOnUrlAcl(string url, string user)
        {
            Log.WriteIndent("Start Get user on ACL");
            Log.Write("User: {0}", user);
            Log.Write("URL: {0}", url);
            Log.Write("OS: {0}", OperatingSystemVersion.Current.OSVersion);

            var userFound = false;

            // GetUsersOnUrlAcl returns at most the user passed in, so this loop only confirms a
            // match that ignores case.
            var users = Netsh.GetUsersOnUrlAcl(url, user);
            foreach (string reservedUser in users)
            {
                if (reservedUser.Equals(user, System.StringComparison.OrdinalIgnoreCase))
                {
                    userFound = true;
                }
            }
            Log.Write("Result: {0}", userFound);
            Log.WriteUnindent("End Get user on ACL");
            return userFound;
        }
    }
}
