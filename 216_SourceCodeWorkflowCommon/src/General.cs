using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Data;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.Workflow.Common.Validation;

namespace SourceCode.Workflow.Common
{
    /// <summary>
    /// This class contains general methods with common use
    /// </summary>
    public class General
    {
        #region Methods

        /// <summary>
        /// This method returns a string that is different in value from the value of the current string supplied.
        /// </summary>
        /// <param name="baseName">The base name of the string that must be appended with a number</param>
        /// <param name="currentName">The current string that must be compared to the base name</param>
        /// <returns>Returns a string that is different in value from the value of the current string supplied.</returns>
        public static string GetNewName(string baseName, string currentName)
        {
            // A whitespace-only name counts as empty.
            bool baseNameEmptyOrNull = String.IsNullOrEmpty(baseName) || String.IsNullOrEmpty(baseName.Trim());
            bool currentNameEmptyOrNull = String.IsNullOrEmpty(currentName) || String.IsNullOrEmpty(currentName.Trim());

            //Both params are null, throw an exception
            if (baseNameEmptyOrNull && currentNameEmptyOrNull)
            {
                // Throws only when both names are blank. A single blank name is handled below.
                throw new System.Exception(Resources.errorGetNameParamsNull);
            }

            //Trim the params
            baseName = (baseName ?? String.Empty).Trim();
            currentName = (currentName ?? String.Empty).Trim();

            //baseName is null, return currentName + 1
            if (baseNameEmptyOrNull)
            {
                // For example, ("", "Item") gives "Item1".
                return currentName + System.Convert.ToString(1);
            }

            //currentName is null, return the base name
            if (currentNameEmptyOrNull)
            {
                return baseName;
            }

            // The containment test ignores case. When the base name does not appear in the current
            // name, the base name is returned unchanged.
            bool nameIsTheSame = currentName.ToLower().Contains(baseName.ToLower());
            if (!nameIsTheSame)
            {
                return baseName;
            }

            //The names match, remove the matching part
            string currentNameNumberPartString = currentName.Replace(baseName, String.Empty);

            //Its just a match, just return base name + 1
            if (String.IsNullOrEmpty(currentNameNumberPartString))
            {
                // An exact match gains the suffix 1: ("Task", "Task") gives "Task1".
                return baseName + System.Convert.ToString(1);
            }

            int currentNameNumberPart = -1;
            // Every occurrence of the base name is removed before parsing. For example, "Task3"
            // gives "Task4", and "TaskTask2" leaves "2" and gives "Task3". A remainder that is not
            // a number, such as "TaskA", gives "Task1".
            bool parserOk = Int32.TryParse(currentNameNumberPartString, out currentNameNumberPart);

            //could not parse the currentNameNumberPartString, probably not a number
            if (!parserOk)
            {
                return baseName + System.Convert.ToString(1);
            }

            //parse was successful, just increment the currentNameNumberPart int and append it to the base name
            currentNameNumberPart++;
            return baseName + currentNameNumberPart.ToString();
        }

        /// <summary>
        /// This method combines paths in proper web-url format
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// <returns>Combined path string with properly formatted web-url syntax</returns>
        public static string CombineWebPaths(string path1, string path2)
        {
            bool path1trimLastSlash = path1.LastIndexOf('/') == (path1.Length - 1);
            if (path1trimLastSlash)
            {
                path1 = path1.Remove(path1.Length - 1);
            }

            bool path2TrimFirstSlash = path2.IndexOf('/') == 0;
            if (path2TrimFirstSlash)
            {
                path2 = path2.Remove(0, 1);
            }

            return path1 + "/" + path2;
        }

        /// <summary>
        /// This method checks if the url string contains the text "?WSDL" case insensitive, if it doesn't it adds the text formatted with the web-url syntax
        /// </summary>
        /// <param name="url">A string value of a url that may or may not contain the text "?WSDL"</param>
        /// <returns>Returns the url string contains the text "?WSDL" case insensitive</returns>
        public static string AddWsdlToUrlQueryString(string url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return String.Empty;
            }

            bool containsWsdlText = url.ToLower().Contains("?wsdl");
            if (!containsWsdlText)
            {
                //remove any trailing '/'
                bool trimLastSlash = url.LastIndexOf('/') == (url.Length - 1);
                if (trimLastSlash)
                {
                    url = url.Remove(url.Length - 1);
                }

                //add the wsdl query
                url = url + "?WSDL";
            }

