/*
 * Serves AJAX requests for a tree view control. ProcessRequest reads the posted "method" field,
 * dispatches to one of three builders and writes back the string that builder returns. GetImages
 * turns a SmartObject name into its GUID and serializes the icons ImageStore finds for it as JSON.
 * GetRootValues runs list methods and reports the parent values that match no row.
 * GetSmartObjectData fetches items through FormsHelper and returns them as XML. ImageStore is a
 * shared instance whose paths are set on every request before dispatch.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Xml;
using System.Web;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.ControlPack.Common;
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    [ClientAjaxHandler("SFCTreeViewHandler.handler")]
    public class TreeViewHandler : IHttpHandler
    {
        /// <summary>
        /// A missing or unrecognised method leaves the body empty. Any exception replaces the body
        /// with the exception's message, so the client can only tell an error from data by its
        /// content.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string _contents = String.Empty;

            try
            {
                string _method = context.Request.Form["method"];
                // The virtual path ("<app>/Files") and the physical path ("<physical app
                // path>Files") both point at the same Files folder, so ImageStore can map a file
                // both on disk and as a URL.
                string _path = string.Format("{0}/Files", context.Request.ApplicationPath);
                string _ph = string.Format("{0}Files", context.Request.PhysicalApplicationPath);
                // This runs before dispatch because GetImages reads from ImageStore. The paths are
                // reset on every request since the store is a single shared instance.
                ImageStore.Instance.SetPaths(_path, _ph);
                NameValueCollection _form = context.Request.Form;
                if (_method == "GetImages")
                {
                    _contents = this.GetImages(_form);
                }
                else if (_method == "GetRootValues")
                {
                    _contents = this.GetRootValues(_form);
                }
                else if (_method == "GetSmartObjectData")
                {
                    // The three form values are passed unchecked; GetSmartObjectData decides what
                    // an empty or unknown value means.
                    _contents = GetSmartObjectData(_form["targetValueType"], _form["targetValue"], _form["resultTypes"]);
                }
            }
            catch (Exception ex)
            {
                // Only the message is sent, not the stack trace or the exception type.
                _contents = ex.Message;
            }
            finally
            {
                // Never cache client side
                context.Response.SetNoCaching();

                // This is in finally, so something is always written, whether a result, an empty
                // string or an error message.
                context.Response.Write(_contents);
            }
        }
        /// <summary>
        /// Resolves a SmartObject by GUID ("ID") or by system name ("NAME"), then asks FormsHelper
        /// for its items filtered by resultTypes. The answer is an Items XML element tagged with
        /// the SmartObject's id, and sometimes with an encrypted list method name.
        /// </summary>
        string GetSmartObjectData(string targetValueType, string targetValue, string resultTypes)
        {
            if (String.IsNullOrEmpty(targetValueType))
                throw new ArgumentException("Cannot be null or empty", "targetValueType");

            ItemCollection ultData = null;

            #region do data allocations

            // Create a Forms Helper.
            FormsHelper helper = SourceCode.Forms.Controls.Web.Utilities.ConnectionClass.GetFormsHelper(null);

            // The variables to hold the properties of the Target to retrieve Forms Information.
            Guid targetValueID = Guid.Empty;
            string actualMethodName = String.Empty;
            // Get the SO details, so that we can pick up the method to execute
            SmartObjectClientServer cs = SourceCode.Forms.Controls.Web.Utilities.ConnectionClass.GetSmartObjectClient();
            SmartObject[] SoList = new SmartObject[] { };
            // Guid's constructor throws on a malformed id; the message then becomes the response
            // body.
            if (targetValueType == "ID")
            {
                targetValueID = new Guid(targetValue);
                Guid[] args = new Guid[] { targetValueID };
                SoList = cs.GetSmartObjects(args);
            }
            else if (targetValueType == "NAME")
            {
                string[] arrSONames = new string[] { targetValue };
                SoList = cs.GetSmartObjects(arrSONames);
                if (SoList.Length > 0)
                {
                    // A name that matches nothing leaves targetValueID empty, so no items are
                    // fetched further down.
                    targetValueID = SoList[0].Guid;
                }
            }

            if (SoList.Length > 0)
            {
                if (SoList[0].ListMethods.Count > 0)
                {
                    // Only the first list method of the first SmartObject found is used; with no
                    // list methods the name stays empty.
                    actualMethodName = SoList[0].ListMethods[0].Name;
                }
            }


            // Do the call ot the actual method.
            if (targetValueID != Guid.Empty)
            {
                #region Stitch resultTypes
                ResultTypes resultTypesAsEnum = ResultTypes.None;
                // Splits a pipe-separated list of enum names and ORs each flag into the result.
                // For "A|B|C" the loop ORs A, then B, and leaves "C" for the final parse below. A
                // name that is not in ResultTypes makes Enum.Parse throw.
                while (resultTypes.IndexOf('|') != -1)
                {
                    resultTypesAsEnum = resultTypesAsEnum | (ResultTypes)Enum.Parse(typeof(ResultTypes), resultTypes.Remove(resultTypes.IndexOf('|')));
                    resultTypes = resultTypes.Substring(resultTypes.IndexOf('|') + 1);
                }
                resultTypesAsEnum = resultTypesAsEnum | (ResultTypes)Enum.Parse(typeof(ResultTypes), resultTypes); //Final string segment
                #endregion

                // The items are read from the SmartObject target. No method name is passed here;
                // actualMethodName is only used for the response attribute.
                ultData = helper.GetItems(TargetType.SmartObject, targetValueID, resultTypesAsEnum);
            }
            #region Build Response
            string strResponse = null;

            // With no items (unknown type or unresolved name), a bare Items element is returned
            // with the GUID left empty.
            if (ultData == null)
                strResponse = String.Format("<Items SmartObjectId='{0}' />", targetValueID.ToString());
            else
            {
                XmlDocument doc = new XmlDocument();
                XmlHelper.LoadXmlDocument(doc, ultData.ToXml());
                // The id attribute goes on whatever root element ultData.ToXml produced.
                doc.DocumentElement.SetAttribute("SmartObjectId", targetValueID.ToString());
                // add the method name attribute                
                if (ControlHelper.ObfuscateMethodNames)
                {
                    // When the ControlHelper setting is on, the list method name is encrypted
                    // using the SmartObject id and sent in place of the plain name.
                    string obfuscatedMethodname = ControlHelper.EncryptSmartObjectMethodName(actualMethodName, targetValueID.ToString());
                    doc.DocumentElement.SetAttribute("ObfuscatedMethodName", obfuscatedMethodname);
                }
                strResponse = doc.OuterXml;
            }
            #endregion

            return strResponse;
            #endregion
        }

        /// <summary>
        /// Gets relevent images
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private string GetImages(NameValueCollection args)
        {
            string strImagesJSON = "";
            string so = args["name"];
            string smartObjectMethod = args["smartObjectMethod"];
            string imageProperty = args["imageProperty"];
            string nameProperty = args["nameProperty"];
            string idProperty = args["idProperty"];

            string methodGuid = null;

            // get the guid for the method..
            SourceCode.SmartObjects.Client.SmartObject smObj = SourceCode.Forms.Controls.Web.Utilities.ConnectionClass.GetSmartObjectClient().GetSmartObject(so);

            if (smObj != null)
            {
                // The "N" format gives 32 hex digits without hyphens. This is the SmartObject's
                // GUID, not a method's, and it is passed as ImageStore's first key.
                methodGuid = smObj.Guid.ToString("N");
            }
            else
            {
                // An unknown SmartObject name yields an empty body rather than an empty JSON
                // array.
                return string.Empty;
            }

            List<Icon> pictures = ImageStore.Instance.GetImages(methodGuid, smartObjectMethod,
                idProperty, imageProperty, nameProperty);
            // No icons also yields an empty string, so clients must handle "" as well as a JSON
            // array.
            if (pictures.Count > 0)
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<Icon>));
                using (MemoryStream ms = new MemoryStream())
                {
                    ser.WriteObject(ms, pictures);
                    strImagesJSON = Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            return strImagesJSON;
        }

        /// <summary>
        /// Gets Root Values
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private string GetRootValues(NameValueCollection args)
        {
            string strRootValuesJSON = "";
            string sourceValues = args["sourceValues"];
            // sourceValues is a ';'-separated list of sources, each written as
            // "soName,parentProp,valueProp,methodName".
            if (String.IsNullOrEmpty(sourceValues))
                return strRootValuesJSON;

            string[] sources = sourceValues.Split(new char[] { ';' });
            if (sources.Length == 0)
                return strRootValuesJSON;

            try
            {
                SmartObjectClientServer cs = ConnectionClass.GetSmartObjectClient();
                List<Item> rootValues = new List<Item>();

                for (int i = 0; i < sources.Length; i++)
                {
                    string[] args2 = sources[i].Split(new char[] { ',' });
                    // Sources without exactly four comma-separated parts are skipped silently, and
                    // no Item is added for them.
                    if (args2.Length == 4)
                    {
                        string soName = args2[0];
                        string parentProp = args2[1];
                        string valueProp = args2[2];
                        string methodName = args2[3];

                        SmartObject so = cs.GetSmartObject(soName);
                        so.MethodToExecute = methodName;
                        // The reader's columns are found by display name, so the property names
                        // are first mapped to their metadata display names.
                        string valuePropMetaName = so.Properties[valueProp].Metadata.DisplayName;
                        string parentPropMetaName = so.Properties[parentProp].Metadata.DisplayName;

                        using (SmartObjectReader soReader = cs.ExecuteListReader(so))
                        {
                            // The two column ordinals are looked up once before reading the rows.
                            int valueAsInt = soReader.GetOrdinal(valuePropMetaName);
                            int parentAsInt = soReader.GetOrdinal(parentPropMetaName);

                            List<Tuple<string, string>> values = new List<Tuple<string, string>>();
                            while (soReader.Read())
                            {
                                var valueAsObject = soReader.GetValue(valueAsInt);
                                // Null cells become the literal "[System.DBNull]", so null parents
                                // are grouped under that marker and can appear as a root value.
                                if (valueAsObject is DBNull)
                                {
                                    valueAsObject = "[System.DBNull]";
                                }

                                var parentAsObject = soReader.GetValue(parentAsInt);
                                if (parentAsObject is DBNull)
                                {
                                    parentAsObject = "[System.DBNull]";
                                }

                                values.Add(new Tuple<string, string>(valueAsObject.ToString(), parentAsObject.ToString()));
                            }

                            // A parent value is a root when no row has it as its own value.
                            // Example rows (value, parent): (1,0), (2,1), (3,1), (5,4). Parents 1
                            // are found as values; 0 and 4 are not, so ParentValues becomes [0,4]
                            // with duplicates removed. The nested scan is quadratic in the row
                            // count.
                            Item root = new Item();
                            foreach (Tuple<string, string> entry in values)
                            {
                                bool isParentAnEntry = false;
                                foreach (Tuple<string, string> entry2 in values)
                                {
                                    if (entry.Item2 == entry2.Item1)
                                    {
                                        isParentAnEntry = true;
                                        break;
                                    }
                                }

                                if (!isParentAnEntry && !root.ParentValues.Contains(entry.Item2))
                                {
                                    root.ParentValues.Add(entry.Item2);
                                }
                            }

                            // One Item is added per accepted source, in source order, so the
                            // client can match results to its sources by position.
                            rootValues.Add(root);
                        }
                    }
                }

                if (rootValues.Count > 0)
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<Item>));
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ser.WriteObject(ms, rootValues);
                        strRootValuesJSON = Encoding.UTF8.GetString(ms.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an unknown SmartObject or property, is only logged. The
                // JSON is assigned after the loop, so the method then returns an empty string even
                // if earlier sources succeeded.
                SourceCode.Forms.Controls.Web.ControlPack.Common.Logger.Log("TreeView", "GetRootValue, Exception occurred, reason - " + ex.Message);
            }

            return strRootValuesJSON;
        }

        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET use a fresh handler instance for each request.
                return false;
            }
        }
    }
}
