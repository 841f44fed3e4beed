/*
 * Plain data holder for one XML field audit entry of an activity instance, with process and
 * instance IDs, a name, the folio, the user, a location, a value and a date; every member is an
 * auto-property.
 */
using System;
using System.Data.SqlClient;
using SourceCode.Data.DacClient;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class ActivityInstanceXMLAudit
    {
        public ActivityInstanceXMLAudit() : base() { }


        #region public

        public String ProcName { get; set; }

        public int ProcInstID { get; set; }

        public int ActInstID { get; set; }

        public String Name { get; set; }

        public String Folio { get; set; }

        public String UserName { get; set; }

        public String Location { get; set; }

        public String Value { get; set; }

        public DateTime Date { get; set; }
        #endregion
    }
}
