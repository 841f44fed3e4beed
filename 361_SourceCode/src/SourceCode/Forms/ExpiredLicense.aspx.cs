/*
 * Maps a key, case-insensitively, to one of four localized strings for the expired-license page.
 */
using System;
using System.Web;
using System.Web.UI;
using SourceCode.Forms.AppFramework;

namespace SourceCode.Forms
{
    public partial class ExpiredLicense : Page
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        public string GetResource(string item)
        {
            // item is lowered with the current culture, so a null item throws; an unknown key such
            // as "foo" returns an empty string rather than failing.
            switch (item.ToLower())
            {
                case "explicensesupportlink":
                    return Resources.ExpiredLicense.ExpLicenseSupportLink;
                case "explicensetitle":
                    return Resources.ExpiredLicense.ExpLicenseTitle;
                case "explicensetxtline1":
                    return Resources.ExpiredLicense.ExpLicenseTxtLine1;
                case "explicensetxtline2":
                    return Resources.ExpiredLicense.ExpLicenseTxtLine2;
                default:
                    return string.Empty;
            }
        }
    }
}
