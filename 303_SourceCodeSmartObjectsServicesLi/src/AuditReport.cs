using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ExpertPdf.HtmlToPdf;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Licensing;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Licensing
{
    public enum AuditReportMethods
    {
        Get
    }

    /// <summary>
    /// The licence audit report: the host server's licences, with the users each one licenses, as
    /// a PDF file built from the report builder's HTML. The callers choose whether users show by
    /// name or by credential id, and whether the licence details show at all.
    /// </summary>
    public class AuditReport
    {
        public const string Name = "AuditReport";

        public const string PropertyNameContent = "Content";
        public const string PropertyNameShowUserNames = "ShowUserNames";
        public const string PropertyNameShowLicenseDetails = "ShowLicenseDetails";

        /// <summary>
        /// Registers one service object with the two choices and the file, and one read method
        /// that returns the file, in a folder of the same name.
        /// </summary>
        public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
        {
            if (null == serviceInstance)
                throw new ArgumentNullException("serviceInstance");

            if (null == serviceFolders)
                throw new ArgumentNullException("serviceFolders");

            var builder = new ServiceObjectBuilder<AuditReportMethods>(Name, null, null)
                .WithServiceType(Name).WithFolder(Name, null, null)
                .WithProperty(PropertyNameShowUserNames, SoType.YesNo, typeof(bool), null, null)
                .WithProperty(PropertyNameShowLicenseDetails, SoType.YesNo, typeof(bool), null, null)
                .WithProperty(PropertyNameContent, SoType.File, typeof(string), null, null)
                .WithMethodBuilder(AuditReportMethods.Get, MethodType.Read, null, null)
                    .WithInput(false, PropertyNameShowUserNames, PropertyNameShowLicenseDetails).WithReturn(PropertyNameContent).EndMethod();

            builder.Service.Version = "";

            builder.Folder.Add(builder.Service);

            serviceFolders.Create(builder.Folder);
            serviceInstance.ServiceObjects.Create(builder.Service);
        }

        public static void Execute(LicensingService broker, string method, IServerMarshaling serverMarshal)
        {
            AuditReportMethods methodName;

            if (!Enum.TryParse<AuditReportMethods>(method, out methodName))
                throw new NotImplementedException(string.Format(Properties.Resources.ErrorMethodNotFound, method));

            switch (methodName)
            {
                case AuditReportMethods.Get:
                    var properties = broker.Service.ServiceObjects[Name].Properties;
                    broker.ServicePackage.ResultTable = Generate(serverMarshal, IsSet(properties[PropertyNameShowUserNames]), IsSet(properties[PropertyNameShowLicenseDetails]));
                    break;
            }
        }

        static bool IsSet(Property property)
        {
            bool value;
            return property != null && property.Value != null && bool.TryParse(property.Value.ToString(), out value) && value;
        }

        /// <summary>
        /// Each licence lists its licensed and used named users; a user licensed by several
        /// licences is listed once.
        /// </summary>
        static DataTable Generate(IServerMarshaling serverMarshal, bool showUserNames, bool showLicenseDetails)
        {
            var licenseManager = serverMarshal.GetLicenseManagerContext();
            var securityManager = serverMarshal.GetSecurityManagerContext();

            var products = new List<LicenseObject>();
            var users = new List<UserObject>();
            foreach (K2License license in licenseManager.GetLicenses().Values)
            {
                products.Add(new LicenseObject
                {
                    Product = K2License.GetEnumDesc(license.LicensedProduct),
                    Type = license.LicensedType,
                    ExpireDate = license.ExpiryDate,
                    LicensedObjectsUsers = license.LicensedUsers,
                    UsedObjectsUsers = licenseManager.GetCountOfLicensedUsers(license.LicenseKey, (int)LicensedUserType.Named),
                    Workflows = license.LicensedWorkflows
                });
                foreach (string user in licenseManager.GetLicensedUsers(license.LicenseKey, (int)LicensedUserType.Named))
                {
                    if (users.Any(u => u.UserName.FQN == user))
                        continue;
                    var fqn = new FQName(user);
                    users.Add(new UserObject(user, fqn.Label, true, DateTime.MinValue, securityManager.GetCredentialGuid(fqn)));
                }
            }

            var report = new ReportBuilder().BuildReport(products, users, showUserNames, showLicenseDetails);
            var converter = new PdfConverter();
            converter.PdfDocumentOptions.ShowFooter = true;
            converter.PdfFooterOptions.ShowPageNumber = true;
            converter.PdfFooterOptions.PageNumberText = "Page";
            converter.PdfFooterOptions.FooterText = "Generated: " + DateTime.Now;
            var pdf = Convert.ToBase64String(converter.GetPdfBytesFromHtmlString(report));

            var lFormatInfo = new System.Globalization.DateTimeFormatInfo();
            lFormatInfo.DateSeparator = "-";
            var fileProp = new FileProperty(PropertyNameContent, new MetaData(), "License Audit Report " + DateTime.Now.ToString("d", lFormatInfo) + ".pdf", pdf);

            var resultTable = new DataTable { Columns = { PropertyNameContent } };
            var resultRow = resultTable.NewRow();
            resultRow[0] = fileProp.Value;
            resultTable.Rows.Add(resultRow);

            return resultTable;
        }
    }
}
