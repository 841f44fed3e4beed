/*
 * Declares the two methods of the site template service object. Create returns a new list holding
 * GetSiteTemplates, a List method, and GetSiteTemplate, a Read method; both return all ten site
 * template properties. The list method takes every property as an optional input, while the read
 * method requires only Title. The method names, once lowercased, are the keys
 * SiteTemplateExecutionPlanBuilder.Create switches on, so renaming one here needs a matching
 * change there.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteTemplate.Builders
{
    internal class SiteTemplateServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        public IList<Method> Create()
        {
            // Each call builds new Method objects, so callers never share instances.
            return new List<Method>
            {
                CreateGetSiteTemplatesMethod(),
                CreateGetSiteTemplateMethod()
            };
        }

        #region -- Methods --
        private Method CreateGetSiteTemplatesMethod()
        {
            // List marks this as the method that returns many templates; its display name comes
            // from the resource file.
            var method = new Method("GetSiteTemplates")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetSiteTemplates }
            };

            // Every property is an optional input here; in the plan these inputs become the query
            // fields used to filter the templates.
            method.AddInputProperty(PropertyDefinitions.Title);
            method.AddInputProperty(PropertyDefinitions.Name);
            method.AddInputProperty(PropertyDefinitions.Description);
            method.AddInputProperty(PropertyDefinitions.DisplayCategory);
            method.AddInputProperty(PropertyDefinitions.Id);
            method.AddInputProperty(PropertyDefinitions.ImageUrl);
            method.AddInputProperty(PropertyDefinitions.IsHidden);
            method.AddInputProperty(PropertyDefinitions.IsRootWebOnly);
            method.AddInputProperty(PropertyDefinitions.IsSubWebOnly);
            method.AddInputProperty(PropertyDefinitions.Creatable);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.DisplayCategory);
            method.AddReturnProperty(PropertyDefinitions.Id);
            method.AddReturnProperty(PropertyDefinitions.ImageUrl);
            method.AddReturnProperty(PropertyDefinitions.IsHidden);
            method.AddReturnProperty(PropertyDefinitions.IsRootWebOnly);
            method.AddReturnProperty(PropertyDefinitions.IsSubWebOnly);
            method.AddReturnProperty(PropertyDefinitions.Creatable);

            return method;
        }

        private Method CreateGetSiteTemplateMethod()
        {
            // Read marks the lookup that returns a single template.
            var method = new Method("GetSiteTemplate")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.label_GetSiteTemplate }
            };

            // Title is required because the plan reads it with
            // ServiceObjectHelper.GetPropertyValue and passes it to the by-title command; no other
            // input is declared.
            method.AddInputProperty(PropertyDefinitions.Title, required: true);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.DisplayCategory);
            method.AddReturnProperty(PropertyDefinitions.Id);
            method.AddReturnProperty(PropertyDefinitions.ImageUrl);
            method.AddReturnProperty(PropertyDefinitions.IsHidden);
            method.AddReturnProperty(PropertyDefinitions.IsRootWebOnly);
            method.AddReturnProperty(PropertyDefinitions.IsSubWebOnly);
            method.AddReturnProperty(PropertyDefinitions.Creatable);

            return method;
        }
        #endregion
    }
}
