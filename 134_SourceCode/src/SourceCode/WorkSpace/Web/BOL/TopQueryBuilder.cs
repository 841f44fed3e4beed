/*
 * Reads posted form fields from the current HTTP request to set up grid paging and filtering and
 * to store user preferences. SetQueryGrid deserializes a criteria collection from a hidden form
 * field, picks the entry matching the posted drop-down value or builds a fresh filter, and sets
 * its page size and index. The save methods pass posted XML or a page size to
 * PageFramework.UserPreferenceUpdateSpecific. The page size is also cached in Session under a
 * per-user key. GetUserPageSize reads that cache first, then falls back to the stored
 * "WorkspacePageSize" preference, and then to a default of 20.
 */
using System;
using System.Web;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.SmartObjects.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.WorkSpace.Web.Filtering;
using SourceCode.WorkSpace.Web.Utilities;
using SourceCode.WorkSpace.Web.PageFramework;

namespace SourceCode.WorkSpace.Web.BOL
{
    public static class TopQueryBuilder
    {
        /// <summary>
        /// Each form field is read with ToString, so every named field must be present in the post;
        /// a missing field yields null and the call throws NullReferenceException.
        /// </summary>
        public static CriteriaFilter SetQueryGrid()
        {
            //Get a list of Objects.
            string dropDownList = HttpContext.Current.Request.Form["DropDownField"].ToString();
            string queryCollectionXML = HttpContext.Current.Request.Form["QueryCollectionXML"].ToString();
            string _pageSize = HttpContext.Current.Request.Form["PageSize"].ToString();
            int pageSize = 0;
            Int32 PageNo = 0;
            // TryParse writes 0 when it fails, so an empty or non-numeric PageNo or PageSize
            // becomes 0.
            Int32.TryParse(HttpContext.Current.Request.Form["PageNo"].ToString(), out PageNo);
            Int32.TryParse(_pageSize, out pageSize);
            string textBoxArray = HttpContext.Current.Request.Form["TextBoxField"].ToString();

            // The posted XML holds every saved query, so the values come from the hidden field
            // rather than from another round trip.
            CriteriaCollection qCollection = CriteriaCollection.DeserializeQueryCollection(queryCollectionXML);
            int ddlItemId = 0;
            Int32.TryParse(dropDownList, out ddlItemId);
            CriteriaFilter Qitem = new CriteriaFilter();
            // A drop-down value of 0 (which includes an unparseable value) or -1 means no saved
            // query was chosen, so a new filter with its lists initialised is used. Any other
            // value, for example "5", selects the matching entry through FindQueryByGuid(5).
            if (ddlItemId != 0 && ddlItemId != -1)
            {

                Qitem = qCollection.FindQueryByGuid(ddlItemId); // Qitem is a middle tear, we are holding the values in here because we dont want to keep hitting the browser we use the hidden field to hold the values.
            }
            else
            {
                Qitem.SetLists();
            }
            Qitem.PageSize = pageSize;

            // Only -1 is mapped to the first page; other negative values pass through unchanged.
            // UserRoleManagement.CreateRoleCriteriaFilter later clamps any negative index to 0.
            if (PageNo == -1) PageNo = 0;

            Qitem.PageIndex = PageNo;

            return Qitem;
        }

        /// <summary>
        /// Stores the posted CriteriaCollection XML unchanged as the preference named by
        /// hdnListName. A missing or empty field saves nothing. The return value is always an empty
        /// string.
        /// </summary>
        public static string SaveUserPreference(string hdnListName)
        {
            string xmlString = string.Empty;
            if (HttpContext.Current.Request.Form["CriteriaCollection"] != null)
            {
                xmlString = HttpContext.Current.Request.Form["CriteriaCollection"].ToString();
            }
            if (xmlString != string.Empty)
            {
                CriteriaCollection cc = CriteriaCollection.DeserializeQueryCollection(xmlString);

                PageFramework.PageFramework pg =
                    new PageFramework.PageFramework();

                pg.UserPreferenceUpdateSpecific(hdnListName,
                    xmlString);
            }

            return string.Empty;
        }

        /// <summary>
        /// Same flow as SaveUserPreference, but the raw XML is stored without being deserialized
        /// first.
        /// </summary>
        public static string SaveUserReportPreference(string hdnListName)
        {
            string xmlString = string.Empty;
            if (HttpContext.Current.Request.Form["CriteriaCollection"] != null)
            {
                xmlString = HttpContext.Current.Request.Form["CriteriaCollection"].ToString();
            }
            if (xmlString != string.Empty)
            {

                PageFramework.PageFramework pg =
                    new PageFramework.PageFramework();

                pg.UserPreferenceUpdateSpecific(hdnListName,
                    xmlString);
            }

            return string.Empty;
        }


