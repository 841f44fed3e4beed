/*
 * Reads one column value of a SharePoint list item or document through the site's list-items or
 * files web service and returns it as a single-row, single-column DataTable. Both methods take
 * their inputs from the service object's properties and find the field whose internal name
 * matches, ignoring case. They resolve user or lookup fields to readable text unless the service
 * instance's ReturnInternalValue setting parses as true. The document method also accepts the name
 * FileLeafRef.Complete, which returns the file name and Base64 content wrapped in an XML string.
 */
using System;
using System.Data;
using SourceCode.SharePoint.WebServices;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SharePointFunctions.Execution
{
    class MetaData
    {
        private Configuration _config;

        internal MetaData(Configuration config)
        {
            this._config = config;
        }

        internal DataTable ExecuteLoadListColumnValue(ServiceObject serviceObject)
        {
            string siteURL = serviceObject.Properties["SharePointSiteURL"].Value.ToString();

            string listName = serviceObject.Properties["ListName"].Value.ToString();
            // int.Parse throws FormatException when ID is not a whole number, before any web
            // service call is made.
            int itemId = int.Parse(serviceObject.Properties["ID"].Value.ToString());
            string internalName = serviceObject.Properties["InternalName"].Value.ToString();

            K2SPListItems itemsWS = new K2SPListItems();
            itemsWS.Url = Utils.CombinePaths(siteURL, "_vti_bin/K2SPListItems.asmx");

            Utils.GetCertificateForSsl(itemsWS, this._config);

            itemsWS.Credentials = Utils.GetCredentials(this._config, siteURL);
            itemsWS.Timeout = this._config.Timeout;

            K2SPField[] item = itemsWS.GetListItemDetailsFromListNameItemId(listName, itemId, true);

            DataTable table = new DataTable("resultTable");

            table.Columns.Add("Value", typeof(String));
            table.AcceptChanges();
            DataRow row = table.NewRow();
            // Stays empty if no field matches, so the result always has exactly one row.
            string resultValue = "";

            bool returnInternalValue = false;

            // ReturnInternalValue is read from the service instance configuration two levels up; a
            // missing key, or a value that TryParse cannot read, leaves the flag false.
            if (serviceObject.Parent.Parent.ServiceConfiguration.Contains("ReturnInternalValue"))
            {
                bool.TryParse(serviceObject.Parent.Parent.ServiceConfiguration["ReturnInternalValue"].ToString(), out returnInternalValue);
            }

            foreach (K2SPField field in item)
            {
                // The match ignores case, and the break makes the first matching field win.
                if (field.InternalName.ToLower() == internalName.ToLower())
                {
                    if (Utils.IsUserOrLookupField(field) && !returnInternalValue)
                    {
                        /*
                         * If our service configuration/instance doesn't explicitly tells us to return ID, we will attempt to resolve
                         * the ID value to its actual value. So for example, if Field is a lookup or User field, we will
                         * resolve ID to something nice and readable/legible for the end-user.
                         */
                        resultValue = Utils.ResolveComplexProperty(field.Value);
                    }
                    else
                    {
                        resultValue = field.Value;
                    }

                    break;
                }
            }

            row["Value"] = resultValue;
            table.Rows.Add(row);

            return table;
        }

        internal DataTable ExecuteLoadDocumentColumnValue(ServiceObject serviceObject)
        {
            string siteURL = serviceObject.Properties["SharePointSiteURL"].Value.ToString();

            string listName = serviceObject.Properties["ListName"].Value.ToString();
            string folder = "";
            // Folder is optional: a missing property or a null value passes an empty folder string
            // to the service.
            if (serviceObject.Properties["Folder"] != null && serviceObject.Properties["Folder"].Value != null)
                folder = serviceObject.Properties["Folder"].Value.ToString();

            string filename = serviceObject.Properties["FileName"].Value.ToString();
            string internalName = serviceObject.Properties["InternalName"].Value.ToString();

            K2SPFiles filesWS = new K2SPFiles();
            filesWS.Url = Utils.CombinePaths(siteURL, "_vti_bin/K2SPFiles.asmx");
            Utils.GetCertificateForSsl(filesWS, this._config);

            filesWS.Credentials = Utils.GetCredentials(this._config, siteURL);
            filesWS.Timeout = this._config.Timeout;

            K2SPField[] file = filesWS.GetDocumentMetaData(listName, folder, filename, true);

            DataTable table = new DataTable("resultTable");
            table.Columns.Add("Value", typeof(String));
            table.AcceptChanges();
            DataRow row = table.NewRow();
            string resultValue = "";

            bool returnInternalValue = false;

            if (serviceObject.Parent.Parent.ServiceConfiguration.Contains("ReturnInternalValue"))
            {
                bool.TryParse(serviceObject.Parent.Parent.ServiceConfiguration["ReturnInternalValue"].ToString(), out returnInternalValue);
            }

            // The comparison ignores case, so FileLeafRef.Complete in any casing selects this
            // branch.
            if (internalName.ToLower() == "fileleafref.complete")
            {
                //patch for adding multiple files, in case there are more than one document with the same name.
                string leafName = "";
                // Takes the file name from the FileLeafRef field; if there is no such field, the
                // name element is left empty.
                foreach (K2SPField field in file)
                {
                    if (field.InternalName.ToLower() == "fileleafref")
                    {
                        leafName = field.Value;
                        break;
                    }
                }

                // Downloads the document in a second web service call and Base64-encodes its
                // bytes; for example, a 3-byte file becomes 4 Base64 characters inside the content
                // element.
                resultValue = "<files><file encoding=\"Base64\"><name>" + leafName +
                              "</name><content>" + Convert.ToBase64String(filesWS.GetDocument(listName, folder, filename))
                              + "</content></file></files>";
            }
            else
            {
                foreach (K2SPField field in file)
                {
                    if (field.InternalName.ToLower() == internalName.ToLower())
                    {
                        if (Utils.IsUserOrLookupField(field) && !returnInternalValue)
                        {
                            /*
                             * If our service configuration/instance doesn't explicitly tells us to return ID, we will attempt to resolve
                             * the ID value to its actual value. So for example, if Field is a lookup or User field, we will
                             * resolve ID to something nice and readable/legible for the end-user.
                             */
                            resultValue = Utils.ResolveComplexProperty(field.Value);
                        }
                        else
                        {
                            resultValue = field.Value;
                        }

                        break;
                    }
                }
            }

            row["Value"] = resultValue;
            table.Rows.Add(row);

            return table;
        }
    }

}
