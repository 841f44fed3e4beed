/*
 * Plain data holder that ErrorPage-free web code can fill with one item's details; Field and List
 * derive from it. Every property is an auto-implemented string with no validation or defaults, so
 * each starts out null, and flag-like values such as Resolved, HasTarget, IsExcluded and IsSystem
 * hold whatever text is assigned rather than a bool.
 */
using System;

namespace SourceCode.Deployment.SharePoint.Web
{
    public class BaseObject
    {
        #region Properties
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string Namespace { get; set; }
        public string Id { get; set; }
        public string Source { get; set; }
        public string BaseTypeName { get; set; }
        public string BaseTypeNamespace { get; set; }
        public string BaseDisplayName { get; set; }
        public string ExistingItemDisplayName { get; set; }
        public string ExistingItemName { get; set; }
        public string ExistingItemNamespace { get; set; }
        public string ConfigureUrl { get; set; }
        public string Resolved { get; set; }
        public string HasTarget { get; set; }
        public string UseTarget { get; set; }
        public string AllowUseSource { get; set; }
        public string AllowUseTarget { get; set; }
        public string ItemImagePath { get; set; }
        public string MessageTypeImagePath { get; set; }
        public string Message { get; set; }
        public string ResolveType { get; set; }
        public string IsExcluded { get; set; }
        public string IsSystem { get; set; }
        public string AlternativeId { get; set; }
        /// <summary>
        /// Declared with System.String, which is the same type as the string keyword used by the
        /// other properties.
        /// </summary>
        public String TargetItemImagePath { get; set; }
        #endregion
    }
}
