/*
 * Manages HTTP URL reservations through the httpcfg tool instead of netsh. AddUserToAcl runs a set
 * urlacl command whose ACL is an SDDL string for the given user. UserOnAcl scans the query urlacl
 * output for a line containing the URL that is directly followed by a line containing the token.
 * GetUserSid converts an account name into its SID text.
 */
using System;
using System.Diagnostics;
using SourceCode.Install.Logging;
using SourceCode.Install.Windows;

namespace SourceCode.Install.IO
{
    public static class HttpCfg
    {
        public static bool AddUserToAcl(string user, string url)
        {
            // The user value fills the trustee field of a single allow entry in the SDDL string,
            // so it must be in a form SDDL accepts there, such as a SID string.
            var parameters = $"set urlacl /u {Netsh.QuoteArgument(url)} /a {Netsh.QuoteArgument($"D:(A;;GX;;;{user})")}";
            Log.Write("httpcfg " + parameters);
            bool result = false;
            try
            {
                var wrapper = new ProcessWrapper
                {
                    ProcessFilename = "httpcfg",
                    Arguments = parameters
                };
                wrapper.Execute();
                Log.Write(wrapper.Output);
                // The result is true once the tool ran without throwing. Its output is only
                // logged, not checked.
                result = true;
            }
            catch (Exception ex)
            {
                Log.Write("Could not execute command (this only works on server 2003/XP): {0}", ex.ToString());
            }

            return result;
        }

        public static string GetUserSid(string user)
        {
            // Translate throws when the account cannot be resolved to a SID, and nothing here
            // catches that.
            user = new System.Security.Principal.NTAccount(user).Translate(typeof(System.Security.Principal.SecurityIdentifier)).ToString();

            return user;
        }

        public static bool UserOnAcl(string url, string token)
        {
            // The inputs and every output line are upper-cased so the Contains checks below ignore
            // case.
            url = url.ToUpper();
            token = token.ToUpper();
            ProcessStartInfo start = new ProcessStartInfo("httpcfg");
            start.Arguments = "query urlacl";
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.CreateNoWindow = true;
            Process proc = new Process();
            proc.StartInfo = start;
            try
            {
                proc.Start();
                proc.WaitForExit();

                bool urlFound = false;
                Log.Write("URL: " + url);
                Log.Write("Token: " + token);
                while (!proc.StandardOutput.EndOfStream)
                {
                    var line = proc.StandardOutput.ReadLine().ToUpper();
                    if (string.IsNullOrEmpty(line))
                        continue;

                    Log.Write(line);
                    // A URL line sets urlFound, and the next non-empty line must contain the
                    // token. If it does not, the flag is cleared, and that same line is still
                    // tested as a URL line itself.
                    if (urlFound)
                    {
                        // Check for account
                        if (line.Contains(token))
                            return true;
                        else
                            urlFound = false;
                    }
                    if (line.Contains(url))
                    {
                        Log.Write("Found url");
                        urlFound = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("Could not execute command (this only works on server 2003/XP): {0}", ex.ToString());
            }


            return false;
        }
    }
}
