/*
 * Fills in the description of one service object by changing a ServiceObject passed in from
 * outside. AddProperties appends a fixed run of property definitions taken from
 * PropertyDefinitions. AddMethods appends whatever list the K2AppServiceObjectMethodBuilder,
 * created once in the constructor, returns from Create. The operation context, settings and logger
 * go straight to ServiceObjectBuilderBase, together with the definition that identifies this
 * object, and neither override reads them.
 */
using Microsoft.SharePoint.Client;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Builders
{
    /// <summary>
    /// Describes the single application service object: its fixed property list and the methods
    /// from K2AppServiceObjectMethodBuilder, with the base class given the
    /// VelvaDexerviceObject definition.
    /// </summary>
    internal class K2AppServiceObjectBuilder : ServiceObjectBuilderBase
    {
        /// <summary>
        /// The one method builder for this instance. It is set in the constructor and used again on
        /// each AddMethods call, so changes to the method set belong in that builder rather than
        /// here.
        /// </summary>
        private K2AppServiceObjectMethodBuilder _k2AppServiceObjectMethodBuilder;

        /// <summary>
        /// Forwards the context, settings and logger to the base and adds the fixed
        /// VelvaDexerviceObject definition. The caller cannot choose the definition.
        /// </summary>
        internal K2AppServiceObjectBuilder(IOperationContext operationContext, Configuration serviceSettings, ILogger logger) :
            base(operationContext, serviceSettings, logger, ManagementServiceObjectDefinitions.VelvaDexerviceObject)
        {
            _k2AppServiceObjectMethodBuilder = new K2AppServiceObjectMethodBuilder();
        }

        /// <summary>
        /// Adds 62 property definitions in the order written, one AddProperty call each. None of
        /// them depends on the constructor arguments or the requested method, so every instance
        /// describes the same property set. A plan that reads or writes a property only finds it if
        /// that property is added here.
        /// </summary>
        public override void AddProperties(ServiceObject serviceObject)
        {
            // The URL and list-identity properties come first, followed by form, settings and
            // list-detail properties. Moving a line changes only the order in which properties are
            // added.
            serviceObject.AddProperty(PropertyDefinitions.RelativeUrl);
            serviceObject.AddProperty(PropertyDefinitions.SubSiteRelativeUrl);
            serviceObject.AddProperty(PropertyDefinitions.ListServerRelativeUrl);
            serviceObject.AddProperty(PropertyDefinitions.K2AppSiteUrl);
            serviceObject.AddProperty(PropertyDefinitions.ListId);
            serviceObject.AddProperty(PropertyDefinitions.Title);
            serviceObject.AddProperty(PropertyDefinitions.NewFormSmOMethodSystemName);
            serviceObject.AddProperty(PropertyDefinitions.EditOrDisplayFormSmOMethodSystemName);
            serviceObject.AddProperty(PropertyDefinitions.LoadActionMethod);
            serviceObject.AddProperty(PropertyDefinitions.FormTitle);
            serviceObject.AddProperty(PropertyDefinitions.SmartFormsRuntimeUrl);
            serviceObject.AddProperty(PropertyDefinitions.SolutionDesigners);
            serviceObject.AddProperty(PropertyDefinitions.SolutionParticipants);
            serviceObject.AddProperty(PropertyDefinitions.SmartFormsRuntimeFieldName);
            serviceObject.AddProperty(PropertyDefinitions.SmartFormsDesignerFieldName);
            serviceObject.AddProperty(PropertyDefinitions.ApplicationFullControl);
            serviceObject.AddProperty(PropertyDefinitions.FormsBaseUrl);
            serviceObject.AddProperty(PropertyDefinitions.ApplicationVersion);
            serviceObject.AddProperty(PropertyDefinitions.SettingsListExists);
            serviceObject.AddProperty(PropertyDefinitions.SharePointServerVersion);
            serviceObject.AddProperty(PropertyDefinitions.ListBaseType);
            serviceObject.AddProperty(PropertyDefinitions.DefaultContentTypeName);
            serviceObject.AddProperty(PropertyDefinitions.FormsUrlXml);
            serviceObject.AddProperty(PropertyDefinitions.NewFormUrl);
            serviceObject.AddProperty(PropertyDefinitions.EditFormUrl);
            serviceObject.AddProperty(PropertyDefinitions.DisplayFormUrl);
            serviceObject.AddProperty(PropertyDefinitions.ListAttachmentsEnabled);
            serviceObject.AddProperty(PropertyDefinitions.ListEntityTypeName);
            serviceObject.AddProperty(PropertyDefinitions.ListParentWebUrl);
            serviceObject.AddProperty(PropertyDefinitions.ParentWebTitle);
            serviceObject.AddProperty(PropertyDefinitions.ListRelationshipType);
            serviceObject.AddProperty(PropertyDefinitions.ListContentTypeName); 
            serviceObject.AddProperty(PropertyDefinitions.ListContentTypeId);
            serviceObject.AddProperty(PropertyDefinitions.ListIsDefaultContentType);
            serviceObject.AddProperty(PropertyDefinitions.ListContentTypesEnabled);    
            serviceObject.AddProperty(PropertyDefinitions.ListTemplate);
            serviceObject.AddProperty(PropertyDefinitions.ListSchemaHash);
            // The user and group id properties and the K2 label, FQN and mail properties are all
            // added to the same object as the list and form properties. Every method returned by
            // the method builder is described against this one shared property set.
            serviceObject.AddProperty(PropertyDefinitions.UserIds);
            serviceObject.AddProperty(PropertyDefinitions.GroupIds);
            serviceObject.AddProperty(PropertyDefinitions.HostServerConnectionString);
            serviceObject.AddProperty(PropertyDefinitions.K2Label);
            serviceObject.AddProperty(PropertyDefinitions.K2FQN);
            serviceObject.AddProperty(PropertyDefinitions.K2Mail);
            serviceObject.AddProperty(PropertyDefinitions.SmartObjectSystemName);
            serviceObject.AddProperty(PropertyDefinitions.GuidId);
            serviceObject.AddProperty(PropertyDefinitions.MethodDefinitionXml);
            serviceObject.AddProperty(PropertyDefinitions.ServiceObjectXml);
            serviceObject.AddProperty(PropertyDefinitions.RootFolderName);
            serviceObject.AddProperty(PropertyDefinitions.IgnoreMissingList);
            serviceObject.AddProperty(PropertyDefinitions.UnsupportedContentTypes);
            serviceObject.AddProperty(PropertyDefinitions.IsFormsGenerationSupported);
            serviceObject.AddProperty(PropertyDefinitions.JsonResult);
            serviceObject.AddProperty(PropertyDefinitions.FieldInternalName);
            serviceObject.AddProperty(PropertyDefinitions.RootSiteUrl);
            // Result and JsonResult are ordinary entries in the same list, added the same way as
            // the input-side properties above them.
            serviceObject.AddProperty(PropertyDefinitions.Result);
            serviceObject.AddProperty(PropertyDefinitions.SiteCollectionUrl);
            serviceObject.AddProperty(PropertyDefinitions.K2Url);
            serviceObject.AddProperty(PropertyDefinitions.CheckK2Url);
            serviceObject.AddProperty(PropertyDefinitions.DefaultServer);
            serviceObject.AddProperty(PropertyDefinitions.ServerRelativeUrl);
            serviceObject.AddProperty(PropertyDefinitions.AppProductId);
            // The last addition. New properties can go anywhere in the sequence, since each call
            // is independent of the others.
            serviceObject.AddProperty(PropertyDefinitions.SiteCollectionAutoActivate);
        }

        /// <summary>
        /// Gets the whole method list from the builder and adds it to the object in one call, after
        /// the builder has returned it. Adding, removing or renaming a method happens in
        /// K2AppServiceObjectMethodBuilder, not in this override.
        /// </summary>
        public override void AddMethods(ServiceObject serviceObject)
        {
            IList<Method> methods = _k2AppServiceObjectMethodBuilder.Create();
            serviceObject.AddMethods(methods);
        }
    }
}
