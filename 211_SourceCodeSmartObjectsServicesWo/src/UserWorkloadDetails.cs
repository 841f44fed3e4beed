/*
 * Loads the embedded UserWorkloadDetail.xml report definition, has HelperFunctions turn it and the
 * caller's filters into SQL, runs that SQL through a DacCommand on the workflow log database, and
 * maps each row to a UserWorkloadDetail. An instance built with DacSettings or a connection string
 * acts as the query runner, while each query returns a new collection that holds the rows.
 * GetUserWorkloadDetailsSQL builds the same SQL but does not run it. The collection itself is a
 * thin wrapper over a List with an indexer and non-generic enumeration.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Xml;
using SourceCode.Xml;
using SourceCode.Data.DacClient;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
  public class UserWorkloadDetails:IEnumerable
  {
    /// <summary>
    /// Backing store for the indexer, Add, Remove and the enumerator.
    /// </summary>
    private List<UserWorkloadDetail> _list = new List<UserWorkloadDetail>();
    /// <summary>
    /// Only the query methods use this, and they need it set; the parameterless constructor, used
    /// for result collections, leaves it null.
    /// </summary>
    private DacSettings _workflowLogDacSettings;

    public UserWorkloadDetails() { }
    public UserWorkloadDetails(String workflowLogConnectionString) : this(HelperFunctions.CreateDacSettings(workflowLogConnectionString)){}

    public UserWorkloadDetails(DacSettings workflowLogDacSettings) : this()
    {
      _workflowLogDacSettings = workflowLogDacSettings;
    }
    public UserWorkloadDetail this[Int32 i]
    {
      get
      {
        return _list[i];
      }
    }

    public void Add(UserWorkloadDetail item)
    {
      _list.Add(item);
    }

    public void Remove(UserWorkloadDetail item)
    {
      _list.Remove(item);
    }
	public UserWorkloadDetails GetUserWorkloadDetails(String user, Dictionary<String, String> filter, string filterString, string containers)
    {
        // Rows go into a fresh collection, so this instance's own list is left unchanged.
        UserWorkloadDetails wkhlist = new UserWorkloadDetails();

        try
        {
            XmlDocument doc;
            using (System.IO.Stream docStream = this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.UserWorkloadDetail.xml"))
            {
                doc = XmlExtensions.CreateXmlDocument(docStream, false);
            }
            // One row pairing the placeholder token with the caller's filter text, handed to
            // GetReportQuery.
            string[,] prmValue = new string[1, 2];
            prmValue[0, 0] = "[XWHERE CLAUSE]";
            prmValue[0, 1] = filterString;
            DacCommand dac = null;
            // The overload that takes filterString is used only when it has content.
            if (!string.IsNullOrEmpty(filterString))
            {
                dac = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, prmValue, filter, filterString), CommandType.Text);
            }
            else
            {
                dac = _workflowLogDacSettings.CreateCommand(HelperFunctions.GetReportQuery(doc, prmValue, filter), CommandType.Text);
            }
            // Both values are sent as bound parameters, so the report SQL refers to them as @User
            // and @Containers.
            dac.Parameters.AddWithValue("@User", user);
            dac.Parameters.AddWithValue("@Containers", containers);
            // Any "{0}" token left in the command text is removed.
            dac.CommandText = dac.CommandText.Replace("{0}", "");
            // Passed by ref, so the helper may replace the command object that is then run and
            // disposed.
            HelperFunctions.AddCommandParameters(ref dac, doc, filter);        

            using (dac)
            {
                using (IDataReader dr = dac.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        UserWorkloadDetail wkh = new UserWorkloadDetail();

                        // Each column is read through ToString and parsed. A database null becomes
                        // an empty string, which Int32.Parse, DateTime.Parse and Decimal.Parse
                        // reject, so the whole call then fails.
                        wkh.ProcInstID = Int32.Parse(dr["ProcInstID"].ToString());
                        wkh.UserName = dr["UserName"].ToString();
                        wkh.WorklistItem = Int32.Parse(dr["WorklistItem"].ToString());
                        wkh.Folio = dr["Folio"].ToString();
                        wkh.Status = dr["Status"].ToString();
                        wkh.StartDate = DateTime.Parse(dr["Startdate"].ToString());
                        wkh.FinishDate = DateTime.Parse(dr["FinishDate"].ToString());
                        wkh.DateDiff = Decimal.Parse(dr["DateDiff"].ToString());

                        wkhlist.Add(wkh);
                    }
                }
            }
        }
        catch(Exception ex)
        {
            // Any failure surfaces as a plain Exception carrying only the original message.
            throw new Exception(ex.Message);
        }
        return wkhlist;
    }
    /// <summary>
    /// Builds the same query with no placeholder table and no bound parameters, and returns the
    /// text unchanged, including any "{0}" token.
    /// </summary>
    public string GetUserWorkloadDetailsSQL(String user, Dictionary<String, String> filter, string filterString)
    {
        try
        {
            XmlDocument doc;
            using (System.IO.Stream docStream = this.GetType().Assembly.GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowReporting.Reports.UserWorkloadDetail.xml"))
            {
                doc = XmlExtensions.CreateXmlDocument(docStream, false);
            }
            string sql = string.Empty;
            if (!string.IsNullOrEmpty(filterString))
            {
                sql = HelperFunctions.GetReportQuery(doc, null, filter, filterString);
            }
            else
            {
                sql = HelperFunctions.GetReportQuery(doc, null, filter);
            }
            return sql;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    #region IEnumerable Members

    /// <summary>
    /// Enumerates the underlying list directly, so changing the list during a foreach throws.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      return _list.GetEnumerator();
    }
    #endregion
  }
}