            return url;
        }

        /// <summary>
        /// This method adds a column to the MSDN GridView and a corresponding DataColumn to the DataTable
        /// </summary>
        /// <param name="gridView">WPF GridView reference</param>
        /// <param name="dt">The DataTable reference</param>
        /// <param name="ColumnTitle">The name of the DataTable Column and the GridViewColumn Header value</param>
        /// <param name="ColumnBindingName">The binding path value for the GridView control</param>
        /// <param name="ColumnWidth">A position to specify the width of the GridViewColumn</param>
        public static void AddColumn(GridView gridView, DataTable dt, string ColumnTitle, string ColumnBindingName, int ColumnWidth)
        {
            GridViewColumn gvc = new GridViewColumn();
            gvc.Width = ColumnWidth;
            gvc.Header = ColumnTitle;
            // The binding path is also used as the DataColumn name, so grid cells bind to table
            // columns by that name.
            gvc.DisplayMemberBinding = new System.Windows.Data.Binding(ColumnBindingName);
            gridView.Columns.Add(gvc);

            DataColumn dataColumn = new DataColumn(ColumnBindingName);
            // DataTable rejects a duplicate column name with an exception, and the grid column has
            // already been added by that point.
            dt.Columns.Add(dataColumn);
        }

        /// <summary>
        /// This method add a GridView column
        /// </summary>
        /// <param name="gridView">WPF GridView reference</param>
        /// <param name="ColumnTitle">Column title, also the web service method param name at execution time</param>
        /// <param name="ColumnBindingName">Data binding to object properties</param>
        /// <param name="ColumnWidth">Width of the control</param>
        public static void AddGridColumn(GridView gridView, string ColumnTitle, string ColumnBindingName, int ColumnWidth)
        {
            GridViewColumn gvc = new GridViewColumn();
            gvc.Width = ColumnWidth;
            gvc.Header = ColumnTitle;
            gvc.DisplayMemberBinding = new Binding(ColumnBindingName);
            gridView.Columns.Add(gvc);
        }

        /// <summary>
        /// This method add a DataTable column
        /// </summary>
        /// <param name="dt">MSDN DataTable reference</param>
        /// <param name="ColumnBindingName">WPF Content DataTable control name</param>
        public static void AddDataTableColumn(DataTable dt, string ColumnBindingName)
        {
            DataColumn dataColumn = new DataColumn(ColumnBindingName);
            dt.Columns.Add(dataColumn);
        }

        /// <summary>
        /// This method add a DataTable column
        /// </summary>
        /// <param name="dt">MSDN DataTable reference</param>
        /// <param name="ColumnBindingName">WPF Content DataTable control name</param>
        /// <param name="type">Type of the control</param>
        public static void AddDataTableColumn(DataTable dt, string ColumnBindingName, Type type)
        {
            DataColumn dataColumn = new DataColumn(ColumnBindingName, type);
            dt.Columns.Add(dataColumn);
        }

        /// <summary>
        /// This method clears the GridView and MSDN DataTable columns
        /// </summary>
        /// <param name="dataTable">The MSDN DataTable reference</param>
        /// <param name="gridView">The WPF GridView reference</param>
        public static void ClearColumns(DataTable dataTable, GridView gridView)
        {
            // Clears both collections together so the grid and the table keep the same column set.
            dataTable.Columns.Clear();
            gridView.Columns.Clear();
        }

        /// <summary>
        /// Check to see if the string has any RICH HTML characters in it, if it does, format the value
        /// </summary>
        /// <param name="value">A string value that may contain input that should be formatted as HTML</param>
        /// <returns>Returns a string of HTML text</returns>
        public static string EncodeHTMLRichValue(string value)
        {
            // The whole value is HTML-encoded only when it contains '<'. Text without '<' is
            // returned raw, even if it contains '&'.
            if( value.Contains("<") )
            {
                value = System.Web.HttpUtility.HtmlEncode(value);
            }
            return value;
        }

        /// <summary>
        /// Make sure the string end in a forward slash at the end
        /// </summary>
        /// <param name="siteURL">A url string to format</param>
        /// <returns>A properly formatted url</returns>
        public static string FormatSiteURL(string siteURL)
        {
            //Format the siteURL
            siteURL = siteURL.Trim();
            // Trims first, so trailing whitespace cannot hide an existing slash.
            if (!siteURL.EndsWith("/"))
            {
                siteURL += "/";
            }
            return siteURL;
        }

