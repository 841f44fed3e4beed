/*
 * Exposes an app catalog as a SmartObject service. DescribeSchema registers one service object
 * with its properties, parameters and methods. Execute reads connection settings from the service
 * configuration and maps each requested method name back to an ApplicationMethods value. It then
 * calls a private handler, which reverts to the process identity, opens a Client against the
 * configured base URI and thumbprint, and calls the catalog. Each handler writes its answer as a
 * DataTable into broker.ServicePackage.ResultTable, and relative icon and image paths are joined
 * onto the CDN endpoint. Download also opens the returned package through PackageDeploymentManager
 * to find the name of its default page.
 */
namespace SourceCode.SmartObjects.Services.Apps.Catalog
{
    #region System Imports

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics.Contracts;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Security.Principal;
    using SourceCode.Apps.Catalog;
    using SourceCode.Deployment.Management;
    using Properties;
    using Hosting.Client.BaseAPI;
    using ServiceSDK.Objects;
    using SourceCode.Workflow.Management;
    using Security.UserRoleManager.Management;
    using System.Management.Automation;

    #endregion

    /// <summary>
    /// Represents the AppCatalog.Application default service implementation.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal static class App
    {
        #region Constants

        /// <summary>
        /// Service Object Internal Name
        /// </summary>
        public const string Name = "AppCatalog.App";

        /// <summary>
        /// Service Object Display Name
        /// </summary>
        public const string DisplayName = "App";

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates the smartobject schema and build the smartobject definition
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        /// <param name="serviceFolders">The service folders.</param>
        public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
        {
            // The chain declares every property, the three parameter definitions and seven
            // methods, each keyed by an ApplicationMethods value whose name Execute later parses
            // back. Input and return names here must match the DataTable column names the handlers
            // create, because rows are filled by column name. For example, List returns Id, AppId,
            // SystemName and the rest exactly as GetApps adds them. List takes PlatformTypeID,
            // PlatformTypeKeyID and Owner as inputs and AdditionalInfo as a parameter, which are
            // the names GetApps reads.
            var sob = new ServiceObjectBuilder<ApplicationMethods>(Name, DisplayName, Resources.SODescription)
                .WithServiceType(Name)
                .WithProperty("Id", ServiceSDK.Types.SoType.Guid, typeof(Guid))
                .WithProperty("AppId", ServiceSDK.Types.SoType.Guid, typeof(Guid))
                .WithProperty("SystemName")
                .WithProperty("DisplayName")
                .WithProperty("Icon", ServiceSDK.Types.SoType.Image, typeof(string))
                .WithProperty("IconUrl")
                .WithProperty("Version")
                .WithProperty("Description", ServiceSDK.Types.SoType.Memo, typeof(string))
                .WithProperty("PredecessorID", ServiceSDK.Types.SoType.Guid, typeof(Guid))
                .WithProperty("RegisteredAppID", ServiceSDK.Types.SoType.Guid, typeof(Guid))
                .WithProperty("SortBy", ServiceSDK.Types.SoType.Number, typeof(int))
                .WithProperty("Notes", ServiceSDK.Types.SoType.Memo, typeof(string))
                .WithProperty("MetaTags", ServiceSDK.Types.SoType.Memo, typeof(string))
                .WithProperty("ReferenceLink", ServiceSDK.Types.SoType.Memo)
                .WithProperty("Platform")
                .WithProperty("PlatformID", ServiceSDK.Types.SoType.Guid, typeof(Guid))
                .WithProperty("PlatformType")
                .WithProperty("PlatformTypeID", ServiceSDK.Types.SoType.Guid, typeof(Guid))
                .WithProperty("PlatformTypeKey")
                .WithProperty("PlatformTypeKeyID", ServiceSDK.Types.SoType.Guid, typeof(Guid))
                .WithProperty("PlatformVersion")
                .WithProperty("PlatformVersionID", ServiceSDK.Types.SoType.Guid, typeof(Guid))
                .WithProperty("AccessKey", ServiceSDK.Types.SoType.Guid, typeof(Guid))
                .WithProperty("Owner")
                .WithProperty("CreatedOn", ServiceSDK.Types.SoType.DateTime, typeof(DateTime))
                .WithProperty("InstallContent", ServiceSDK.Types.SoType.File, typeof(string))
                .WithProperty("AdditionalContent", ServiceSDK.Types.SoType.File, typeof(string))
                .WithProperty("AdditionalContentNotes", ServiceSDK.Types.SoType.Memo, typeof(string))
                .WithProperty("AdditionalContentFileName", ServiceSDK.Types.SoType.Memo, typeof(string))
                .WithProperty("Enabled", ServiceSDK.Types.SoType.YesNo, typeof(bool))
                .WithProperty("IsHeader", ServiceSDK.Types.SoType.YesNo, typeof(bool))
                .WithProperty("Success", ServiceSDK.Types.SoType.YesNo, typeof(bool))
                .WithProperty("Int_Result", ServiceSDK.Types.SoType.Number, typeof(int))
                .WithProperty("EndpointUri", ServiceSDK.Types.SoType.Text, typeof(string))
                .WithProperty("SessionName", ServiceSDK.Types.SoType.Text, typeof(string))
                .WithProperty("DefaultFormName", ServiceSDK.Types.SoType.Text, typeof(string))
                .WithProperty("ImageThumb", ServiceSDK.Types.SoType.Image, typeof(string))
                .WithProperty("ImageLarge", ServiceSDK.Types.SoType.Image, typeof(string))
                .WithProperty("ImageMax", ServiceSDK.Types.SoType.Image, typeof(string))
                .WithProperty("ImageThumb1", ServiceSDK.Types.SoType.Text)
                .WithProperty("ImageLarge1", ServiceSDK.Types.SoType.Text)
                .WithProperty("ImageMax1", ServiceSDK.Types.SoType.Text)
                .WithProperty("ImageThumb2", ServiceSDK.Types.SoType.Text)
                .WithProperty("ImageLarge2", ServiceSDK.Types.SoType.Text)
                .WithProperty("ImageMax2", ServiceSDK.Types.SoType.Text)
                .WithProperty("ImageThumb3", ServiceSDK.Types.SoType.Text)
                .WithProperty("ImageLarge3", ServiceSDK.Types.SoType.Text)
                .WithProperty("ImageMax3", ServiceSDK.Types.SoType.Text)
                .WithParameterDefinition("Identifier")
                .WithParameterDefinition("TenantID")
                .WithParameterDefinition("AdditionalInfo")
                .WithMethodBuilder(ApplicationMethods.List, ServiceSDK.Types.MethodType.List, null)
                    .WithInput(true, new[] { "PlatformTypeID" })
                    .WithInput(true, new[] { "PlatformTypeKeyID" })
                    .WithInput(false, new[] { "Owner" })
                    .WithParameter(false, new[] { "AdditionalInfo" })
                    .WithReturn(new[] { "Id", "AppId", "SystemName", "DisplayName", "Icon", "RegisteredAppID", "SortBy", "Description", "Notes", "Version", "CreatedOn" })
                    .EndMethod()
                .WithMethodBuilder(ApplicationMethods.GetDetails, ServiceSDK.Types.MethodType.Read, null)
                    .WithInput(true, new[] { "Id" })
                    .WithReturn(new[] { "Id", "DisplayName", "SystemName", "Description", "Notes", "AdditionalContentNotes", "Owner", "Version", "Icon", "IconUrl", "RegisteredAppID", "MetaTags", "ReferenceLink", "CreatedOn", "ImageThumb1", "ImageLarge1", "ImageMax1", "ImageThumb2", "ImageLarge2", "ImageMax2", "ImageThumb3", "ImageLarge3", "ImageMax3" })
                    .EndMethod()
                .WithMethodBuilder(ApplicationMethods.GetAppIdFromRegisteredAppId, ServiceSDK.Types.MethodType.Read, null)
                    .WithInput(true, new[] { "RegisteredAppID" })
                    .WithReturn(new[] { "Id" })
                    .EndMethod()
                .WithMethodBuilder(ApplicationMethods.GetImages, ServiceSDK.Types.MethodType.List, null)
                    .WithInput(true, new[] { "Id" })
                    .WithReturn(new[] { "ImageThumb1", "ImageLarge1", "ImageMax1", "ImageThumb2", "ImageLarge2", "ImageMax2", "ImageThumb3", "ImageLarge3", "ImageMax3" })
                    .EndMethod()
                .WithMethodBuilder(ApplicationMethods.Download, ServiceSDK.Types.MethodType.Read, null)
                    .WithInput(true, new[] { "Id" })
                    .WithReturn(new[] { "InstallContent", "DefaultFormName" })
                    .EndMethod()
                .WithMethodBuilder(ApplicationMethods.GetAdditionalContent, ServiceSDK.Types.MethodType.Read, null)
                    .WithInput(true, new[] { "Id" })
                    .WithReturn(new[] { "AdditionalContent" })
                    .EndMethod()
                .WithMethodBuilder(ApplicationMethods.GetEndpointUri, ServiceSDK.Types.MethodType.Read, null)
                    .WithInput(true, new[] { "SessionName" })
                    .WithReturn(new[] { "EndpointUri", "DefaultFormName" })
                    .EndMethod();
            sob.Service.Version = "";
            // Hands the finished definition to the service instance, which registers the object
            // and the methods built above.
            serviceInstance.ServiceObjects.Create(sob.Service);
        }

        /// <summary>
        /// Executes the specified broker.
        /// </summary>
        /// <param name="broker">The broker.</param>
        /// <param name="method">The method.</param>
        /// <exception cref="System.NotImplementedException"></exception>
        public static void Execute(AppCatalogInstallerService broker, string method)
        {
            // The try covers reading the configuration as well as dispatch. A non-GUID AccessKey
            // (FormatException from Guid.Parse) or a malformed Base URI (UriFormatException) is
            // therefore logged under the method name and rethrown, just like a handler error.
            try
            {
                // All four settings are read once per call and passed down as arguments, so the
                // handlers never read the configuration themselves.
                var baseUri = new Uri(broker.Service.ServiceConfiguration["Base URI"].ToString());
                var thumbPrint = broker.Service.ServiceConfiguration["Thumbprint"].ToString();
                string cdnEndPoint = broker.Service.ServiceConfiguration["CDN Endpoint"].ToString();
                Guid accessKey = Guid.Parse(broker.Service.ServiceConfiguration["AccessKey"].ToString());

                // Objects are handled in turn, and each handler that runs assigns ResultTable.
                // When several objects are passed, the table left in place is the one from the
                // last object handled.
                foreach (var serviceObject in broker.Service.ServiceObjects)
                {
                    ApplicationMethods currentMethod;
                    // Only the first method on each object is considered. Enum.TryParse matches
                    // member names case-sensitively and also accepts numeric text, so "4" would
                    // resolve to Download. Text that matches nothing raises
                    // NotImplementedException, which the generic catch logs and rethrows.
                    if (!Enum.TryParse(serviceObject.Methods[0].Name, out currentMethod))
                    {
                        throw new NotImplementedException(string.Format("Method {0} not supported", serviceObject.Methods[0].Name));
                    }

                    switch (currentMethod)
                    {
                        case ApplicationMethods.List:
                            GetApps(broker, serviceObject, baseUri, thumbPrint, accessKey);
                            break;
                        case ApplicationMethods.GetDetails:
                            GetDetails(broker, serviceObject, baseUri, thumbPrint, cdnEndPoint, accessKey);
                            break;
                        case ApplicationMethods.GetAppIdFromRegisteredAppId:
                            GetAppIdFromRegisteredAppId(broker, serviceObject, baseUri, thumbPrint, cdnEndPoint, accessKey);
                            break;
                        case ApplicationMethods.Download:
                            Download(broker, serviceObject, baseUri, thumbPrint, accessKey);
                            break;
                        case ApplicationMethods.GetAdditionalContent:
                            DownloadAdditionalContent(broker, serviceObject, baseUri, thumbPrint, accessKey);
                            break;
                    }
                }

                // Success is flagged only after every object has been handled; any exception skips
                // this line and leaves the flag unset.
                broker.ServicePackage.IsSuccessful = true;
            }
            catch (AggregateException ex)
            {
                // Each inner exception of the AggregateException is logged separately under the
                // method name. Then the innermost base exception is thrown, so the caller sees the
                // underlying error rather than the wrapper.
                foreach (var exception in ex.InnerExceptions)
                {
                    broker.Logger.LogErrorMessage(string.Format("SourceCode.SmartObjects.Services.Apps.Catalog.Application.{0}", method), exception.ToString());
                }
                throw ex.GetBaseException();
            }
            catch (Exception e)
            {
                // Any other exception is logged once, and the bare throw rethrows it with its
                // original stack trace.
                broker.Logger.LogErrorMessage(string.Format("SourceCode.SmartObjects.Services.Apps.Catalog.Application.{0}", method), e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Handles List. It gathers the filter properties and the AdditionalInfo parameter, adds
        /// environment details plus the caller identifier and tenant from Helpers, and asks the
        /// catalog for matching apps. Each app becomes one row. An empty result still produces a
        /// table with all columns and no rows.
        /// </summary>
        private static void GetApps(AppCatalogInstallerService broker, ServiceObject serviceObject, Uri baseUri, string thumbPrint, Guid accessKey)
        {
            // Impersonate(IntPtr.Zero) reverts the thread to the process identity for the block,
            // and disposing the returned context restores the caller's identity. The client calls
            // and the environment lookup therefore run as the service account.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var client = new Client(baseUri, thumbPrint))
                {
                    Tuple<string, string, string> environment = Helpers.GetEnvironmentInfo(); //we can do this because we are not impersonating
                    Guid platformTypeID;
                    Guid platformTypeKeyID;
                    string owner;
                    object additionalInfo;

                    // The boolean results are not checked, so a filter absent from the object is
                    // passed on as whatever value its out argument was given.
                    serviceObject.TryGetPropertyValue("PlatformTypeID", out platformTypeID);
                    serviceObject.TryGetPropertyValue("PlatformTypeKeyID", out platformTypeKeyID);
                    serviceObject.TryGetPropertyValue("Owner", out owner);
                    // AdditionalInfo is a method parameter rather than a property, so it is read
                    // from Methods[0]. It is sent as text, or as null when no value came back.
                    serviceObject.Methods[0].TryGetParameterValue("AdditionalInfo", out additionalInfo);
                    var apps = client.GetApps(environment.Item1, environment.Item3, platformTypeID, platformTypeKeyID, accessKey, Helpers.GetIdentifier(broker), Helpers.GetTenantId(broker), owner, additionalInfo == null ? null : additionalInfo.ToString());

                    using (DataTable table = new DataTable(serviceObject.Name))
                    {
                        // An invariant locale keeps sorting, filtering and value conversion inside
                        // the table independent of the server's regional settings.
                        table.Locale = CultureInfo.InvariantCulture;
                        // These columns mirror the List return names declared in DescribeSchema. A
                        // column missing here would make the matching row assignment below throw
                        // ArgumentException, since DataRow's string indexer requires an existing
                        // column.
                        table.Columns.Add("Id", typeof(Guid));
                        table.Columns.Add("AppId", typeof(Guid));
                        table.Columns.Add("SystemName", typeof(string));
                        table.Columns.Add("DisplayName", typeof(string));
                        table.Columns.Add("Icon", typeof(string));
                        table.Columns.Add("SortBy", typeof(int));
                        table.Columns.Add("Description", typeof(string));
                        table.Columns.Add("Version", typeof(string));
                        table.Columns.Add("RegisteredAppID", typeof(Guid));
                        table.Columns.Add("Notes", typeof(string));
                        table.Columns.Add("CreatedOn", typeof(DateTime));

                        foreach (var app in apps)
                        {
                            var workingApp = table.NewRow();
                            workingApp["Id"] = app.ID;
                            workingApp["AppId"] = app.AppID;
                            workingApp["SystemName"] = app.SystemName;
                            workingApp["DisplayName"] = app.DisplayName;
                            workingApp["Icon"] = app.Icon;
                            workingApp["RegisteredAppID"] = app.RegisteredAppID;
                            workingApp["SortBy"] = app.SortBy;
                            workingApp["Description"] = app.Description;
                            workingApp["Notes"] = app.Notes;
                            workingApp["Version"] = app.Version;
                            workingApp["CreatedOn"] = app.CreatedOn;

                            table.Rows.Add(workingApp);
                        }

                        // The result table is handed to the broker's package; the handler keeps no
                        // other reference to it.
                        broker.ServicePackage.ResultTable = table;
                    }
                }
            }
        }

        /// <summary>
        /// Handles GetDetails. It fetches one app by Id and returns at most one row, with the icon
        /// URL and image links qualified by the CDN endpoint.
        /// </summary>
        private static void GetDetails(AppCatalogInstallerService broker, ServiceObject serviceObject, Uri baseUri, string thumbPrint, string cdnEndPoint, Guid accessKey)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var client = new Client(baseUri, thumbPrint))
                {
                    Guid appId;
                    // The Id lookup result is not checked here, unlike Download, which throws when
                    // Id is absent.
                    serviceObject.TryGetPropertyValue("Id", out appId);

                    // A null result from the catalog leaves the table below with its full column
                    // set but no rows.
                    var workingApp = client.GetAppDetails(appId, accessKey, Helpers.GetIdentifier(broker), Helpers.GetTenantId(broker));
                    using (DataTable table = new DataTable(serviceObject.Name))
                    {
                        table.Locale = CultureInfo.InvariantCulture;
                        table.Columns.Add("Id", typeof(Guid));
                        table.Columns.Add("AppId", typeof(Guid));
                        table.Columns.Add("SystemName", typeof(string));
                        table.Columns.Add("DisplayName", typeof(string));
                        table.Columns.Add("Icon", typeof(string));
                        table.Columns.Add("IconUrl", typeof(string));
                        table.Columns.Add("SortBy", typeof(int));
                        table.Columns.Add("Description", typeof(string));
                        table.Columns.Add("Version", typeof(string));
                        table.Columns.Add("RegisteredAppID", typeof(Guid));
                        table.Columns.Add("Owner", typeof(string));
                        table.Columns.Add("Notes", typeof(string));
                        table.Columns.Add("AdditionalContentNotes", typeof(string));
                        table.Columns.Add("MetaTags", typeof(string));
                        table.Columns.Add("ReferenceLink", typeof(string));
                        table.Columns.Add("CreatedOn", typeof(DateTime));
                        table.Columns.Add("ImageThumb1", typeof(string));
                        table.Columns.Add("ImageLarge1", typeof(string));
                        table.Columns.Add("ImageMax1", typeof(string));
                        table.Columns.Add("ImageThumb2", typeof(string));
                        table.Columns.Add("ImageLarge2", typeof(string));
                        table.Columns.Add("ImageMax2", typeof(string));
                        table.Columns.Add("ImageThumb3", typeof(string));
                        table.Columns.Add("ImageLarge3", typeof(string));
                        table.Columns.Add("ImageMax3", typeof(string));

                        //give us a row if we were succesful
                        if (workingApp != null)
                        {
                            // Fields are copied one-to-one from the returned app. IconUrl and the
                            // numbered image columns are only set when their sources exist, so
                            // otherwise they stay DBNull.
                            var workingRow = table.NewRow();
                            workingRow["Id"] = workingApp.ID;
                            workingRow["AppId"] = workingApp.AppID;
                            workingRow["SystemName"] = workingApp.SystemName;
                            workingRow["DisplayName"] = workingApp.DisplayName;
                            workingRow["Icon"] = workingApp.Icon;
                            if (!string.IsNullOrWhiteSpace(workingApp.IconURL))
                            {
                                // A separating slash is added only when the path lacks one. With
                                // endpoint "host", "icons/a.png" becomes "host/icons/a.png", and
                                // "/icons/a.png" gives the same result. A blank or whitespace
                                // IconURL leaves the column DBNull.
                                workingRow["IconUrl"] = cdnEndPoint + (workingApp.IconURL.StartsWith("/", StringComparison.OrdinalIgnoreCase) ? "" : "/") + workingApp.IconURL;
                            }
                            workingRow["Owner"] = workingApp.Owner;
                            workingRow["RegisteredAppID"] = workingApp.RegisteredAppID;
                            workingRow["SortBy"] = workingApp.SortBy;
                            workingRow["Description"] = workingApp.Description;
                            workingRow["Notes"] = workingApp.Notes;
                            workingRow["AdditionalContentNotes"] = workingApp.AdditionalContentNotes;
                            workingRow["MetaTags"] = workingApp.MetaTags;
                            workingRow["ReferenceLink"] = workingApp.ReferenceLink;
                            workingRow["Version"] = workingApp.Version;
                            workingRow["CreatedOn"] = workingApp.CreatedOn;

                            //setup images
                            if (workingApp.Images != null)
                            {
                                // Image columns are filled only when the app carries an Images
                                // array; a null array leaves all nine of them DBNull.
                                SetImages(workingRow, workingApp.Images, cdnEndPoint);
                            }

                            table.Rows.Add(workingRow);
                        }

                        broker.ServicePackage.ResultTable = table;
                    }
                }
            }
        }

