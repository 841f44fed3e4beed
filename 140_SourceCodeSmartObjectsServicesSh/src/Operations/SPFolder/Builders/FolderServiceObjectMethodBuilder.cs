/*
 * Builds the thirteen folder-related SmartObject service method definitions from a set of field
 * properties supplied at construction. Create calls one private builder per method and returns the
 * results in a fixed order. Each builder names its method, sets its MethodType and a resource
 * display name, calls AddDynamicParameters, then attaches input and return properties. Properties
 * looked up by name in the stored list ("Folder", "LinkToItem") are mixed with shared ones from
 * PropertyDefinitions. If a name a builder needs is missing from that list, the builder throws
 * ArgumentException, and Create then returns no list at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Builders
{
    /// <summary>
    /// The class and its constructor are internal, so instances are made inside this assembly and
    /// their result is reached through the interface's Create.
    /// </summary>
    internal class FolderServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        /// <summary>
        /// Snapshot of the field properties taken once in the constructor. It is assigned only
        /// there, and every builder searches it by name.
        /// </summary>
        private IList<Property> _fieldServiceProperties;

        /// <summary>
        /// fieldServiceProperties needs to hold at least Folder and LinkToItem, but nothing checks
        /// this here. A missing name only surfaces as an exception when Create runs.
        /// </summary>
        internal FolderServiceObjectMethodBuilder(IEnumerable<Property> fieldServiceProperties)
        {
            // ToList enumerates the argument once into a new list, so a lazy query is not re-run
            // on each lookup and later changes to the source sequence are not seen. A null
            // argument makes ToList throw ArgumentNullException, and the Property objects
            // themselves are shared references rather than copies.
            _fieldServiceProperties = fieldServiceProperties.ToList();
        }

        /// <summary>
        /// Each call builds fresh Method instances, so one call's results can be changed without
        /// affecting a later call. The builders run inside the collection initializer, so the first
        /// one that throws stops Create before any list is returned.
        /// </summary>
        public IList<Method> Create()
        {
            // The order here is the order of the returned list: transfer methods first, then basic
            // folder operations, then the permission methods.
            var methods = new List<Method>()
            {
                BuildRecycleFolderMethod(),
                BuildRestoreFolderMethod(),
                BuildCopyFolderMethod(),
                BuildMoveFolderMethod(),

                BuildGetFoldersMethod(),
                BuildCreateFolderMethod(),
                BuildRenameFolderMethod(),
                BuildDeleteFolderMethod(),

                BuildAddGroupOrUserPermissionsToFolderMethod(),
                BuildRemoveGroupOrUserPermissionsFromFolderMethod(),
                BuildStopInheritingPermissionsFromFolderMethod(),
                BuildDeleteUniquePermissionsFromFolderMethod(),
                BuildGetPermissionsOnFolderMethod()
            };

            return methods;
        }

        /// <summary>
        /// RecycleFolder takes the folder and returns RecycleBinItemId. RestoreFolder takes that
        /// same shared definition as its only input, so the value returned here can be passed back
        /// to restore the folder.
        /// </summary>
        private Method BuildRecycleFolderMethod()
        {
            var method = new Method("RecycleFolder")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_RecycleFolder
                }
            };
            method.AddDynamicParameters();

            // A null result means the name is absent from the field list. The null check turns
            // that into an ArgumentException whose message is formatted from the resource string
            // with the missing property name.
            var p_Folder = _fieldServiceProperties.GetPropertyByName("Folder");
            if (p_Folder != null)
                method.AddInputProperty(p_Folder, true);
            else
                throw new ArgumentException(string.Format(Properties.Resources.error_ServiceObjectPropertyNotFound,
                    "Folder"));

            method.AddReturnProperty(PropertyDefinitions.RecycleBinItemId);

            return method;
        }

        /// <summary>
        /// RestoreFolder never reads the field list, so it is the one builder here that cannot
        /// throw the missing-property exception.
        /// </summary>
        private Method BuildRestoreFolderMethod()
        {
            var method = new Method("RestoreFolder")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_RestoreRecycleBinFolder
                }
            };
            method.AddDynamicParameters();

            method.AddInputProperty(PropertyDefinitions.RecycleBinItemId, true);

            return method;
        }

        /// <summary>
        /// CopyFolder and MoveFolder build identical parameter sets and differ only in method name
        /// and display name. Keep them in step if both should go on accepting the same inputs.
        /// </summary>
        private Method BuildCopyFolderMethod()
        {
            var method = new Method("CopyFolder")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_CopyFolder
                }
            };
            method.AddDynamicParameters();

            var p_SrcFolder = _fieldServiceProperties.GetPropertyByName("Folder");
            if (p_SrcFolder != null)
                method.AddInputProperty(p_SrcFolder, true);
            else
                throw new ArgumentException(string.Format(Properties.Resources.error_ServiceObjectPropertyNotFound,
                    "Folder"));

            // The boolean passed to AddInputProperty is true for the source folder, destination
            // site URL and destination list title. It is false for the destination folder path,
            // overwrite-or-update-version and ignore-conflicts inputs.
            method.AddInputProperty(PropertyDefinitions.DestinationSiteUrl, true);
            method.AddInputProperty(PropertyDefinitions.DestinationListTitle, true);
            method.AddInputProperty(PropertyDefinitions.DestinationFolderPath, false);
            method.AddInputProperty(PropertyDefinitions.OverwriteOrUpdateVersion, false);
            method.AddInputProperty(PropertyDefinitions.IgnoreConflicts, false);

            // LinkToItem must also be present. If it is missing, the exception is thrown after the
            // inputs have already been added, and this partly built method is discarded.
            var p_LinkToItem = _fieldServiceProperties.GetPropertyByName("LinkToItem");
            if (p_LinkToItem != null)
                method.AddReturnProperty(p_LinkToItem);
            else
                throw new ArgumentException(string.Format(Properties.Resources.error_ServiceObjectPropertyNotFound,
                    "LinkToItem"));

            return method;
        }

        /// <summary>
        /// Has the same shape as CopyFolder: an Execute type, the folder plus the destination
        /// inputs with the same flags, and LinkToItem as the return.
        /// </summary>
        private Method BuildMoveFolderMethod()
        {
            var method = new Method("MoveFolder")
            {
                Type = MethodType.Execute,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_MoveFolder
                }
            };
            method.AddDynamicParameters();

            var p_SrcFolder = _fieldServiceProperties.GetPropertyByName("Folder");
            if (p_SrcFolder != null)
                method.AddInputProperty(p_SrcFolder, true);
            else
                throw new ArgumentException(string.Format(Properties.Resources.error_ServiceObjectPropertyNotFound,
                    "Folder"));

            method.AddInputProperty(PropertyDefinitions.DestinationSiteUrl, true);
            method.AddInputProperty(PropertyDefinitions.DestinationListTitle, true);
            method.AddInputProperty(PropertyDefinitions.DestinationFolderPath, false);
            method.AddInputProperty(PropertyDefinitions.OverwriteOrUpdateVersion, false);
            method.AddInputProperty(PropertyDefinitions.IgnoreConflicts, false);

            var p_LinkToItem = _fieldServiceProperties.GetPropertyByName("LinkToItem");
            if (p_LinkToItem != null)
                method.AddReturnProperty(p_LinkToItem);
            else
                throw new ArgumentException(string.Format(Properties.Resources.error_ServiceObjectPropertyNotFound,
                    "LinkToItem"));

            return method;
        }

        /// <summary>
        /// GetFolders is a List method that takes no Folder input from the field list. It returns
        /// LinkToItem together with a Folder property taken from PropertyDefinitions rather than
        /// from the field list.
        /// </summary>
        private Method BuildGetFoldersMethod()
        {
            var method = new Method("GetFolders")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetFolders
                }
            };
            method.AddDynamicParameters();

            var p_LinkToItem = _fieldServiceProperties.GetPropertyByName("LinkToItem");
            if (p_LinkToItem != null)
                method.AddReturnProperty(p_LinkToItem);
            else
                throw new ArgumentException(string.Format(Properties.Resources.error_ServiceObjectPropertyNotFound,
                    "LinkToItem"));
            method.AddReturnProperty(PropertyDefinitions.Folder);

            return method;
        }

        /// <summary>
        /// A Create-type method with the folder as input and LinkToItem as return, so both names
        /// must be present in the field list.
        /// </summary>
        private Method BuildCreateFolderMethod()
        {
            var method = new Method("CreateFolder")
            {
                Type = MethodType.Create,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_CreateFolder
                }
            };
            method.AddDynamicParameters();

            var p_Folder = _fieldServiceProperties.GetPropertyByName("Folder");
            if (p_Folder != null)
                method.AddInputProperty(p_Folder, true);
            else
                throw new ArgumentException(string.Format(Properties.Resources.error_ServiceObjectPropertyNotFound,
                    "Folder"));

            var p_LinkToItem = _fieldServiceProperties.GetPropertyByName("LinkToItem");
            if (p_LinkToItem != null)
                method.AddReturnProperty(p_LinkToItem);
            else
                throw new ArgumentException(string.Format(Properties.Resources.error_ServiceObjectPropertyNotFound,
                    "LinkToItem"));

            return method;
        }
        /// <summary>
        /// An Update-type rename that takes the folder and the shared NewName input, both passed
        /// true, and returns LinkToItem.
        /// </summary>
        private Method BuildRenameFolderMethod()
        {
            var method = new Method("RenameFolder")
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_RenameFolder
                }
            };
            method.AddDynamicParameters();

            var p_Folder = _fieldServiceProperties.GetPropertyByName("Folder");
            if (p_Folder != null)
                method.AddInputProperty(p_Folder, true);
            else
                throw new ArgumentException(string.Format(Properties.Resources.error_ServiceObjectPropertyNotFound,
                    "Folder"));

            method.AddInputProperty(PropertyDefinitions.NewName, true);

            var p_LinkToItem = _fieldServiceProperties.GetPropertyByName("LinkToItem");
            if (p_LinkToItem != null)
                method.AddReturnProperty(p_LinkToItem);
            else
                throw new ArgumentException(string.Format(Properties.Resources.error_ServiceObjectPropertyNotFound,
                    "LinkToItem"));

            return method;
        }

        /// <summary>
        /// A Delete-type method whose only input is the folder; it adds no return property.
        /// </summary>
        private Method BuildDeleteFolderMethod()
        {
            var method = new Method("DeleteFolder")
            {
                Type = MethodType.Delete,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_DeleteFolder
                }
            };
            method.AddDynamicParameters();

            var p_Folder = _fieldServiceProperties.GetPropertyByName("Folder");
            if (p_Folder != null)
                method.AddInputProperty(p_Folder, true);
            else
                throw new ArgumentException(string.Format(Properties.Resources.error_ServiceObjectPropertyNotFound,
                    "Folder"));

            return method;
        }

        /// <summary>
        /// Grants a permission level to users or groups, with the folder, PermissionLevel and
        /// UsersAndGroups inputs all passed true. The method name string uses the singular
        /// "Permission", while the builder's name is plural.
        /// </summary>
        private Method BuildAddGroupOrUserPermissionsToFolderMethod()
        {
            var method = new Method("AddGroupOrUserPermissionToFolder")
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_AddUserOrGroupPermissionToFolder
                }
            };
            method.AddDynamicParameters();

            var p_Folder = _fieldServiceProperties.GetPropertyByName("Folder");
            if (p_Folder != null)
                method.AddInputProperty(p_Folder, true);
            else
                throw new ArgumentException(string.Format(Properties.Resources.error_ServiceObjectPropertyNotFound,
                    "Folder"));

            method.AddInputProperty(PropertyDefinitions.PermissionLevel, true);
            method.AddInputProperty(PropertyDefinitions.UsersAndGroups, true);

            return method;
        }

        /// <summary>
        /// Besides the folder, removal takes only UsersAndGroups. Unlike the add method, it is
        /// given no permission level.
        /// </summary>
        private Method BuildRemoveGroupOrUserPermissionsFromFolderMethod()
        {
            var method = new Method("RemoveGroupOrUserPermissionFromFolder")
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_RemoveUserOrGroupPermissionFromFolder
                }
            };
            method.AddDynamicParameters();

            var p_Folder = _fieldServiceProperties.GetPropertyByName("Folder");
            if (p_Folder != null)
                method.AddInputProperty(p_Folder, true);
            else
                throw new ArgumentException(string.Format(Properties.Resources.error_ServiceObjectPropertyNotFound,
                    "Folder"));

            method.AddInputProperty(PropertyDefinitions.UsersAndGroups, true);

            return method;
        }
        /// <summary>
        /// This method and DeleteUniquePermissionFromFolder in the next builder are both Update
        /// methods that take just the folder and have no returns. They differ only in name and
        /// display label.
        /// </summary>
        private Method BuildStopInheritingPermissionsFromFolderMethod()
        {
            var method = new Method("StopInheritingPermissionOnFolder")
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_StopInheritingPermissionOnFolder
                }
            };
            method.AddDynamicParameters();

            var p_Folder = _fieldServiceProperties.GetPropertyByName("Folder");
            if (p_Folder != null)
                method.AddInputProperty(p_Folder, true);
            else
                throw new ArgumentException(string.Format(Properties.Resources.error_ServiceObjectPropertyNotFound,
                    "Folder"));

            return method;
        }

        private Method BuildDeleteUniquePermissionsFromFolderMethod()
        {
            var method = new Method("DeleteUniquePermissionFromFolder")
            {
                Type = MethodType.Update,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_DeleteUniquePermissionFromFolder
                }
            };
            method.AddDynamicParameters();

            var p_Folder = _fieldServiceProperties.GetPropertyByName("Folder");
            if (p_Folder != null)
                method.AddInputProperty(p_Folder, true);
            else
                throw new ArgumentException(string.Format(Properties.Resources.error_ServiceObjectPropertyNotFound,
                    "Folder"));

            return method;
        }

        /// <summary>
        /// A List method that returns UsersAndGroupsDisplay and PermissionLevelDisplay, not the
        /// UsersAndGroups and PermissionLevel definitions that the add and remove methods take as
        /// inputs.
        /// </summary>
        private Method BuildGetPermissionsOnFolderMethod()
        {
            var method = new Method("GetPermissionsOnFolder")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Properties.Resources.label_GetPermissionsOnFolder
                }
            };
            method.AddDynamicParameters();

            var p_Folder = _fieldServiceProperties.GetPropertyByName("Folder");
            if (p_Folder != null)
                method.AddInputProperty(p_Folder, true);
            else
                throw new ArgumentException(string.Format(Properties.Resources.error_ServiceObjectPropertyNotFound,
                    "Folder"));
            method.AddReturnProperty(PropertyDefinitions.UsersAndGroupsDisplay);
            method.AddReturnProperty(PropertyDefinitions.PermissionLevelDisplay);

            return method;
        }
    }
}
