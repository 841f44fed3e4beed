/*
 * Publishes SQL Server Reporting Services reports as SmartObject service objects and renders them
 * on request. DescribeSchema connects to the catalog and execution web services and walks the
 * report catalog from the root. For each visible report it builds one service object with one Read
 * method per visible rendering extension, the report's prompted parameters as text inputs on every
 * method, and a shared file property as the return value, filed under folders that mirror the
 * report path. Execute calls GetReport for each method, which renders the report in the format
 * encoded in the method name and returns Base64 content in the "ReportFile" property. Both paths
 * depend on InitializeReportingService reading the URL and timeout keys that GetConfigSection
 * registers.
 */
using System;
using System.Text;
using System.Xml;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ServiceModel;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ReportingService.rs2005;
using MSRS=Microsoft.SqlServer.ReportingServices2005.Execution;

namespace SourceCode.SmartObjects.Services.ReportingService
{
    public class ReportingService : ServiceAssemblyBase
    {
        /// <summary>
        /// Lower-case names that GetDisplayName compares against; only rendering extensions
        /// matching one of these get a re-capitalized display name.
        /// </summary>
        enum CapatilizeFormat { excel, image };

        /// <summary>
        /// Set only when DescribeSchema succeeds; being static, the last schema is shared by every
        /// instance.
        /// </summary>
        internal static string schema;
        /// <summary>
        /// Catalog proxy used to list items and read report parameters; replaced on every call to
        /// InitializeReportingService.
        /// </summary>
        private ReportingService2005 rs;
        /// <summary>
        /// Execution proxy used to load and render reports; replaced together with rs.
        /// </summary>
        private MSRS.ReportExecutionService rsExec;


        /// <summary>
        /// Returns the serialized schema on success; on any failure it returns null after recording
        /// messages in the service package.
        /// </summary>
        public override string DescribeSchema()
        {
            SoapException e = null;
            try
            {
                // Must run before DescribeReport, which uses rs and rsExec; a failed endpoint
                // probe throws a plain Exception handled by the second catch.
                InitializeReportingService();
                Service.Name = "SQLReportingService";
                Service.MetaData.DisplayName = Properties.Resources.Service_Name;
                Service.MetaData.Description = Properties.Resources.Service_Description;

                DescribeReport(Service);

                // The base class serializes the Service object populated above.
                schema = base.DescribeSchema();
                return schema;
            }
            catch (SoapException ex)
            {
                e = ex;
            }
            catch (Exception exc)
            {
                ServicePackage.ServiceMessages.Add(exc.Message);
            }

            StringBuilder sb = new StringBuilder();
            // e is set only for SOAP failures; for other exceptions the builder stays empty and an
            // empty error message is still added below.
            if (e != null)
                foreach (XmlNode node in e.Detail)
                {
                    // Lower-casing makes the match case-insensitive, so a detail element named
                    // "Message" is collected.
                    string nodeValue = node.Name.ToLower();
                    if (nodeValue == "message")
                        sb.AppendLine(node.Name + ": " + node.InnerText);
                }

            ServicePackage.ServiceMessages.Add(sb.ToString(), MessageSeverity.Error);
            return null;
        }

