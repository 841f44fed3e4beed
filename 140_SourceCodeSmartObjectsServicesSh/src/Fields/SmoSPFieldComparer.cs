/*
 * Orders fields alphabetically by Title through string.CompareTo, a culture-sensitive comparison;
 * SmoSPFields uses it to sort content-type fields.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Fields
{
    using System;
    using System.Collections.Generic;
    using SourceCode.SmartObjects.Services.SharePoint15.Common;

    public class SmoSPFieldComparer : IComparer<ISmoSPField>
    {
        public int Compare(ISmoSPField x, ISmoSPField y)
        {
            return x.Title.CompareTo(y.Title);
        }
    }
}
