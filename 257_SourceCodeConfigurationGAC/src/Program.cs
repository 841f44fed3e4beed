/*
 * Installs the assembly named by the first argument into the global assembly cache through the
 * EnterpriseServices Publish class, or, with -i, prints that assembly's version instead. Exit
 * codes are 0 on success, 1 when loading or installing throws, and 2 when no argument is given or
 * the file is missing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SourceCode.Configuration.GAC
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.Title = "SourceCode GacUtil for Net 3.5";
            string assemblyPath;
            var errorCode = 0;
            if (args.Count() > 0)
            {
                // With -i, args[1] is read without a length check, so a missing second argument
                // throws inside the try and returns 1.
                if (args[0] == "-i")
                {
                    try
                    {
                        // writes the version, no errors so 0 is returned
                        var version = Assembly.LoadFrom(args[1]).GetName().Version;
                        Console.WriteLine(version.ToString());
                        return 0;
                    }
                    catch (Exception)
                    {
                        return 1;
                    }
                }

                assemblyPath = args[0];
            }
            else
            {
                Console.WriteLine("Supply an assembly as an argument.  Example usage: SourceCode.Configuration.GAC.exe c:\\MyAssembly.dll");
                return 2;
            }

            // An absent file exits with 2 before GacInstall is ever attempted.
            if (!File.Exists(assemblyPath))
            {
                Console.WriteLine("File does not exist, supply a valid file to GAC to continue.");
                return 2;
            }

            Console.WriteLine("Start Gac Assembly");
            Console.WriteLine("Assembly: {0}", assemblyPath);
            try
            {
                var publish = new System.EnterpriseServices.Internal.Publish();
                publish.GacInstall(assemblyPath);

            }
            catch (Exception ex)
            {
                Console.WriteLine("Could not gac assembly {0}: {1}", assemblyPath, ex);
                // The failure is kept for the exit code so that the end line still prints.
                errorCode = 1;
            }
            Console.WriteLine("End Gac Assembly");
            return errorCode;
        }
    }
}