        private void DescribeReport(ServiceInstance service)
        {
            ServiceObject serviceObhect;
            MethodParameter methodParam;
            // One FileProperty instance is added to every report's properties and to every
            // method's return properties, so all of them share it.
            FileProperty fileProp = new FileProperty();
            fileProp.Name = "ReportFile";
            fileProp.SoType = SoType.File;
            fileProp.Type = typeof(string).FullName;
            fileProp.MetaData.DisplayName = Properties.Resources.Property_ReportFileName;
            fileProp.MetaData.Description = Properties.Resources.Property_ReportFileDescription;

            CatalogItem[] catItem = new CatalogItem[0];
            // The recursive listing from the root also returns folders and other item types, which
            // the type check below skips.
            catItem = rs.ListChildren("/", true);

            // Fetched once, so every report gets the same set of render methods.
            MSRS.Extension[] extensions = rsExec.ListRenderingExtensions();

            foreach (CatalogItem item in catItem)
            {
                if (item.Type == ItemTypeEnum.Report && item.Hidden == false)
                {
                    serviceObhect = new ServiceObject();
                    // The full catalog path becomes the object name, which GetReport later passes
                    // to LoadReport.
                    serviceObhect.Name = item.Path;
                    serviceObhect.MetaData.DisplayName = item.Name;
                    serviceObhect.MetaData.Description = item.Description;
                    serviceObhect.Active = true;

                    foreach (MSRS.Extension rExtension in extensions)
                    {
                        if (rExtension.Visible == true)
                        {
                            Method getExcelMethod = new Method();
                            // The method name carries the render format: extension "PDF" gives
                            // "GetPDF", and GetReport strips the first three characters to get
                            // "PDF" back.
                            getExcelMethod.Name = "Get" + rExtension.Name;
                            getExcelMethod.MetaData.DisplayName = String.Format(Properties.Resources.ExportTo, GetDisplayName(rExtension.Name));
                            getExcelMethod.MetaData.Description = rExtension.LocalizedName;
                            getExcelMethod.Type = MethodType.Read;
                            serviceObhect.Methods.Add(getExcelMethod);
                        }
                    }
                    //read report parameter

                    try
                    {
                        // Only parameter discovery is guarded; if it fails, the report is still
                        // added with methods that have no inputs, and a warning is recorded.
                        ReportParameter[] reportParams = new ReportParameter[0];
                        reportParams = GetParameters(item.Path);
                        foreach (ReportParameter reportParam in reportParams)
                        {
                            // A single MethodParameter instance is added to every method of this
                            // report, so the methods share it.
                            methodParam = new MethodParameter();
                            methodParam.Name = reportParam.Name;
                            methodParam.SoType = SoType.Text;
                            methodParam.Type = "System.Text";
                            methodParam.MetaData.DisplayName = reportParam.Name;
                            methodParam.MetaData.Description = reportParam.Prompt;
                            foreach (Method method in serviceObhect.Methods)
                            {
                                method.MethodParameters.Add(methodParam);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ServiceMessage sm = new ServiceMessage();
                        sm.Message = e.Message;
                        sm.MessageSeverity = MessageSeverity.Warning;
                        Service.Parent.ServicePackage.ServiceMessages.Add(sm);
                    }

                    serviceObhect.Properties.Add(fileProp);
                    foreach (Method method in serviceObhect.Methods) 
                    {
                        method.ReturnProperties.Add(fileProp);
                    }
                    service.ServiceObjects.Add(serviceObhect);

                    #region create subfolder
                    // Path "/Sales/2010/Summary" splits into ["Sales","2010","Summary"]: "Sales"
                    // becomes the top folder, the loop below adds "2010", and the last segment,
                    // the report's own name, is not made a folder.
                    string[] splitString = {"/"};

                    string[] splittedItemPath = item.Path.Split(splitString, StringSplitOptions.RemoveEmptyEntries);

                    ServiceFolder itemSrvcFolder = null;
                    // For a report at the root such as "/Summary", the single segment is the
                    // report name, so it becomes a top-level folder that holds the report itself
                    // and the loop does nothing.
                    if (splittedItemPath.Length > 0)
                    {
                        string hierarchyPath = splittedItemPath[0];
                        // Existing folders are reused, so reports that share a path prefix land in
                        // the same folder.
                        if (service.ServiceFolders.Contains(hierarchyPath)){
                            itemSrvcFolder = service.ServiceFolders[hierarchyPath];
                        }
                        else{
                            ServiceFolder temp = new ServiceFolder(hierarchyPath);
                            temp.MetaData.DisplayName = hierarchyPath;
                            temp.MetaData.Description = hierarchyPath;
                            service.ServiceFolders.Add(temp);
                            itemSrvcFolder = service.ServiceFolders[hierarchyPath];
                        }
                    }
                    // The bound Length-1 excludes the last segment; indices 1 to Length-2 are the
                    // intermediate folders.
                    for (int i=1; i<splittedItemPath.Length-1; i++){
                        string hirarchyPath = splittedItemPath[i];

                        if (itemSrvcFolder.ServiceFolders.Contains(hirarchyPath))
                        {
                            itemSrvcFolder = itemSrvcFolder.ServiceFolders[hirarchyPath];
                        }
                        else
                        {
                            ServiceFolder temp = new ServiceFolder(hirarchyPath);
                            temp.MetaData.DisplayName = hirarchyPath;
                            temp.MetaData.Description = hirarchyPath;
                            itemSrvcFolder.ServiceFolders.Add(temp);
                            itemSrvcFolder = itemSrvcFolder.ServiceFolders[hirarchyPath];
                        }
                    }
                    itemSrvcFolder.Add(serviceObhect);
                    #endregion
                }
            }
        }

        /// <summary>
        /// Maps "EXCEL" to "Excel" and "IMAGE" to "Image"; any other name, for example "PDF", is
        /// returned unchanged.
        /// </summary>
        private string GetDisplayName(string s)
        {
            foreach (object value in Enum.GetValues(typeof(CapatilizeFormat)))
            {
                if (s.ToLower() == value.ToString())
                {
                    StringBuilder sb = new StringBuilder(s.ToLower());
                    sb[0] = char.ToUpper(sb[0]);
                    return sb.ToString();
                }
            }
            return s;
        }

        /// <summary>
        /// Runs every method of every service object in the package; the first exception stops the
        /// loop, is reported as an error and marks the package unsuccessful.
        /// </summary>
        public override void Execute()
        {         
            try
            {
                //retrieve the service object from the service package
                foreach (ServiceObject serviceObject in Service.ServiceObjects)
                {   
                    //retrieve the method object from the service object
                    foreach (Method method in serviceObject.Methods)
                    {   
                        GetReport(method,serviceObject);                        
                    }
                }

                //once we have finished retrieving all the action, then indicate that the package is successful
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(String.Format(Properties.Resources.Error_MethodExecution, ex.Message), MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
            }
        }

        /// <summary>
        /// Supplies defaults for a local report server and a 30-second timeout, turns impersonation
        /// off, then registers the endpoint keys through the overload.
        /// </summary>
        public override string GetConfigSection()
        {
            string reportingServiceUrl = "http://localhost/ReportServer/ReportService2005.asmx";
            string reportingExecutionUrl = "http://localhost/ReportServer/ReportExecution2005.asmx";
            string timeout = "30";

            Service.ServiceConfiguration.Add("Timeout", true, timeout);
            Service.ServiceConfiguration.ServiceAuthentication.Impersonate = false;

            return GetConfigSection(reportingServiceUrl, reportingExecutionUrl);
        }

        /// <summary>
        /// The key names must match the ones InitializeReportingService reads; each is registered
        /// as required.
        /// </summary>
        public string GetConfigSection(string reportingService, string reportExecutionService)
        {
            Service.ServiceConfiguration.Add("Reporting Service 2005 URL", true, reportingService);
            Service.ServiceConfiguration.Add("Report Execution Service", true, reportExecutionService);

            string timeout = "30";
            Service.ServiceConfiguration.Add("Timeout", true, timeout);

            return base.GetConfigSection();
        }

        public override void Extend()
        {

            // Extending the service is not supported, so this always throws.
            throw new Exception(string.Format(Properties.Resources.Error_MethodNotImplemented, "Extend", Properties.Resources.Service_Name));
        }

        /// <summary>
        /// Re-initializes both proxies for each method run, so every rendered report triggers fresh
        /// connection checks.
        /// </summary>
        private void GetReport(SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method, SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject so)
        {
            // initialize web services provided by Report Server
            InitializeReportingService();

            // "GetEXCELOPENXML" gives "EXCELOPENXML", then ".excelopenxml", which is mapped to
            // ".xlsx"; formats without a mapping keep their lower-cased name, such as ".pdf".
            string renderFormat = method.Name.Substring(3); //get rid of word "GET"
            string fileExtension = "." + renderFormat.ToLower();
            if (fileExtension == ".excelopenxml") fileExtension = ".xlsx";
            if (fileExtension == ".excel") fileExtension = ".xls";
            if (fileExtension == ".image") fileExtension = ".tiff";
            if (fileExtension == ".wordopenxml") fileExtension = ".docx";
            if (fileExtension == ".word") fileExtension = ".doc";
            

            //get report from smartobject
            string reportName = so.Name;
            // Only Text parameters with a non-null value are forwarded; an empty array means no
            // values were supplied.
            MSRS.ParameterValue[] arrParam = ReturnParameters(method.MethodParameters);

            
            string historyID = null;

            // Passed to Render as the format name; Render's out argument then overwrites it with
            // the server's extension, but the file name below uses fileExtension instead.
            string extension = renderFormat.ToString();
            string deviceInfo = null;
            string encoding;
            string mimeType2;

            MSRS.Warning[] warnings = null;
            string[] streamIds = null;
              

            try
            {
                // Render the report
                rsExec.LoadReport(reportName,historyID);
                // SetExecutionParameters is skipped when no values were given, so the loaded
                // report runs without parameters being set.
                if (arrParam.Length > 0)
                {
                    rsExec.SetExecutionParameters(arrParam, "");
                }
                // The rendered bytes are Base64-encoded because the file property holds its
                // content as a string.
                string report_bytes = Convert.ToBase64String(rsExec.Render(extension, deviceInfo, out mimeType2, out encoding, out extension, out warnings, out streamIds));
                
                // "/Sales/Summary" gives "Summary" plus a new GUID; a name without a slash gives
                // pos 0 and the whole name is used.
                int pos = reportName.LastIndexOf("/") + 1;
                string base64result_fileName = reportName.Substring(pos) + Guid.NewGuid().ToString();
                
                // If the object has no "ReportFile" property, the result table is still built but
                // carries no file.
                if (so.Properties.Contains("ReportFile")){
                    FileProperty fileProp = (FileProperty)so.Properties["ReportFile"];
                    fileProp.Content = report_bytes;
                    fileProp.FileName = base64result_fileName + fileExtension;
                }
                // The result table must be initialized before the property values, including the
                // file set above, are bound into it.
                so.Properties.InitResultTable();
                so.Properties.BindPropertiesToResultTable();                
            }
            catch (SoapException ex)
            {
                // SOAP failures report their detail XML; both branches rethrow with the report
                // name so Execute can record them.
                throw new Exception(string.Format(Properties.Resources.Error_GetReport, reportName, ex.Detail.InnerXml));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(Properties.Resources.Error_GetReport, reportName, ex.Message));
            }
        }

        /// <summary>
        /// Returns only parameters that prompt the user and have prompt text other than the empty
        /// string; any failure is rethrown with the report path.
        /// </summary>
        private ReportParameter[] GetParameters(string reportName)
        {
            ReportParameter[] reportParameters = null;

            try
            {
                // ForRendering is false, so parameter definitions are read without supplying
                // values or credentials.
                reportParameters = rs.GetReportParameters(reportName, null, false, null, null);

                ArrayList arrParams = new ArrayList();
                foreach (ReportParameter param in reportParameters)
                {
                    if (param.Prompt != string.Empty && param.PromptUser == true)
                        arrParams.Add(param);
                }
                reportParameters = (ReportParameter[])arrParams.ToArray(typeof(ReportParameter));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(Properties.Resources.Error_GetReportParameter, reportName, ex.Message));
            }

            return reportParameters;
        }

        /// <summary>
        /// Builds new proxies using the process's default credentials and the configured URLs, then
        /// probes each endpoint before any real call.
        /// </summary>
        private void InitializeReportingService()
        {
            var configuration = Service.ServiceConfiguration;
            rs = new ReportingService2005();
            rsExec = new MSRS.ReportExecutionService();
            
            rs.Credentials = System.Net.CredentialCache.DefaultCredentials;
            rsExec.Credentials = System.Net.CredentialCache.DefaultCredentials;

            rs.Url = (string)configuration["Reporting Service 2005 URL"];
            rsExec.Url = (string)configuration["Report Execution Service"];

            if (configuration.Contains("Timeout"))
            {
                int timeout = 30;
                // Timeout is configured in seconds and the proxies take milliseconds, so "30"
                // becomes 30000; a non-numeric value leaves the proxy timeouts unchanged.
                if (int.TryParse((string)configuration["Timeout"], out timeout))
                {
                    rs.Timeout = timeout * 1000;
                    rsExec.Timeout = timeout * 1000;
                }
            }

            try
            {
                // ListSecureMethods serves as a connectivity check; any failure is replaced by an
                // exception that names the URL and drops the original error.
                rs.ListSecureMethods();
            }
            catch
            {
                throw new Exception(string.Format("Could not connect to Reporting Service 2005. URL: {0}.", rs.Url.ToString()));
            }

            try
            {
                rsExec.ListSecureMethods();
            }
            catch
            {
                throw new Exception(string.Format("Could not connect to Report Execution Service. URL: {0}", rsExec.Url.ToString()));
            }
        }

        /// <summary>
        /// Returns the first non-empty value of a property named "REPORTNAME" in any letter case,
        /// or an empty string when none matches.
        /// </summary>
        private string GetReportName(SourceCode.SmartObjects.Services.ServiceSDK.Objects.Properties properties)
        {
            string reportName = string.Empty;
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property prop in properties)
            {
                if (prop.Value != null && prop.Name.ToUpper() == "REPORTNAME" && prop.Value.ToString() != string.Empty)
                {
                    reportName = prop.Value.ToString();
                    break;
                }
            }
            return reportName;
        }

