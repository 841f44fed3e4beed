using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions.SharedClasses
{

    /// <summary>
    /// Class to determine what version of SharePoint is currently being used.
    /// </summary>
    internal class SharePointVersion
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointVersion"/> class.
        /// </summary>
        public SharePointVersion()
        {

        }

        /// <summary>
        /// Determines whether SharePoint Foundation is currently in use.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is share point foundation]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSharePointFoundation()
        {
            // Only a 2007 farm that lacks the server-edition features counts as Foundation here;
            // every other case falls through to the product-ID check, which needs SPFarm.Local.
            if (!IsMOSS() && IsWSS2007())
                return true;
            else
                return IsSharePointFoundation2010AndUp();
        }

        /// <summary>
        /// Determines whether [is share point foundation2010 and up].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is share point foundation2010 and up]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsSharePointFoundation2010AndUp()
        {
            string wssProductGuid = "3FDFBCC8-B3E4-4482-91FA-122C6432805C";
            string mossProductGuid = "D5595F62-449B-4061-B0B2-0CBAD410BB51";
            string serverProductGuid = "C5D855EE-F32B-4A1C-97A8-F0A28CE02F9C";
            string clientProductGuid = "B7D84C2B-0754-49E4-B7BE-7EE321DCE0A9";
            var sharepointProducts = new List<Guid>() { new Guid(wssProductGuid), new Guid(mossProductGuid), new Guid(serverProductGuid), new Guid(clientProductGuid) };

            // True only when the farm lists none of the four product IDs above, so a farm with any
            // of them installed is never reported as Foundation.
            return !(SPFarm.Local.Products.Any(x => sharepointProducts.Contains(x)));

        }

        /// <summary>
        /// Determines whether this instance is MOSS.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance is MOSS; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsMOSS()
        {
            
                //Take a node that only exists on MOSS and check to see whether it's available
                SPFeatureDefinitionCollection fdc = SPContext.Current.Site.WebApplication.Farm.FeatureDefinitions;

                // Both feature definitions must be present; either one alone is not taken as the
                // server edition. This needs a current request context, since SPContext.Current is
                // read.
                if ((fdc["OssNavigation"] != null) && (fdc["Publishing"] != null))            
                    return true;            
                else
                    return false;
        }


        /// <summary>
        /// Determines whether this instance is WSS2007.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance is WSS2007; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsWSS2007()
        {
            

            //Take a node that only exists on WSS2007 and check to see whether it's available
            SPFeatureDefinitionCollection fdc = SPContext.Current.Site.WebApplication.Farm.FeatureDefinitions;

            // A non-null entry for this feature alone decides the 2007 case; like IsMOSS it
            // depends on SPContext.Current being available.
            if (fdc["WebPageLibrary"] != null)            
                return true;            
            else
                return false;
        }
    }
}
