/*
 * Sends page HTML, or a URL, to the PDFConverter SmartObject and returns the key value it reports.
 * A caller fills a SaveAsPDFRequest and passes it to ExecuteSaveAsPDFMethod. That method first
 * calls FixSMOImageMappingOnBaseURL to point one relative file-handler image prefix at UrlBase,
 * then copies each request field into a converter input and runs CreatePDFUrlOrHTML. The request
 * is changed in place, so afterwards its HTML holds the rewritten markup.
 */
namespace SourceCode.Forms.Controls.Web
{
    using SourceCode.Forms.Controls.Web.Properties;
    using SourceCode.Forms.Controls.Web.Utilities;
    using SourceCode.SmartObjects.Client;
    using System;
    using System.Text;

    public class SaveAsPDFRequest
    {
        /// <summary>
        /// Must stay lowercase, because it is searched for in a lowercased copy of the HTML and
        /// would otherwise never match.
        /// </summary>
        internal const string ImageSrcFileURLEndPathToReplace = "/runtime/file.ashx";
        internal const string ImageSrcFileURLStartIndicatorToReplace = "src=\"";

        public string HTML { get; set; }

        public string AssociationSO { get; set; }

        public string AssociationMethod { get; set; }

        public string FileProperty { get; set; }

        public string KeyPropertyName { get; set; }

        /// <summary>
        /// Sent as the URLBase input and also used as the new prefix for handler image links. If it
        /// is null or empty, no links are rewritten.
        /// </summary>
        public string UrlBase { get; set; }

        /// <summary>
        /// PageSize, PageOrientation, the margins and CleanIFrames are forwarded as strings without
        /// any parsing or checking.
        /// </summary>
        public string PageSize { get; set; }

        public string PageOrientation { get; set; }

        public string FileName { get; set; }

        public string CleanIFrames { get; set; }

        public string LeftMargin { get; set; }

        public string RightMargin { get; set; }

        public string TopMargin { get; set; }

        public string BottomMargin { get; set; }

        /// <summary>
        /// Returns KeyPropertyValue only on success; any failure ends in a thrown exception.
        /// Resource messages are wrapped around the errors, but the outer catch unwraps to the
        /// innermost exception and rethrows that, so callers see the deepest cause rather than
        /// those messages.
        /// </summary>
        public static string ExecuteSaveAsPDFMethod(SaveAsPDFRequest request)
        {
            // Creating a client up front means client is not null in the catch and finally blocks,
            // even when GetSmartObjectClient throws.
            SmartObjectClientServer client = new SmartObjectClientServer();
            string propertyValue = "";
            try
            {
                client = ConnectionClass.GetSmartObjectClient();

                try
                {
                    SmartObject pdfSO;
                    try
                    {
                        pdfSO = client.GetSmartObject("PDFConverter");
                    }
                    catch (Exception notFoundEx)
                    {
                        throw new Exception(Resources.SmartObjectNotFound, notFoundEx);
                    }

                    try
                    {
                        // Any exception raised while selecting the method is replaced by a
                        // MethodNotFound message that names it.
                        pdfSO.MethodToExecute = "CreatePDFUrlOrHTML";
                    }
                    catch
                    {
                        throw new Exception(string.Format(Resources.MethodNotFound, "CreatePDFUrlOrHTML"));
                    }

                    // Must run before the inputs are copied, because HTMLOrURL reads request.HTML
                    // and needs the rewritten markup.
                    FixSMOImageMappingOnBaseURL(request);

                    //Set input parameters
                    pdfSO.Properties["HTMLOrURL"].Value = request.HTML;
                    pdfSO.Properties["KeyPropertyName"].Value = request.KeyPropertyName;
                    pdfSO.Properties["SmartObjectFilePropertyName"].Value = request.FileProperty;
                    pdfSO.Properties["AssociationMethod"].Value = request.AssociationMethod;
                    pdfSO.Properties["SmartObjectName"].Value = request.AssociationSO;
                    pdfSO.Properties["URLBase"].Value = request.UrlBase;
                    pdfSO.Properties["PageSize"].Value = request.PageSize;
                    pdfSO.Properties["PageOrientation"].Value = request.PageOrientation;
                    pdfSO.Properties["FileName"].Value = request.FileName;
                    pdfSO.Properties["LeftMargin"].Value = request.LeftMargin;
                    pdfSO.Properties["RightMargin"].Value = request.RightMargin;
                    pdfSO.Properties["TopMargin"].Value = request.TopMargin;
                    pdfSO.Properties["BottomMargin"].Value = request.BottomMargin;
                    pdfSO.Properties["CleanIFrames"].Value = request.CleanIFrames;

                    //Call the SmartObject's Method
                    client.ExecuteScalar(pdfSO);
                    propertyValue = pdfSO.Properties["KeyPropertyValue"].Value;
                }
                catch (SmartObjectException ex)
                {
                    StringBuilder exMessages = new StringBuilder();

                    exMessages.Append(Resources.ExecuteFailure);

                    // Each broker message goes on its own line after the ExecuteFailure text; for
                    // example, two messages produce three lines.
                    foreach (SmartObjectExceptionData data in ex.BrokerData)
                    {
                        exMessages.Append("\r\n");
                        exMessages.Append(data.Message);
                    }

                    throw new Exception(exMessages.ToString(), ex);
                }
                catch (Exception ex)
                {
                    throw new Exception(Resources.ExecuteFailure, ex);
                }
            }
            catch (Exception ex)
            {
                if (client.Connection != null)
                {
                    client.Connection.Close();
                    client.Connection.Dispose();
                }

                // For a failed lookup the chain is ExecuteFailure, then SmartObjectNotFound, then
                // the lookup error, so the lookup error or its deepest inner exception is what
                // gets thrown.
                for (; ex.InnerException != null; ex = ex.InnerException)
                {
                }

                throw ex;
            }
            finally
            {
                if (client.Connection != null)
                {
                    client.Connection.Close();
                    client.Connection.Dispose();
                }
            }
            return propertyValue;
        }

