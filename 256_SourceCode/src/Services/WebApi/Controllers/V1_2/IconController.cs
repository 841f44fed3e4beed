/*
 * Serves an icon image over HTTP by looking up its stored records through a SmartObject server and
 * returning the decoded bytes of one record. Get calls GetRawImageFromImageLibrary. That method
 * lists every record for the icon ID, keeps the highest-resolution one whose state matches, and
 * takes the text of its first "content" XML element. ConvertImageToHttpResponse then
 * base64-decodes that text, loads it as an image and re-saves it in its own format. It sets the
 * content type from ExtractMediaType. Get maps lookup failures to HTTP status codes.
 */
using SourceCode.Client.SmartObjects;
using SourceCode.Services.WebApi.Attributes;
using SourceCode.SmartObjects.Client;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Xml;
using Elmah;

namespace SourceCode.Services.WebApi.Controllers.V1_2
{
    [K2WebApiAuthenticationFilter]
    public class IconController : ApiController
    {
        /// <summary>
        /// Injected server client, used both to fetch the SmartObject definition and to run its
        /// list method.
        /// </summary>
        private readonly ISmartObjectServer _proxy;

        private readonly string _ImageLibrarySmartObjectName = "com_K2_System_Workspace_SmartObject_ImageLibrary";

        private readonly string _deaultImageState = "NORMAL";

        public IconController(ISmartObjectServer proxy)
        {
            _proxy = proxy;
        }

        // GET api/Icon/{iconId}/{state}
        [Route("api/Icon/{iconId}/{state?}")]
        [Route("fed/Icon/{iconId}/{state?}")]
        [HttpGet]
        public HttpResponseMessage Get(String iconId, String state="")
        {
            try
            {
                String webviewSourceCode = GetRawImageFromImageLibrary(iconId, state);
                // Empty text means no record with a matching state, no content element, or a
                // swallowed SmartObjectException, and each of these gives 204 with a reason
                // phrase. This HttpResponseException also passes through the general catch below
                // and is rethrown from there.
                if (string.IsNullOrEmpty(webviewSourceCode))
                    throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NoContent)
                    {
                        ReasonPhrase = string.Format("Could not load icon with supplied parameters.")
                    });

                return ConvertImageToHttpResponse(webviewSourceCode);
            }
            catch (ClientException ex)
            {
                // Client errors are logged to the error log before becoming 403, while the
                // not-found errors below become 500 without logging.
                ErrorSignal.FromCurrentContext().Raise(ex);
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Forbidden)
                {
                    ReasonPhrase = ex.Message
                });
            }
            catch (SmartObjectNotFoundException e)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    ReasonPhrase = e.Message
                });
            }

            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Pulls an image from the ImageLibrary based on input parameters.
        /// </summary>
        /// <param name="iconId">the GUID of the icon</param>
        /// <param name="state">the state of the icon you wish to retrieve (enabled, disabled, etc).</param>
        private string GetRawImageFromImageLibrary(String iconId, String state)
        {
            String imageContentChoosen = String.Empty;
            // Starts at -1 so that the first matching record is chosen even when its resolution is
            // 0.
            int bestResolution = -1;
            int curResoltion = -1;

            try
            {
                if (string.IsNullOrEmpty(state))
                {
                    state = _deaultImageState;
                }

                var smartObject = _proxy.GetSmartObject(_ImageLibrarySmartObjectName);
                smartObject.MethodToExecute = "GetList";
                smartObject.Properties["IconID"].Value = iconId;
                var images = _proxy.ExecuteList(smartObject);
                foreach (var image in images.SmartObjectsList)
                {
                    // Both sides are upper-cased, so a stored state of "normal" matches the
                    // default "NORMAL".
                    if (image.Properties["State"].Value.ToUpper().Equals(state.ToUpper()))
                    {
                        // Resolution must parse as an integer, and a FormatException is not caught
                        // here, so it leaves through Get. Because the comparison is strictly
                        // greater, the first of equal resolutions wins: matching records with 16,
                        // 32, 32 select the first 32.
                        curResoltion = int.Parse(image.Properties["Resolution"].Value);
                        if (curResoltion > bestResolution)
                        {
                            bestResolution = curResoltion;
                            imageContentChoosen = image.Properties["Image"].Value; 
                        }
                    }
                }

                if (!string.IsNullOrEmpty(imageContentChoosen))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // With no resolver and DTDs prohibited, a stored value containing a DTD fails
                    // to load with an XmlException instead of being processed.
                    settings.XmlResolver = null;
                    settings.DtdProcessing = DtdProcessing.Prohibit;

                    XmlDocument xmlDoc = new XmlDocument();
                    using (StringReader strReader = new StringReader(imageContentChoosen))
                    using (XmlReader reader = XmlReader.Create(strReader, settings))
                    {
                        xmlDoc.Load(reader);
                        var returnedImageContent = xmlDoc.DocumentElement?.GetElementsByTagName("content");
                        // Returns the inner text of the first "content" element in document order,
                        // and if there is none the loop ends and an empty string is returned.
                        foreach (XmlElement content in returnedImageContent)
                            return content.InnerText;
                    }
                }
                return "";
            }
            catch (SmartObjectException)
            {
                // Any SmartObjectException raised during the lookup becomes an empty string, so
                // Get answers 204 instead of an error status.
                return "";
            }
        }

        private HttpResponseMessage ConvertImageToHttpResponse(string rawImageData)
        {
            // Text that is not valid base64 throws a FormatException, which reaches Get's general
            // catch.
            var imageContent = System.Convert.FromBase64String(rawImageData);
            using (var ms = new MemoryStream(imageContent, 0, imageContent.Length))
            using (var output = new MemoryStream())
            {
                System.Drawing.Image image = System.Drawing.Image.FromStream(ms, true);
                // Re-saving in RawFormat passes the bytes through the imaging library while
                // keeping the detected format, which ExtractMediaType then inspects.
                image.Save(output, image.RawFormat);

                var result = new HttpResponseMessage(HttpStatusCode.OK);
                result.Content = new ByteArrayContent(output.ToArray());
                result.Content.Headers.ContentType = new MediaTypeHeaderValue(ExtractMediaType(image));
                // The length is taken from the re-encoded stream, so it matches the array actually
                // sent.
                result.Content.Headers.ContentLength = output.Length;
                return result;
            }
        }

        private string ExtractMediaType(System.Drawing.Image image)
            {
                if (System.Drawing.Imaging.ImageFormat.Jpeg.Equals(image.RawFormat))
                    return "image/jpeg";

            if (System.Drawing.Imaging.ImageFormat.Png.Equals(image.RawFormat))
                    return "image/png";

            return "image/*";
        }



    }
}
