namespace SourceCode.SmartObjects.Services.K2Management.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SourceCode.Forms.Management;

    using SourceCode.SmartObjects.Services.K2Management.Site;

    /// <summary>
    /// Pairs a form with the recent-use entry that names it, so a list of forms can be sorted by
    /// when each was last used.
    /// </summary>
    public class SmartFormRecentItem
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public DateTime CreatedAt { get; set; }

        public static SmartFormRecentItem Convert(FormInfo formInfo, RecentItem recentItem)
        {
            // A recent item whose value names a different form yields null rather than a
            // mismatched pair; the name match ignores case here.
            if (formInfo is null || recentItem == null || !formInfo.Name.Equals(recentItem.Value, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // A recent item without a timestamp is stamped with the current time, so it sorts as
            // the newest entry.
            return new SmartFormRecentItem { Name = formInfo.Name, DisplayName = formInfo.DisplayName, CreatedAt = recentItem.CreatedAt.GetValueOrDefault(DateTime.Now) };
        }

        /// <summary>
        /// Yields one item for each form that has a matching recent entry, using the first one;
        /// forms without a match are skipped, and either input being null yields nothing.
        /// </summary>
        public static IEnumerable<SmartFormRecentItem> GetEnumerable(IEnumerable<FormInfo> formInfos, IEnumerable<RecentItem> recentItems)
        {
            if (formInfos != null)
            {
                if (recentItems == null)
                {
                    yield break;
                }

                foreach (FormInfo loadedForm in formInfos)
                {
                    // This match is case-sensitive, unlike the check in Convert, and
                    // takes the first recent entry that names the form.
                    RecentItem loadedInitiatorForm = recentItems.FirstOrDefault(recent => recent.Value.Equals(loadedForm.Name));
                    if (loadedInitiatorForm != null)
                    {
                        yield return SmartFormRecentItem.Convert(loadedForm, loadedInitiatorForm);
                    }
                }
            }
        }
    }
}
