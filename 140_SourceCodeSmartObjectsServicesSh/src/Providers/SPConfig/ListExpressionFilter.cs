/*
 * Captures a SharePoint list's identifying values as strings, read either from a
 * client-object-model List or from an IK2List, so two lists can be compared as filters. Equals and
 * GetHashCode both treat all eight strings case-insensitively under the invariant culture, so
 * filters that compare equal also hash alike.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using System;

namespace SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig
{
    /// <summary>
    /// Six values are fixed at construction; the two root-folder values stay settable, and changing
    /// either one changes both equality and the hash.
    /// </summary>
    internal struct ListExpressionFilter : IExpressionFilter, IEquatable<IExpressionFilter>
    {
        public string AllowContentTypes { get; private set; }
        public string BaseType { get; private set; }
        public string BaseTemplate { get; private set; }
        public string Id { get; private set; }
        public string Hidden { get; private set; }
        public string Title { get; private set; }

        public string RootFolderServerRelativeUrl { get; set; }
        public string RootFolderName { get; set; }

        /// <summary>
        /// Each of the first six values is read only if the client context has loaded it, and is
        /// otherwise left null, so an unloaded value matches only another unloaded one.
        /// BaseTemplate is an integer and is formatted with the invariant culture, so its text does
        /// not vary with the thread culture. The root-folder values are read without that check.
        /// </summary>
        internal ListExpressionFilter(List list)
        {
            AllowContentTypes = list.IsPropertyAvailable(nameof(list.AllowContentTypes)) ? list.AllowContentTypes.ToString() : null;
            BaseType = list.IsPropertyAvailable(nameof(list.BaseType)) ? list.BaseType.ToString() : null;
            BaseTemplate = list.IsPropertyAvailable(nameof(list.BaseTemplate)) ? list.BaseTemplate.ToString(System.Globalization.CultureInfo.InvariantCulture) : null;
            Id = list.IsPropertyAvailable(nameof(list.Id)) ? list.Id.ToString() : null;
            Hidden = list.IsPropertyAvailable(nameof(list.Hidden)) ? list.Hidden.ToString() : null;
            Title = list.IsPropertyAvailable(nameof(list.Title)) ? list.Title.ToString(System.Globalization.CultureInfo.InvariantCulture) : null;

            RootFolderServerRelativeUrl = list.RootFolder.ServerRelativeUrl;
            RootFolderName = list.RootFolder.Name;
        }

        /// <summary>
        /// Reads the same eight values by property name. RootFolder is cast to K2Object, so any
        /// other type throws InvalidCastException.
        /// </summary>
        internal ListExpressionFilter(IK2List list)
        {
            AllowContentTypes = list.GetProperty<string>("AllowContentTypes");
            BaseType = list.GetProperty<string>("BaseType");
            BaseTemplate = list.GetProperty<string>("BaseTemplate");
            Id = list.GetProperty<string>("Id");
            Hidden = list.GetProperty<string>("Hidden");
            Title = list.GetProperty<string>("Title");
            RootFolderServerRelativeUrl = ((K2Object)list.RootFolder).GetProperty<string>("ServerRelativeUrl");
            RootFolderName = ((K2Object)list.RootFolder).GetProperty<string>("Name");
        }

        public bool Equals(IExpressionFilter otherFilter)
        {

            // A null argument, or any other IExpressionFilter implementation, is never equal.
            if (!(otherFilter is ListExpressionFilter f))
            {
                return false;
            }

            // Every field compares without regard to case, and a field left null matches only
            // another null.
            return string.Equals(AllowContentTypes, f.AllowContentTypes, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(BaseType, f.BaseType, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(BaseTemplate, f.BaseTemplate, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(Id, f.Id, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(Hidden, f.Hidden, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(Title, f.Title, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(RootFolderServerRelativeUrl, f.RootFolderServerRelativeUrl, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(RootFolderName, f.RootFolderName, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Boxes obj back to the interface so that both Equals overloads share one comparison.
        /// </summary>
        public override bool Equals(object obj) => obj is null ? false : obj is ListExpressionFilter && this.Equals((IExpressionFilter)obj);

        public override int GetHashCode()
        {
            // GetHashCode ignores case like Equals, so "Tasks" and "tasks" hash alike in a
            // dictionary or set.
            return Hash(AllowContentTypes) ^
                Hash(BaseType) ^
                Hash(BaseTemplate) ^
                Hash(Id) ^
                Hash(Hidden) ^
                Hash(Title) ^
                Hash(RootFolderServerRelativeUrl) ^
                Hash(RootFolderName);
        }

        /// <summary>
        /// Null hashes to 0, matching Equals, where null equals only null. Because XOR is
        /// order-independent, the combined hash does not depend on the order of the fields.
        /// </summary>
        private static int Hash(string value)
        {
            return value == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(value);
        }
    }
}
