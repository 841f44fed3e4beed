/*
 * Answers a posted AJAX request by running one SmartObject method and writing the result as a JSON
 * array of flat objects. The posted form supplies the SmartObject name, the method,
 * semicolon-separated "name:value" lists for properties and parameters, and the page index and
 * size. If the method is "Load", one object is run through ExecuteScalar and a single row is
 * written. Any other method is treated as a list method. It is run twice: once as a full DataTable
 * to count the rows, and once as a paged reader that supplies the rows actually returned. Every
 * row carries "columns", "count" and "pagecount" keys next to its property values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Data;
using SourceCode.SmartObjects.Client;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.Xml.XPath;
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Controls.Web.SDK.Attributes;


namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    [ClientAjaxHandler("BaseSmartObjectHandler.sdk")]
    internal class SmartObjectHandler : IHttpHandler
    {

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            // Every input comes from the posted form. newIndex and pagesize are parsed before the
            // try block, so a missing or non-numeric value throws out of ProcessRequest instead of
            // producing the "[{}]" reply.
            NameValueCollection Form = context.Request.Form;
            System.Data.DataTable dt = new System.Data.DataTable();
            string SmartObject = Form["SmartObject"];
            string SmoProperties = Form["SmoProperties"];
            string SmoParameters = Form["SmoParameters"];
            string SmartObjectMethod = Form["SmartObjectMethod"];
            int NewPageIndex = int.Parse(Form["newIndex"]);
            int PageSize = int.Parse(Form["pagesize"]);
            // Entries have the form "Name:Value". For example, "Title:Ann;Age:4" sets Title to
            // "Ann" and Age to "4".
            string[] SmoProps = SmoProperties.Split(new char[] { ';' });
            string[] SmoParams = SmoParameters.Split(new char[] { ';' });
            SmartObjectClientServer SmoServer = SourceCode.Forms.Controls.Web.Utilities.ConnectionClass.GetSmartObjectClient();
            SmartObject Object = SmoServer.GetSmartObject(SmartObject);
            
            //First we need to populate the smart object.
            Object.MethodToExecute = SmartObjectMethod;
            // The split is at the first colon only, so values may themselves contain colons. The
            // loop stops at the first entry with no colon, which includes the empty entry left
            // after a trailing semicolon.
            foreach (string SmoProp in SmoProps)
            {
                int x = SmoProp.IndexOf(":");
                if (x < 0)
                    break;
                Object.Properties[SmoProp.Substring(0, x)].Value = SmoProp.Substring(x + 1);
            }

            int totalCount;

            try
            {
                if (SmartObjectMethod == "Load")
                {
                    foreach (string SmoParam in SmoParams)
                    {
                        int x = SmoParam.IndexOf(":");
                        if (x < 0)
                            break;
                        Object.Methods["Load"].Parameters[SmoParam.Substring(0, x)].Value = SmoParam.Substring(x + 1);

                    }

                    // The properties of the returned object, not those of the request object,
                    // supply the single row's values.
                    SmartObject ExecutedObject = SmoServer.ExecuteScalar(Object);


                    StringBuilder sb = new StringBuilder();
                    sb.Append("[");
                    sb.Append("{");
                    string columns = string.Empty;

                    foreach (SmartProperty prop in ExecutedObject.Properties)
                    {
                        try
                        {
                            // If reading or converting a value throws, that property is written as
                            // an empty string instead of failing the whole reply.
                            sb.AppendFormat("\"" + prop.Name + "\":\"{0}\",", UsersHandler.JsonText(prop.Value));
                        }
                        catch
                        {
                            sb.AppendFormat("\"" + prop.Name + "\":\"{0}\",", string.Empty);
                        }
                        columns += prop.Name + ";";
                    }
                    // If the object has no properties, columns is empty and Substring(0, -1)
                    // throws. The outer catch then answers "[{}]".
                    sb.Append("\"columns\":\"" + columns.Substring(0, columns.Length - 1) + "\",");
                    // A Load result is always reported as one row on one page.
                    sb.Append("\"count\":\"1\"");
                    sb.Append(",\"pagecount\":\"" + 1 + "\"");
                    sb.Append("},");
                    // Drops the comma after the last object so the array is valid JSON.
                    if (sb.Length > 2)
                        sb.Remove(sb.Length - 1, 1);
                    sb.Append("]");
                    context.Response.Write(sb.ToString());
                }
                else
                {
                    foreach (string SmoParam in SmoParams)
                    {
                        int x = SmoParam.IndexOf(":");
                        if (x < 0)
                            break;
                        Object.ListMethods[SmartObjectMethod].Parameters[SmoParam.Substring(0, x)].Value = SmoParam.Substring(x + 1);
                    }
                    // The full list is fetched only so that dt.Rows.Count can give the total
                    // number of rows for the page count and the count field.
                    dt = SmoServer.ExecuteListDataTable(Object);

                    // Only the requested page is read here, using newIndex and pagesize.
                    SmartObjectReader dr = SmoServer.ExecuteListReader(Object, NewPageIndex, PageSize);

                    StringBuilder sb = new StringBuilder();
                    sb.Append("[");

                    int count = 0;

                    while (dr.Read())
                    {
                        sb.Append("{");
                        int j = 0;

                        string columns = string.Empty;

                        //Calculating total page count
                        int pagecount = (dt.Rows.Count /  PageSize);
                        pagecount = pagecount + ((dt.Rows.Count % PageSize) == 0 ? 0 : 1);


                        foreach (SmartProperty prop in Object.Properties)
                       {
                            try
                            {
                                // Reader columns are matched to properties by position, so the
                                // reader must return them in the same order as Object.Properties.
                                sb.AppendFormat("\""+prop.Name+"\":\"{0}\",", UsersHandler.JsonText(dr[j]));
                            }
                            catch
                            {
                                sb.AppendFormat("\"" + prop.Name + "\":\"{0}\",", string.Empty);
                            }
                            columns += prop.Name + ";";
                            ++j;
                        }
                        ++count;

                        sb.Append("\"columns\":\"" + columns.Substring(0, columns.Length - 1) + "\",");
                        // The total is not known inside the loop. This placeholder is swapped for
                        // dt.Rows.Count once the loop ends.
                        sb.Append("\"count\":\"[COUNT]\"");
                        sb.Append(",\"pagecount\":\"" + pagecount + "\"");
                        sb.Append("},");
                    }
                    dr.Close();
                    // With no rows the builder holds only "[", so nothing is removed and the reply
                    // is "[]".
                    if (sb.Length > 2)
                        sb.Remove(sb.Length - 1, 1);
                    sb.Append("]");
                    totalCount = dt.Rows.Count;
                    sb.Replace("[COUNT]", totalCount.ToString());
                    context.Response.Write(sb.ToString());
                }
            }
            catch
            {
                context.Response.Write("[{}]");
                return;
            }
        }

    }
}
