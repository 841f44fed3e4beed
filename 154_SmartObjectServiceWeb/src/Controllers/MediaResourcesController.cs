/*
 * Serves one media property of a single SmartObject record as a binary HTTP download. The request
 * resolves the SmartObject server context, checks that the object, the property and a default read
 * method exist, and runs that read filtered by the key value. It then decodes the property's
 * Base64 content into the response body, labelled with the property's MIME type. Each failed check
 * ends the request by throwing an exception.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Mvc;
using SmartObjectService.Web.DataContexts;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.Properties;
using SourceCode.SmartObjects.Client;

namespace SmartObjectService.Web.Controllers
{
    /// <summary>
    /// Controller for handling requests for SmartObject data for the purposes of downloading
    /// a message formatted as a resource identifier.
    /// </summary>
    public class MediaResourcesController : ApiController
    {
        /// <summary>
        /// Gets the specified resource...
        /// </summary>
        /// <param name="smartObjectName">The SmartObject the resource belongs to.</param>
        /// <param name="keyValue">The unique identifier property for a SmartObject instance.</param>
        /// <param name="mediaPropertyName">The resource being requested.</param>
        /// <returns>A <see cref="HttpResponseMessage"/> containing the resource requested.</returns>
        public HttpResponseMessage GetMediaResource(string smartObjectName, string keyValue, string mediaPropertyName)
        {
            // Any missing route value is rejected with 400 before the server context is resolved
            // or any SmartObject call is made.
            if (smartObjectName == null || 
                keyValue == null ||
                mediaPropertyName == null)
            {
                throw new HttpResponseException(System.Net.HttpStatusCode.BadRequest);
            }

            // The Web API resolver is tried first; the MVC resolver is used when that returns null
            // or an object of another type.
            ISmartObjectServerContext context = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISmartObjectServerContext)) as ISmartObjectServerContext
                ?? DependencyResolver.Current.GetService<ISmartObjectServerContext>();

            SmartObject smo = context.GetSmartObject(smartObjectName);
            if (smo == null)
            {
                throw ExceptionHelper.SmartObjectNotFound(Request);
            }

            // A negative index means the name matched no property, so a bad property name fails
            // before the read is executed.
            if (smo.Properties.GetIndexbyName(mediaPropertyName) < 0)
            {
                throw ExceptionHelper.PropertyNotFound(mediaPropertyName);
            }

            SmartProperty keyProperty = smo.GetKeyProperty();

            SmartMethod readMethod = smo.GetDefaultReadMethod();
            if (readMethod == null)
            {
                throw ExceptionHelper.ReadMethodNotFound(smartObjectName);
            }

            smo.MethodToExecute = readMethod.Name;
            // The read is filtered only by the key property's input, so the result is the single
            // record whose key equals keyValue.
            readMethod.InputProperties[keyProperty.Name].Value = keyValue;

            SmartObject result = context.ExecuteScalar(smo);

            // Fails both when the named entry is not a SmartProperty, which includes null, and
            // when its value is empty or whitespace.
            if (!(result.Properties[mediaPropertyName] is SmartProperty mediaProperty) || string.IsNullOrWhiteSpace(mediaProperty.Value))
            {
                throw ExceptionHelper.MediaResourceNotFound(Request);
            }

            string mimeType = mediaProperty.GetMimeType();
            string encodedString = mediaProperty.GetContent();

            HttpResponseMessage httpResponse = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            // Convert.FromBase64String throws a FormatException if the content is not valid
            // Base64.
            httpResponse.Content = new ByteArrayContent(Convert.FromBase64String(encodedString));
            httpResponse.Content.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
            // Marking the response private keeps shared caches from storing one caller's media.
            httpResponse.Headers.CacheControl = new CacheControlHeaderValue { Private = true };
            return httpResponse;
        }
    }
}
