/*
 * Turns a RestSharp response into a response facade. The facade is chosen from a dictionary of
 * declared responses keyed by status code. If there is no match, the entry under key 0 is used and
 * marked as the default; if that is missing too, a new facade is created. Create then copies the
 * message, content type, content and headers onto it. A facade found in the dictionary is that
 * same stored instance, so these fields are overwritten on each call.
 */
using System;
using System.Collections.Generic;
using RestSharp;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    [Serializable]
    public class HttpResponseFacade
    {
        /// <summary>
        /// Set only through SetHeaders; it stays null until Create or a caller assigns it.
        /// </summary>
        private IList<Parameter> _headers;

        public int StatusCode { get; set; }

        public string ContentType { get; set; }

        public string Content { get; set; }

        public IList<Parameter> Headers => _headers;

        public string Message { get; set; }

        public string EntityType { get; set; }

        public bool IsDefault { get; set; }

        public void SetHeaders(IList<Parameter> headers)
        {
            _headers = headers;
        }

        public static HttpResponseFacade Create(IRestResponse response, IDictionary<int, HttpResponseFacade> serviceResponses)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            if (serviceResponses == null)
            {
                throw new ArgumentNullException(nameof(serviceResponses));
            }            

            HttpResponseFacade facade;
            // For example, a 404 response with entries for 200 and 0 gets the key 0 entry, and
            // IsDefault is set to true.
            if (!serviceResponses.TryGetValue((int)response.StatusCode, out facade))
            {
                if (serviceResponses.TryGetValue(0, out facade))
                {
                    facade.IsDefault = true;
                }
                else
                {
                    facade = new HttpResponseFacade { StatusCode = (int)response.StatusCode };
                }
            }

            // A message already declared on the facade is kept. The response's status description
            // fills it in only when it is blank.
            if (string.IsNullOrWhiteSpace(facade.Message))
            {
                facade.Message = response.StatusDescription;
            }

            facade.ContentType = response.ContentType;
            facade.Content = response.Content;
            facade.SetHeaders(response.Headers);

            return facade;
        }
    }
}