        /// <summary>
        /// Escapes each separator in CharSet with a backslash by splitting on the set and rejoining
        /// the pieces. The separator to re-insert is read from the original text at str.Length - j,
        /// because each added backslash makes str one character longer than the matching prefix of
        /// Search_Str. Example: "a.b.c" with '.' gives "a", then the character at index 1 ('.') is
        /// appended to make "a\.", then "a\.b" with the character at 4-1=3 ('.') appended, ending
        /// as "a\.b\.c".
        /// </summary>
        public static string BreakStatement(string Search_Str, char[] CharSet)
        {
            string str = "";
            string[] pieces = Search_Str.Split(CharSet);
            int j = 0;

            for (int i = 0; i <= pieces.GetUpperBound(0); i++)
            {
                str = str + pieces[i];
                if (i != pieces.GetUpperBound(0))
                {
                    string txt = Search_Str.Substring(str.Length - j, 1);
                    str = str + @"\" + txt;
                    j++;
                }
            }
            return str;
        }

        /// <summary>
        /// Save the pageSize the user has selected to the database.
        /// </summary>
        /// <returns></returns>
        public static string SaveUserpageSize()
        {
            // The accepted range is 1 to 999. "1000" gets the 1000 warning, "0" or "-5" gets the
            // boundary warning, and an empty or missing field gets the numeric warning.
            string xmlString = string.Empty;
            if (HttpContext.Current.Request.Form["PageSize"] != null)
            {
                xmlString = HttpContext.Current.Request.Form["PageSize"].ToString();
            }

            int pageSize = 0;
            if (xmlString != string.Empty)
            {
                bool isTryParse = Int32.TryParse(xmlString, out pageSize);

                if (isTryParse)
                {
                    if (pageSize > 0)
                    {
                        if (pageSize < 1000)
                        {
                            PageFramework.PageFramework pg =
                                new PageFramework.PageFramework();

                            pg.UserPreferenceUpdateSpecific(
                                "WorkspacePageSize",
                                xmlString);

                            // Updates the Session cache as well, so GetUserPageSize returns the
                            // new value without reading the stored preference again.
                            UserPageSize = xmlString;

                            return "Page size saved successfully.";
                        }
                        else
                        {
                            return "WARNING: Page Size may not be set to more than 1000.";
                        }
                    }
                    else
                    {
                        return "WARNING: Page size falls out of the set boundary.";
                    }
                }
                else
                {
                    // Text that fails Int32 parsing but that Utility.IsStringNumeric accepts gets
                    // the boundary warning; anything else gets the numeric warning.
                    if (Utility.IsStringNumeric(xmlString))
                    {
                        return "WARNING: Page size falls out of the set boundary.";
                    }
                    else
                    {
                        return "WARNING: Please enter a numeric value.";
                    }
                }
            }
            else
            {
                return "WARNING: Please enter a numeric value.";
            }
        }

        /// <summary>
        /// The Session key is "UserPageSize" followed by the string form of Session["_globalUser"],
        /// giving each user their own entry; for example, a _globalUser value of 7 gives the key
        /// "UserPageSize7".
        /// </summary>
        static string UserPageSize
        {
            get
            {
                // With no "_globalUser" in Session, an empty string is returned.
                string userPageSize = "";
                if (HttpContext.Current.Session["_globalUser"] != null)
                {
                    if (HttpContext.Current.Session["UserPageSize" + HttpContext.Current.Session["_globalUser"].ToString()] != null)
                    {
                        userPageSize = HttpContext.Current.Session["UserPageSize" + HttpContext.Current.Session["_globalUser"].ToString()].ToString();
                    }
                }

                return userPageSize;
            }
            set
            {
                // The setter needs "_globalUser" in Session; without it the value is not kept.
                if (HttpContext.Current.Session["_globalUser"] == null) return;
                if (HttpContext.Current.Session["UserPageSize" + HttpContext.Current.Session["_globalUser"].ToString()] != null)
                {
                    HttpContext.Current.Session["UserPageSize" + HttpContext.Current.Session["_globalUser"].ToString()] = value;
                }
                else
                {
                    HttpContext.Current.Session.Add("UserPageSize" + HttpContext.Current.Session["_globalUser"].ToString(), value);
                }
            }
        }

        /// <summary>
        /// Get the User PageSize 
        /// </summary>
        /// <returns></returns>
        public static int GetUserPageSize()
        {
            // Returns 20 only when neither Session nor the stored preference supplies a value.
            Int32 pg = 20; //default

            string userPageSize = UserPageSize;
            if (userPageSize == string.Empty)
            {
                // On a cache miss the stored preference is loaded and cached. An empty result is
                // cached as empty too, so the next call looks it up again.
                userPageSize = UserPreferences.GetUserPreferenceXML("WorkspacePageSize");
                UserPageSize = userPageSize;
            }

            if (!string.IsNullOrEmpty(userPageSize))
            {
                // A non-empty value that is not numeric makes TryParse write 0, so the method then
                // returns 0 rather than 20.
                Int32.TryParse(userPageSize, out pg);
            }

            return pg;
        }
    }
}
