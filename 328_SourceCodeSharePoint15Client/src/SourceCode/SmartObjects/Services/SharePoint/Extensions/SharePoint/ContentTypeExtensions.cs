/*
 * Turns a content type's six form URLs (new, edit and display, each in a standard and a mobile
 * variant) into a dictionary keyed by form name. For each URL it parses the query string, takes
 * the targetUrl parameter and cuts off a trailing marker. A key keeps an empty string when its URL
 * is null or empty, has no '?', or has no targetUrl.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Extensions.SharePoint
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Web;

    using Microsoft.SharePoint.Client;

    using SourceCode.SharePoint15.Client;
    using SourceCode.SharePoint15.Client.Properties;

    /// <summary>
    /// Extension methods for content type within SharePoint.
    /// </summary>
    public static class ContentTypeExtensions
    {
        /// <summary>
        /// Gets the content type form URL collection.
        /// </summary>
        /// <param name="contentType">The content type.</param>
        /// <returns>The collection of form URLs.</returns>
        /// <exception cref="System.ArgumentNullException">The content type is null.</exception>
        public static Dictionary<string, string> GetContentTypeFormUrlCollection(this ContentType contentType)
        {
            // A null content type is rejected here, before any of its URL properties is read.
            if (contentType == null)
            {
                throw new ArgumentNullException(Resources.error_ContentTypeNotFound);
            }

            // The dictionary uses the default comparer, so callers must use the exact key casing
            // below.
            var collection = new Dictionary<string, string>();

            // All six keys are added up front so callers can index any of them without a
            // KeyNotFoundException, even when nothing parses.
            collection.Add("NewFormUrl", string.Empty);
            collection.Add("EditFormUrl", string.Empty);
            collection.Add("DisplayFormUrl", string.Empty);

            collection.Add("MobileNewFormUrl", string.Empty);
            collection.Add("MobileEditFormUrl", string.Empty);
            collection.Add("MobileDisplayFormUrl", string.Empty);

            #region Standard

            if (!string.IsNullOrEmpty(contentType.NewFormUrl) && contentType.NewFormUrl.Contains('?'))
            {
                // Only the text between the first and second '?' is parsed. ParseQueryString
                // URL-decodes values, so an encoded '?' inside targetUrl comes back as a literal
                // '?' for the split below.
                var query = HttpUtility.ParseQueryString(contentType.NewFormUrl.Split('?')[1]);
                if (query["targetUrl"] != null)
                {
                    // For a URL ending "?targetUrl=/Lists/A/NewForm.aspx%3FUIV%3D1", the decoded
                    // value is "/Lists/A/NewForm.aspx?UIV=1" and the stored value is
                    // "/Lists/A/NewForm.aspx". Without a "?UIV" match, the whole value is kept.
                    collection["NewFormUrl"] = query["targetUrl"].Split(new [] { "?UIV" }, StringSplitOptions.None)[0];
                }
            }

            if (!string.IsNullOrEmpty(contentType.EditFormUrl) && contentType.EditFormUrl.Contains('?'))
            {
                var query = HttpUtility.ParseQueryString(contentType.EditFormUrl.Split('?')[1]);
                if (query["targetUrl"] != null)
                {
                    collection["EditFormUrl"] = query["targetUrl"].Split(new [] { "?UIV" }, StringSplitOptions.None)[0];
                }
            }

            if (!string.IsNullOrEmpty(contentType.DisplayFormUrl) && contentType.DisplayFormUrl.Contains('?'))
            {
                var query = HttpUtility.ParseQueryString(contentType.DisplayFormUrl.Split('?')[1]);
                if (query["targetUrl"] != null)
                {
                    collection["DisplayFormUrl"] = query["targetUrl"].Split(new [] { "?UIV" }, StringSplitOptions.None)[0];
                }
            }
            #endregion

            #region Mobile

            if (!string.IsNullOrEmpty(contentType.MobileNewFormUrl) && contentType.MobileNewFormUrl.Contains('?'))
            {
                var query = HttpUtility.ParseQueryString(contentType.MobileNewFormUrl.Split('?')[1]);
                if (query["targetUrl"] != null)
                {
                    // Mobile targets are cut only at "?mobile=0&UIV". For example,
                    // "/Lists/A/MNew.aspx?mobile=0&UIV=1" becomes "/Lists/A/MNew.aspx", while a
                    // value with a plain "?UIV" stays whole.
                    collection["MobileNewFormUrl"] = query["targetUrl"].Split(new [] { "?mobile=0&UIV" }, StringSplitOptions.None)[0];
                }
            }

            if (!string.IsNullOrEmpty(contentType.MobileEditFormUrl) && contentType.MobileEditFormUrl.Contains('?'))
            {
                var query = HttpUtility.ParseQueryString(contentType.MobileEditFormUrl.Split('?')[1]);
                if (query["targetUrl"] != null)
                {
                    collection["MobileEditFormUrl"] = query["targetUrl"].Split(new[] { "?mobile=0&UIV" }, StringSplitOptions.None)[0];
                }
            }

            if (!string.IsNullOrEmpty(contentType.MobileDisplayFormUrl) && contentType.MobileDisplayFormUrl.Contains('?'))
            {
                var query = HttpUtility.ParseQueryString(contentType.MobileDisplayFormUrl.Split('?')[1]);
                if (query["targetUrl"] != null)
                {
                    collection["MobileDisplayFormUrl"] = query["targetUrl"].Split(new[] { "?mobile=0&UIV" }, StringSplitOptions.None)[0];
                }
            }
            #endregion

            return collection;
        }
    }
}