        /// <summary>
        /// Handles GetAppIdFromRegisteredAppId. It translates a registered app ID into the catalog
        /// Id for the current environment. Guid.Empty from the client is treated as not found and
        /// yields a table with the Id column and no rows.
        /// </summary>
        private static void GetAppIdFromRegisteredAppId(AppCatalogInstallerService broker, ServiceObject serviceObject, Uri baseUri, string thumbPrint, string cdnEndPoint, Guid accessKey)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var client = new Client(baseUri, thumbPrint))
                {
                    // Environment details are gathered after reverting identity, matching how
                    // GetApps obtains them.
                    Tuple<string, string, string> environment = Helpers.GetEnvironmentInfo(); //we can do this because we are not impersonating
                    Guid registeredAppId;
                    serviceObject.TryGetPropertyValue("RegisteredAppID", out registeredAppId);
                    Guid appId = client.GetAppIdFromRegisteredAppId(registeredAppId, environment.Item1, environment.Item3, accessKey, Helpers.GetIdentifier(broker), Helpers.GetTenantId(broker));
                    using (DataTable table = new DataTable(serviceObject.Name))
                    {
                        table.Locale = CultureInfo.InvariantCulture;
                        table.Columns.Add("Id", typeof(Guid));

                        if (appId != Guid.Empty)
                        {
                            var workingApp = table.NewRow();
                            workingApp["Id"] = appId;

                            table.Rows.Add(workingApp);
                        }

                        broker.ServicePackage.ResultTable = table;
                    }
                }
            }
        }

        /// <summary>
        /// Handles Download. Id is mandatory here, and its absence raises ArgumentException with
        /// the resource message. The install content comes from the file name the client supplies,
        /// while the returned bytes are used only to look up the default form name.
        /// </summary>
        private static void Download(AppCatalogInstallerService broker, ServiceObject serviceObject, Uri baseUri, string thumbPrint, Guid accessKey)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var client = new Client(baseUri, thumbPrint))
                {
                    Guid appId;
                    if (!serviceObject.TryGetPropertyValue("Id", out appId))
                    {
                        // The formatted message inserts the property name "Id" into the
                        // ErrorPropertyNotFound resource text.
                        throw new ArgumentException(string.Format(Resources.ErrorPropertyNotFound, "Id"));
                    }

                    var fileName = string.Empty;
                    string identifier = Helpers.GetIdentifier(broker);
                    string tenantId = Helpers.GetTenantId(broker);
                    string defaultForm = null;
                    // fileName starts empty and is passed by ref so the client can supply it. If
                    // it comes back blank, InstallContent is set to null below.
                    var workingDownload = client.Download(appId, ref fileName, accessKey, identifier, tenantId);
                    if (workingDownload != null)
                    {
                        // GetDefaultPage opens its own connection to the host server, so it runs
                        // only when package bytes were actually returned.
                        defaultForm = GetDefaultPage(workingDownload);
                    }

                    // Unlike the other handlers, this table is unnamed, and its two columns use
                    // the DataTable default type of string. One row is always added, even when
                    // both values are null.
                    using (DataTable table = new DataTable())
                    {
                        table.Locale = CultureInfo.InvariantCulture;
                        table.Columns.Add("InstallContent");
                        table.Columns.Add("DefaultFormName");

                        var workingContent = table.NewRow();
                        // The file is converted for the SmartObject file property only when a name
                        // came back; a blank name gives null.
                        workingContent["InstallContent"] = string.IsNullOrWhiteSpace(fileName) ? null : Helpers.ToSmartObjectFileFormatForKSPX(fileName);
                        workingContent["DefaultFormName"] = defaultForm;

                        table.Rows.Add(workingContent);

                        broker.ServicePackage.ResultTable = table;
                    }
                }
            }
        }

        /// <summary>
        /// Handles GetAdditionalContent with two client calls that share the same Id, access key,
        /// identifier and tenant. The first downloads the content and supplies fileName by ref. The
        /// second fetches details whose AdditionalContentFileName becomes the display name column
        /// and is passed, with "zip", to ToSmartObjectFileFormat.
        /// </summary>
        private static void DownloadAdditionalContent(AppCatalogInstallerService broker, ServiceObject serviceObject, Uri baseUri, string thumbPrint, Guid accessKey)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var client = new Client(baseUri, thumbPrint))
                {
                    Guid appId;
                    // As in Download, a missing Id raises ArgumentException before any client call
                    // is made.
                    if (!serviceObject.TryGetPropertyValue("Id", out appId))
                    {
                        throw new ArgumentException(string.Format(Resources.ErrorPropertyNotFound, "Id"));
                    }

                    var fileName = string.Empty;

                    string identifier = Helpers.GetIdentifier(broker);
                    string tenantId = Helpers.GetTenantId(broker);
                    client.DownloadAdditionalContent(appId, ref fileName, accessKey, identifier, tenantId);
                    var workingContentDetails = client.GetAdditionalContentDetails(appId, accessKey, identifier, tenantId);
                    using (DataTable table = new DataTable())
                    {
                        table.Locale = CultureInfo.InvariantCulture;
                        table.Columns.Add("AdditionalContent");
                        table.Columns.Add("AdditionalContentFileName");

                        var workingContent = table.NewRow();
                        // Blank or whitespace names are stored as null rather than as empty text.
                        workingContent["AdditionalContentFileName"] = string.IsNullOrWhiteSpace(workingContentDetails.AdditionalContentFileName) ? null : workingContentDetails.AdditionalContentFileName;
                        // Content is converted only when the download supplied a file name;
                        // otherwise the column holds null.
                        workingContent["AdditionalContent"] = string.IsNullOrWhiteSpace(fileName) ? null : Helpers.ToSmartObjectFileFormat(fileName, "zip", workingContentDetails.AdditionalContentFileName);

                        table.Rows.Add(workingContent);

                        broker.ServicePackage.ResultTable = table;
                    }
                }
            }
        }

        /// <summary>
        /// Fills up to three numbered image slots from the first three entries, using the same
        /// single-slash rule as IconUrl. Each entry supplies its thumb, large and max paths.
        /// Entries beyond the third are ignored, and slots without an entry keep DBNull. For two
        /// images, slots 1 and 2 are set and slot 3 stays empty.
        /// </summary>
        private static void SetImages(DataRow workingRow, AppImage[] workingImages, string cdnEndPoint)
        {
            if (workingImages.Length > 0)
            {
                //set 1 if we have it
                workingRow["ImageThumb1"] = cdnEndPoint + (workingImages[0].ImageThumb.StartsWith("/", StringComparison.OrdinalIgnoreCase) ? "" : "/") + workingImages[0].ImageThumb;
                workingRow["ImageLarge1"] = cdnEndPoint + (workingImages[0].ImageLarge.StartsWith("/", StringComparison.OrdinalIgnoreCase) ? "" : "/") + workingImages[0].ImageLarge;
                workingRow["ImageMax1"] = cdnEndPoint + (workingImages[0].ImageMax.StartsWith("/", StringComparison.OrdinalIgnoreCase) ? "" : "/") + workingImages[0].ImageMax;
            }

            // Each length check is independent. The numbered slots are filled in order, so slot 2
            // is set only when slot 1 also is.
            if (workingImages.Length > 1)
            {
                //set 2 if we have it
                workingRow["ImageThumb2"] = cdnEndPoint + (workingImages[1].ImageThumb.StartsWith("/", StringComparison.OrdinalIgnoreCase) ? "" : "/") + workingImages[1].ImageThumb;
                workingRow["ImageLarge2"] = cdnEndPoint + (workingImages[1].ImageLarge.StartsWith("/", StringComparison.OrdinalIgnoreCase) ? "" : "/") + workingImages[1].ImageLarge;
                workingRow["ImageMax2"] = cdnEndPoint + (workingImages[1].ImageMax.StartsWith("/", StringComparison.OrdinalIgnoreCase) ? "" : "/") + workingImages[1].ImageMax;
            }

            if (workingImages.Length > 2)
            {
                //set 3 if we have it
                workingRow["ImageThumb3"] = cdnEndPoint + (workingImages[2].ImageThumb.StartsWith("/", StringComparison.OrdinalIgnoreCase) ? "" : "/") + workingImages[2].ImageThumb;
                workingRow["ImageLarge3"] = cdnEndPoint + (workingImages[2].ImageLarge.StartsWith("/", StringComparison.OrdinalIgnoreCase) ? "" : "/") + workingImages[2].ImageLarge;
                workingRow["ImageMax3"] = cdnEndPoint + (workingImages[2].ImageMax.StartsWith("/", StringComparison.OrdinalIgnoreCase) ? "" : "/") + workingImages[2].ImageMax;
            }
        }

        /// <summary>
        /// Loads the package bytes into a deployment session over a connection built from the
        /// HostServer connection string. It reads the model's DefaultPage property and resolves it
        /// to an item name. The property holds either a numeric item ID or a namespaced type name.
        /// Null is returned when no matching item is found or the item is not a ComplexType.
        /// </summary>
        private static string GetDefaultPage(byte[] package)
        {
            // The connection is created within the using block, so it is disposed when the method
            // leaves the block, including on the early return.
            var mgr = new PackageDeploymentManager();
            string name;
            using (mgr.CreateConnection())
            {
                // The connection string is read from the application configuration under the
                // HostServer name at each call.
                mgr.Connection.Open(System.Configuration.ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString);
                var stream = new MemoryStream(package);
                // The session name includes the current local time, so calls made at different
                // times produce different session names.
                var session = mgr.CreateSession(string.Format("GetDefaultPage_{0}", DateTime.Now.ToString()), stream);
                string openItem = session.Model.ModelProperties["DefaultPage"];
                // Both capitalisations of the key are checked, and the first non-blank value is
                // used.
                if (string.IsNullOrWhiteSpace(openItem))
                {
                    openItem = session.Model.ModelProperties["defaultPage"];
                }
                uint openItemId = 0;
                // Numeric text is taken directly as the item ID; for example "42" gives 42. Any
                // other text is split into a root namespace and a simple name, and the first item
                // of that type is used instead.
                if (!uint.TryParse(openItem, out openItemId))
                {
                    string simpleName;
                    var nameSpace = ComponentModel.FormalNamespace.GetRootNamespace(openItem, out simpleName);
                    // FindItems is queried with a type reference built from the split name, and
                    // only the first match counts.
                    var foundItem = session.Model.FindItems(ComponentModel.QueryItemOptions.Create(new ComponentModel.TypeRef(simpleName, nameSpace))).Result.FirstOrDefault();
                    if (foundItem == null)
                    {
                        return null;
                    }
                    openItemId = foundItem.Id;
                }
                // GetModelItem is asked for a ComplexType, and the null-conditional gives a null
                // name when no such item exists at the ID.
                name = session.Model.GetModelItem<ComponentModel.ComplexType>(openItemId)?.Name;
            }
            return name;
        }

        #endregion

        #region Types

        /// <summary>
        /// Member names are what Execute parses from incoming method names, so renaming a member
        /// changes which method name it answers to. The numbers are what Enum.TryParse matches when
        /// the method name is numeric text.
        /// </summary>
        private enum ApplicationMethods
        {
            List = 1,
            GetDetails = 2,
            GetImages = 3,
            Download = 4,
            GetAdditionalContent = 5,
            GetEndpointUri = 6,
            GetAppIdFromRegisteredAppId = 7
        }

        #endregion
    }
}