        /// <summary>
        /// Finds the first src=" link ending at /runtime/file.ashx whose prefix is a relative URI,
        /// and points every copy of that prefix at UrlBase. Null or empty HTML, or a null or empty
        /// UrlBase, leaves HTML as it is.
        /// </summary>
        public static void FixSMOImageMappingOnBaseURL(SaveAsPDFRequest request)
        {
            bool fixMappingNeeded = false;

            if (request.HTML != null && request.HTML.Length > 0 && !string.IsNullOrEmpty(request.UrlBase))
            {
                string sourceStringFound = "";
                string sourceStringToReplace = "";

                // Builds the replacement text: src=" followed by UrlBase and the handler path.
                StringBuilder endSourceStringToReplaceBuilder = new StringBuilder(ImageSrcFileURLStartIndicatorToReplace);
                endSourceStringToReplaceBuilder.Append(request.UrlBase);

                if (!(request.UrlBase[request.UrlBase.Length - 1] == '/'))
                    endSourceStringToReplaceBuilder.Append('/');

                endSourceStringToReplaceBuilder.Append(ImageSrcFileURLEndPathToReplace);

                // Lowercasing makes the handler search case-insensitive. The indexes found are
                // then applied to the original HTML, so the text that gets matched keeps its own
                // casing.
                string htmlLower = request.HTML.ToLower();

                int startSourceStringToReplaceIndicator = ImageSrcFileURLStartIndicatorToReplace.Length;
                int startSourceStringToReplace = -1;
                int endSourceStringToReplace = 0;

                // Repeats until an occurrence has an accepted prefix. Each search starts one
                // character past the previous hit, so a rejected occurrence is not found again.
                while (startSourceStringToReplace == -1)
                {
                    endSourceStringToReplace = htmlLower.IndexOf(ImageSrcFileURLEndPathToReplace, endSourceStringToReplace + 1);

                    if (endSourceStringToReplace == -1)
                        break;

                    // Scans backward from the handler path to the nearest quote preceded by src=,
                    // which marks where the link starts.
                    for (int i = endSourceStringToReplace; startSourceStringToReplace == -1 && i > 0; i--)
                    {
                        if (htmlLower[i] == '"' && htmlLower.Substring(i + 1 - startSourceStringToReplaceIndicator, startSourceStringToReplaceIndicator) == ImageSrcFileURLStartIndicatorToReplace)
                        {
                            startSourceStringToReplace = i + 1 - startSourceStringToReplaceIndicator;
                        }
                    }

                    if (startSourceStringToReplace > -1)
                    {
                        // The prefix is the text between src=" and the handler path. If it is not
                        // a well-formed relative URI, the match is dropped and the next occurrence
                        // is tried.
                        if (!Uri.IsWellFormedUriString(request.HTML.Substring(startSourceStringToReplace + startSourceStringToReplaceIndicator, endSourceStringToReplace - (startSourceStringToReplace + startSourceStringToReplaceIndicator)), UriKind.Relative))
                        {
                            startSourceStringToReplace = -1;
                        }
                        else
                        {
                            //If here the strin was found a fix is needed
                            fixMappingNeeded = true;
                        }
                    }
                }

                if (fixMappingNeeded)
                {
                    // Example: in <img src="app/Runtime/File.ashx"> the path is found at 13 and
                    // the quote at 9 puts the start at 5. The prefix "app" passes, the end becomes
                    // 13 + 18 = 31, and the 26 characters src="app/Runtime/File.ashx are found.
                    endSourceStringToReplace = endSourceStringToReplace + ImageSrcFileURLEndPathToReplace.Length;
                    sourceStringFound = request.HTML.Substring(startSourceStringToReplace, endSourceStringToReplace - startSourceStringToReplace);
                    sourceStringToReplace = endSourceStringToReplaceBuilder.ToString();
                    // Replace is case-sensitive and swaps each exact copy of the found text, so
                    // links with other prefixes or other casing are left alone.
                    request.HTML = request.HTML.Replace(sourceStringFound, sourceStringToReplace);
                }
            }
        }
    }
}
