/*
 * Defines the two SmartObject methods of the list template service object. GetListTemplates is a
 * List method that declares fourteen properties as inputs, each with the flag false, and returns
 * the same fourteen. GetListTemplate is a Read method whose only input is Name, declared with
 * true, and it returns those same fourteen. Both methods list their return properties in the same
 * order, so they yield the same columns in the same sequence. Create calls the two private
 * builders and returns the methods in a new list, with the list method first.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.MethodPropertyCollections;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using static SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType;
using Properties = SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Builders
{
    internal class ListTemplateServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        /// <summary>
        /// The order of this list is the order in which ListTemplateServiceObjectBuilder.AddMethods
        /// adds the methods to the service object.
        /// </summary>
        public IList<Method> Create()
        {
            return new List<Method>()
            {
                CreateGetListTemplatesMethod(), CreateGetListTemplateMethod()
            };
        }

        private Method CreateGetListTemplatesMethod()
        {
            // This name is what ListTemplateExecutionPlanBuilder matches after lowercasing.
            // Renaming it here needs the same change in that builder's switch, or its Create
            // throws ArgumentException for the new name.
            var method = new Method("GetListTemplates")
            {
                Type = SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetListTemplates
                }
            };
            // Every property returned below is also declared here as an input, each with false as
            // the second argument, in the same order as the returns.
            method.AddInputProperty(PropertyDefinitions.Name, false);
            method.AddInputProperty(PropertyDefinitions.Description, false);
            method.AddInputProperty(PropertyDefinitions.AllowsFolderCreation, false);
            method.AddInputProperty(PropertyDefinitions.BaseType, false);
            method.AddInputProperty(PropertyDefinitions.FeatureId, false);
            method.AddInputProperty(PropertyDefinitions.Hidden, false);
            method.AddInputProperty(PropertyDefinitions.ImageUrl, false);
            method.AddInputProperty(PropertyDefinitions.InternalName, false);
            method.AddInputProperty(PropertyDefinitions.IsCustomTemplate, false);
            method.AddInputProperty(PropertyDefinitions.ListTemplateTypeKind, false);
            method.AddInputProperty(PropertyDefinitions.OnQuickLaunch, false);
            method.AddInputProperty(PropertyDefinitions.Unique, false);
            method.AddInputProperty(PropertyDefinitions.Creatable, false);
            method.AddInputProperty(PropertyDefinitions.IsLibraryTemplate, false);
            // The returns mirror the inputs one for one; File, which the service object carries,
            // is in neither list.
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.AllowsFolderCreation);
            method.AddReturnProperty(PropertyDefinitions.BaseType);
            method.AddReturnProperty(PropertyDefinitions.FeatureId);
            method.AddReturnProperty(PropertyDefinitions.Hidden);
            method.AddReturnProperty(PropertyDefinitions.ImageUrl);
            method.AddReturnProperty(PropertyDefinitions.InternalName);
            method.AddReturnProperty(PropertyDefinitions.IsCustomTemplate);
            method.AddReturnProperty(PropertyDefinitions.ListTemplateTypeKind);
            method.AddReturnProperty(PropertyDefinitions.OnQuickLaunch);
            method.AddReturnProperty(PropertyDefinitions.Unique);
            method.AddReturnProperty(PropertyDefinitions.Creatable);
            method.AddReturnProperty(PropertyDefinitions.IsLibraryTemplate);

            return method;
        }

        private Method CreateGetListTemplateMethod()
        {
            // Must match the second case in ListTemplateExecutionPlanBuilder once lowercased, as
            // with GetListTemplates above.
            var method = new Method("GetListTemplate")
            {
                MetaData = {
                    DisplayName = Properties.Resources.label_GetListTemplate
                },
                Type = SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType.Read,
            };
            // Name is the only input here and the only one passed true, unlike every input of
            // GetListTemplates.
            method.AddInputProperty(PropertyDefinitions.Name, true);

            // These are the same fourteen return properties, in the same order, as
            // GetListTemplates.
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.AllowsFolderCreation);
            method.AddReturnProperty(PropertyDefinitions.BaseType);
            method.AddReturnProperty(PropertyDefinitions.FeatureId);
            method.AddReturnProperty(PropertyDefinitions.Hidden);
            method.AddReturnProperty(PropertyDefinitions.ImageUrl);
            method.AddReturnProperty(PropertyDefinitions.InternalName);
            method.AddReturnProperty(PropertyDefinitions.IsCustomTemplate);
            method.AddReturnProperty(PropertyDefinitions.ListTemplateTypeKind);
            method.AddReturnProperty(PropertyDefinitions.OnQuickLaunch);
            method.AddReturnProperty(PropertyDefinitions.Unique);
            method.AddReturnProperty(PropertyDefinitions.Creatable);
            method.AddReturnProperty(PropertyDefinitions.IsLibraryTemplate);

            return method;
        }
    }
}
