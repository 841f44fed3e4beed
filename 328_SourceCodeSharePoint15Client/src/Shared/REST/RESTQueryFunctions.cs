namespace SourceCode.SharePoint15.Client.Shared.REST
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The base of the REST queries of a site: the endpoint URLs of its lists and list items, the
    /// joining of query options, and the sending of queries.
    /// </summary>
    public class RESTQueryFunctions
    {
        public RESTQueryFunctions(int serviceTimeout, string siteUrl)
        {
            ServiceTimeout = serviceTimeout;
            SiteUrl = siteUrl;
        }

        public int ServiceTimeout { get; }

        public string SiteUrl { get; }

        public string AppendQueryStringParameterType(QueryStringParameterType queryStringParameterType)
        {
            switch (queryStringParameterType)
            {
                case QueryStringParameterType.StartingType:
                    return "?";
                case QueryStringParameterType.ANDType:
                    return "&";
                default:
                    return string.Empty;
            }
        }

        public string PrepareWebBaseQuery(string siteUrl)
        {
            return siteUrl.TrimEnd('/') + "/_api/web";
        }

        public string PrepareListsBaseQuery(string siteUrl)
        {
            return PrepareWebBaseQuery(siteUrl) + "/lists";
        }

        public string PrepareListBaseQuery(string siteUrl, string listTitle)
        {
            return string.Format("{0}/getbytitle('{1}')", PrepareListsBaseQuery(siteUrl), listTitle.Replace("'", "''"));
        }

        public string PrepareListBaseQuery(string siteUrl, Guid listId)
        {
            return string.Format("{0}(guid'{1}')", PrepareListsBaseQuery(siteUrl), listId);
        }

        public string PrepareListItemsBaseQuery(string siteUrl, Guid listId)
        {
            return PrepareListBaseQuery(siteUrl, listId) + "/items";
        }

        /// <summary>
        /// Sends the query, with body as its content when given, and reads no answer.
        /// </summary>
        public void ExecuteRESTQuery(string query, HTTPMethodType method, string oAuthToken, string body = null)
        {
            var provider = new WebRequestProvider(ServiceTimeout);
            provider.GetResponseText(provider.CreateRequest(query, method, oAuthToken, body));
        }

        /// <summary>
        /// The answer's entity as its body text.
        /// </summary>
        public string ExecuteRESTSingleResultQueryWithoutParsing(string query, HTTPMethodType method, string oAuthToken)
        {
            var provider = new WebRequestProvider(ServiceTimeout);
            return provider.GetResponseText(provider.CreateRequest(query, method, oAuthToken, null));
        }

        /// <summary>
        /// The scalar properties of each entity of the answer's results.
        /// </summary>
        public List<Dictionary<string, object>> ExecuteRESTMultiResultQuery(string query, HTTPMethodType method, string oAuthToken)
        {
            var response = new WebRequestProvider(ServiceTimeout).ExecuteWebRequest(query, method, oAuthToken);
            var results = response["d"]?["results"] as JArray ?? new JArray();
            return results.OfType<JObject>().Select(JObjectHelper.ToDictionary).ToList();
        }
    }
}
