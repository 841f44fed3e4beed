using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Workflow.Runtime.Worklist
{
    /// <summary>
    /// Reads a user's worklist for the workflow server. Part 123 holds a worklist reader built for
    /// another version of the workflow client; this one asks the worklist procedure, which filters
    /// by the client's criteria and answers with the worklist as the client reads it from a server.
    /// </summary>
    public class Worklist
    {
        public static SourceCode.Workflow.Client.Worklist OpenWorklist(string constr, string user, ArrayList groups, SourceCode.Workflow.Client.WorklistCriteria wc, bool romClient, bool useHints, int SqlMaxDopWorklist, IIdentityService authSecurity)
        {
            SourceCode.Workflow.Client.Worklist worklist = new SourceCode.Workflow.Client.Worklist();
            using (ArchiveX criteria = new ArchiveX())
            using (SqlConnection cn = new SqlConnection(constr))
            using (SqlCommand cm = new SqlCommand("[Server].[kWorklistOpen]", cn) { CommandType = CommandType.StoredProcedure })
            {
                wc.Save(criteria);
                criteria.Update();
                cm.Parameters.AddWithValue("@User", user);
                cm.Parameters.AddWithValue("@Groups", groups == null ? (object)DBNull.Value : string.Join(",", (string[])groups.ToArray(typeof(string))));
                cm.Parameters.AddWithValue("@Platform", (object)wc.m_Platform ?? DBNull.Value);
                cm.Parameters.AddWithValue("@Criteria", criteria.GetBytes());
                cm.Parameters.AddWithValue("@NoData", wc.m_NoData);
                cm.Parameters.AddWithValue("@RomClient", romClient);
                cm.Parameters.AddWithValue("@UseHints", useHints);
                cm.Parameters.AddWithValue("@MaxDop", SqlMaxDopWorklist);
                cn.Open();
                using (SqlDataReader dr = cm.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        using (ArchiveX items = new ArchiveX((byte[])dr.GetValue(0)))
                            worklist.LoadServer(items);
                    }
                }
            }
            return worklist;
        }
    }
}
