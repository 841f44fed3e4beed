using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.WebServices.K2SPObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.SharePoint;
namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    ///<summary>
    ///<para>K2SPSmartObjectsFunctions contains the various list query functions that can be used by a SmartObject Method.</para>
    /// <para>The SourceCode.SharePoint.WebService.K2SPFunctions.K2SPSmartObjectsFunctions class contains the functions that need to be accessed to query list items for the SmartObject Methods of the SourceCode SharePoint Extensions.</para> 
    ///</summary>
    public class K2SPSmartObjectsFunctions
    {
        ///<summary>
        ///Get a generic list of K2SPListItem objects containing SPListItem objects from a specific SPList by using a Collaborative Application Markup Language (CAML) statement based on a selection of APIs provided in the function parameters.
        ///</summary>
        ///<param name="spObject">K2 for SharePoint object containing the SPWeb and SPSite objects that contain the list</param>
        ///<param name="listName">Name of the list to query</param>
        ///<param name="fields">Generic List of K2SPColumn containing the columns to query from the specified list. K2SPColumn contains the Name, Value, and Title of the column as a property.</param>
        ///<Returns>Generic List of K2SPListItem objects that returns a list of SPListItem objects</Returns>
        public static List<K2SPListItem> GetListItemsFromListNameByQuery(SPObject spObject, string listName, List<K2SPColumn> fields)
        {
            return GetListItemsFromListNameByQuery(spObject, listName, fields, null);
        }


        ///<summary>
        ///Get a generic list of K2SPListItem objects containing SPListItem objects from a specific SPList by using a Collaborative Application Markup Language (CAML) statement based on a selection of APIs provided in the function parameters.
        ///</summary>
        ///<param name="spObject">K2 for SharePoint object containing the SPWeb and SPSite objects that contain the list</param>
        ///<param name="listName">Name of the list to query</param>
        ///<param name="fields">Generic List of K2SPColumn containing the columns to query from the specified list. K2SPColumn contains the Name, Value, and Title of the column as a property.</param>
        ///<Returns>Generic List of K2SPListItem objects that returns a list of SPListItem objects</Returns>
        public static List<K2SPListItem> GetListItemsFromListNameByQuery(SPObject spObject, string listName, List<K2SPColumn> fields, string filter)
        {
            
            // The builder collects one equality expression per column, joined by And, into a CAML
            // Where clause.
            var camlb = new SourceCode.SharePoint.WebServices.K2SPFunctions.SharedClasses.CamlBuilder();
            SPList list = Shared.GetList(spObject, listName);
            bool hasFilter = !string.IsNullOrEmpty(filter);
          
            foreach (K2SPColumn col in fields)
            {
                string val = "";
                // Column lookup is by Title, but the CAML expression below uses col.Name; a title
                // not present in the list throws.
                string type = list.Fields[col.Title].TypeAsString;
                if (list.Fields[col.Title].Type == SPFieldType.User)
                {
                    // User columns are matched by numeric user ID; a value that cannot be resolved
                    // to a member becomes "0".
                    try
                    {
                        val = ((K2SPMember)K2SPUsersGroupsFunctions.GetUser(col.Value, spObject, false)).ID.ToString();
                    }
                    catch
                    { val = "0"; }
                }
                else if (list.Fields[col.Title].Type == SPFieldType.Boolean)
                {
                    val = col.Value;
                    bool newb;
                    // CAML compares Boolean columns as 1 or 0, so "true" becomes "1" and "false"
                    // becomes "0". Unparseable text is passed through unchanged.
                    if (bool.TryParse(col.Value, out newb))
                    { if (newb) val = "1"; else val = "0"; }
                    type = "Boolean";
                }
                else
                {
                    val = col.Value;
                }
                camlb.AddExpresion(col.Name, "Eq",val, type , "And", hasFilter);
                
               
            }

            // With no filter, the built query is used as is; with no columns and no filter, the
            // query is empty.
            string input = FormatFilteAndInput(camlb.Query, filter);

            // External lists get every field listed explicitly in ViewFields, so the returned
            // items carry all their columns.
            if (list.BaseTemplate == SPListTemplateType.ExternalList)
            {
                input += "<ViewFields>";
                foreach (SPField field in list.Fields)
                {
                    input += "<FieldRef Name='" + field.InternalName + "' />";
                }
                input += "</ViewFields>";
            }
           
            return (K2SPListItemsFunctions.GetListItems(spObject, list, input));
        }

        /// <summary>
        /// Merges the caller's CAML filter and the built query into one Where element. Both must be
        /// XML documents whose root element is Where when both are non-empty.
        /// </summary>
        private static string FormatFilteAndInput(string input, string filter)
        {
            //First just do some quick checks to see if either doc is empty            
            if (string.IsNullOrEmpty(input)  && string.IsNullOrEmpty(filter))
            {
                return string.Empty;
            }
            else if (!string.IsNullOrEmpty(input) && string.IsNullOrEmpty(filter))
            {
                return input;
            }
            else if (string.IsNullOrEmpty(input) && !string.IsNullOrEmpty(filter))
            {
                return filter;
            }
            //Implies there is a filter and an input so take over from there
            XmlDocument dc1 = new XmlDocument();
            // A null resolver keeps LoadXml from fetching external entities or DTDs named in the
            // supplied XML.
            dc1.XmlResolver = null;
            dc1.LoadXml(filter);
            XmlNode dc1Root = dc1.SelectSingleNode("Where");


            XmlDocument dc2 = new XmlDocument();
            dc2.XmlResolver = null;
            dc2.LoadXml(input);
            // Despite the names, dc2RootInner holds the filter's inner XML, and dc1RootInner holds
            // the built query's inner XML.
            string dc2RootInner = dc1Root.InnerXml;//Create the new string that will be used in the returned input...
            XmlNode dc2Root = dc2.SelectSingleNode("Where");
            string dc1RootInner = dc2Root.InnerXml;

            //Add the And Statement Tags here if the Where has them
            int andcnt = 0;
            // Counts leading And elements of the built query. For each one, "<And>" (5 characters)
            // moves from the front of the query part to the front of the filter part. For example,
            // filter "<Eq>F</Eq>" with query "<And><Eq>A</Eq><Eq>B</Eq></And>" gives
            // "<Where><And><Eq>F</Eq><Eq>A</Eq><Eq>B</Eq></And></Where>".
            System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(dc2Root.InnerXml));
            while (reader.Read())
            {
                // Stops at the first node that is not an And element, so only the leading run of
                // And elements is counted.
                if (reader.Name != "And")
                { break; }
                dc2RootInner = dc2RootInner.Insert(0, "<And>");
                dc1RootInner = dc1RootInner.Remove(0, 5);
                andcnt++;
            }

            //Append the InnerXml of the dc1 Where node to the dc2 Where Node
            return string.Format("<Where>{0}{1}</Where>", dc2RootInner, dc1RootInner);
        }
    }
}
