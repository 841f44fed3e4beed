// Stand-in for SharePoint Server's records management (see the project file): only the members the
// SharePoint web services call.
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace Microsoft.Office.RecordsManagement.Holds
{
    /// <summary>
    /// Places items on the holds of a web's Holds list and takes them off; an item names the ids
    /// of its holds in its _dlc_Holds property, separated by ';'.
    /// </summary>
    public static class Hold
    {
        private const string HoldsProperty = "_dlc_Holds";

        public static SPList GetHoldsList(SPWeb web)
        {
            SPList list = web.Lists.TryGetList("Holds");
            if (list == null)
                throw new ArgumentException("The web " + web.Url + " has no Holds list.");
            return list;
        }

        public static void SetHold(int holdId, SPListItem item, string comment)
        {
            List<string> holds = GetHolds(item);
            if (!holds.Contains(holdId.ToString()))
                holds.Add(holdId.ToString());
            item.Properties[HoldsProperty] = string.Join(";", holds.ToArray());
        }

        public static void RemoveHold(int holdId, SPListItem item, string comment)
        {
            List<string> holds = GetHolds(item);
            holds.Remove(holdId.ToString());
            item.Properties[HoldsProperty] = string.Join(";", holds.ToArray());
        }

        /// <summary>
        /// Takes every item of the web's lists off the hold and deletes the hold.
        /// </summary>
        public static void ReleaseHold(int holdId, SPWeb web, string comment)
        {
            foreach (SPList list in web.Lists)
                foreach (SPListItem item in list.Items)
                    if (GetHolds(item).Contains(holdId.ToString()))
                        RemoveHold(holdId, item, comment);
            GetHoldsList(web).GetItemById(holdId).Delete();
        }

        private static List<string> GetHolds(SPListItem item)
        {
            string holds = item.Properties[HoldsProperty] as string;
            return new List<string>(string.IsNullOrEmpty(holds) ? new string[0] : holds.Split(';'));
        }
    }
}