        /// <summary>
        /// Turns the filled-in Text method parameters into execution parameter values, keeping
        /// their order.
        /// </summary>
        private MSRS.ParameterValue[] ReturnParameters(SourceCode.SmartObjects.Services.ServiceSDK.Objects.MethodParameters properties)
        {
            ArrayList arrParam = new ArrayList();
            foreach (SourceCode.SmartObjects.Services.ServiceSDK.Objects.MethodParameter param in properties)
            {
                if (param.Value != null)
                {
                    if (param.SoType.ToString() == "Text")
                    {
                        MSRS.ParameterValue repParam = new MSRS.ParameterValue();
                        // DescribeReport set DisplayName to the report parameter's own name, so it
                        // is used here as both the label and the name the server expects.
                        repParam.Label = param.MetaData.DisplayName;
                        repParam.Name = param.MetaData.DisplayName;
                        repParam.Value = param.Value.ToString();
                        arrParam.Add(repParam);
                    }
                }
            }
            // The list is copied into a typed array; with no usable values the result has length
            // zero, which GetReport checks before setting parameters.
            MSRS.ParameterValue[] ret = new MSRS.ParameterValue[arrParam.Count];
            for (int i = 0; i < arrParam.Count; i++)
            ret[i] = (MSRS.ParameterValue)arrParam[i];

            return ret;
        }
    }

    static class WriteOutput
    {
        public static void Write(string outputString)
        {
        }
    }
}
