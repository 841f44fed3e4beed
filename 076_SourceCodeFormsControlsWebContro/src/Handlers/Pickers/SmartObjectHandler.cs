/*
 * Answers a posted ajax request by running one SmartObject method and writing the result as a
 * JSON-like array of row objects, each carrying the row's values plus columns, count, hasNextPage
 * and pagecount fields. ProcessRequest reads the form fields, resolves the method name and applies
 * property and parameter pairs written as name:value and separated by semicolons. It then takes
 * one of three routes: a Load method run as a scalar call, a list method paged through the client,
 * or a scalar read. Values are URL-encoded, and underscores in property names become spaces. Any
 * failure inside the try blocks yields a single placeholder object with NoRecords set to True
 * instead of an error.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Pickers
{
   using System;
   using System.Collections.Specialized;
   using System.Data;
   using System.Web;
   using SourceCode.Forms.Authoring;
   using System.Web.UI;
   using System.Web.UI.WebControls;
   using SourceCode.Forms.Controls.Web.SDK.Attributes;
   using SourceCode.Forms.Controls.Web.SDK;
   using SourceCode.Forms.Controls.Web.Utilities;
   using SourceCode.Framework;
   using SourceCode.Forms.Controls.Web.SDK.Utilities;
   using SourceCode.SmartObjects.Client;
   using System.Text;

   [ClientAjaxHandler("SmartObjectHandler.sdk")]
    internal class SmartObjectHandler : IHttpHandler
    {
     
        /// <summary>
        /// Gets a value indicating whether another request can use the <see cref="T:System.Web.IHttpHandler"/> instance.
        /// </summary>
        /// <returns>true if the <see cref="T:System.Web.IHttpHandler"/> instance is reusable; otherwise, false.</returns>
        public bool IsReusable
        {
            get
            {
                // Returning true lets one instance serve many requests, which works here because
                // the class has no fields and ProcessRequest keeps all its data in local
                // variables.
                return true;
            }
        }

           public void ProcessRequest(HttpContext context)
        {
      

            // All inputs come from the posted form body, not from the URL query string.
            NameValueCollection queryString = context.Request.Form;

            string smartObject = queryString["SmartObject"];
            string smartProperties = queryString["SmoProperties"];
            string smartParameters = queryString["SmoParameters"];
            string smartMethod = queryString["SmartObjectMethod"];
            string sotype = queryString["smartobjecttype"];
            // int.Parse throws on a missing or non-numeric newIndex or pagesize, and Split below
            // throws on a missing SmoProperties or SmoParameters; these steps sit outside every
            // try block, so such a request gets no JSON reply.
            int newIndex = int.Parse(queryString["newIndex"]);
            int pagesize = int.Parse(queryString["pagesize"]);


            string[] stringArray = smartProperties.Split(new char[] { ';' });
            string[] stringArray2 = smartParameters.Split(new char[] { ';' });

            SmartObjectReader reader = null;
           var dt =new DataTable();
            try
            {
                // An empty method name skips this call and becomes string.Empty below; any
                // exception while resolving the name ends the request with the placeholder
                // NoRecords reply.
                if (!string.IsNullOrEmpty(smartMethod))
                {
                    smartMethod = ControlHelper.DecryptSmartObjectMethodName(smartMethod, smartObject);
              
                }
            }
            catch
            {
                // The placeholder reply is one object with a single ID column, count 0, one page
                // and NoRecords True; both catch blocks below write the same text.
                var strbuilderNoMethod = new StringBuilder();
                strbuilderNoMethod.Append("[{");
                strbuilderNoMethod.Append("\"columns\":\"ID\",");
                strbuilderNoMethod.Append("\"hasNextPage\":\"false\"");
                strbuilderNoMethod.Append(",\"count\":\"0\"");
                strbuilderNoMethod.Append(string.Format(",\"pagecount\":\"{0}\"", 1));
                strbuilderNoMethod.Append(",\"NoRecords\":\"True\"");
                strbuilderNoMethod.Append("}]");

                context.Response.Write(strbuilderNoMethod.ToString());
                return;
            }
            if (string.IsNullOrEmpty(smartMethod))
            {
                smartMethod = string.Empty;
            }
            try
            {
                SmartObjectClientServer client = ConnectionClass.GetSmartObjectClient();
                SmartObject smo = client.GetSmartObject(smartObject);
                // The method is chosen before any property is set, and the property pairs are
                // applied on every route.
                smo.MethodToExecute = smartMethod;
                foreach (string propertyPair in stringArray)
                {
                    // Only the first colon splits a pair, so Start:10:30 sets Start to 10:30. The
                    // loop stops at the first entry without a colon rather than skipping it, so
                    // A:1;B;C:2 sets only A, and a trailing empty entry ends the loop harmlessly.
                    int index = propertyPair.IndexOf(":");

                    if (index < 0)
                    {
                        break;
                    }
                    string name = propertyPair.Substring(0, index);
                    string propertyValue = propertyPair.Substring(index + 1);
                    smo.Properties[name].Value = propertyValue;
                }
                try
                {
                    #region

                    // The name Load selects a scalar route that fills the parameters of
                    // Methods["Load"]; every other name goes through the list route, whatever
                    // smartobjecttype says.
                    if (smartMethod == "Load")
                    {
                   
                        foreach (string parameterPair in stringArray2)
                        {
                            int separatorIndex = parameterPair.IndexOf(":");

                            if (separatorIndex < 0)
                            {
                                break;
                            }
                            string name = parameterPair.Substring(0, separatorIndex);
                            string parameterValue = parameterPair.Substring(separatorIndex + 1);
                            smo.Methods["Load"].Parameters[name].Value = parameterValue;
                        }
                        // ExecuteScalar returns the loaded object, which replaces smo so the
                        // property loop below reads the returned values.
                        smo = client.ExecuteScalar(smo);
                        {
                            var sb = new StringBuilder();
                            sb.Append("[");
                            sb.Append("{");

                            {
                                
                                string name1 = string.Empty;
                                foreach (SmartProperty sp in smo.Properties)
                                {
                                    // Each property becomes a field named after the property with
                                    // underscores turned into spaces, so Due_Date becomes Due
                                    // Date, and its value is URL-encoded; name1 collects the same
                                    // names separated by semicolons.
                                    sb.AppendFormat("\"" + sp.Name.Replace("_", " ") + "\":\"{0}\",", HttpUtility.UrlEncode(sp.Value));
                                    name1 += sp.Name.Replace("_", " ") + ";";
                                }

                                // Dropping the last character removes the trailing semicolon; with
                                // no properties name1 is empty, Substring throws, and the inner
                                // catch writes the placeholder reply.
                                sb.Append("\"columns\":\"" + name1.Substring(0, name1.Length - 1) + "\",");
                                sb.Append("\"hasNextPage\":\"false\"");
                                sb.Append(",\"count\":\"1\"");


                                sb.Append(string.Format(",\"pagecount\":\"{0}\"", 1));
                                sb.Append("},");
                            }

                            // Removes the comma after the last object before the array is closed.
                            if (sb.Length > 2) sb.Remove(sb.Length - 1, 1);
                            sb.Append("]");
                            // Every backslash in the finished text is doubled so that names
                            // containing backslashes read as JSON escapes.
                            sb.Replace("\\", "\\\\");
                            context.Response.Write(sb.ToString());
                            return;
                        } 
                    }
                    #endregion

                    #region list
                        else
                    {
                        // Parameters are set on ListMethods[smartMethod] even when smartobjecttype
                        // is read.
                        foreach (string LitParam in stringArray2)
                        {
                            int index = LitParam.IndexOf(":");
                            if (index < 0)
                            {
                                break;
                            }
                            string name = LitParam.Substring(0, index);
                            string litValue = LitParam.Substring(index + 1);
                            smo.ListMethods[smartMethod].Parameters[name].Value = litValue;
                        }
                        reader = null;
                        // The two option sets differ only in page number: the first fetches the
                        // requested page and the second fetches the page after it.
                        var pageOptions = new ExecuteListReaderOptions { OmitRecordsAffected = false };
                        pageOptions.PageNumber = newIndex;
                        pageOptions.PageSize = pagesize;

                        var pageOptionscount = new ExecuteListReaderOptions { OmitRecordsAffected = false };
                        pageOptionscount.PageNumber = newIndex + 1;
                        pageOptionscount.PageSize = pagesize;
               
                        {
                            int finalCount = 0;
                            // A missing smartobjecttype throws here and the inner catch answers.
                            // Any value other than list or read leaves reader null and dt empty,
                            // so the output falls through to the scalar branch below.
                            switch (sotype.ToLower())
                            {
                                case "list":
                                    dt = client.ExecuteListDataTable(smo, pageOptions);
                                    var nextPage = client.ExecuteListDataTable(smo, pageOptionscount);
                                    // The next page is fetched only to learn whether more rows
                                    // exist. finalCount is this page's row count plus one if the
                                    // next page is non-empty, so 10 rows with a non-empty next
                                    // page gives 11.
                                    finalCount = dt.Rows.Count + (nextPage.Rows.Count > 0 ? 1 : 0);
                                    // Rows are written from this reader, a third execution of the
                                    // same page, while dt supplies the counts.
                                    reader = client.ExecuteListReader(smo, pageOptions);
                                    break;
                                case "read":
                                    smo = client.ExecuteScalar(smo);
                                    break;
                            }

                            {
                                var sb = new StringBuilder();
                                sb.Append("[");
                    
                                int cont = 1;
                                bool isGood = false;
                                if (reader != null)
                                {
                                    // cont counts written rows starting at 1. With pagesize 10 and
                                    // finalCount 11, the eleventh pass has cont 11 > 10, sets
                                    // isGood and stops, so hasNextPage becomes True. With 7 rows
                                    // and no next page, finalCount is 7; the reader runs out when
                                    // cont reaches 8, 8 < 8 fails, and isGood stays False.
                                    while (reader.Read() || cont < finalCount + 1)
                                    {

                                        int i = 0;

                                        string name = string.Empty;

                                        // The page count divides dt's row count by a fixed 5 and
                                        // rounds up: 12 rows gives 12 / 5 = 2, plus 1 for the
                                        // remainder, so 3, while 10 rows gives 2.
                                        int pagenumber = dt.Rows.Count / 5;
                                    
                                        pagenumber = pagenumber + (dt.Rows.Count % 5 == 0 ? 0 : 1);

                                        if (cont > pagesize || cont > finalCount + 1)
                                        {
                                            isGood = true;

                                            break;
                                        }
                                        sb.Append("{");
                                        // Column i of the reader is paired with the i-th return
                                        // property, so the output relies on the reader returning
                                        // its columns in ReturnProperties order; a null column is
                                        // written as an empty string.
                                        foreach (SmartProperty sp in smo.ListMethods[smartMethod].ReturnProperties)
                                        {

                                            if (reader[i] != null)
                                            {
                                                sb.AppendFormat("\"" + sp.Name.Replace("_", " ") + "\":\"{0}\",", HttpUtility.UrlEncode(reader[i].ToString()));
                                            }
                                            else
                                            {
                                                sb.AppendFormat("\"" + sp.Name.Replace("_", " ") + "\":\"{0}\",", String.Empty);
                                            }
                                            name += sp.Name.Replace("_", " ") + ";";

                                            i++;
                                        }

                                        cont++;

                                        sb.Append("\"columns\":\"" + name.Substring(0, name.Length - 1) + "\",");
                                        // count and hasNextPage are known only after the loop, so
                                        // placeholders are written here and replaced once the
                                        // array is complete.
                                        sb.Append("\"count\":\"[COUNT]\"");
                                        sb.Append(",\"hasNextPage\":\"[HASNEXTPAGE]\"");
                                        sb.Append(string.Format(",\"pagecount\":\"{0}\"", pagenumber));
                                        
                                        sb.Append("},");
                                    }
                                    // A cont still at 1 means no row was written, so a single
                                    // object listing the return property names with NoRecords True
                                    // is sent instead.
                                    if (cont == 1)
                                    {
                                   
                                        int i = 0;

                                        string name = string.Empty;

                                        foreach (SmartProperty sp in smo.ListMethods[smartMethod].ReturnProperties)
                                        {

                                            name += sp.Name.Replace("_", " ") + ";";
                                            i++;
                                        }

                                        sb.Append("{");
                                        sb.Append("\"columns\":\"" + name.Substring(0, name.Length - 1) + "\",");
                                        sb.Append("\"count\":\"0\"");
                                        sb.Append(",\"hasNextPage\":\"false\"");
                                        sb.Append(string.Format(",\"pagecount\":\"{0}\"", 1));
                                        sb.Append(",\"NoRecords\":\"True\"");
                                        sb.Append("},");
                                    }
                                }

                                else
                                {
                                    // Without a reader, which is the read route or an unrecognised
                                    // smartobjecttype, one object is built from the values that
                                    // ExecuteScalar left on smo. dt is still the empty table
                                    // created at the start, so pagenumber is 0 and count becomes
                                    // 0.
                                    sb.Append("{");
                                    {
                                    
                                        int i = 0;

                                        string name = string.Empty;
                                        int pagenumber = dt.Rows.Count / 5;
                                        pagenumber = pagenumber + (dt.Rows.Count % 5 == 0 ? 0 : 1);
                                        foreach (SmartProperty sp in smo.Methods[smartMethod].ReturnProperties)
                                        {
                                            sb.AppendFormat("\"" + sp.Name.Replace("_", " ") + "\":\"{0}\",", HttpUtility.UrlEncode(sp.Value));
                                            name += sp.Name.Replace("_", " ") + ";";

                                            i++;
                                        }

                                        sb.Append("\"columns\":\"" + name.Substring(0, name.Length - 1) + "\",");
                                        sb.Append("\"hasNextPage\":\"false\"");
                                        sb.Append(",\"count\":\"[COUNT]\"");

                                        sb.Append(string.Format(",\"pagecount\":\"{0}\"", pagenumber));
                                        sb.Append("},");
                                        cont++;
                           
                                    }
                                }
                                if (sb.Length > 2) sb.Remove(sb.Length - 1, 1);
                                sb.Append("]");

                                // Backslashes are doubled before the placeholders are filled,
                                // since the inserted numbers and True or False contain none.
                                // [COUNT] becomes dt's row count for this page, not finalCount.
                                sb.Replace("\\", "\\\\");
                                sb.Replace("[COUNT]", dt.Rows.Count.ToString());
                                sb.Replace("[HASNEXTPAGE]", isGood.ToString());
                                
                                context.Response.Write(sb.ToString());
                            }
                            
                        }
                    }
                }
                #endregion
                catch
                {
                    // Any failure while applying parameters, executing or formatting ends here
                    // with the placeholder reply, and the finally block still closes the reader.
                    var strbuilderNoMethod = new StringBuilder();
                    strbuilderNoMethod.Append("[{");
                    strbuilderNoMethod.Append("\"columns\":\"ID\",");
                    strbuilderNoMethod.Append("\"hasNextPage\":\"false\"");
                    strbuilderNoMethod.Append(",\"count\":\"0\"");
                    strbuilderNoMethod.Append(string.Format(",\"pagecount\":\"{0}\"", 1));
                    strbuilderNoMethod.Append(",\"NoRecords\":\"True\"");
                    strbuilderNoMethod.Append("}]");

                    context.Response.Write(strbuilderNoMethod.ToString());
                }
                finally
                {
                    if (reader != null) reader.Close();
                }
            }
            catch 
            {
                // Failures before the inner try, such as getting the client or the SmartObject or
                // setting a property value, get the same placeholder reply.
                var strbuilder = new StringBuilder();
                strbuilder.Append("[{");
                strbuilder.Append("\"columns\":\"ID\",");
                strbuilder.Append("\"hasNextPage\":\"false\"");
                strbuilder.Append(",\"count\":\"0\"");
                strbuilder.Append(string.Format(",\"pagecount\":\"{0}\"", 1));
                strbuilder.Append(",\"NoRecords\":\"True\"");
                strbuilder.Append("}]");
                context.Response.Write(strbuilder.ToString());
            }
        }

      
    }
}
