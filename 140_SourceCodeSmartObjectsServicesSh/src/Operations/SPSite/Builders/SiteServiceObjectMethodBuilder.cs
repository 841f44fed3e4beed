/*
 * Builds the list of method definitions for a site service object. These cover listing, reading,
 * creating, updating and deleting sites and subsites, handling recycle bin items, and managing
 * permissions. Create calls thirteen private factory methods and gathers their results in that
 * order. Each factory builds a new Method with a fixed name, a MethodType and a display name taken
 * from Resources. It then calls AddManagementProperties and adds input and return properties from
 * the shared PropertyDefinitions. The builder holds no fields, so every call returns new,
 * independent Method objects.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Builders
{
    /// <summary>
    /// Supplies the method set as an IList&lt;Method&gt;, one of the builders that implement
    /// IServiceObjectMethodBuilder.
    /// </summary>
    internal class SiteServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        /// <summary>
        /// Returns a new list on each call, with nothing cached. The thirteen entries appear in
        /// initializer order, so adding a method here means writing a factory and listing it.
        /// </summary>
        public IList<Method> Create()
        {
            return new List<Method>()
            {
                CreateGetSubSitesMethod(),
                CreateGetSiteMethod(),
                CreateGetSitesMethod(),
                CreateGetSubSiteMethod(),
                CreateCreateSite(),
                CreateUpdateSiteMethod(),
                CreateDeleteSubSiteMethod(),
                CreateGetRecycleBinItems(),
                CreateDeleteRecycleBinItems(),
                CreateAddPermissionsMethod(),
                CreateRemovePermissionsMethod(),
                CreateDeleteUniquePermissionsMethod(),
                CreateStopInheritingPermissionsMethod()
            };
        }

        /// <summary>
        /// Defines GetSubSites as a List method. Its four inputs are all optional, and
        /// ReturnActivatedSitesOnly is an input only, never returned.
        /// </summary>
        private Method CreateGetSubSitesMethod() 
        {
            // The string passed to the constructor is the method's name. The user-facing label is
            // set separately through MetaData.DisplayName.
            var method = new Method("GetSubSites")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetSubSites }
            };

            // Every factory in this builder calls AddManagementProperties before adding its own
            // input and return properties.
            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            method.AddInputProperty(PropertyDefinitions.GuidId);
            method.AddInputProperty(PropertyDefinitions.Title);
            method.AddInputProperty(PropertyDefinitions.ReturnActivatedSitesOnly);
            
            // Each subsite row returns both RelativeUrl and SubSiteRelativeUrl, along with the
            // absolute Url.
            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.RelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.InheritPermissions);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.SubSiteRelativeUrl);

            return method;
        }

        /// <summary>
        /// Defines GetSite as a Read method with no input properties of its own beyond the
        /// management properties. Unlike the subsite readers it returns WebTemplate and has no
        /// RelativeUrl among its return properties.
        /// </summary>
        private Method CreateGetSiteMethod()
        {
            var method = new Method("GetSite")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.label_GetSite }
            };

            method.AddManagementProperties();
            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.InheritPermissions);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.SubSiteRelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.WebTemplate);

            return method;
        }

        /// <summary>
        /// Defines GetSites as a List method with no input properties of its own. Its returns match
        /// GetSite except that InheritPermissions is left out.
        /// </summary>
        private Method CreateGetSitesMethod() 
        {
            var method = new Method("GetSites")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetSites }
            };

            method.AddManagementProperties();
            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.SubSiteRelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.WebTemplate);

            return method;
        }

        /// <summary>
        /// Defines GetSubSite as a Read method. Its inputs match GetSubSites except that
        /// IgnoreMissingSubSite takes the place of ReturnActivatedSitesOnly, and its return set is
        /// the same as GetSubSites.
        /// </summary>
        private Method CreateGetSubSiteMethod()
        {
            var method = new Method("GetSubSite")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.label_GetSubSite }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            method.AddInputProperty(PropertyDefinitions.GuidId);
            method.AddInputProperty(PropertyDefinitions.Title);
            // IgnoreMissingSubSite is an input only and is not added to the return properties.
            method.AddInputProperty(PropertyDefinitions.IgnoreMissingSubSite);
            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.RelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.InheritPermissions);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.SubSiteRelativeUrl);

            return method;
        }

        /// <summary>
        /// Defines CreateSite as a Create method. It is the only factory here whose inputs include
        /// WebTemplate, InheritPermissions, the three navigation flags and IgnoreIfExist.
        /// </summary>
        private Method CreateCreateSite()
        {
            var method = new Method("CreateSite")
            {
                Type = MethodType.Create,
                MetaData = { DisplayName = Resources.label_CreateSite }
            };

            method.AddManagementProperties();

            // Title and RelativeUrl are passed with required: true. The other inputs keep the
            // default of that parameter in AddInputProperty.
            method.AddInputProperty(PropertyDefinitions.Title, required: true);
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, required: true);
            method.AddInputProperty(PropertyDefinitions.Description);
            method.AddInputProperty(PropertyDefinitions.WebTemplate);
            method.AddInputProperty(PropertyDefinitions.InheritPermissions);
            method.AddInputProperty(PropertyDefinitions.DisplayOnParentQuickLaunch);
            method.AddInputProperty(PropertyDefinitions.DisplayOnParentTopLinkBar);
            method.AddInputProperty(PropertyDefinitions.UseParentTopLinkBar);
            method.AddInputProperty(PropertyDefinitions.IgnoreIfExist);

            // Each of the nine inputs is also returned, along with GuidId, SubSiteRelativeUrl and
            // Url, for twelve return properties in all.
            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.WebTemplate);
            method.AddReturnProperty(PropertyDefinitions.InheritPermissions);
            method.AddReturnProperty(PropertyDefinitions.RelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.SubSiteRelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.DisplayOnParentQuickLaunch);
            method.AddReturnProperty(PropertyDefinitions.DisplayOnParentTopLinkBar);
            method.AddReturnProperty(PropertyDefinitions.UseParentTopLinkBar);
            method.AddReturnProperty(PropertyDefinitions.IgnoreIfExist);

            return method;
        }

        /// <summary>
        /// Defines UpdateSite as an Update method. RelativeUrl is required, and Title and
        /// Description are the only other inputs.
        /// </summary>
        private Method CreateUpdateSiteMethod()
        {
            var method = new Method("UpdateSite")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_UpdateSite }
            };

            method.AddManagementProperties();

            method.AddInputProperty(PropertyDefinitions.RelativeUrl, required: true);
            method.AddInputProperty(PropertyDefinitions.Title);
            method.AddInputProperty(PropertyDefinitions.Description);

            // The returns include GuidId, InheritPermissions and Url, none of which can be given
            // as inputs to this method.
            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.InheritPermissions);
            method.AddReturnProperty(PropertyDefinitions.RelativeUrl);
            method.AddReturnProperty(PropertyDefinitions.Url);

            return method;
        }

        /// <summary>
        /// Defines DeleteSubSite as a Delete method. Its one input, RelativeUrl, is required, and
        /// it defines no return properties.
        /// </summary>
        private Method CreateDeleteSubSiteMethod()
        {
            var method = new Method("DeleteSubSite")
            {
                Type = MethodType.Delete,
                MetaData = { DisplayName = Resources.label_DeleteSubSite }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, required: true);

            return method;
        }

        /// <summary>
        /// Defines GetRecycleBinItems as a List method. The same five properties serve as optional
        /// inputs and as return columns.
        /// </summary>
        private Method CreateGetRecycleBinItems()
        {
            var method = new Method("GetRecycleBinItems")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetRecycleBinItems }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GuidId);
            method.AddInputProperty(PropertyDefinitions.Title);
            method.AddInputProperty(PropertyDefinitions.LeafName);
            method.AddInputProperty(PropertyDefinitions.DeletedBy);
            method.AddInputProperty(PropertyDefinitions.DeletedDate);
            
            method.AddReturnProperty(PropertyDefinitions.GuidId);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.LeafName);
            method.AddReturnProperty(PropertyDefinitions.DeletedBy);
            method.AddReturnProperty(PropertyDefinitions.DeletedDate);

            return method;
        }

        /// <summary>
        /// Defines DeleteRecycleBinItems as a Delete method. It takes the same five optional inputs
        /// as GetRecycleBinItems and defines no return properties.
        /// </summary>
        private Method CreateDeleteRecycleBinItems()
        {
            var method = new Method("DeleteRecycleBinItems")
            {
                Type = MethodType.Delete,
                MetaData = { DisplayName = Resources.label_DeleteRecycleBinItems }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.GuidId);
            method.AddInputProperty(PropertyDefinitions.Title);
            method.AddInputProperty(PropertyDefinitions.LeafName);
            method.AddInputProperty(PropertyDefinitions.DeletedBy);
            method.AddInputProperty(PropertyDefinitions.DeletedDate);

            return method;
        }

        /// <summary>
        /// Builds the method named AddGroupOrUserPermissionToSite. The name differs from the
        /// factory's name, and the method is typed Update rather than Create.
        /// </summary>
        private Method CreateAddPermissionsMethod()
        {
            var method = new Method("AddGroupOrUserPermissionToSite")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_AddPermissionToSite }
            };

            method.AddManagementProperties();
            // RelativeUrl is optional here, while UsersAndGroups and PermissionLevel are both
            // required.
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            method.AddInputProperty(PropertyDefinitions.UsersAndGroups, required: true);
            method.AddInputProperty(PropertyDefinitions.PermissionLevel, required: true);

            return method;
        }

        /// <summary>
        /// Builds RemoveUserOrGroupPermissionFromSite as an Update method. It takes the same inputs
        /// as the add-permission method except PermissionLevel, and it defines no return
        /// properties.
        /// </summary>
        private Method CreateRemovePermissionsMethod()
        {
            var method = new Method("RemoveUserOrGroupPermissionFromSite")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_RemovePermissionFromSite }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.RelativeUrl);
            method.AddInputProperty(PropertyDefinitions.UsersAndGroups, required: true);

            return method;
        }

        /// <summary>
        /// Builds DeleteUniquePermissionsFromSite as an Update method. Unlike the add and remove
        /// permission methods, it marks RelativeUrl as required and takes no UsersAndGroups.
        /// </summary>
        private Method CreateDeleteUniquePermissionsMethod()
        {
            var method = new Method("DeleteUniquePermissionsFromSite")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_DeleteUniquePermissionFromSite }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, required: true);

            return method;
        }

        /// <summary>
        /// Builds StopInheritingPermissionsFromSite as an Update method with the same single
        /// required RelativeUrl input as DeleteUniquePermissionsFromSite. Like that method, it
        /// defines no return properties.
        /// </summary>
        private Method CreateStopInheritingPermissionsMethod()
        {
            var method = new Method("StopInheritingPermissionsFromSite")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_StopInheritingPermissionFromSite }
            };

            method.AddManagementProperties();
            method.AddInputProperty(PropertyDefinitions.RelativeUrl, required: true);

            return method;
        }
    }
}
