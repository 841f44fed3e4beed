/*
 * Request helpers. One decodes a packed query string into a dictionary, one builds the current
 * user's label-qualified name, and one asks WorkflowManagement for the given host and port whether
 * the current user is an administrator.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Security.Principal;
using System.Web;


public static class Management
{
    public static Dictionary<String, String> DeserializeQueryString(string queryString)
    {
        Dictionary<String, String> properties = new Dictionary<string, string>();
        string queryStringDecoded = "";
        //Decode the first layer of query string
        queryStringDecoded = EncodeText.Decode64(queryString);
        //Decode to key/value pair
        string[] nameValuePair = queryStringDecoded.Split("*".ToCharArray());
        // The decoded text is split on '*' and the last piece is skipped, so "a!1*b!2*" yields a=1
        // and b=2. A piece without '!' or a repeated key throws.
        for (int i = 0; i < nameValuePair.Length - 1; i++)
        {
            string[] nameValueArr = nameValuePair[i].Split('!');
            properties.Add(nameValueArr[0], nameValueArr[1]);
        }

        return properties;
    }

    private static WindowsImpersonationContext Impersonate()
    {
        // Throws InvalidCastException when the request identity is not a WindowsIdentity.
        IIdentity wp = HttpContext.Current.User.Identity;
        WindowsIdentity wi = (WindowsIdentity)wp;
        return wi.Impersonate();
    }

    public static string GetCurrentUserFQN()
    {
        // The comparison is exact, so only "Forms" takes the profile branch. Either way the result
        // has the form label:name.
        if (ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
            return String.Format("{0}:{1}", HttpContext.Current.Profile["SecurityLabel"].ToString(),
                HttpContext.Current.Profile["CurrentUser"].ToString());
        else
            return String.Format("{0}:{1}", ConfigurationManager.AppSettings["DefaultSecurityLabel"], 
                HttpContext.Current.User.Identity.Name);
    }

    internal static Boolean CheckRights(string HostServerName, string HostServerPort)
    {
        Boolean result = false;

        SourceCode.WorkSpace.Web.Filtering.CriteriaFilter CriteriaFilter = new SourceCode.WorkSpace.Web.Filtering.CriteriaFilter();
        CriteriaFilter.SetLists();
        CriteriaFilter.PageIndex = 0;
        CriteriaFilter.PageSize = 5;
        using (SourceCode.WorkSpace.Web.BOL.WorkflowManagement WfMan = new SourceCode.WorkSpace.Web.BOL.WorkflowManagement(HostServerName, HostServerPort))
        {
            result = WfMan.IsCurrentUserAdmin();
        }

        return result;

    }
}
