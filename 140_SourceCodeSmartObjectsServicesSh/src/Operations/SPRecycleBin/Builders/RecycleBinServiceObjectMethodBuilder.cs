/*
 * Defines the four recycle bin SmartObject methods: reading one item, listing items, deleting one
 * item and restoring one item. Each is named and typed here, and its input and return properties
 * come from shared PropertyDefinitions. The method names must match the lowercased cases in the
 * recycle bin execution plan builder, or no plan will be found for them. Every method accepts
 * SubSiteRelativeUrl, passed with false. GuidId is passed without a second argument on the three
 * single-item methods.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Extensions;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using Property = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Builders
{
    internal class RecycleBinServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        /// <summary>
        /// Methods are returned in the order get, list, delete, restore.
        /// </summary>
        public IList<Method> Create()
        {
            return new List<Method>
            {
                CreateGetRecycleBinItemMethod(),
                CreateGetRecycleBinItemsMethod(),
                CreateDeleteRecycleBinItemMethod(),
                CreateRestoreItemMethod()
            };
        }

        private Method CreateGetRecycleBinItemMethod()
        {
            // A Read method keyed by GuidId that returns the item's id, title, leaf name, deleting
            // user and deletion date.
            var method = new Method("GetRecycleBinItem")
            {
                Type = MethodType.Read,
                MetaData =
                {
                    DisplayName = Resources.label_GetRecycleBinItem
                }
            };
            // SubSiteRelativeUrl is passed with false, while GuidId below uses the extension's
            // default argument; this distinction repeats across the single-item methods.
            method.AddInputProperty(PropertyDefinitions.SubSiteRelativeUrl, false);
            method.AddInputProperty(PropertyDefinitions.GuidId);

            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.LeafName);
            method.AddReturnProperty(PropertyDefinitions.DeletedBy);
            method.AddReturnProperty(PropertyDefinitions.DeletedDate);

            return method;
        }

        private Method CreateGetRecycleBinItemsMethod()
        {
            // A List method whose five returned fields match those of the single-item read.
            var method = new Method("GetRecycleBinItems")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Resources.label_GetRecycleBinItems
                }
            };
            method.AddInputProperty(PropertyDefinitions.SubSiteRelativeUrl, false);
            // Every input here, including GuidId, is passed with false, unlike the single-item
            // methods; the inputs repeat the five returned fields plus the sub-site URL.
            method.AddInputProperty(PropertyDefinitions.GuidId, false);
            method.AddInputProperty(PropertyDefinitions.Title, false);
            method.AddInputProperty(PropertyDefinitions.LeafName, false);
            method.AddInputProperty(PropertyDefinitions.DeletedBy, false);
            method.AddInputProperty(PropertyDefinitions.DeletedDate, false);

            // The return properties are added in the same order as for GetRecycleBinItem, so both
            // methods produce the same column layout.
            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.LeafName);
            method.AddReturnProperty(PropertyDefinitions.DeletedBy);
            method.AddReturnProperty(PropertyDefinitions.DeletedDate);

            return method;
        }

        private Method CreateDeleteRecycleBinItemMethod()
        {
            // A Delete method with inputs only; it identifies the item by GuidId and declares no
            // return properties.
            var method = new Method("DeleteRecycleBinItem")
            {
                Type = MethodType.Delete,
                MetaData =
                {
                    DisplayName = Resources.label_DeleteRecycleBinItem
                }
            };
            method.AddInputProperty(PropertyDefinitions.SubSiteRelativeUrl, false);
            method.AddInputProperty(PropertyDefinitions.GuidId);

            return method;
        }

        private Method CreateRestoreItemMethod()
        {
            // Registered as MethodType.Create, yet the plan builder routes "restoreitem" to the
            // update plan index; like delete, it declares no return properties.
            var method = new Method("RestoreItem")
            {
                Type = MethodType.Create,
                MetaData =
                {
                    DisplayName = Resources.label_RestoreRecycleBinItem
                }
            };
            method.AddInputProperty(PropertyDefinitions.SubSiteRelativeUrl, false);
            method.AddInputProperty(PropertyDefinitions.GuidId);

            return method;
        }
    }
}
