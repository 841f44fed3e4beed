/*
 * Command-line tool that runs one query or action against the local SharePoint farm, chosen by the
 * first argument, and prints the result to the console. Main sets up tracing and logs the
 * arguments. It then loads the farm's central administration web application into a static field,
 * which GetAdminSite and UserHasCaPermissions read, and dispatches on the command. The process
 * exit code is the outcome: 0 for success or an unrecognised command, -1 for no arguments or a
 * failed deactivation, -2 for an unexpected exception, and -3 when the solution name is missing.
 */
using System;
using System.Collections.Generic;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Security.Permissions;
using Microsoft.SharePoint.Administration; 
using Microsoft.SharePoint;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Common.SPAdministration;
using SourceCode.Install.Common.Infrastructure;

namespace SourceCode.SharePoint2013.QueryTool
{
    public static class Program
    {
        /// <summary>
        /// Main assigns this before the switch, so the helpers that read it can only be called
        /// after that point; before then it is null.
        /// </summary>
        private static SPAdministrationWebApplication _adminWebApp = null;

        private static int DeactivateFeatures()
        {
            try
            {
                // Steps run in this order: CALRELIO features on all site collections, then deployed
                // workflow integration features, then event receivers, then the site-scoped
                // feature below. Any exception stops the rest and returns -1.
                SC_Trace.Write("Deactivate All CALRELIO Features on All site collections");
                K2FeatureManagement.DeactivateAllK2FeaturesOnAllSiteCollections();

                SC_Trace.Write("Deactivate All Deployed Workflow IntegrationFeatures");
                K2FeatureManagement.DeactivateAllDeployedWorkflowIntegrationFeatures();

                SC_Trace.Write("Remove All EventReceivers");
                K2FeatureManagement.RemoveAllEventReceivers();

                // The site-collection feature is handled last; checking Features first skips site
                // collections where it isn't active, so Remove only runs where it exists.
                Guid K2Feature = new Guid("C55E050A-F36B-4a6f-8580-50C053580921");
                SC_Trace.Write("Deactivate feature for sites");
                using (K2SPContext _context = new K2SPContext())
                {
                    foreach (SPSite site in _context.GetSiteCollections())
                    {
                        if (site.Features[K2Feature] != null)
                        {
                            SC_Trace.Write("Deactivate for site: {0}", site.ID);
                            // The second argument is the force flag, passed as true.
                            site.Features.Remove(K2Feature, true);
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                Console.WriteLine("Unable to Deactivate CALRELIO Features, Exception:  {0}", exc);
                return -1;
            }
            Console.WriteLine("SUCCESS");
            return 0;
        }

        private static string GetAdminSite()
        {
            // Uses the Default zone URL; a value ending in "/" loses exactly that one trailing
            // slash, so callers get the base address without it.
            string retVal = _adminWebApp.GetResponseUri(SPUrlZone.Default).ToString();
            
            if (retVal.EndsWith("/"))
                retVal = retVal.Substring(0, retVal.Length - 1);
            
            return retVal;
        }

        private static bool IsSolutionInStore(string solutionName)
        {
            SPFarm webAppSet = SPFarm.Local;                         
            SPSolution sol = null;
            // The null check alone decides the result, so an unknown name prints False rather than
            // failing.
            sol = webAppSet.Solutions[solutionName];
            if (sol == null)
            {
                return false;
            }
            
            return true;
        }


        #region Main Method

        private static int Main(string[] args)
        {            
            try
            {
                SC_Trace.Instantiate();
                // With no arguments nothing is printed; the caller sees only the -1 exit code.
                if (args.Length == 0)
                {
                    return -1;
                }

                SC_Trace.Write("Args:");
                foreach (string arg in args)
                {
                    SC_Trace.Write("\t{0}", arg);
                }

                // This runs for every command, including ones that don't use it, so a failure here
                // turns any command into exit code -2.
                _adminWebApp = SPAdministrationWebApplication.GetInstanceLocalToFarm(SPFarm.Local);

                // Matching is case-insensitive through ToUpper; "adminsite" and "AdminSite" both
                // reach the ADMINSITE branch.
                switch (args[0].ToUpper())
                {
                    case  "ADMINSITE":
                        // get the admin site for this farm
                        Console.WriteLine(GetAdminSite());
                        break;
                    case "CURRENTUSERHASCAPERMISSION":
                        Console.WriteLine(UserHasCaPermissions());
                        break;
                    case "SOLUTIONISINSTORE":
                        // A missing solution name returns -3 without printing anything.
                        if (args.Length > 1)
                        { 
                            Console.WriteLine(IsSolutionInStore(args[1])); 
                            break;
                        }
                        else
                        { return -3; }

                    case "DEACTIVATEALLFEATURES":
                        // The deactivation result becomes the exit code directly;
                        // DeactivateFeatures catches its own exceptions, so they surface as -1,
                        // not -2.
                        return DeactivateFeatures();
                    default:
                        //just add new args before this point.
                        //And carry on following this logic..
                        break;
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("Exception: {0}", exc);
                return -2;
            }

            return 0; //everything worked
        }

        /// <summary>
        /// Acts as a probe: it returns true if reading the central administration URI succeeds
        /// under the current identity and false if that throws, and the URI itself is discarded.
        /// </summary>
        private static bool UserHasCaPermissions()
        {
            try
            {
                string adminSiteUri = _adminWebApp.GetResponseUri(SPUrlZone.Default).ToString();
                return true;
            }
            catch
            {
                return false;
            }

        }

		#endregion

	}
}
