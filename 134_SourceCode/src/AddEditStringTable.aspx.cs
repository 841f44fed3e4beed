/*
 * Fills an add-or-edit form for a name/value string entry. When the query string has a non-empty
 * name, Page_Load puts the name and its value into the text boxes and marks the page as an update.
 * The value is read through SeparteRequestString, which rebuilds the raw query string into a
 * Hashtable so that a value containing bare "&" characters stays whole. With no query string at
 * all, the page is marked as an insert with an empty initial name.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class Management_Plugins_K2Server_Pages_AddEditStringTable : System.Web.UI.Page
{
    private bool _isUpdate;
    private string _initName;

    public string InitName
    {
        get { return _initName; }
        set { _initName = value; }
    }
    public bool IsUpdate
    {
        get { return _isUpdate; }
        set { _isUpdate = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.QueryString.Count > 0)
        {
            if (!string.IsNullOrEmpty(Request.QueryString["name"]))
            {
                // The value comes from re-splitting the raw query string, not from
                // QueryString["value"]. A value key must be present, because ToString is called on
                // the result without a check.
                Hashtable table = SeparteRequestString(Request.QueryString.ToString());

                txtName.Text = Request.QueryString["name"];
                txtValue.Text = (System.Web.HttpUtility.UrlDecode(table["value"].ToString())).Replace("amp;", "");
                InitName = Request.QueryString["name"];
                IsUpdate = true;
            }
        }
        else
        {
            // Reached only when the query string is empty. A query string that has no name leaves
            // IsUpdate false and InitName null.
            IsUpdate = false;
            InitName = string.Empty;
        }
    }

    /// <summary>
    /// Splits the input on '&amp;' and then on '='. A fragment with no '=' is joined onto the value
    /// before it. Example: "name=a&amp;value=x&amp;y&amp;z" gives name→"a" and
    /// value→"x&amp;y&amp;z": the fragment "y" turns value into "x&amp;y", and "z" is then added to
    /// the stored RequestValue. Only the text between the first and second '=' of a pair is kept. A
    /// leading fragment without '=' is dropped, and a repeated key makes Hashtable.Add throw.
    /// </summary>
    public Hashtable SeparteRequestString(string RequestInput)
    {
        string[] strRequests = RequestInput.Split('?');

        string[] strRequestInput = strRequests[0].Split('&');
        Hashtable htRequestInput = new Hashtable();
        string RequestName = "";
        string RequestValue = "";

        for (int iIndex = 0; iIndex < strRequestInput.Length; iIndex++)
        {
            if (strRequestInput[iIndex].Contains("="))
            {
                string[] SubRequest = strRequestInput[iIndex].Split('=');
                htRequestInput.Add(SubRequest[0], SubRequest[1]);
            }
            else if (iIndex > 0)
            {
                if (RequestValue == "")
                {
                    strRequestInput[iIndex - 1] = strRequestInput[iIndex - 1] + "&" + strRequestInput[iIndex];
                }
                else
                {
                    strRequestInput[iIndex - 1] = RequestValue + "&" + strRequestInput[iIndex];
                }
                string[] SubRequest = strRequestInput[iIndex - 1].Split('=');

                if (htRequestInput.ContainsKey(SubRequest[0]))
                {
                    RequestName = SubRequest[0].ToString();
                    RequestValue = SubRequest[1];
                    htRequestInput.Remove(SubRequest[0]);
                    htRequestInput.Add(SubRequest[0], SubRequest[1]);
                }
                else
                {
                    RequestValue = strRequestInput[iIndex - 1];
                    htRequestInput.Remove(RequestName);
                    htRequestInput.Add(RequestName, strRequestInput[iIndex - 1]);
                }
            }
        }
        return htRequestInput;
    }
}
