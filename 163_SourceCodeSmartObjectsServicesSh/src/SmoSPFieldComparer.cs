/*
 * Orders ISmoSPField items by calling CompareTo on x's Title with y's Title, so sorting follows
 * titles.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    using System.Collections.Generic;
    using SourceCode.SmartObjects.Services.SharePoint.Common;

    public class SmoSPFieldComparer : IComparer<ISmoSPField>
    {
        public int Compare(ISmoSPField x, ISmoSPField y)
        {
            return x.Title.CompareTo(y.Title);
        }
    }
}
