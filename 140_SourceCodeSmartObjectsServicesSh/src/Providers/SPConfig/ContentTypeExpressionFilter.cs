/*
 * Captures a SharePoint content type as a set of nullable strings so two content types can be
 * compared property by property as an IExpressionFilter. One constructor reads a CSOM ContentType
 * and copies each property only when it was loaded; the other reads the REST model. Equals matches
 * on every property ignoring case, and GetHashCode folds the same properties with a
 * case-insensitive comparer, so equal filters hash alike. Being a struct, the filter is copied on
 * assignment and boxed when cast to IExpressionFilter.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using System;

namespace SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig
{
    /// <summary>
    /// Each constructor calls the parameterless this() first, which sets every property to null
    /// before any of them is filled.
    /// </summary>
    internal struct ContentTypeExpressionFilter : IExpressionFilter
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Hidden { get; set; }

        public string DisplayFormTemplateName { get; set; }

        public string DisplayFormUrl { get; set; }

        public string EditFormTemplateName { get; set; }

        public string EditFormUrl { get; set; }

        public string NewFormTemplateName { get; set; }

        public string NewFormUrl { get; set; }

        /// <summary>
        /// Constructor for CSOM client
        /// </summary>
        internal ContentTypeExpressionFilter(ContentType contentType) : this()
        {
            // Id is the one value read without an IsPropertyAvailable check, so it must be loaded
            // before this constructor runs. It is rendered through the content type id's ToString.
            Id = contentType.Id.ToString();
            Name = contentType.IsPropertyAvailable("Name") ? contentType.Name : null;
            // The bool is stored as text, so a hidden type gives "True" and a visible one gives
            // "False". An unloaded Hidden stays null rather than becoming "False".
            Hidden = contentType.IsPropertyAvailable("Hidden") ? contentType.Hidden.ToString() : null;
            DisplayFormTemplateName = contentType.IsPropertyAvailable("DisplayFormTemplateName") ? contentType.DisplayFormTemplateName : null;
            DisplayFormUrl = contentType.IsPropertyAvailable("DisplayFormUrl") ? contentType.DisplayFormUrl : null;
            EditFormTemplateName = contentType.IsPropertyAvailable("EditFormTemplateName") ? contentType.EditFormTemplateName : null;
            EditFormUrl = contentType.IsPropertyAvailable("EditFormUrl") ? contentType.EditFormUrl : null;
            NewFormTemplateName = contentType.IsPropertyAvailable("NewFormTemplateName") ? contentType.NewFormTemplateName : null;
            NewFormUrl = contentType.IsPropertyAvailable("NewFormUrl") ? contentType.NewFormUrl : null;
        }

        /// <summary>
        /// Constructor for REST client
        /// </summary>
        internal ContentTypeExpressionFilter(IK2ContentType contentType) : this()
        {
            // Only Id is set from the REST model; every other property is null.
            Id = contentType.GetProperty<string>("Id");
        }

        /// <summary>
        /// Any filter that is not a ContentTypeExpressionFilter, such as a field filter, is unequal
        /// without further checks. Otherwise the two structs are compared property by property, and
        /// the first mismatch ends the &amp;&amp; chain.
        /// </summary>
        public bool Equals(IExpressionFilter otherFilter)
        {
            //Determines if the other expression filter is a content type expression filter
            ContentTypeExpressionFilter otherTypeFilter;

            //If it is, create that object
            if (otherFilter is ContentTypeExpressionFilter)
                otherTypeFilter = (ContentTypeExpressionFilter)otherFilter;

            //Return false
            else
                return false;


            // Each comparison uses the static string.Equals, so a null property (not loaded, or
            // REST-built) equals only another null.
            return string.Equals(Id, otherTypeFilter.Id, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(Name, otherTypeFilter.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(Hidden, otherTypeFilter.Hidden, StringComparison.InvariantCultureIgnoreCase) &&
                        string.Equals(Id, otherTypeFilter.Id, StringComparison.InvariantCultureIgnoreCase) &&
                            string.Equals(DisplayFormTemplateName, otherTypeFilter.DisplayFormTemplateName, StringComparison.InvariantCultureIgnoreCase) &&
                                string.Equals(DisplayFormUrl, otherTypeFilter.DisplayFormUrl, StringComparison.InvariantCultureIgnoreCase) &&
                                    string.Equals(EditFormTemplateName, otherTypeFilter.EditFormTemplateName, StringComparison.InvariantCultureIgnoreCase) &&
                                        string.Equals(EditFormUrl, otherTypeFilter.EditFormUrl, StringComparison.InvariantCultureIgnoreCase) &&
                                            string.Equals(NewFormTemplateName, otherTypeFilter.NewFormTemplateName, StringComparison.InvariantCultureIgnoreCase) &&
                                                string.Equals(NewFormUrl, otherTypeFilter.NewFormUrl, StringComparison.InvariantCultureIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The runtime type is checked before the cast, so objects of other types return false
            // instead of throwing.
            return (obj is ContentTypeExpressionFilter) && Equals((IExpressionFilter)obj);
        }

        /// <summary>
        /// Hashes ignore case like Equals; a null property hashes as empty.
        /// </summary>
        public override int GetHashCode()
        {
            // Null and an empty string hash the same even though Equals tells them apart, which
            // only adds a collision. For example, Name "Document" and Name "DOCUMENT" give the
            // same hash, in step with Equals, which treats them as equal.
            return
                StringComparer.InvariantCultureIgnoreCase.GetHashCode(Id ?? string.Empty) ^
                StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name ?? string.Empty) ^
                StringComparer.InvariantCultureIgnoreCase.GetHashCode(Hidden ?? string.Empty) ^
                StringComparer.InvariantCultureIgnoreCase.GetHashCode(DisplayFormTemplateName ?? string.Empty) ^
                StringComparer.InvariantCultureIgnoreCase.GetHashCode(DisplayFormUrl ?? string.Empty) ^
                StringComparer.InvariantCultureIgnoreCase.GetHashCode(EditFormTemplateName ?? string.Empty) ^
                StringComparer.InvariantCultureIgnoreCase.GetHashCode(EditFormUrl ?? string.Empty) ^
                StringComparer.InvariantCultureIgnoreCase.GetHashCode(NewFormTemplateName ?? string.Empty) ^
                StringComparer.InvariantCultureIgnoreCase.GetHashCode(NewFormUrl ?? string.Empty);
        }
    }
}
