/*
 * Orders fields by their Title property using ordinal, case-sensitive comparison, so "Zeta" sorts
 * before "alpha" and a null title sorts before any string.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models
{
    using System;
    using System.Collections.Generic;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

    public class K2FieldComparer : IComparer<IK2Field>
    {
        public int Compare(IK2Field x, IK2Field y)
        {
            var titleK2Field = x.GetProperty<string>(SharePointField.Title);
            var titleK2Field2 = y.GetProperty<string>(SharePointField.Title);
            return string.Compare(titleK2Field, titleK2Field2, StringComparison.Ordinal);
        }
    }
}
