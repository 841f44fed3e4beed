using System;
using System.Management.Automation;

namespace SourceCode.Install.Powershell
{
    [Cmdlet(VerbsCommon.Show, "K2Logo")]
    [OutputType(typeof(Package.InstallPackage))]
    public class K2Logo : Cmdlet
    {
        public static string GetLogoString()
        {
            return @"#########    #######  ###############                     ############
#:::::::#    #:::::# #:::::::::::::::##     ############  #::::::::::#
#:::::::#    #:::::# #::::::######:::::#    #::::::::::#  #::::::::::#
#:::::::#   #::::::# #######     #:::::#    #::::::::::#  #::::::::::#
##::::::#  #:::::###             #:::::#    #::::::::::#  #::::::::::#
  #:::::# #:::::#                #:::::#    #::::::::::#  #::::::::::#
  #::::::#:::::#              ####::::#     #::::::::::#  ############
  #:::::::::::#          #####::::::##      ############              
  #:::::::::::#        ##::::::::###                                  
  #::::::#:::::#      #:::::#####           ############  ############
  #:::::# #:::::#    #:::::#                #::::::::::#  #::::::::::#
##::::::#  #:::::### #:::::#                #::::::::::#  #::::::::::#
#:::::::#   #::::::# #:::::#       ######   #::::::::::#  #::::::::::#
#:::::::#    #:::::# #::::::#######:::::#   #::::::::::#  #::::::::::#
#:::::::#    #:::::# #::::::::::::::::::#   #::::::::::#  #::::::::::#
#########    ####### ####################   ############  ############";
        }

        protected override void ProcessRecord()
        {
            WriteToConsole();
        }

        public static void WriteToConsole()
        {
            var fgCol = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(GetLogoString());
            Console.ForegroundColor = fgCol;
        }
    }
}
