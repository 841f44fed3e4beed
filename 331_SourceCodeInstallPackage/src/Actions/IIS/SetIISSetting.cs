/*
 * Changes one IIS configuration attribute by running appcmd.exe from the Windows inetsrv folder.
 * Execute reads the site path, section, attribute and value from the target's parameters and
 * checks each with IsSafeArgument. It then builds one "set config" command line and waits for the
 * process to end. Any exception, a rejected argument included, is logged with the section name and
 * gives a false result.
 */
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Windows;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SourceCode.Install.Package.Actions.IIS
{
    class SetIISSetting : ActionBase
    {
        public override bool Execute(ITarget target)
        {
            var succeeded = false;
            var t = target as Target;
            var sitePath = t.GetValue(TargetParameters["SitePath"]);
            var section = t.GetValue(TargetParameters["Section"]);
            var attribute = t.GetValue(TargetParameters["SectionAttribute"]);
            var attributeValue = t.GetValue(TargetParameters["AttributeValue"]);
            Console.WriteLine("Start setting globalization settings");

            try
            {
                // Quotes would end the quoted parts of the command line early. The section and
                // attribute are not quoted there, so they must also be free of whitespace. The
                // site path and value sit inside quotes and may hold spaces.
                if (!IsSafeArgument(sitePath, true) || !IsSafeArgument(section, false) || !IsSafeArgument(attribute, false) || !IsSafeArgument(attributeValue, true))
                {
                    throw new ArgumentException("Invalid IIS setting argument.");
                }

                var processInfo = new ProcessStartInfo(Path.Combine(Environment.GetEnvironmentVariable("windir"), @"system32\inetsrv\appcmd.exe"));
                processInfo.WorkingDirectory = Path.Combine(Environment.GetEnvironmentVariable("windir"), @"system32\inetsrv");
                // For example, path "Default Web Site", section system.web/globalization,
                // attribute culture and value en-US give: set config 'Default Web Site'
                // /section:system.web/globalization /culture:"en-US".
                processInfo.Arguments = $"set config '{sitePath}' /section:{section} /{attribute}:\"{attributeValue}\"";
                processInfo.UseShellExecute = false;
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processInfo.ErrorDialog = false;
                processInfo.CreateNoWindow = false;
                processInfo.RedirectStandardError = true;
                processInfo.RedirectStandardOutput = true;
                var process = Process.Start(processInfo);
                process.WaitForExit();
                succeeded = true;
            }
            catch
            {
                Log.Write($"Could not set IISSetting: {section}");
            }

            return succeeded;
        }

        private static bool IsSafeArgument(string value, bool allowWhitespace)
        {
            if (string.IsNullOrEmpty(value))
                return true;

            if (value.IndexOf('"') >= 0 || value.IndexOf('\'') >= 0)
                return false;

            return allowWhitespace || !value.Any(char.IsWhiteSpace);
        }

        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("SitePath", true) { Required = true },
            new TargetParameter("Section", true) { Required = true},
            new TargetParameter("SectionAttribute", true) { Required = true },
            new TargetParameter("AttributeValue", true) { Required = true }
        };
    }
}
