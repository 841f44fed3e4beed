/*
 * Serves image metadata requests as JSON. It builds a request from the query string on GET or from
 * a JSON body otherwise, then sends getSpriteImage to the sprite store and every other method to
 * the image store. Plain image results are keyed by Id or by Name. Any failure is reported as the
 * XML from ExceptionHandler.BuildError with an image-load message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web;
using Newtonsoft.Json;

using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.Controls.Web.ControlPack.Common
{
    [ClientAjaxHandler("SmartObjectImageStore.handler")]
    public class SmartObjectImageStoreHandler : IHttpHandler
    {
        #region IHttpHandler Members

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>
        /// Handles the request.
        /// </summary>
        /// <param name="context">Details of the request coming in from the client.</param>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                string jsonResponse = null;
                SmartObjectImageStoreRequest request;

                if (context.Request.HttpMethod.Equals("GET", StringComparison.InvariantCultureIgnoreCase))
                {
                    request = new SmartObjectImageStoreRequest();
                    request.SetParameters(context.Request.QueryString);
                }
                else
                {
                    string requestBody;

                    using (StreamReader reader = new StreamReader(context.Request.InputStream))
                    {
                        requestBody = reader.ReadToEnd();
                    }

                    // A body that deserializes to no object leaves request null, so the methodName
                    // check below throws and control goes to the catch.
                    request = JsonConvert.DeserializeObject<SmartObjectImageStoreRequest>(requestBody);
                }

                if (string.Equals(request.methodName, "getSpriteImage", StringComparison.InvariantCultureIgnoreCase))
                {
                    jsonResponse = JsonConvert.SerializeObject(SmartObjectImageSpriteStore.Instance.GetImages(context, request));
                }
                else
                {
                    List<SmartObjectImageResult> images = SmartObjectImageStore.Instance.GetImages(context, request);
                    // With no images, nothing is serialized and jsonResponse stays null.
                    if (images.Count > 0)
                    {
                        // Unlike the getSpriteImage check, this comparison is ordinal and
                        // case-sensitive, so "GetImagesById" is keyed by Name.
                        var jsonDictionary = request.methodName.Equals("getImagesById") ?
                            GetImageDictionaryById(images) :
                            GetImageDictionaryByName(images);

                        jsonResponse = JsonConvert.SerializeObject(jsonDictionary);
                    }
                }

                context.Response.ContentType = "application/json";
                context.Response.SetNoCaching();
                context.Response.Write(jsonResponse);
            }
            catch (Exception exception)
            {
                // The content type switches to XML because the error body is BuildError's XML, not
                // JSON.
                context.Response.ContentType = "text/xml";
                context.Response.SetNoCaching();
                context.Response.Write(ExceptionHandler.BuildError(
                    exception,
                    Resources.ImageStoreFailedLoad));
            }
        }

        private Dictionary<string, SmartObjectImageResult> GetImageDictionaryById(List<SmartObjectImageResult> images)
        {
            // ToDictionary throws on a duplicate or null key, so two images sharing an Id end up
            // as the XML error response.
            return images.ToDictionary(i => i.Id, i => i);
        }

        private Dictionary<string, SmartObjectImageResult> GetImageDictionaryByName(List<SmartObjectImageResult> images)
        {
            return images.ToDictionary(i => i.Name, i => i);
        }

        #endregion
    }
}
