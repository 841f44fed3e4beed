/*
 * Serves file and image bytes over HTTP from one of four sources chosen by request fields: an XLSX
 * workbook built from posted list data, a file read from a server path, a SmartObject method
 * described by a serialized file request, or a SmartObject read or list method picked by the
 * property it returns. ProcessRequest first copies query string and form values into the instance
 * fields, then routes the request to one source. Every source ends in WriteFileToResponse for
 * downloads or WriteThumbnailToResponse for images. SmartObject values arrive as Base64 content,
 * which is decoded into a memory stream before writing, and because the fields hold one request's
 * state, an instance must serve only one request.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Caching;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Runtime.Resources;
using SourceCode.Forms.Runtime.Xlsx;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;

namespace SourceCode.Forms.Runtime
{
    /// <summary>
    /// This file is used to read a SourceCode.SmartObjects.Client.SmartFileProperty  from a SmartObject property.
    /// Accepts a _SOID , which is the Guid of the file savesmart object property, or _ReturnProperty, which returns the value
    /// from a SmartObject list which contains the guid and content of the file.
    /// </summary>
    [ValidateAntiXSRFToken]
    [IgnoreAntiXSRFTokenValidation(null, null, "GET")]
    public class Files : IHttpHandler
    {
        /// <summary>
        /// _height and _width are optional maximum pixel sizes for thumbnails; they are parsed as
        /// integers only when an image is resized, and an empty or missing value leaves that
        /// dimension unconstrained.
        /// </summary>
        private string _height;
        private string _width;
        /// <summary>
        /// Server file location, tried first when present; its last segment becomes the name used
        /// for the download or thumbnail.
        /// </summary>
        private string _path;
        /// <summary>
        /// _SOID holds the SmartObject GUID as text, and _ReturnProperty names the property whose
        /// file or image value ExecuteSO returns.
        /// </summary>
        private string _SOID;
        private string _ReturnProperty;
        /// <summary>
        /// Only the exact value "file" selects a download; any other value, including none, sends
        /// the content through the thumbnail writer.
        /// </summary>
        private string _controlType;
        /// <summary>
        /// Serialized request parsed by FileRequestData.Parse; it is used only as a fallback when a
        /// path is given but could not be served.
        /// </summary>
        private string _fileRequestData;
        /// <summary>
        /// Posted data for an XLSX export; when set, it outranks every other field and requires a
        /// POST.
        /// </summary>
        private string _listXlsxData;
        private string _xlsxFileName;
        /// <summary>
        /// Request keys with this prefix, after upper-casing, supply method parameters; for
        /// example, a key "parameter_Region" fills the parameter named Region.
        /// </summary>
        private const string _parameterPrefix = "PARAMETER_";

        /// <summary>
        /// Every request key not matched in SetRequestVariables lands here under its upper-cased
        /// name; because Add appends, a key present in both the query string and the form reads
        /// back as both values joined by a comma, for example "5,7".
        /// </summary>
        private NameValueCollection _SOInputProperties = new NameValueCollection();

        /// <summary>
        /// The request should contain the path to the file, the control type (image or text box) and a unique ID
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            // The query string is read before the form, so for the named fields a form value
            // overwrites a query string value with the same key.
            SetRequestVariables(context.Request.QueryString);
            SetRequestVariables(context.Request.Form);


            if (!string.IsNullOrEmpty(_listXlsxData))
            {
                // An export request sent by any other method gets status 405 and an empty body.
                if (!context.Request.HttpMethod.Equals("POST", StringComparison.OrdinalIgnoreCase))
                {
                    context.Response.StatusCode = 405; // method not allowed
                    return;
                }
                WriteXlsxFileToResponse(_listXlsxData, _xlsxFileName, context);
                return;
            }

            if (!string.IsNullOrEmpty(_path))
            {
                try
                {
                    // attempt to get the file from temp directory or download directory
                    if (!TryWriteFileToResponse(_path, _controlType, context))
                    {
                        // The SmartObject fallback runs only when the path could not be opened or
                        // written and a serialized request exists; otherwise nothing more is
                        // written.
                        if (!string.IsNullOrEmpty(_fileRequestData))
                        {
                            GetFileFromFileRequestData(context);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors that escape the path branch are logged with their full text and then
                    // rethrown to the ASP.NET pipeline.
                    Logging.Instance.LogException(ex, string.Format("File acccess error (File.ashx): {0}", ex.ToString()));

                    throw; // do not swallow
                }
            }
            else
            {
                // Without a path, the request is served from _SOID, _ReturnProperty and the
                // collected input properties.
                ExecuteSO(context);
            }
        }

        /// <summary>
        /// Instances hold per-request fields filled by SetRequestVariables, so ASP.NET must create
        /// a new handler for each request.
        /// </summary>
        public bool IsReusable => false;

        private void SetRequestVariables(NameValueCollection Collection)
        {
            foreach (string key in Collection)
            {
                // Key matching ignores case: "_soid", "_SoId" and "_SOID" all set _SOID.
                string upperKey = key.ToUpperInvariant();

                switch (upperKey)
                {
                    case "_HEIGHT":
                        _height = Collection[key];
                        break;
                    case "_WIDTH":
                        _width = Collection[key];
                        break;
                    case "_PATH":
                        _path = Collection[key];
                        break;
                    case "_SOID":
                        _SOID = Collection[key];
                        break;
                    case "_RETURNPROPERTY":
                        _ReturnProperty = Collection[key];
                        break;
                    case "_CONTROLTYPE":
                        _controlType = Collection[key];
                        break;
                    case "_FILEREQUESTDATA":
                        _fileRequestData = Collection[key];
                        break;
                    case "_LISTXLSXDATA":
                        _listXlsxData = Collection[key];
                        break;
                    case "_XLSXFILENAME":
                        _xlsxFileName = Collection[key];
                        break;

                    // Input property names are stored upper-cased with ToUpper, and ExecuteSO
                    // looks them up the same way from the method's property names.
                    default:
                        //  if it's not one of the above, it must be an SO input property
                        _SOInputProperties.Add(key.ToUpper(), Collection[key]);
                        break;
                }
            }
        }

        //Gets a file from either the SO Input properties, or from the GET values.
        protected void GetFileFromFileRequestData(HttpContext context)
        {
            // The connection is released in the finally block however the method exits, including
            // the early return for unsupported method types.
            SmartObjectClientServer soServer = null;

            try
            {
                soServer = ConnectionClass.GetSmartObjectClient();
                // Parse supplies the SmartObject GUID, method name and type, target property,
                // input properties, parameters and filters used below.
                FileRequestData fileRequestData = FileRequestData.Parse(_fileRequestData);

                // Definitions are cached by GUID; on a miss, the server is queried and the result
                // is cached for later requests.
                SmartObject so = Cache.GetSmartObject(fileRequestData.SmartObjectGUID);

                if (so == null)
                {
                    so = soServer.GetSmartObject(fileRequestData.SmartObjectGUID);
                    Cache.SetSmartObject(so);
                }

                // Setting MethodToExecute tells the ExecuteScalar or ExecuteListReader call below
                // which method to run.
                so.MethodToExecute = fileRequestData.MethodName;

                SmartProperty retProp = null;

                switch (fileRequestData.SmartObjectMethodType)
                {
                    case MethodType.read:
                        SmartMethod oMethod = so.Methods[fileRequestData.MethodName];

                        foreach (var item in fileRequestData.InputProperties)
                        {
                            oMethod.InputProperties[item.Key].Value = item.Value;
                        }

                        foreach (var item in fileRequestData.Parameters)
                        {
                            oMethod.Parameters[item.Key].Value = item.Value;
                        }

                        // A read method returns a single record, and only the target property is
                        // kept from it.
                        retProp = soServer.ExecuteScalar(so).Properties[fileRequestData.TargetSmartProperty];
                        break;
                    case MethodType.list:
                        SourceCode.SmartObjects.Client.SmartListMethod oListMethod = so.ListMethods[fileRequestData.MethodName];
                        Dictionary<string, string> filterProperties = null;
                        // Unique-property filters, when any exist, replace the general property
                        // filters entirely instead of being combined with them.
                        if (fileRequestData.UniquePropertyFilters.Count > 0)
                        {
                            filterProperties = fileRequestData.UniquePropertyFilters;
                        }
                        else
                        {
                            filterProperties = fileRequestData.PropertyFilters;
                        }

                        foreach (System.Collections.Generic.KeyValuePair<string, string> parameter in fileRequestData.InputProperties)
                        {
                            oListMethod.InputProperties[parameter.Key].Value = parameter.Value;
                        }

                        foreach (System.Collections.Generic.KeyValuePair<string, string> parameter in fileRequestData.Parameters)
                        {
                            oListMethod.Parameters[parameter.Key].Value = parameter.Value;
                        }

                        SourceCode.SmartObjects.Client.Filters.Filter oFilter = null;


                        List<LogicalFilter> oLogicalFilters = new List<LogicalFilter>();

                        // Build a filter using the remaining properties, using both as input properties for the method and by filters.
                        foreach (KeyValuePair<string, string> filterEntry in filterProperties)
                        {
                            // Filter entries whose key is not a return property of the list method
                            // are skipped without notice.
                            if (oListMethod.ReturnProperties.Contains(filterEntry.Key))
                            {
                                SourceCode.SmartObjects.Client.SmartProperty oFilterProp = oListMethod.ReturnProperties[filterEntry.Key];
                                PropertyExpression oExpression = new PropertyExpression(oFilterProp.Name, oFilterProp.Type);
                                SourceCode.SmartObjects.Client.Filters.Filter oRhs = new ValueExpression(filterEntry.Value, oFilterProp.Type);
                                LogicalFilter oNewFilter = new SourceCode.SmartObjects.Client.Filters.Equals(oExpression, oRhs);

                                oLogicalFilters.Add(oNewFilter);
                            }
                        }

                        if (oLogicalFilters.Count > 0)
                        {
                            if (oLogicalFilters.Count == 1)
                            {
                                oFilter = oLogicalFilters[0];
                            }
                            else
                            {
                                And lastLogicalFilter = null;

                                // The loop appends each And it builds, so the list grows while it
                                // is walked and later pairs combine filters that are already
                                // combined. With filters A, B, C it builds And(A,B), then And(C,
                                // And(A,B)); with four it ends at And(And(A,B), And(C,D)). Either
                                // way, the last And built covers every filter.
                                for (int filterIndex = 0; filterIndex < oLogicalFilters.Count - 1; filterIndex += 2)
                                {
                                    lastLogicalFilter = new And(oLogicalFilters[filterIndex], oLogicalFilters[filterIndex + 1]);
                                    oLogicalFilters.Add(lastLogicalFilter);
                                }

                                oFilter = lastLogicalFilter;
                            }


                            if (oFilter != null)
                            {
                                oListMethod.Filter = oFilter;
                            }
                        }

                        // Only the first row the list returns is used; any further rows are
                        // ignored.
                        using (SourceCode.SmartObjects.Client.SmartObjectReader oReader = soServer.ExecuteListReader(so))
                        {
                            retProp = so.ListMethods[fileRequestData.MethodName].ReturnProperties[fileRequestData.TargetSmartProperty];

                            if (oReader.Read())
                            {
                                // The reader column is located by the property's display name, not
                                // by its system name.
                                int col = oReader.GetOrdinal(retProp.Metadata.DisplayName);

                                if (col >= 0)
                                {
                                    // A null column becomes an empty string, which the
                                    // IsNullOrEmpty check below treats as no file, so nothing is
                                    // written.
                                    if (oReader.IsDBNull(col))
                                    {
                                        retProp.Value = string.Empty;
                                    }
                                    else
                                    {
                                        retProp.Value = oReader.GetString(col);
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        // Method types other than read and list write nothing; the finally block
                        // still releases the connection.
                        return;
                }

                if (retProp != null)
                {
                    if (!String.IsNullOrEmpty(retProp.Value))
                    {
                        string fileContent = string.Empty;
                        string fileName = string.Empty;

                        PropertyType type = retProp.Type;

                        // Only Image and File properties carry a file name and Base64 content; any
                        // other type leaves both empty, which gives an empty stream.
                        switch (type)
                        {
                            case PropertyType.Image:
                                SourceCode.SmartObjects.Client.SmartImageProperty imageProp = (SmartImageProperty)retProp;

                                fileName = imageProp.FileName;
                                fileContent = imageProp.Content;
                                break;
                            case PropertyType.File:
                                SmartFileProperty fileProp = (SmartFileProperty)retProp;

                                fileContent = fileProp.Content;
                                fileName = fileProp.FileName;
                                break;
                            default:
                                break;
                        }

                        // Content is Base64 text; invalid text makes Convert.FromBase64String
                        // throw a FormatException, which the catch below logs.
                        using (Stream stream = new MemoryStream(Convert.FromBase64String(fileContent)))
                        {
                            if (_controlType == "file")
                            {
                                WriteFileToResponse(stream, fileName, context);
                            }
                            else
                            {
                                WriteThumbnailToResponse(stream, fileName, context);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the client receives whatever was
                // written before the error, possibly nothing.
                Logging.Instance.WriteToLog(LoggingCategoryType.Connections, @"ExecuteSO: " + ex.Message, LogType.Error);
            }
            finally
            {
                ConnectionClass.Cleanup(soServer);
                soServer = null;
            }
        }




        /// <summary>
        /// Gets the file to display with the given file id (guid).
        /// </summary>
        /// <param name="context">HttpContext object</param>
        protected void ExecuteSO(HttpContext context)
        {
            string documentContent = "";
            string fileName = "";

            SmartMethod so_Method = null;
            SmartProperty retProp = null;
            // The connection is taken before the try, and the finally block both hands the
            // SmartObject instance back to the cache and releases the connection.
            SmartObjectClientServer soServer = ConnectionClass.GetSmartObjectClient();
            SmartObject thisSO = null;

            try
            {
                try
                {
                    // A missing or malformed _SOID makes the Guid constructor throw here.
                    Guid soGuid = new Guid(_SOID);

                    // An instance is taken from the cache and returned with PutSmartObjectInstance
                    // in the finally block; on a miss, one is fetched from the server and cached.
                    thisSO = Cache.GetSmartObjectInstance(soGuid);

                    if (thisSO == null)
                    {
                        thisSO = soServer.GetSmartObject(soGuid);

                        Cache.SetSmartObject(thisSO);
                    }
                }
                catch (Exception ex)
                {
                    // The lookup failure is rethrown with the object's resolved name and the
                    // original as the inner exception; the outer catch logs its message.
                    throw new RuntimeException(string.Format(RuntimeMessages.SmartObjectNotFound, ConnectionClass.GetFormsHelper(Global.EnabledFeatures).ResolveGuidToName(new Guid(_SOID), ItemType.Object)), ex);
                }


                // Read methods are preferred: the first one whose return properties include
                // _ReturnProperty is chosen, and list methods are considered only when none
                // qualifies.
                foreach (SmartMethod method in thisSO.Methods)
                {
                    if ((method.Type == MethodType.read) && (method.ReturnProperties.Contains(_ReturnProperty)))
                    {
                        thisSO.MethodToExecute = method.Name;
                        so_Method = method;
                        break;
                    }
                }

                if (so_Method != null)
                {
                    foreach (SmartProperty property in so_Method.InputProperties)
                    {
                        // File and Image inputs are never filled from the request; every other
                        // input whose upper-cased name matches a request key receives that value,
                        // so a key "id" with value "5" sets input ID to "5".
                        if (property.Type != PropertyType.File && property.Type != PropertyType.Image)
                        {
                            string val = this._SOInputProperties[property.Name.ToUpper()];

                            if (val != null)
                            {
                                property.Value = val;
                            }
                        }
                    }

                    foreach (SmartParameter parameter in so_Method.Parameters)
                    {
                        // Parameters come only from keys that carry the PARAMETER_ prefix.
                        string val = this._SOInputProperties[_parameterPrefix + parameter.Name.ToUpper()];

                        if (val != null)
                        {
                            parameter.Value = val;
                        }
                    }

                    retProp = soServer.ExecuteScalar(thisSO).Properties[_ReturnProperty];
                }
                else
                {
                    // Only the first list method that returns _ReturnProperty is prepared; the
                    // break below stops the search.
                    SmartListMethod listMethod = null;

                    //find all the list methods and manipulate the filters to use all the available input values.
                    foreach (SmartListMethod method in thisSO.ListMethods)
                    {
                        //if the list returns a field that we are interested in, prepare it to execute.
                        if (method.ReturnProperties.Contains(_ReturnProperty))
                        {
                            thisSO.MethodToExecute = method.Name;
                            listMethod = method;

                            //clear any filter information from the method, and replace it with all the available input properties.
                            Dictionary<string, SmartProperty> distinctInputProperties = new Dictionary<string, SmartProperty>();

                            // Return properties are collected by name, so each one yields at most
                            // one filter even if it is listed twice.
                            foreach (SmartProperty inputProperty in listMethod.ReturnProperties)
                            {
                                if (!distinctInputProperties.ContainsKey(inputProperty.Name))
                                {
                                    distinctInputProperties.Add(inputProperty.Name, inputProperty);
                                }
                            }

                            Filter filter = null;
                            List<LogicalFilter> logicalFilters = new List<LogicalFilter>();

                            //find the filter to use.
                            foreach (SmartProperty property in distinctInputProperties.Values)
                            {
                                // Each non-file return property that has a matching request value
                                // becomes an equality filter on that property.
                                if (property.Type != PropertyType.File && property.Type != PropertyType.Image)
                                {
                                    string val = this._SOInputProperties[property.Name.ToUpper()];
                                    if (val != null)
                                    {
                                        PropertyExpression oExpression = new PropertyExpression(property.Name, property.Type);
                                        SourceCode.SmartObjects.Client.Filters.Filter oRhs = new ValueExpression(val, property.Type);
                                        LogicalFilter oNewFilter = new Equals(oExpression, oRhs);

                                        logicalFilters.Add(oNewFilter);
                                    }
                                }
                            }

                            if (logicalFilters.Count > 0)
                            {
                                if (logicalFilters.Count == 1)
                                {
                                    filter = logicalFilters[0];
                                }
                                else
                                {
                                    And lastLogicalFilter = null;

                                    // Filters are combined as in GetFileFromFileRequestData: each
                                    // new And is appended, so the last one built spans all
                                    // equality filters.
                                    for (int filterIndex = 0; filterIndex < logicalFilters.Count - 1; filterIndex += 2)
                                    {
                                        lastLogicalFilter = new And(logicalFilters[filterIndex], logicalFilters[filterIndex + 1]);
                                        logicalFilters.Add(lastLogicalFilter);
                                    }

                                    filter = lastLogicalFilter;
                                }


                                if (filter != null)
                                {
                                    listMethod.Filter = filter;
                                }
                            }

                            foreach (SmartProperty parameter in listMethod.Parameters)
                            {
                                string val = this._SOInputProperties[_parameterPrefix + parameter.Name.ToUpper()];

                                if (val != null)
                                {
                                    parameter.Value = val;
                                }
                            }
                            break;
                        }
                    }

                    // If neither a read nor a list method returns the property, retProp stays null
                    // and the response is left empty.
                    if (listMethod != null)
                    {
                        using (SourceCode.SmartObjects.Client.SmartObjectReader oReader = soServer.ExecuteListReader(thisSO))
                        {
                            retProp = thisSO.ListMethods[listMethod.Name].ReturnProperties[_ReturnProperty];

                            // Only the first row is read, and its column is found by display name;
                            // a null value becomes an empty string and produces no output.
                            if (oReader.Read())
                            {
                                int col = oReader.GetOrdinal(retProp.Metadata.DisplayName);

                                if (col >= 0)
                                {
                                    if (oReader.IsDBNull(col))
                                    {
                                        retProp.Value = string.Empty;
                                    }
                                    else
                                    {
                                        retProp.Value = oReader.GetString(col);
                                    }
                                }
                            }
                        }
                    }
                }

                if (retProp != null)
                {
                    if (!String.IsNullOrEmpty(retProp.Value))
                    {
                        PropertyType type = retProp.Type;

                        switch (type)
                        {
                            case PropertyType.Image:
                                SourceCode.SmartObjects.Client.SmartImageProperty imageProp = (SmartImageProperty)retProp;

                                fileName = imageProp.FileName;
                                documentContent = imageProp.Content;
                                break;
                            case PropertyType.File:
                                SmartFileProperty fileProp = (SmartFileProperty)retProp;

                                documentContent = fileProp.Content;
                                fileName = fileProp.FileName;
                                break;
                            default:
                                break;
                        }

                        // Decoding and dispatch match GetFileFromFileRequestData: "file"
                        // downloads, and anything else goes through the thumbnail writer.
                        using (Stream stream = new MemoryStream(Convert.FromBase64String(documentContent)))
                        {
                            if (_controlType == "file")
                            {
                                WriteFileToResponse(stream, fileName, context);
                            }
                            else
                            {
                                WriteThumbnailToResponse(stream, fileName, context);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors, including a failed lookup, are logged here and not rethrown.
                Logging.Instance.WriteToLog(LoggingCategoryType.Connections, @"ExecuteSO: " + ex.Message, LogType.Error);
            }
            finally
            {
                if (thisSO != null)
                {
                    Cache.PutSmartObjectInstance(thisSO);
                }
                ConnectionClass.Cleanup(soServer);
                soServer = null;
            }
        }

        /// <summary>
        /// Copies the stream from its current position as an attachment download and returns true
        /// once the copy loop finishes; any exception is logged and false is returned.
        /// </summary>
        protected bool WriteFileToResponse(Stream stream, string fileName, HttpContext context)
        {
            var hasWritten = false;

            try
            {
                // The length is read up front and drives buffering, Content-Length and the copy
                // loop, so the stream must be able to report its length.
                var size = stream.Length;

                context.Response.Clear();
                context.Response.ClearContent();

                // Streams of up to 64 KB are buffered and sent at once; larger ones are
                // unbuffered, so each chunk reaches the client as it is written.
                if (size <= 65536)
                {
                    context.Response.BufferOutput = true;
                }
                else
                {
                    context.Response.BufferOutput = false;
                }

                // CleanFileName is applied before the name goes into headers or selects the
                // content type.
                fileName = FormRuntime.CleanFileName(fileName, "");

                // Both the plain filename and the UTF-8 percent-encoded filename* form are sent;
                // "résumé.pdf" gives filename*=UTF-8''r%C3%A9sum%C3%A9.pdf.
                var disposition = "attachment; filename=\"" + fileName + "\"; filename*=UTF-8''" + Uri.EscapeDataString(fileName);

                if (context.Request.Browser.Browser == "IE" && context.Request.Browser.MajorVersion < 9)
                {
                    // IE needs UTF-8 with no BOM
                    disposition = "attachment; filename=" + Uri.EscapeDataString(fileName);
                }

                context.Response.AddHeader("Content-Disposition", disposition);
                context.Response.AddHeader("Content-Length", stream.Length.ToString());

                // The content type comes from the file extension through a resource lookup, and
                // the PDF check below depends on this value.
                var targetContentType = FileUtility.GetContentTypeForFileExtension(Path.GetExtension(fileName), ContentTypes.ResourceManager);
                context.Response.ContentType = targetContentType;

                // PDFs get a restrictive policy and cannot be framed; every other type is served
                // under a sandbox policy.
                if (targetContentType == "application/pdf")
                {
                    context.Response.Headers["Content-Security-Policy"] = "default-src 'none'; script-src 'self'; object-src 'none'; frame-ancestors 'none';";
                    context.Response.Headers["X-Frame-Options"] = "DENY";
                }
                else
                {
                    context.Response.Headers["Content-Security-Policy"] = "sandbox";
                }

                context.Response.ContentType = FileUtility.GetContentTypeForFileExtension(Path.GetExtension(fileName), ContentTypes.ResourceManager);

                // The chunk size is 64 KB, or the whole stream if it is smaller; for 150,000 bytes
                // the loop writes 65,536, 65,536 and 18,928 bytes, and it stops early if the
                // client disconnects.
                var bufferSize = size >= 65536 ? 65536 : (int)size;
                var buffer = new byte[bufferSize];
                while (size > 0 && context.Response.IsClientConnected)
                {
                    var bytesRead = stream.Read(buffer, 0, bufferSize);
                    context.Response.OutputStream.Write(buffer, 0, bytesRead);
                    size -= bytesRead;
                }
                hasWritten = true;
            }
            catch (Exception ex)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Connections, @"FlushFileToClient: " + ex.Message, LogType.Error);
            }

            return hasWritten;
        }

        /// <summary>
        /// Sends an image re-encoded and shrunk to _height and _width when needed; content that is
        /// not a supported image, or that cannot be decoded, is copied through raw instead. Returns
        /// true only when an image was re-encoded.
        /// </summary>
        protected bool WriteThumbnailToResponse(Stream stream, string fileName, HttpContext context)
        {
            var hasWritten = false;

            try
            {
                context.Response.Clear();
                context.Response.ClearContent();
                // Output is buffered, so the content type can still be set after the image has
                // been saved to the output stream.
                context.Response.BufferOutput = true;

                context.Response.Headers.Add("Content-Security-Policy", "sandbox");

                // The extension is everything after the last dot; a name without a dot yields the
                // whole name.
                var extension = fileName.Substring(fileName.LastIndexOf('.') + 1);
                if (FormImageHelper.IsSupportedImageExtension(extension))
                {
                    try
                    {
                        // Image.FromStream throws ArgumentException for data it cannot decode; the
                        // catch below handles it, and the raw copy follows.
                        using (Image thumbnail = Image.FromStream(stream))
                        {
                            int height = thumbnail.Height;
                            int width = thumbnail.Width;

                            Image finalThumbnail = thumbnail;
                            bool resized = false;

                            // Height is capped first and width scaled to keep the aspect ratio,
                            // then width is capped and height scaled again: an 800x600 image with
                            // _height 300 and _width 200 becomes 400x300, then 200x150.
                            if (!string.IsNullOrEmpty(_height))
                            {
                                if (height > int.Parse(_height))
                                {
                                    width = (int)Math.Round(width / ((decimal)height / int.Parse(_height)));
                                    height = int.Parse(_height);
                                    resized = true;
                                }
                            }

                            if (!string.IsNullOrEmpty(_width))
                            {
                                if (width > int.Parse(_width))
                                {
                                    height = (int)Math.Round(height / ((decimal)width / int.Parse(_width)));
                                    width = int.Parse(_width);
                                    resized = true;
                                }
                            }

                            if (resized)
                            {
                                finalThumbnail = thumbnail.GetThumbnailImage(width, height, null, IntPtr.Zero);
                            }
                            Logging.Instance.WriteToLog(LoggingCategoryType.Connections, "Extension: " + extension, LogType.Information);

                            // Extension checks are exact and case-sensitive. JPEG and GIF are
                            // re-saved in their own format, and every other supported extension is
                            // redrawn and sent as PNG.
                            if (extension == "jpeg" || extension == "jpg" || extension == "pjpg")
                            {
                                finalThumbnail.Save(context.Response.OutputStream, ImageFormat.Jpeg);
                                context.Response.ContentType = "image/jpeg";
                            }
                            else if (extension == "gif")
                            {
                                finalThumbnail.Save(context.Response.OutputStream, ImageFormat.Gif);
                                context.Response.ContentType = "image/gif";
                            }
                            else
                            {
                                // A 32-bit ARGB bitmap keeps transparency; the original image is
                                // drawn into it at the target size.
                                finalThumbnail = new Bitmap(width, height, PixelFormat.Format32bppPArgb);

                                using (Graphics graphics = Graphics.FromImage(finalThumbnail))
                                {
                                    graphics.CompositingQuality = CompositingQuality.HighSpeed;
                                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                    graphics.CompositingMode = CompositingMode.SourceCopy;

                                    graphics.DrawImage(thumbnail, 0, 0, width, height);

                                    using (MemoryStream memory = new MemoryStream())
                                    {
                                        // The PNG is encoded into a memory stream first, because
                                        // saving PNG through GDI+ requires a seekable stream and
                                        // the response stream is not one.
                                        finalThumbnail.Save(memory, ImageFormat.Png);
                                        memory.WriteTo(context.Response.OutputStream);
                                        context.Response.ContentType = "image/png";
                                    }
                                }
                            }
                            // The using block disposes only the original image, so a separately
                            // created thumbnail is disposed here.
                            if (finalThumbnail != thumbnail)
                            {
                                finalThumbnail.Dispose();
                            }
                            hasWritten = true;
                        }
                    }
                    catch (ArgumentException ex)
                    {
                        Logging.Instance.WriteToLog(LoggingCategoryType.Connections, @"FlushFileToClient: " + ex.Message, LogType.Error);
                    }
                }

                // In the raw copy, the decoder may already have read from the stream, so it is
                // rewound when possible and then copied in chunks of up to 5000 bytes until the
                // data ends or the client disconnects.
                if (!hasWritten)
                {
                    FormImageHelper.SetResponseContentType(fileName, context.Response);
                    context.Response.AddHeader("Content-Length", stream.Length.ToString());

                    if (stream.CanSeek)
                    {
                        stream.Position = 0;
                    }

                    long size = stream.Length;
                    int bufferSize = ((size >= 5000) ? 5000 : (int)size);

                    byte[] buffer = new byte[size];
                    while (size > 0 && context.Response.IsClientConnected)
                    {
                        int bytesRead = stream.Read(buffer, 0, bufferSize);
                        if (bytesRead <= 0)
                        {
                            break;
                        }
                        context.Response.OutputStream.Write(buffer, 0, bytesRead);
                        size -= bytesRead;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Connections, @"FlushFileToClient: " + ex.Message, LogType.Error);
            }

            return hasWritten;
        }

        /// <summary>
        /// Opens the file at path for reading, passing the script timeout, and hands it to the
        /// download or thumbnail writer; a failure to open is logged and reported as false, which
        /// lets ProcessRequest try the serialized request instead.
        /// </summary>
        protected bool TryWriteFileToResponse(string path, string controltype, HttpContext context)
        {
            bool hasWritten = false;

            try
            {
                using (Stream stream = FileUtility.Open(path, FileMode.Open, FileAccess.Read, context.Server.ScriptTimeout))
                {
                    if (controltype == "file")
                    {
                        // Only the name part of the path, such as "report.pdf", is used for the
                        // download.
                        hasWritten = WriteFileToResponse(stream, Path.GetFileName(path), context);
                    }
                    else
                    {
                        hasWritten = WriteThumbnailToResponse(stream, Path.GetFileName(path), context);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Connections, @"ReadTempFile: " + ex.Message, LogType.Error);
            }

            return hasWritten;
        }

        /// <summary>
        /// Builds a workbook stream from the posted list data with Helper.CreateXlsxStream and
        /// sends it as a download named xlsxFileName; failures are logged and false is returned.
        /// </summary>
        protected bool WriteXlsxFileToResponse(string listXlsxData, string xlsxFileName, HttpContext context)
        {
            bool hasWritten = false;

            try
            {
                using (Stream stream = Helper.CreateXlsxStream(listXlsxData))
                {
                    hasWritten = WriteFileToResponse(stream, xlsxFileName, context);
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Connections, @"ReadExcelFile: " + ex.Message, LogType.Error);
            }

            return hasWritten;
        }
    }
}
