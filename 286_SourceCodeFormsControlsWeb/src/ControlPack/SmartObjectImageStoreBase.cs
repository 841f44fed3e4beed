/*
 * Shared SmartObject plumbing for image stores. LoadImageEntries runs the method named in the
 * request as either a list or a scalar call, applies the request's parameters, and turns each
 * returned row into a SmartObjectImageItem. It does this by parsing the image column's XML of a
 * file name and base64 content, plus optional hover and selected columns, then attaching an MD5
 * string of the contents. GetFileHandlerUrl turns a parameter dictionary into the handler URL for
 * a stored file. Derived stores supply GetImages and use both helpers.
 */
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Xml.Linq;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// Contains generic SmartObject Interaction logic.
    /// </summary>
    public abstract class SmartObjectImageStoreBase<T> where T : class
    {
        /// <summary>
        /// A reference to the list of generated SmartObject images
        /// </summary>
        protected static List<SmartObjectImageRequestMetaData> _generatedCache;

        private static Object _lockObj = new Object();

        //SmartObject forms columns:
        private const string HOVER_IMAGE_COLUMN_NAME = "com_K2_Management_HoverImage";
        /// <summary>
        /// Rows that have the hover column are treated as extended: their Size, Resolution, hover
        /// and selected images are read as well.
        /// </summary>
        private const string SELECTED_IMAGE_COLUMN_NAME = "com_K2_Management_SelectedImage";

        /// <summary>
        /// Abstract method for getting the generated resource
        /// </summary>
        /// <param name="request"></param>
        public abstract T GetImages(HttpContext context, SmartObjectImageStoreRequest request);

        /// <summary>
        /// Base Class Constuctor
        /// </summary>
        protected SmartObjectImageStoreBase()
        {
            // Each construction of a derived store resets this static list. A static field in a
            // generic class exists once per closed type, so stores with different T do not share
            // it.
            _generatedCache = new List<SmartObjectImageRequestMetaData>();
        }

        /// <summary>
        /// Generated cache
        /// </summary>
        protected List<SmartObjectImageRequestMetaData> GeneratedCache
        {
            get { return _generatedCache; }
        }

        /// <summary>
        /// Loads the image entries returned by the requested SmartObject method
        /// </summary>
        /// <param name="request"></param>
        public List<SmartObjectImageItem> LoadImageEntries(SmartObjectImageStoreRequest request)
        {
          
            var imageItems = new List<SmartObjectImageItem>();
            SmartMethodBase methodToExecute;

            //Establish connection to CALRELIO server
            var connection = ConnectionClass.GetSmartObjectClient();
            // smartObjectId must be a GUID string, because Guid.Parse throws a FormatException
            // otherwise.
            var smartObject = connection.GetSmartObject(Guid.Parse(request.smartObjectId));
            string methodName = null;

            // When the helper's flag is set, the request carries an encrypted method name, which
            // is decrypted using the SmartObject id before lookup.
            if (ControlHelper.ObfuscateMethodNames)
            {
                //Decrypt requests method name
                methodName = ControlHelper.DecryptSmartObjectMethodName(request.smartObjectMethod, request.smartObjectId);
            }
            else
            {

                methodName = request.smartObjectMethod;
            }
            // Use SmartObject caching
            connection.UseSmartObjectCaching = true;

            //Set the method to execute on the SO
            smartObject.MethodToExecute = methodName;

            {
                // Set method parameters
                var isList = smartObject.ListMethods.Contains(methodName);
                // The name is looked up among the list methods first. Otherwise the method is
                // taken from the other methods, which decides whether ExecuteList or ExecuteScalar
                // runs below.
                if (isList)
                {
                    methodToExecute = smartObject.ListMethods[methodName];
                }
                else
                {
                    methodToExecute = smartObject.Methods[methodName];
                }

                // Only request parameters that match an input property of the method are applied.
                // Extra query values that SetParameters placed in smartObjectParams are silently
                // ignored.
                if (request.smartObjectParams != null)
                foreach (var parameter in request.smartObjectParams)
                {
                    if (methodToExecute.InputProperties.Contains(parameter.Key))
                    {
                        methodToExecute.InputProperties[parameter.Key].Value = parameter.Value;
                    }
                }


                //Exclude entries with an empty type
                if (isList && request.idProperty == "Type")
                {
                    //Negate an equal condition
                    LogicalFilter equalTypeFilter = new Equals(new PropertyExpression("Type", PropertyType.Text), new ValueExpression(string.Empty, PropertyType.Text));
                    // For list methods keyed by "Type", the filter keeps rows whose Type is not
                    // the empty string, which removes untyped entries before they reach the
                    // client.
                    LogicalFilter notTyfilter = new Not(equalTypeFilter);

                    ((SmartListMethod)methodToExecute).Filter = notTyfilter;

                }

                if (isList)
                {
                    //Execute CALRELIO smo
                    var smoList = connection.ExecuteList(smartObject);

                    //Iterate Smartobjects in smoList
                    foreach (SmartObject smo in smoList.SmartObjectsList)
                    {
                        // Rows without image XML, or with malformed XML, come back as null and are
                        // skipped. returnValueForProperty is passed only on this list path.
                        var item = GetImageInfoFromSmartObject(smo, request.nameProperty, request.imageProperty, request.idProperty, request.returnValueForProperty);
                        if (item != null)
                        {
                            //Create the MD5 Hash for the file contents to see if it changed
                            using (MD5 md5Hash = MD5.Create())
                            {
                                // BitConverter produces hyphenated hex, for example "9E-10-...".
                                // It is used only to compare contents, and it stays null when the
                                // base64 failed to decode.
                                item.ContentsHash = item.FileContents == null ? null : System.BitConverter.ToString(md5Hash.ComputeHash(item.FileContents));
                            }
                            imageItems.Add(item);
                        }
                    }

                }
                else
                {
                    // A scalar method yields a single row, so the result has at most one item and
                    // never a PropertyValue.
                    var smo = connection.ExecuteScalar(smartObject);
                    var item = GetImageInfoFromSmartObject(smo, request.nameProperty, request.imageProperty, request.idProperty);
                    if (item != null)
                    {
                        //Create the MD5 Hash for the file contents to see if it changed
                        using (MD5 md5Hash = MD5.Create())
                        {
                            item.ContentsHash = item.FileContents == null ? null : System.BitConverter.ToString(md5Hash.ComputeHash(item.FileContents));
                        }

                        imageItems.Add(item);
                    }
                }
            }
            return imageItems;
        }

        /// <summary>
        /// Returns the handler url
        /// </summary>
        public string GetFileHandlerUrl(string applicationpath, Dictionary<string, string> parameters)
        {
            // Example: "/app" with {A:"1", B:"", C:"3"} gives "/app/Runtime/File.ashx?A=1&C=3",
            // because pairs with an empty key or value are skipped.
            var urlString = new System.Text.StringBuilder(applicationpath);
            urlString.Append("/Runtime/File.ashx?");
            using (var iterator = parameters.GetEnumerator())
            {
                // Each pair is written only once the next pair is known to exist, so every pair
                // except the last ends with "&".
                if (iterator.MoveNext())
                {
                    var prev = iterator.Current;
                    while (iterator.MoveNext())
                    {
                        if (!string.IsNullOrWhiteSpace(prev.Key) && !string.IsNullOrWhiteSpace(prev.Value))
                        {
                            urlString.AppendFormat("{0}={1}&", prev.Key, prev.Value);
                        }
                        prev = iterator.Current;
                    }
                    if (!string.IsNullOrWhiteSpace(prev.Key) && !string.IsNullOrWhiteSpace(prev.Value))
                    {
                        urlString.AppendFormat("{0}={1}", prev.Key, prev.Value);
                    }
                    else
                    {
                        // When the last pair is empty, this removes the trailing "&". With {A:"1",
                        // B:""} the result is "...?A=1". If every pair is empty, it removes the
                        // "?" instead.
                        urlString.Length--;
                    }
                }
            }
            return urlString.ToString();
        }

        /// <summary>
        /// Extracts the Image Xml from the SmartObject
        /// </summary>
        /// <param name="smo"></param>
        /// <returns>SmartObjectImageInfo</returns>
        private SmartObjectImageItem GetImageInfoFromSmartObject(SmartObject smo, string nameProperty, string imageProperty, string idProperty, string returnValueForProperty = null)
        {
            string name = null;
            string id = null;
            XElement fileNode = null;

            // Each column is used only when its lookup yields a non-null property, so a missing
            // name or id column leaves that field null.
            var nameCol = smo.Properties[nameProperty];
            var fileXmlCol = smo.Properties[imageProperty];
            var idCol = smo.Properties[idProperty];

            if (nameCol != null)
            {
                name = nameCol.Value;
            }

            if (fileXmlCol != null)
            {
                // A row with no image value, or with image text that is not valid XML, produces no
                // item at all.
                if (fileXmlCol.Value == null)
                {
                    return null;
                }
                try
                {
                    fileNode = XElement.Parse(smo.Properties[imageProperty].Value);
                }
                catch (System.Xml.XmlException)
                {
                    return null;
                }
            }
            if (idCol != null)
            {
                id = idCol.Value;
            }

            // Invalid base64 gives null contents rather than an exception.
            byte[] contents = GetBinaryContents(fileNode.Element("content").Value);
            var size = 0;
            var resolution = 0;

            // Hover & Selected images:
            byte[] hoverContentArray = null;
            byte[] selectedContentArray = null;

            // Size and Resolution default to 0 when their text does not parse as an integer.
            bool isExtended = false;
            // Get the extended attributes if they exist
            if (smo.Properties.GetIndexbyName(HOVER_IMAGE_COLUMN_NAME) > -1)
            {
                int.TryParse(smo.Properties["Size"].Value, out size);
                int.TryParse(smo.Properties["Resolution"].Value, out resolution);

                if (smo.Properties[HOVER_IMAGE_COLUMN_NAME] != null && !string.IsNullOrEmpty(smo.Properties[HOVER_IMAGE_COLUMN_NAME].Value))
                {
                    XElement hoverNode = XElement.Parse(smo.Properties[HOVER_IMAGE_COLUMN_NAME].Value);
                    hoverContentArray = GetBinaryContents(hoverNode.Element("content").Value);
                }

                if (smo.Properties[SELECTED_IMAGE_COLUMN_NAME] != null && !string.IsNullOrEmpty(smo.Properties[SELECTED_IMAGE_COLUMN_NAME].Value))
                {
                    XElement selectedNode = XElement.Parse(smo.Properties[SELECTED_IMAGE_COLUMN_NAME].Value);
                    selectedContentArray = GetBinaryContents(selectedNode.Element("content").Value);
                }
                isExtended = true;
            }

            string propertyValue = null;
            //Return Value for
            if (!string.IsNullOrEmpty(returnValueForProperty) && smo.Properties[returnValueForProperty] != null)
            {
                propertyValue = smo.Properties[returnValueForProperty].Value;
            }

            // FileName comes from the XML name element, and its extension later decides which
            // validator checks the image.
            return new SmartObjectImageItem { SmartObjectId = smo.Guid.ToString(), Id = id, Name = name, FileName = fileNode.Element("name").Value, FileContents = contents, PropertyValue = propertyValue, Size = size, Resolution = resolution, HoverFileContents = hoverContentArray, SelectedFileContent = selectedContentArray, IsExtended = isExtended };
        }

        /// <summary>
        /// Returns null for null or malformed base64 instead of throwing, so callers must accept
        /// null contents. In that case the MD5 string is also left null.
        /// </summary>
        private byte[] GetBinaryContents(string base64)
        {
            byte[] contents = null;
            try
            {
                contents = Convert.FromBase64String(base64);
            }
            catch (ArgumentNullException)
            {
                contents = null;
            }
            catch (FormatException)
            {
                contents = null;
            }
            return contents;
        }
    }
}
