using System;
using System.Collections.Generic;
using System.Security;
using Microsoft.SharePoint;

namespace SourceCode.SharePoint.Common
{
    /// <summary>
    /// Queries the items of a list folder that match every given condition.
    /// </summary>
    public class K2SPQueryBuilder : IDisposable
    {
        public SPListItemCollection GetSPQueryItems(SPList list, SPFolder folder, List<K2SPQueryObject> queryObjects)
        {
            return GetSPQueryItems(list, folder, queryObjects, -1);
        }

        /// <summary>
        /// The conditions are joined with And into a CAML Where clause; a row limit below one
        /// returns every match.
        /// </summary>
        public SPListItemCollection GetSPQueryItems(SPList list, SPFolder folder, List<K2SPQueryObject> queryObjects, int rowLimit)
        {
            string where = null;
            foreach (K2SPQueryObject queryObject in queryObjects)
            {
                string condition = "<Eq><FieldRef Name='" + SecurityElement.Escape(queryObject.FieldName) + "' /><Value Type='" + SecurityElement.Escape(queryObject.ValueType) + "'>" + SecurityElement.Escape(queryObject.Value) + "</Value></Eq>";
                where = where == null ? condition : "<And>" + where + condition + "</And>";
            }
            SPQuery query = new SPQuery();
            query.Query = where == null ? string.Empty : "<Where>" + where + "</Where>";
            query.Folder = folder;
            if (rowLimit > 0)
                query.RowLimit = (uint)rowLimit;
            return list.GetItems(query);
        }

        public void Dispose()
        {
        }
    }
}
