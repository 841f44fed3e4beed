namespace SourceCode.Workflow.Runtime.Worklist
{
    using System;
    using System.Runtime.InteropServices;

    using System.Collections;

    public class Worklist
    {
        /// <summary>
        /// Opens a SqlWorklist for the given user.
        /// </summary>
        /// <param name="user">The username to open a worklist for.</param>
        /// <param name="groups">The group names for that user</param>
        /// <param name="wc">The WorklistCriteria of the worklist to return.</param>
        public static SourceCode.Workflow.Client.Worklist OpenWorklist(string constr, string user, ArrayList groups, SourceCode.Workflow.Client.WorklistCriteria wc, [MarshalAs(UnmanagedType.U1)] bool romClient, [MarshalAs(UnmanagedType.U1)] bool useHints, int SqlMaxDopWorklist, SourceCode.Hosting.Server.Interfaces.IIdentityService authSecurity)
        {
            K2WorklistCriteria.ValidateFilters(wc.m_Filters);
            
            SourceCode.Workflow.Client.Worklist worklist;
            SourceCode.Workflow.Client.WorklistItem item;
            int itemCounter;
            bool bSqlNoFields;
            bool bHasFieldFilters = K2WorklistCriteria.HasFieldFilters(wc.m_Filters);
            int iSpecifyWorklistSharing = K2WorklistCriteria.HasWorklistSharing(wc.m_Filters);

            // Does the client only want item handles and activity names?
            bSqlNoFields = true;
            // Field filters can only be checked against loaded field values, so their presence
            // forces the query to return fields even when the caller asked for no data.
            if (bHasFieldFilters) // Why ? Because then, we need to get all fields and filter S.I. side !
                bSqlNoFields = false;
            else if (wc.m_NoData == false)
                bSqlNoFields = false;

            // The connection string goes into a static member before the query, so it is shared by
            // every caller in the process.
            global::K2SqlWorklist.m_Con = constr;
            worklist = K2WorklistSql.OpenWorklist(user, groups, wc.m_Platform, bSqlNoFields, iSpecifyWorklistSharing, wc.m_Filters, romClient, useHints, SqlMaxDopWorklist, authSecurity);
            if (worklist != null)
            {
                if (bHasFieldFilters)
                {
                    // The query has already applied the non-field filters, so only field filters
                    // are left for CheckCriteria to evaluate against the loaded items.
                    K2WorklistCriteria.KeepOnlyFieldFilters(wc.m_Filters);
                }
                else
                {
                    wc.m_Filters.Clear();
                }
                
                K2WorklistCriteria.CheckCriteria(worklist, wc);
                // This runs only when fields were loaded to serve field filters but the caller
                // wants no data, so they are cleared after filtering.
                if (wc.m_NoData && !bSqlNoFields)
                {
                    itemCounter = 0;
                    // An empty worklist skips the loop.
                    if (0 < worklist.Count)	{	
                        do {
                            item = worklist[itemCounter];
                            item.ProcessInstance.DataFields.Clear();
                            item.ProcessInstance.XmlFields.Clear();
                            item.ActivityInstanceDestination.DataFields.Clear();
                            item.ActivityInstanceDestination.XmlFields.Clear();
                            ++itemCounter;
                        } while (itemCounter < worklist.Count);
                    }
                }
            }
            return worklist;
        }
    }
}