        /// <summary>
        /// Returns the string as a bool
        /// </summary>
        /// <param name="value">A string of text that may or may not evaluate to either true or false</param>
        /// <returns>True or False</returns>
        public static bool GetBooleanValue(string value)
        {
            // The listed words are matched without regard to case. The empty string gives false.
            switch (value.ToUpper())
            {
                case "TRUE": return true;
                case "FALSE": return false;
                case "YES": return true;
                case "NO": return false;
                case "": return false;
                default:
                    bool result = false;
                    Boolean.TryParse(value, out result);
                    if (result)
                        return Boolean.Parse(value);
                    break;
            }
            int resultVal = 0;
            // Falls back to integers: "2" gives true, while "0", "-1" and any other unparsed text
            // give false.
            Int32.TryParse(value, out resultVal);
            return resultVal > 0 ? true : false;
        }

        /// <summary>
        /// This method takes an xml string, encodes the XML values for a specified single node name
        /// </summary>
        /// <param name="xmlString">An xml string </param>
        /// <param name="nodeName">The name of the node in the xml string who's values will be encoded</param>
        /// <returns>A string that is modified to include encoded XML values for the passed in node name</returns>
        public static string GetEncodedXMLString(string xmlString, string nodeName)
        {
            // form the regex string
            string regExpressionString = "<" + nodeName + ">(.*?)</" + nodeName + ">";

            // create the new regex object
            RegexXmlEncode regEX = new RegexXmlEncode(xmlString, regExpressionString);

            // Execute search and encoding
            regEX.Execute();

            // Return results (string) to caller
            return regEX.EncodedXml;
        }

        /// <summary>
        /// This method takes an xml string, encodes the XML values for a given array of node names
        /// </summary>
        /// <param name="xmlString">An xml string to encode xml node values in</param>
        /// <param name="nodeNames">An array of string node names to encode values in</param>
        /// <returns>A string that is modified to include encoded XML values for the passed in array of node names</returns>
        public static string GetEncodedXMLString(string xmlString, string[] nodeNames)
        {
            // Each pass encodes the output of the previous one. An empty array returns the input
            // unchanged.
            RegexXmlEncode regEX = null;
            string output = xmlString;

            //Iterate through the list of nodes we need to encode
            foreach (string node in nodeNames)
            {
                // form the regex string
                string regExpressionString = "<" + node + ">(.*?)</" + node + ">";

                // create the new regex object
                regEX = new RegexXmlEncode(output, regExpressionString);

                // Execute search and encoding
                output = regEX.Execute();
            }

            // Return results (string) to caller
            return regEX == null ? output : regEX.EncodedXml;
        }

        /// <summary>
        /// This method determines whether a sharepoint site is using forms authentication
        /// </summary>
        /// <param name="site">the sharepoint url</param>
        /// <returns></returns>
        public bool IsUsingFormsAuthentication(string site)
        {
            //Authentication web service will be userd to determine this
            SPAuthentication authService = new SPAuthentication();

            //Test/hack: reset site if _vti_bin is in the path
            if (site.ToLower().Contains("_vti_bin"))
            {
                // Keeps only the text before the first "_vti_bin", so the service address is built
                // from the site root.
                site = System.Text.RegularExpressions.Regex.Split(site, "_vti_bin")[0];
            }

            //URI which may have an invalid host, and we cannot use new Uri()
            K2Uri validSiteURI = new K2Uri(site);
            site = validSiteURI.FormatURI(false);
            authService.Url = site + "/_vti_bin/Authentication.asmx";

            // Any failure while calling the service is reported as "not forms authentication".
            try
            {
                if (authService.Site == null)
                {
                    return false;
                }
                else
                {
                    if (authService.Mode() == AuthenticationMode.Forms)
                    {
                        return true;
                    }
                    else
                        return false;
                }
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// return the security label from the original issuer string
        /// </summary>
        /// <param name="issuer">original issuer string</param>
        /// <param name="connectionString">connection string</param>
        /// <returns></returns>
        public static string GetSecurityLabelFromOriginalIssuer(string issuer, string connectionString)
        {
            // The connection is disposed after the label is returned.
            using (Connection connection = new Connection())
            {
                ConnectionSetup connectionSetup = new ConnectionSetup();
                connectionSetup.ConnectionString = connectionString;
                connection.Open(connectionSetup);
                return connection.GetSecurityLabelFromOriginalIssuer(issuer);
            }
        }

        #endregion
    }
}
