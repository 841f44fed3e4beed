/*
 * Turns a remote template into a service object and a SmartObject on the server, through a single
 * Create method named CreateSubmissionRequest. DescribeServiceObject publishes the static shape:
 * templateID (required) and accountID as inputs, and SmartObjectSystemName as the only return. At
 * run time Execute dispatches on the method name. CreateSubmissionRequest fetches the template,
 * builds its definition with ServiceObjectGenerator.DescribeTemplate, and edits the service
 * instance XML, either replacing the object with the same TemplateID or appending one under a
 * unique name and listing it in a Templates folder. It then saves the XML, generates the
 * SmartObject and writes that SmartObject's name into the result table.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.AssureSign.Clients;
using SourceCode.SmartObjects.Services.AssureSign.Extensions;
using SourceCode.SmartObjects.Services.AssureSign.Helpers;
using SourceCode.SmartObjects.Services.AssureSign.Interfaces;
using SourceCode.SmartObjects.Services.AssureSign.Models;
using SourceCode.SmartObjects.Services.AssureSign.Properties;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.AssureSign.ServiceObjects
{
    internal class ServiceHelper : ServiceObjectBase
    {
        #region Constructors

        /// <summary>
        /// These strings are what the server sees. The description methods and the lookups in
        /// Execute and CreateSubmissionRequest must use the same values, so change them together.
        /// </summary>
        internal const string ServiceObjectName = "ServiceHelper";
        private const string PropTemplateId = "templateID";
        private const string PropAccountId = "accountID";
        private const string PropSmartObjectSystemName = "SmartObjectSystemName";
        private const string MethodCreateSubmissionRequest = "CreateSubmissionRequest";

        public ServiceHelper(ServiceObject svcServiceObject, IServiceContext settings, IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling) : base(svcServiceObject, settings, serviceMarshalling, serverMarshalling)
        {
        }

        #endregion

        #region Service Description

        /// <summary>
        /// Properties are added before methods because AddMethods and its helpers look properties
        /// up by name through svcObj.Properties.
        /// </summary>
        public static ServiceObject DescribeServiceObject()
        {
            var svcServiceObject = new ServiceObject(ServiceObjectName)
            {
                Active = true,
                MetaData =
                {
                    DisplayName = Resources.ServiceHelperObject
                }
            };
            // Records this class's full name under the typeName service key; generated objects
            // store SimpleSubmission's name under the same key instead.
            svcServiceObject.MetaData.ServiceProperties.Add("typeName", typeof(ServiceHelper).FullName);
            AddProperties(svcServiceObject);
            AddMethods(svcServiceObject);
            svcServiceObject.Version = "2.0";
            return svcServiceObject;
        }

        private static void AddMethods(ServiceObject svcObj)
        {
            // Every helper branches on the method name, so a new method needs a branch in each of
            // them or it gets empty validation, inputs and returns.
            svcObj.Methods.Create(new Method(MethodCreateSubmissionRequest)
            {
                MetaData =
                {
                    DisplayName = Resources.ServiceHelperMethodCreateSubmissionRequestLabel,
                    Description = Resources.ServiceHelperMethodCreateSubmissionRequestDescription
                },
                Type = MethodType.Create,
                Validation = GetRequiredProperties(svcObj, MethodCreateSubmissionRequest),
                MethodParameters = GetMethodParameters(MethodCreateSubmissionRequest),
                InputProperties = GetInputProperties(svcObj, MethodCreateSubmissionRequest),
                ReturnProperties = GetReturnProperties(svcObj, MethodCreateSubmissionRequest)
            });
        }

        private static void AddProperties(ServiceObject svcObj)
        {
            svcObj.AddProperty(PropTemplateId, SoType.Text, Resources.TemplateIdLabel, Resources.TemplateIdDescription);
            svcObj.AddProperty(PropAccountId, SoType.Text, Resources.AccountIdLabel, Resources.AccountIdDescription);
            svcObj.AddProperty(PropSmartObjectSystemName, SoType.Text, Resources.SmartObjectSystemNameLabel, Resources.SmartObjectSystemNameDescription);
        }

        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            var returnProperties = new ReturnProperties();
            if (methodName == MethodCreateSubmissionRequest)
            {
                returnProperties.Add(svcObj.Properties[PropSmartObjectSystemName]);
            }
            return returnProperties;
        }

        private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            var inputProperties = new InputProperties();
            if (methodName == MethodCreateSubmissionRequest)
            {
                inputProperties.Add(svcObj.Properties[PropTemplateId]);
                inputProperties.Add(svcObj.Properties[PropAccountId]);
            }
            return inputProperties;
        }

        /// <summary>
        /// Always empty, whatever the name: CreateSubmissionRequest takes no parameters, only
        /// properties.
        /// </summary>
        private static MethodParameters GetMethodParameters(string methodName)
        {
            var methodParameters = new MethodParameters();
            return methodParameters;
        }

        /// <summary>
        /// Only templateID is required; an empty accountID is allowed and leaves the configured
        /// account in use.
        /// </summary>
        private static Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            var requiredProperties = new RequiredProperties();
            var validation = new Validation();
            if (methodName == MethodCreateSubmissionRequest)
            {
                requiredProperties.Add(svcObj.Properties[PropTemplateId]);
            }
            validation.RequiredProperties = requiredProperties;
            return validation;
        }

        #endregion

        #region Service execution

        /// <summary>
        /// An unrecognised method name does no work and returns ResultTable unchanged.
        /// </summary>
        public override DataTable Execute()
        {
            switch (ServiceMethodName)
            {
                case MethodCreateSubmissionRequest:
                    CreateSubmissionRequest();
                    break;
            }
            return ResultTable;
        }
        private void CreateSubmissionRequest()
        {
            var templateId = this.Properties.TryGetValue<string>(PropTemplateId, false);
            var accountId = this.Properties.TryGetValue<string>(PropAccountId, false);

            // The account override is applied to a clone of Settings, not to Settings itself, and
            // only when accountID is non-empty.
            var requestContext = ((ServiceContext)Settings).Clone() as IServiceContext;
            if (!string.IsNullOrEmpty(accountId))
                requestContext.AccountID = accountId;

            IAssureSignClient assureClient = new AssureSignClient(requestContext);
            // A null template throws TemplateNotFoundException, so no XML is edited and no
            // SmartObject is generated for a missing template.
            var template = assureClient.GetTemplate(templateId, "");
            if (template == null)
                ThrowHelper.ThrowGenericException(Errors.TemplateNotFoundException);

            // The GUID two Parent levels up is used as the service instance id for both management
            // servers below.
            var serviceId = ServiceObject.Parent.Parent.Guid;
            var serviceObj = ServiceObjectGenerator.DescribeTemplate(template);
            var server = new ServiceManagementServer();
            using (var connection = server.CreateConnection())
            {
                var connectionString =
                    ServerMarshalling.GetSecurityManagerContext().GetSessionConnectionString(ServerMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                server.Connection.Open(connectionString);

                // The whole instance definition is loaded as XML, edited in memory, and written
                // back in one UpdateServiceInstance call.
                var xmlStr = server.GetServiceInstance(serviceId);
                var doc = new XmlDocument();
                doc.LoadXml(xmlStr);
                // Matches an existing object by its TemplateID service key, so running again for
                // the same template updates that object instead of adding another.
                var serviceObjectNode =
                    doc.SelectSingleNode(string.Format("serviceinstance/serviceobject/objects/object[metadata/service/key[@name='TemplateID'][text()='{0}']]"
                        , template.TemplateID));
                // update existing
                if (serviceObjectNode != null)
                {
                    // Example: a stored version "3" becomes "4". If the attribute does not parse,
                    // TryParse leaves 0 and the new version is "1".
                    int version;
                    int.TryParse(serviceObjectNode.Attributes!["version"].Value, out version);
                    version++;
                    serviceObj.Version = version.ToString();
                }
                // create new
                else
                {
                    // New objects take a name not used by any object already in the instance, as
                    // computed by NameHelper.GetUniqueName.
                    var existingNames = doc.SelectNodes("serviceinstance/serviceobject/objects/object")
                        .Cast<XmlNode>().Select(x => x.Attributes!["name"].InnerText).ToArray();
                    serviceObj.Name = NameHelper.GetUniqueName(existingNames, serviceObj.Name);
                }
                // The object is serialised and reparsed as a fragment of doc, so the resulting
                // node belongs to doc and can be inserted into it.
                var objXml = serviceObj.ToXml();
                var fragment = doc.CreateDocumentFragment();
                fragment.InnerXml = objXml;

                if (serviceObjectNode != null)
                {
                    // Replacing the node in place keeps the object's position among its siblings.
                    serviceObjectNode.ParentNode!.ReplaceChild(fragment.SelectSingleNode("//object")!, serviceObjectNode);
                }
                else
                {
                    doc.SelectSingleNode("serviceinstance/serviceobject/objects")!
                        .AppendChild(fragment.SelectSingleNode("//object")!);
                }

                // The Templates folder is created only when it is absent, starting with empty
                // metadata service and objects elements.
                var folderNode = doc.SelectSingleNode("serviceinstance/servicefolder/folders/folder[@name='Templates']") as XmlElement;
                if (folderNode == null)
                {
                    fragment = doc.CreateDocumentFragment();
                    fragment.InnerXml = "<folder name='Templates'><metadata><display><displayname>Templates</displayname></display><service/></metadata><objects/></folder>";
                    folderNode = doc.SelectSingleNode("serviceinstance/servicefolder/folders")!
                        .AppendChild(fragment.SelectSingleNode("//folder")!) as XmlElement;
                }
                // The folder holds references by name only; the check stops repeated runs from
                // listing the same object twice.
                if (folderNode!.SelectSingleNode($"objects/object[@name='{serviceObj.Name}']") == null)
                {
                    fragment = doc.CreateDocumentFragment();
                    fragment.InnerXml = $"<object name='{serviceObj.Name}'/>";
                    folderNode.SelectSingleNode("objects")!.AppendChild(fragment.SelectSingleNode("//object")!);
                }

                // Before saving, ApiKey from Settings is written into the first settings key
                // flagged isprotectedfield; if no such key exists, the step is skipped.
                var apiKeyNode = doc.SelectSingleNode("serviceinstance/serviceconfig/settings/key[@isprotectedfield='true']");
                if(apiKeyNode != null)
                    apiKeyNode.InnerXml = this.Settings.ApiKey;

                // A false result throws ServiceObjectCreationException, so SmartObject generation
                // runs only after the instance has been saved.
                xmlStr = doc.ToXml();
                if (!server.UpdateServiceInstance(serviceId, xmlStr))
                    ThrowHelper.ThrowGenericException(Errors.ServiceObjectCreationException);
            }

            var soServer = new SmartObjectManagementServer();
            using (var connection = soServer.CreateConnection())
            {
                var connectionString =
                    ServerMarshalling.GetSecurityManagerContext().GetSessionConnectionString(ServerMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                soServer.Connection.Open(connectionString);

                // soExists is true when a SmartObject's serviceobject element names this object,
                // compared case-insensitively. It is passed to GenerateSmartObjects as two
                // opposite flags, so the existing and new cases take different paths.
                var soExists = false;
                var expl = soServer.GetSmartObjects(serviceId);
                if (expl != null && expl.SmartObjects.Count > 0)
                    soExists = expl.SmartObjects.Any(s => string.Equals(s.Metadata.ServiceElements["serviceobject"]?.Value,
                        serviceObj.Name, StringComparison.InvariantCultureIgnoreCase));

                soServer.GenerateSmartObjects(serviceId, !soExists, soExists, false, serviceObj.Name);

                // If no generated SmartObject is found under the object name, control falls
                // through to SmartObjectCreationException.
                var soInfo = soServer.GetGeneratedSmartObject(serviceId, serviceObj.Name);
                if (soInfo != null)
                {
                    // The result table is initialised before the single row is added and bound
                    // afterwards; the return skips the throw below.
                    ServiceObject.Properties.InitResultTable();

                    var newRow = ResultTable.NewRow();
                    newRow.SetValue(PropSmartObjectSystemName, soInfo.Name);
                    ResultTable.Rows.Add(newRow);

                    ServiceObject.Properties.BindPropertiesToResultTable();
                    return;
                }
                ThrowHelper.ThrowGenericException(Errors.SmartObjectCreationException);
            }
        }

        #endregion
    }
}
