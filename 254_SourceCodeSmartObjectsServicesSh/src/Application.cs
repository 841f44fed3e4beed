/*
 * Exposes an accelerator catalogue as a SmartObject service. DescribeSchema registers one service
 * object with its properties and six methods. Execute later runs a request by matching each
 * requested object's first method name against ApplicationMethods and dispatching to a private
 * handler. Five handlers call the accelerator client built from the configured base URI and
 * thumbprint, turn its results into a DataTable and assign it to
 * broker.ServicePackage.ResultTable; icon and image paths are resolved against the configured CDN
 * endpoint. GetEndPointUri instead reads environment settings and the default page of a named
 * deployment session to build a runtime form or view URL.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Accelerators
{
  using System;
  using System.Collections.Generic;
  using System.Configuration;
  using System.Data;
  using System.Globalization;
  using System.Linq;
  using System.Security.Principal;
  using System.Text;
  using ServiceSDK.Objects;
  using ServiceSDK.Types;
  using SourceCode.Deployment.Management;
  using ComponentModel;
  using ComponentModel.Services;
  using Property = SourceCode.ComponentModel.Property;

  /// <summary>
  /// Holds only constants and static methods; each handler gets its inputs as parameters and writes
  /// its output only to broker.ServicePackage.
  /// </summary>
  internal static class Application
  {
    /// <summary>
    /// Used both as the service object name and as its service type in DescribeSchema.
    /// </summary>
    public const string Name = "SharePoint.Accelerators.Application";
    public const string DisplayName = "Application";

    /// <summary>
    /// Declares every property any method reads or returns first, then each method with its inputs
    /// and returned properties. The WithInput flag is true only for AppId and SessionName; the list
    /// filters ListTemplateId and VendorType are declared with false.
    /// </summary>
    public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
    {
      // Each method is registered under an ApplicationMethods value whose name Execute parses
      // back, so renaming an enum member changes the public method name. ImageThumb1 to ImageMax3
      // are Text rather than Image because GetDetails and GetImages fill them with CDN URLs.
      var builder = new ServiceObjectBuilder<ApplicationMethods>(Name, DisplayName, Resources.SODescription)
        .WithServiceType(Name)
        .WithProperty(PropertyNames.Id, SoType.Number, typeof(int))
        .WithProperty(PropertyNames.ApplicationId, SoType.Number, typeof(int))
        .WithProperty(PropertyNames.Name, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.Icon, SoType.Image, typeof(string))
        .WithProperty(PropertyNames.IconUrl, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.Vendor, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.Version, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.Description, SoType.Memo, typeof(string))
        .WithProperty(PropertyNames.ListType, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.ListTypeId, SoType.Number, typeof(int))
        .WithProperty(PropertyNames.ListTemplateId, SoType.Number, typeof(int))
        .WithProperty(PropertyNames.VendorType, SoType.Number, typeof(int))
        .WithProperty(PropertyNames.CreatedDateUtc, SoType.DateTime, typeof(DateTime))
        .WithProperty(PropertyNames.AppData, SoType.File, typeof(string))
        .WithProperty(PropertyNames.Disabled, SoType.YesNo, typeof(bool))
        .WithProperty(PropertyNames.IsHeader, SoType.YesNo, typeof(bool))
        .WithProperty(PropertyNames.Success, SoType.YesNo, typeof(bool))
        .WithProperty(PropertyNames.Int_Result, SoType.Number, typeof(int))
        .WithProperty(PropertyNames.EndpointUri, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.SessionName, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.DefaultFormName, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.ImageThumb, SoType.Image, typeof(string))
        .WithProperty(PropertyNames.ImageLarge, SoType.Image, typeof(string))
        .WithProperty(PropertyNames.ImageMax, SoType.Image, typeof(string))
        .WithProperty(PropertyNames.ImageThumb1, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.ImageLarge1, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.ImageMax1, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.ImageThumb2, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.ImageLarge2, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.ImageMax2, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.ImageThumb3, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.ImageLarge3, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.ImageMax3, SoType.Text, typeof(string))
        .WithMethodBuilder(ApplicationMethods.Get, MethodType.List)
        .WithInput(false, PropertyNames.ListTemplateId)
        .WithInput(false, PropertyNames.VendorType)
        .WithReturn(PropertyNames.Id, PropertyNames.Name, PropertyNames.Icon, PropertyNames.Vendor, PropertyNames.ListType, PropertyNames.ListTemplateId, PropertyNames.Version, PropertyNames.CreatedDateUtc)
        .EndMethod()
        .WithMethodBuilder(ApplicationMethods.GetDetails, MethodType.Read)
        .WithInput(true, PropertyNames.ApplicationId)
        .WithReturn(PropertyNames.Id, PropertyNames.Name, PropertyNames.Description, PropertyNames.Vendor, PropertyNames.IconUrl, PropertyNames.ListType, PropertyNames.ListTemplateId, PropertyNames.CreatedDateUtc,
          PropertyNames.ImageThumb1, PropertyNames.ImageLarge1, PropertyNames.ImageMax1,
          PropertyNames.ImageThumb2, PropertyNames.ImageLarge2, PropertyNames.ImageMax2,
          PropertyNames.ImageThumb3, PropertyNames.ImageLarge3, PropertyNames.ImageMax3)
        .EndMethod()
        .WithMethodBuilder(ApplicationMethods.GetImages, MethodType.List)
        .WithInput(true, PropertyNames.ApplicationId)
        .WithReturn(
          PropertyNames.ImageThumb1, PropertyNames.ImageLarge1, PropertyNames.ImageMax1,
          PropertyNames.ImageThumb2, PropertyNames.ImageLarge2, PropertyNames.ImageMax2,
          PropertyNames.ImageThumb3, PropertyNames.ImageLarge3, PropertyNames.ImageMax3)
        .EndMethod()
        .WithMethodBuilder(ApplicationMethods.Download, MethodType.Read)
        .WithInput(true, PropertyNames.ApplicationId)
        .WithReturn(PropertyNames.AppData)
        .EndMethod()
        .WithMethodBuilder(ApplicationMethods.GetEndpointUri, MethodType.Read)
        .WithInput(true, PropertyNames.SessionName)
        .WithReturn(PropertyNames.EndpointUri, PropertyNames.DefaultFormName)
        .EndMethod()
        .WithMethodBuilder(ApplicationMethods.GetAlternateCount, MethodType.Read)
        .WithInput(false, PropertyNames.VendorType)
        .WithReturn(PropertyNames.Int_Result)
        .EndMethod();
            builder.Service.Version = string.Empty;
            serviceInstance.ServiceObjects.Create(builder.Service);
        }

        /// <summary>
        /// Entry point for a request; method is used only to label log entries.
        /// </summary>
        public static void Execute(AcceleratorService broker, string method)
        {
            try
            {
                // Configuration is read before any object is handled, so a missing setting or a
                // Base URI that is not an absolute URI fails the whole request, even for
                // GetEndpointUri, which uses none of these values.
                var baseUri = new Uri(broker.Service.ServiceConfiguration["Base URI"].ToString());
                var thumbPrint = broker.Service.ServiceConfiguration["Thumbprint"].ToString();
                var cdnEndPoint = broker.Service.ServiceConfiguration["CDN Endpoint"].ToString();
                // Objects are handled in turn and each handler overwrites ResultTable, so with
                // several objects only the last table assigned remains.
                foreach (var serviceObject in broker.Service.ServiceObjects)
                {
                    // Only the first method on each object is read; any further methods on that
                    // object are ignored.
                    var methodName = serviceObject.Methods[0].Name;
                    // Enum.TryParse without ignoreCase is case-sensitive, so the name must match a
                    // member exactly. An unknown name aborts the request with
                    // NotImplementedException, which the general catch below logs and rethrows.
                    if (!Enum.TryParse<ApplicationMethods>(methodName, out var applicationMethods))
                    {
                        throw new NotImplementedException($"Method {methodName} not supported");
                    }

                    switch (applicationMethods)
                    {
                        case ApplicationMethods.Get:
                            GetAccelerators(broker, serviceObject, baseUri, thumbPrint);
                            break;

                        case ApplicationMethods.GetDetails:
                            GetDetails(broker, serviceObject, baseUri, thumbPrint, cdnEndPoint);
                            break;

                        case ApplicationMethods.GetImages:
                            GetImages(broker, serviceObject, baseUri, thumbPrint, cdnEndPoint);
                            break;

                        case ApplicationMethods.Download:
                            Download(broker, serviceObject, baseUri, thumbPrint);
                            break;

                        case ApplicationMethods.GetEndpointUri:
                            GetEndPointUri(broker, serviceObject);
                            break;

                        case ApplicationMethods.GetAlternateCount:
                            GetAlternateAppCount(broker, serviceObject, baseUri, thumbPrint);
                            break;
                    }
                }

                // Reached only when every object was handled without an exception.
                broker.ServicePackage.IsSuccessful = true;
            }
            catch (AggregateException aex)
            {
                // Each inner exception is logged on its own so none is lost before the exception
                // from GetBaseException is thrown in place of the wrapper.
                foreach (var ex in aex.InnerExceptions)
                {
                    broker.Logger.LogErrorMessage($"SourceCode.SmartObjects.Services.SharePoint.Accelerators.Application.{method}", ex.ToString());
                }

                throw aex.GetBaseException();
            }
            catch (Exception ex)
            {
                broker.Logger.LogErrorMessage($"SourceCode.SmartObjects.Services.SharePoint.Accelerators.Application.{method}", ex.ToString());
                // The bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Member names double as the SmartObject method names in DescribeSchema and as the strings
        /// Execute parses. Numbering starts at 1 and rises in declaration order, so
        /// GetAlternateCount is 6.
        /// </summary>
        enum ApplicationMethods
        {
            Get = 1,
            GetDetails,
            GetImages,
            Download,
            GetEndpointUri,
            GetAlternateCount,
        }

        /// <summary>
        /// Lists accelerators, optionally filtered by list template and vendor type, with one row
        /// per accelerator.
        /// </summary>
        private static void GetAccelerators(AcceleratorService broker, ServiceObject serviceObject, Uri baseUri, string thumbPrint)
        {
            // Impersonate with a zero token reverts to the process's own Windows identity. The
            // client call therefore runs as the service account rather than the calling user until
            // the scope ends.
            using (WindowsIdentity.Impersonate(System.IntPtr.Zero))
            using (var acceleratorClient = new SourceCode.SharePoint.Accelerators.Client(baseUri, thumbPrint))
            {
                // resolve empty properties
                int? listTemplateId = null;
                // The boolean results are ignored because both filters are optional. A filter that
                // is not read stays null and is passed on to GetAccelerators as null.
                serviceObject.TryGetPropertyValue<int?>("ListTemplateId", out listTemplateId);
                int? vendorType = null;
                serviceObject.TryGetPropertyValue<int?>("VendorType", out vendorType);
                IEnumerable<SourceCode.SharePoint.Accelerators.Accelerator> accelerators = acceleratorClient.GetAccelerators(listTemplateId, vendorType);
                // The table is named after the service object. Every column except CreatedDateUtc
                // has the default string type, so ids and template ids are stored as text.
                using (var dataTable = new DataTable(serviceObject.Name))
                {
                    dataTable.Locale = CultureInfo.InvariantCulture;
                    dataTable.Columns.Add(PropertyNames.Id);
                    dataTable.Columns.Add(PropertyNames.Name);
                    dataTable.Columns.Add(PropertyNames.Vendor);
                    dataTable.Columns.Add(PropertyNames.Icon);
                    dataTable.Columns.Add(PropertyNames.ListType);
                    dataTable.Columns.Add(PropertyNames.ListTemplateId);
                    dataTable.Columns.Add(PropertyNames.Version);
                    dataTable.Columns.Add(PropertyNames.CreatedDateUtc, typeof(DateTime));

                    foreach (var accelerator in accelerators)
                    {
                        var row = dataTable.NewRow();
                        row[PropertyNames.Id] = accelerator.Id;
                        row[PropertyNames.Name] = accelerator.Name;
                        row[PropertyNames.Vendor] = accelerator.Vendor;
                        row[PropertyNames.ListType] = accelerator.ListType;
                        row[PropertyNames.ListTemplateId] = accelerator.TemplateTypeId;
                        row[PropertyNames.Icon] = accelerator.Icon;
                        row[PropertyNames.Version] = accelerator.Version;
                        // The value is turned into text and parsed back, so whatever type the
                        // client returns is accepted if its text parses as a date; text that does
                        // not parse throws FormatException and fails the request.
                        row[PropertyNames.CreatedDateUtc] = DateTime.Parse(accelerator.CreatedDateUtc.ToString());
                        dataTable.Rows.Add(row);
                    }
                    broker.ServicePackage.ResultTable = dataTable;
                }
            }
        }

        /// <summary>
        /// Reads one accelerator by AppId and returns at most one row, flattening up to three image
        /// sets into numbered columns.
        /// </summary>
        private static void GetDetails(AcceleratorService broker, ServiceObject serviceObject, Uri baseUri, string thumbPrint, string cdnEndPoint)
        {
            using (WindowsIdentity.Impersonate(System.IntPtr.Zero))
            using (var acceleratorClient = new SourceCode.SharePoint.Accelerators.Client(baseUri, thumbPrint))
            {
                int appId = 0;
                // The literal "AppId" is the same key as PropertyNames.ApplicationId; a missing
                // value throws ArgumentException before any client call is made.
                if (!serviceObject.TryGetPropertyValue<int>("AppId", out appId))
                {
                    throw new ArgumentException(string.Format(Resources.ErrorPropertyNotFound, PropertyNames.ApplicationId));
                }
                SourceCode.SharePoint.Accelerators.AcceleratorDetail accelerator = acceleratorClient.GetAcceleratorDetails(appId);
                using (var dataTable = new DataTable())
                {
                    dataTable.Locale = CultureInfo.InvariantCulture;
                    dataTable.Columns.Add(PropertyNames.Id);
                    dataTable.Columns.Add(PropertyNames.Name);
                    dataTable.Columns.Add(PropertyNames.Description);
                    dataTable.Columns.Add(PropertyNames.Vendor);
                    dataTable.Columns.Add(PropertyNames.IconUrl);
                    dataTable.Columns.Add(PropertyNames.ListType);
                    dataTable.Columns.Add(PropertyNames.CreatedDateUtc, typeof(DateTime));
                    dataTable.Columns.Add(PropertyNames.ImageThumb1);
                    dataTable.Columns.Add(PropertyNames.ImageLarge1);
                    dataTable.Columns.Add(PropertyNames.ImageMax1);
                    dataTable.Columns.Add(PropertyNames.ImageThumb2);
                    dataTable.Columns.Add(PropertyNames.ImageLarge2);
                    dataTable.Columns.Add(PropertyNames.ImageMax2);
                    dataTable.Columns.Add(PropertyNames.ImageThumb3);
                    dataTable.Columns.Add(PropertyNames.ImageLarge3);
                    dataTable.Columns.Add(PropertyNames.ImageMax3);

                    // A null detail still yields the table with all its columns but no rows.
                    if (accelerator != null)
                    {
                        // The CDN endpoint must be an absolute URI. It is parsed only here, after
                        // a detail has been found.
                        var cdnBaseUri = new Uri(cdnEndPoint);
                        var row = dataTable.NewRow();
                        row[PropertyNames.Id] = accelerator.Id;
                        row[PropertyNames.Name] = accelerator.Name;
                        row[PropertyNames.Description] = accelerator.Description;
                        row[PropertyNames.Vendor] = accelerator.Vendor;
                        // Relative paths resolve against the CDN base by standard URI rules: a
                        // base ending .../apps/ with icon 7/icon.png gives .../apps/7/icon.png.
                        // Without the trailing slash, the last base segment (apps) would be
                        // replaced.
                        row[PropertyNames.IconUrl] = accelerator.Icon == null ? string.Empty : new Uri(cdnBaseUri, accelerator.Icon).ToString();
                        row[PropertyNames.ListType] = accelerator.ListType;
                        row[PropertyNames.CreatedDateUtc] = accelerator.CreatedDateUtc;

                        // i runs from 1 to 3 and picks image i-1, so only the first three images
                        // are used. With two images, sets 1 and 2 are filled and ImageThumb3,
                        // ImageLarge3 and ImageMax3 stay empty.
                        for (int i = 1; i < 4; i++)
                        {
                            if (i - 1 < accelerator.Images.Count())
                            {
                                // Column names are composed from the base constant and the index
                                // (ImageThumb plus 2 gives ImageThumb2), so they must match the
                                // numbered constants in PropertyNames.
                                row[$"{PropertyNames.ImageThumb}{i.ToString()}"] = new Uri(cdnBaseUri, accelerator.Images[i - 1].ImageThumb);
                                row[$"{PropertyNames.ImageLarge}{i.ToString()}"] = new Uri(cdnBaseUri, accelerator.Images[i - 1].ImageLarge);
                                row[$"{PropertyNames.ImageMax}{i.ToString()}"] = new Uri(cdnBaseUri, accelerator.Images[i - 1].ImageMax);
                            }
                        }

                        dataTable.Rows.Add(row);
                    }
                    broker.ServicePackage.ResultTable = dataTable;
                }
            }
        }

        /// <summary>
        /// Applies the same three-set flattening as GetDetails but to the image list alone. An
        /// empty list still produces one row with all columns empty.
        /// </summary>
        private static void GetImages(AcceleratorService broker, ServiceObject serviceObject, Uri baseUri, string thumbPrint, string cdnEndPoint)
        {
            using (WindowsIdentity.Impersonate(System.IntPtr.Zero))
            using (var acceleratorClient = new SourceCode.SharePoint.Accelerators.Client(baseUri, thumbPrint))
            {
                var appId = 0;
                // Reads AppId through the constant; this is the same key GetDetails uses as a
                // literal.
                if (!serviceObject.TryGetPropertyValue<int>(PropertyNames.ApplicationId, out appId))
                {
                    throw new ArgumentException(string.Format(Resources.ErrorPropertyNotFound, PropertyNames.ApplicationId));
                }
                // ToList materialises the images once, so the Count and indexing below work on a
                // list.
                List<SourceCode.SharePoint.Accelerators.AcceleratorImage> images = acceleratorClient.GetAcceleratorImages(appId).ToList();
                using (var dataTable = new DataTable())
                {
                    dataTable.Locale = CultureInfo.InvariantCulture;
                    dataTable.Columns.Add(PropertyNames.ImageThumb1);
                    dataTable.Columns.Add(PropertyNames.ImageLarge1);
                    dataTable.Columns.Add(PropertyNames.ImageMax1);
                    dataTable.Columns.Add(PropertyNames.ImageThumb2);
                    dataTable.Columns.Add(PropertyNames.ImageLarge2);
                    dataTable.Columns.Add(PropertyNames.ImageMax2);
                    dataTable.Columns.Add(PropertyNames.ImageThumb3);
                    dataTable.Columns.Add(PropertyNames.ImageLarge3);
                    dataTable.Columns.Add(PropertyNames.ImageMax3);

                    if (images != null)
                    {
                        var cdnBaseUri = new Uri(cdnEndPoint);
                        var row = dataTable.NewRow();
                        for (int i = 1; i < 4; i++)
                        {
                            if (images != null && i - 1 < images.Count())
                            {
                                row[$"{PropertyNames.ImageThumb}{i.ToString()}"] = new Uri(cdnBaseUri, images[i - 1].ImageThumb);
                                row[$"{PropertyNames.ImageLarge}{i.ToString()}"] = new Uri(cdnBaseUri, images[i - 1].ImageLarge);
                                row[$"{PropertyNames.ImageMax}{i.ToString()}"] = new Uri(cdnBaseUri, images[i - 1].ImageMax);
                            }
                        }

                        dataTable.Rows.Add(row);
                    }
                    broker.ServicePackage.ResultTable = dataTable;
                }
            }
        }

        /// <summary>
        /// Unlike the other client handlers, this one creates the client under the caller's
        /// identity and reverts to the process identity only around the Download call.
        /// </summary>
        private static void Download(AcceleratorService broker, ServiceObject serviceObject, Uri baseUri, string thumbPrint)
        {
            using (var acceleratorClient = new SourceCode.SharePoint.Accelerators.Client(baseUri, thumbPrint))
            {
                var appId = 0;
                if (!serviceObject.TryGetPropertyValue<int>(PropertyNames.ApplicationId, out appId))
                {
                    throw new ArgumentException(string.Format(Resources.ErrorPropertyNotFound, nameof(appId)));
                }
                var appData = string.Empty;
                using (WindowsIdentity.Impersonate(System.IntPtr.Zero))
                {
                    // The file content comes back through the out parameter.
                    acceleratorClient.Download(appId, out appData);
                }
                using (var dataTable = new DataTable())
                {
                    dataTable.Locale = CultureInfo.InvariantCulture;
                    dataTable.Columns.Add(PropertyNames.AppData);
                    var row = dataTable.NewRow();
                    // Only non-blank content is converted with ToSmartObjectFileFormat; blank or
                    // whitespace content stores null. One row is returned either way.
                    row[PropertyNames.AppData] = string.IsNullOrWhiteSpace(appData) ? null : appData.ToSmartObjectFileFormat();
                    dataTable.Rows.Add(row);
                    broker.ServicePackage.ResultTable = dataTable;
                }
            }
        }

        /// <summary>
        /// Builds the runtime URL of a deployment session's default page: the default SmartForms
        /// Runtime URL field value, then /Runtime/Form/ or /Runtime/View/, then the encoded page
        /// name.
        /// </summary>
        private static void GetEndPointUri(AcceleratorService broker, ServiceObject serviceObject)
        {
            var defaultFormUrl = string.Empty;
            string definitionFriendlyType = string.Empty;
            string sessionName = null;
            if (!serviceObject.TryGetPropertyValue<string>(PropertyNames.SessionName, out sessionName))
            {
                throw new ArgumentException(string.Format(Resources.ErrorPropertyNotFound, PropertyNames.SessionName));
            }

            // The connection uses the current session's connection string when a session cookie
            // exists. Otherwise it uses the HostServer connection string from the application
            // configuration.
            using (var manager = new PackageDeploymentManager())
            using (var connection = manager.CreateConnection())
            {
                var connectionString = string.Empty;
                var sessionCookie = broker.ServiceMarshall.GetSessionManagerContext().CurrentSessionCookie;
                if (!string.IsNullOrWhiteSpace(sessionCookie))
                {
                    connectionString = broker.ServiceMarshall.GetSecurityManagerContext().GetSessionConnectionString(sessionCookie);
                }
                else
                {
                    connectionString = ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString;
                }
                connection.Open(connectionString);

                // throwError is false, so OpenSession returns null here instead of throwing when
                // no session is opened.
                using (var session = OpenSession(manager, sessionName, false))
                {
                    // get the field entity for SmartForms Runtime URL
                    // this will help us to load on the set IsDefault property
                    var envFieldsResult = session.FindItems(QueryItemOptions.Create(new TypeRef("*", "urn:SourceCode/EnvironmentSettings/Fields", new TypeRef("SmartForms Runtime URL", "urn:SourceCode/EnvironmentSettings", new TypeRef("Field",
"urn:SourceCode/EnvironmentSettings")))));
                    // The query finds fields of the SmartForms Runtime URL environment field type.
                    // Having none is an error, because no base URL could be chosen.
                    var envFields = envFieldsResult.Result;
                    if (envFields == null || !envFields.Any())
                    {
                        throw new Exception(Resources.ErrorNoDefaultEnvField);
                    }
                    // The first field whose IsDefault is true and whose FieldValue is a Property
                    // supplies the base URL. If no field qualifies, defaultFormUrl stays empty and
                    // the URI starts with the runtime path.
                    foreach (var field in envFields)
                    {
                        var isDefault = session.GetItem(GetItemOptions.Create(new PropertyRef(field, "IsDefault", new TypeRef(DataType.Bool)))).Result;
                        if (isDefault != null && isDefault is Property && (bool) ((Property) isDefault).Value.GetValueRefFromReference().Value == true)
                        {
                            var fieldValue = session.GetItem(GetItemOptions.Create(new PropertyRef(field, "FieldValue", new TypeRef(DataType.NVarChar)))).Result;
                            if (fieldValue != null && fieldValue is Property)
                            {
                                defaultFormUrl = ((Property) fieldValue).Value.GetValueRefFromReference().Value.ToString();
                                break;
                            }
                        }
                    }
                    var model = session.Model;
                    // The DefaultPage model property is tried first and the lowercase defaultPage
                    // key second. With neither set, the method returns without assigning any
                    // ResultTable.
                    var defaultPageId = model.ModelProperties["DefaultPage"];
                    if (string.IsNullOrWhiteSpace(defaultPageId))
                    {
                        defaultPageId = model.ModelProperties["defaultPage"];
                    }
                    if (string.IsNullOrWhiteSpace(defaultPageId))
                    {
                        return;
                    }

                    var defaultPage = 0u;
                    // DefaultPage may hold a numeric model item id or a namespaced name. A name is
                    // split into name and root namespace, looked up in the model, and the first
                    // match's Id is used.
                    if (!uint.TryParse(defaultPageId, out defaultPage))
                    {
                        var name = string.Empty;
                        var nameSpace = FormalNamespace.GetRootNamespace(defaultPageId, out name);
                        defaultPage = ((IQueryContext)session.Model).FindItems(QueryItemOptions.Create(new TypeRef(name, nameSpace))).Result.FirstOrDefault().Id;
                    }
                    var complexType = session.Model.GetModelItem<ComplexType>(defaultPage);
                    var complextTypeDisplayName = complexType.DisplayName;
                    // A page inheriting from Form in urn:SourceCode/SmartForms is a form; anything
                    // else is treated as a view. The kind is appended to the display name, so
                    // Orders becomes Orders Form.
                    if (complexType.IsInheritedFrom("Form", "urn:SourceCode/SmartForms"))
                    {
                        definitionFriendlyType = "/Runtime/Form/";
                        complextTypeDisplayName += " " + "Form";
                    }
                    else
                    {
                        definitionFriendlyType = "/Runtime/View/";
                        complextTypeDisplayName += " " + "View";
                    }
                    // The name is escaped with XmlEncode, so a / in it cannot split the URL
                    // segment.
                    var defName = XmlEncode(complexType.Name);
                    using (var dataTable = new DataTable())
                    {
                        dataTable.Locale = CultureInfo.InvariantCulture;
                        dataTable.Columns.Add(PropertyNames.EndpointUri);
                        dataTable.Columns.Add(PropertyNames.DefaultFormName);
                        var row = dataTable.NewRow();
                        // With a default field value R and a form named Order_Entry, the result is
                        // R/Runtime/Form/Order__Entry.
                        row[PropertyNames.EndpointUri] = defaultFormUrl + definitionFriendlyType + defName;
                        row[PropertyNames.DefaultFormName] = complextTypeDisplayName;
                        dataTable.Rows.Add(row);
                        broker.ServicePackage.ResultTable = dataTable;
                    }
                }
            }
        }

        /// <summary>
        /// Opens a session with schema, runtime and model access; this overload is the one
        /// GetEndPointUri uses.
        /// </summary>
        public static ClientSession OpenSession(PackageDeploymentManager manager, string sessionName, bool throwError)
        {
            return OpenSession(manager, OpenSessionOptions.Schema | OpenSessionOptions.Runtime | OpenSessionOptions.Model, sessionName, throwError);
        }

        /// <summary>
        /// Returns null when no session is opened, unless throwError is true, in which case it
        /// throws InvalidOperationException. Any session returned has DisconnectOnClose set.
        /// </summary>
        public static ClientSession OpenSession(PackageDeploymentManager manager, OpenSessionOptions options, string sessionName, bool throwError)
        {
            var session = manager.OpenSession(sessionName, options);
            if (session == null && throwError)
            {
                throw new InvalidOperationException(string.Format(Resources.ErrorSessionNull, sessionName));
            }
            if (session != null)
            {
                session.DisconnectOnClose = true;
            }
            return session;
        }

        /// <summary>
        /// Returns the alternate app count for a vendor type as a single Int_Result row. Although
        /// the schema gives VendorType the same false flag as the Get filters, this handler throws
        /// InvalidOperationException when TryGetPropertyValue reports failure.
        /// </summary>
        private static void GetAlternateAppCount(AcceleratorService broker, ServiceObject serviceObject, Uri baseUri, string thumbPrint)
        {
            using (WindowsIdentity.Impersonate(System.IntPtr.Zero))
            using (var acceleratorClient = new SourceCode.SharePoint.Accelerators.Client(baseUri, thumbPrint))
            {
                // resolve empty properties
                int? vendorType = null;
                if (!serviceObject.TryGetPropertyValue<int?>("VendorType", out vendorType))
                {
                    throw new InvalidOperationException(Resources.ErrorVendorTypeCouldNotBeRetrieved);
                }
                var count = acceleratorClient.GetAlternateAppCount(vendorType);
                using (var dataTable = new DataTable())
                {
                    dataTable.Locale = CultureInfo.InvariantCulture;
                    dataTable.Columns.Add(PropertyNames.Int_Result);
                    var row = dataTable.NewRow();
                    row[PropertyNames.Int_Result] = count;
                    dataTable.Rows.Add(row);
                    broker.ServicePackage.ResultTable = dataTable;
                }
            }
        }

        /// <summary>
        /// Escapes characters one by one: &lt; becomes _3C, &gt; becomes _3E, / becomes _2F and _
        /// is doubled, so a literal underscore cannot be read as the start of an escape. For
        /// example, a_b/c becomes a__b_2Fc, and every other character is copied unchanged.
        /// </summary>
        private static string XmlEncode(string xml)
        {
            var sb = new StringBuilder();
            foreach (var c in xml.ToArray())
            {
                switch (c.ToString())
                {
                    case "<": sb.Append("_3C");
                        break;
                    case ">":
                        sb.Append("_3E");
                        break;
                    case "_":
                        sb.Append("__");
                        break;
                    case "/":
                        sb.Append("_2F");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
