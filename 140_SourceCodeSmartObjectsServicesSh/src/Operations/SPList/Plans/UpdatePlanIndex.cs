/*
 * Builds execution plans that change a SharePoint list, or restore one from the recycle bin, out
 * of SmartObject input properties. Each public method reads and checks its inputs and returns an
 * SPExecutionPlan on the shared ClientExecutionPlanContext. The plan first gets the target, which
 * is a list found by id or title or a recycle bin item, and ends with an UpdateCommands command
 * created with isTerminal true. AddContentTypesExecutionPlan also puts a content type read between
 * these two commands. Inputs reach the commands through the context's PlanData, which is filled
 * while the commands are created, so bad input throws here before any plan exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Exceptions;
using SourceCode.SmartObjects.Services.SharePoint.Extensions;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using Resources = SourceCode.SmartObjects.Services.SharePoint.Properties.Resources;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans
{
    public partial class UpdatePlanIndex
    {
        #region Fields

        /// <summary>
        /// Inputs of the current call, looked up by property name through GetPropertyStringValue
        /// each time a plan method runs.
        /// </summary>
        private IList<Property> _inputProperties;
        /// <summary>
        /// Shared by every command of every plan built here, so values written to its PlanData by
        /// one builder call are seen by the commands created afterwards.
        /// </summary>
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        #endregion


        /// <summary>
        /// Stores both arguments without checks. Nothing is validated until a plan method reads the
        /// inputs.
        /// </summary>
        public UpdatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _clientExecutionPlanContext = clientExecutionPlanContext;
            _inputProperties = inputProperties;
        }

        /// <summary>
        /// This method will prepare a execution plan to AddUserOrGroupPermissionToListById
        /// </summary>
        /// <returns><see cref="IExecutionPlan"/></returns>
        public IExecutionPlan AddUserOrGroupPermissionToListByIdExecutionPlan()
        {

            // Both values are passed on as raw semicolon-separated strings. The list Id is checked
            // first, on the next line but one, so an invalid Id raises ArgumentException before an
            // empty users or permission value can raise ArgumentNullException.
            string userOrGroups = _inputProperties.GetPropertyStringValue(PropertyDefinitions.UsersAndGroups.Name);
            string permissionLevel = _inputProperties.GetPropertyStringValue(PropertyDefinitions.PermissionLevel.Name);
            IExecutionPlan __plan = PrepareUpdateListPermissionForUserOrGroupOperationExecutionPlan();
            // Added after the read command from the helper, so the permission change is the plan's
            // second and terminal command.
            SPClientCommand __changeListPermissionCmd = UpdateCommands.AddUserOrGroupPermissionsToListCommand(_clientExecutionPlanContext, userOrGroups, permissionLevel, true);
            __plan.Commands.Add(__changeListPermissionCmd);
            return __plan;
        }

        /// <summary>
        /// This method will prepare a execution plan to RemoveUserOrGroupPermissionFromListById
        /// </summary>
        /// <returns><see cref="IExecutionPlan"/></returns>
        public IExecutionPlan RemoveUserOrGroupPermissionFromListByIdExecutionPlan()
        {
            // Unlike the add path, an empty users value is not rejected. It leaves
            // PlanData.UsersOrGroups null, while for example "a;;b" gives the two entries a and b.
            // Permissions are set to null for removal.
            string userOrGroups = _inputProperties.GetPropertyStringValue(PropertyDefinitions.UsersAndGroups.Name);
            IExecutionPlan __plan = PrepareUpdateListPermissionForUserOrGroupOperationExecutionPlan();
            SPClientCommand __changeListPermissionCmd = UpdateCommands.RemoveUserOrGroupPermissionsFromListCommand(_clientExecutionPlanContext, userOrGroups, true);
            __plan.Commands.Add(__changeListPermissionCmd);
            return __plan;
        }
    
        /// <summary>
        /// This method will prepare a execution plan to GetListByTitleCommand and RecycleListCommand
        /// </summary>
        /// <returns><see cref="IExecutionPlan"/></returns>
        public IExecutionPlan RecycleListByTitleExecutionPlan()
        {
            string listTitle = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Title.Name);

            // The display name, not the property name, is passed as the ArgumentException
            // parameter name.
            if (string.IsNullOrEmpty(listTitle))
            {
                throw new ArgumentException(Resources.error_FieldNullorEmpty, PropertyDefinitions.Title.DisplayName);
            }

            // Set before the read command is created, so that command sees false.
            _clientExecutionPlanContext.PlanData.IgnoreMissingList = false;
            SPClientCommand __getListCommand = ReadCommands.GetListByTitleCommand(_clientExecutionPlanContext, listTitle, false, false);
            // The recycle command is built as a RunResultQuery of Guid and comes second, after the
            // list has been read.
            SPClientCommand __recycleListCmd = UpdateCommands.RecycleListCommand(_clientExecutionPlanContext, true);

            SPExecutionPlan plan = new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands =
                {
                    __getListCommand,
                    __recycleListCmd
                }
            };


            return plan;
        }
    
        /// <summary>
        /// This method will prepare a execution plan to GetListByIdCommand and RecycleListCommand
        /// </summary>
        /// <returns><see cref="IExecutionPlan"/></returns>
        public IExecutionPlan RecycleListByIdExecutionPlan()
        {
            string listId = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);

            // Two different failures are possible here. A null or empty Id raises
            // ArgumentNullException, while text that is not a Guid, such as "abc", raises
            // ArgumentException.
            if (string.IsNullOrEmpty(listId))
            {
                throw new ArgumentNullException(PropertyDefinitions.Id.Name);
            }

            Guid __listId;
            if (!Guid.TryParse(listId, out __listId))
            {
                throw new ArgumentException(Resources.error_ListItemIdNotValid);
            }

            _clientExecutionPlanContext.PlanData.IgnoreMissingList = false;
            SPClientCommand __getListCommand = ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, __listId, false, false);
            SPClientCommand __recycleListCmd = UpdateCommands.RecycleListCommand(_clientExecutionPlanContext, true);

            SPExecutionPlan plan = new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands = 
                {
                    __getListCommand,
                    __recycleListCmd
                }
            };

            return plan;
        }
    
        /// <summary>
        /// This method will prepare a execution plan to RestoreListExecutionPlan
        /// </summary>
        /// <returns><see cref="IExecutionPlan"/></returns>
        public IExecutionPlan RestoreListExecutionPlan()
        {
            string recycleBinItemGuid = _inputProperties.GetPropertyStringValue(PropertyDefinitions.ListRecycleBinGuid.Name);
            
            // The list recycle bin guid wins and the library one is read only when the first is
            // null or empty. If both are empty, TryParse fails and ArgumentException is raised.
            if (string.IsNullOrEmpty(recycleBinItemGuid))
            {
                recycleBinItemGuid = _inputProperties.GetPropertyStringValue(PropertyDefinitions.LibraryRecycleBinGuid.Name);
            }

            Guid __recycleBinItemGuid;
            if (!Guid.TryParse(recycleBinItemGuid, out __recycleBinItemGuid))
            {
                throw new ArgumentException(Resources.error_ListItemIdNotValid);
            }

            var __plan = new SPExecutionPlan(_clientExecutionPlanContext);

            // The retrievals must be in PlanData before the recycle bin read command is created.
            _clientExecutionPlanContext.PlanData.RecycleBinItemRetrievals = Operations.SPRecycleBin.Plans.PropertyRetrievals.GetDefaultRecycleBinRetrievals();

            // These are the recycle bin operation's own ReadCommands and UpdateCommands, fully
            // qualified because classes of the same names exist in this namespace.
            var __getRecycleBinItemByIdCommand = Operations.SPRecycleBin.Plans.ReadCommands.GetRecycleBinItemByIdCommand(_clientExecutionPlanContext, __recycleBinItemGuid, false);
            var __restoreRecycleBinItemByIdCommand = Operations.SPRecycleBin.Plans.UpdateCommands.RestoreRecycleBinItemByIdCommand(_clientExecutionPlanContext, true);

            __plan.Commands.Add(__getRecycleBinItemByIdCommand);
            __plan.Commands.Add(__restoreRecycleBinItemByIdCommand);

            return __plan;
        }


        /// <summary>
        /// This method will prepare a execution plan to DeleteUniquePermissionsFromListByIdExecutionPlan
        /// </summary>
        /// <returns><see cref="IExecutionPlan"/></returns>
        public IExecutionPlan DeleteUniquePermissionsFromListByIdExecutionPlan()
        {
            Guid __listId;
            // There is no separate empty check. A null or empty Id fails TryParse and gives
            // ArgumentException, unlike the ArgumentNullException of the by-id recycle and
            // stop-inheriting plans.
            if (!Guid.TryParse(_inputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name), out __listId))
            {
                throw new ArgumentException(Resources.error_ListItemIdNotValid);
            }

            var __plan = new SPExecutionPlan(_clientExecutionPlanContext);

            // IgnoreMissingList is not set here, so this read command runs with whatever value
            // PlanData already holds.
            var getListByIdCommand = ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, __listId, false, false);
            var deleteUniquePermissionsCommand = UpdateCommands.DeleteUniquePermissionsFromListByIdCommand(_clientExecutionPlanContext, true);

            __plan.Commands.Add(getListByIdCommand);
            __plan.Commands.Add(deleteUniquePermissionsCommand);

            return __plan;
                        
        }

        /// <summary>
        /// This method will prepare a execution plan to StopInheritingPermissionsOnListById
        /// </summary>
        /// <returns><see cref="IExecutionPlan"/></returns>
        public IExecutionPlan StopInheritingPermissionsOnListByIdExecutionPlan()
        {
            string listId = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);

            // A null or empty Id raises ArgumentNullException, and a value that is not a Guid
            // raises ArgumentException on the check below.
            if (string.IsNullOrEmpty(listId))
            {
                throw new ArgumentNullException(PropertyDefinitions.Id.Name);
            }

            Guid __listId;
            if (!Guid.TryParse(listId, out __listId))
            {
                throw new ArgumentException(Resources.error_ListItemIdNotValid);
            }
            
            var __plan = new SPExecutionPlan(_clientExecutionPlanContext);

            // As in the delete plan, IgnoreMissingList is left unchanged before this read.
            var getListByIdCommand = ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, __listId, false, false);
            var stopInheritingPermissionsCommand = UpdateCommands.StopInheritingPermissionsOnListByIdCommand(_clientExecutionPlanContext, true);

            __plan.Commands.Add(getListByIdCommand);
            __plan.Commands.Add(stopInheritingPermissionsCommand);
            
            return __plan;
                        
        }
    

        /// <summary>
        /// This method will prepare a execution plan to UpdateList, the list given by its title
        /// </summary>
        /// <returns><see cref="IExecutionPlan"/></returns>
        public IExecutionPlan UpdateListExecutionPlan()
        {
            string listTitle = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Title.Name);

            if (string.IsNullOrEmpty(listTitle))
            {
                throw new ArgumentException(Resources.error_FieldNullorEmpty, PropertyDefinitions.Title.DisplayName);
            }

            _clientExecutionPlanContext.PlanData.IgnoreMissingList = false;
            var getListCommand = ReadCommands.GetListByTitleCommand(_clientExecutionPlanContext, listTitle, false, false);

            // Title is the identifier, so it is excluded from the fields written to the list. For
            // this reason this plan cannot change the list's title.
            return PrepareUpdateListExecutionPlan(getListCommand, PropertyDefinitions.Title.Name);
        }

        /// <summary>
        /// This method will prepare a execution plan to UpdateListById
        /// </summary>
        /// <returns><see cref="IExecutionPlan"/></returns>
        public IExecutionPlan UpdateListByIdExecutionPlan()
        {
            // The helper validates the Id and throws before any fields are collected. Id is then
            // excluded from the written fields.
            return PrepareUpdateListExecutionPlan(GetListByIdCommand(), PropertyDefinitions.Id.Name);
        }

        /// <summary>
        /// This method will prepare a execution plan to AddContentTypes to the list given by its id
        /// </summary>
        /// <returns><see cref="IExecutionPlan"/></returns>
        public IExecutionPlan AddContentTypesExecutionPlan()
        {
            string contentTypeNames = _inputProperties.GetPropertyStringValue(PropertyDefinitions.ContentTypes.Name);

            // Names are split on ";" and trimmed later. For example, " A ; B;" becomes A and B, so
            // an input of only separators passes this check but yields an empty name list.
            if (string.IsNullOrEmpty(contentTypeNames))
            {
                throw new ArgumentException(Resources.error_FieldNullorEmpty, PropertyDefinitions.ContentTypes.DisplayName);
            }

            // The list's own content types are compared with the names, so they are loaded too.
            _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetContentTypeListRetrievals();
            // Only the Id and Name of each available content type are loaded.
            _clientExecutionPlanContext.PlanData.ContentTypeRetrievals = new System.Linq.Expressions.Expression<Func<Microsoft.SharePoint.Client.ContentTypeCollection, object>>[]
            {
                c => c.Include(ct => ct.Id, ct => ct.Name)
            };

            // Created with isTerminal false, this middle command reads the content types that can
            // be added. The terminal AddContentTypes command follows it.
            var getAvailableContentTypesCommand = new SPClientCommand(false, new SourceCode.SharePoint15.Client.CSOMFunctions.RunResultQuery<Microsoft.SharePoint.Client.ContentTypeCollection>(new SourceCode.SharePoint15.Client.CSOMFunctions.ContentTypeFunctions().GetAvailableContentTypes), _clientExecutionPlanContext);

            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands =
                {
                    GetListByIdCommand(),
                    getAvailableContentTypesCommand,
                    UpdateCommands.AddContentTypesCommand(_clientExecutionPlanContext, contentTypeNames, true)
                }
            };
        }

        /// <summary>
        /// Reads the list given by the Id input, which the list permission commands then change.
        /// </summary>
        private IExecutionPlan PrepareUpdateListPermissionForUserOrGroupOperationExecutionPlan()
        {
            // Holds only the read command. The calling plan method appends the terminal permission
            // command to it.
            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands = { GetListByIdCommand() }
            };
        }

        /// <summary>
        /// Parses the Id input, so null, empty and malformed values all raise ArgumentException. It
        /// then clears IgnoreMissingList before creating the read command.
        /// </summary>
        private SPClientCommand GetListByIdCommand()
        {
            Guid listId;
            if (!Guid.TryParse(_inputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name), out listId))
            {
                throw new ArgumentException(Resources.error_ListItemIdNotValid);
            }

            _clientExecutionPlanContext.PlanData.IgnoreMissingList = false;
            return ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, listId, false, false);
        }

        private IExecutionPlan PrepareUpdateListExecutionPlan(SPClientCommand getListCommand, string identifierName)
        {
            // Every other input that has a value is written to the list.
            var listUpdateFields = _inputProperties.GetQueryFieldsFromSearchProperties()
                .Where(field => !field.PropertyName.Equals(identifierName, StringComparison.OrdinalIgnoreCase))
                .ToList();

            // Default list retrievals are set only when PlanData has no ListRetrievals yet, so a
            // value put there earlier on the shared context is kept. The string must match the
            // PlanData property name exactly.
            if (!_clientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
            {
                _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetDefaultListRetrievals();
            }

            // The list is read first, and the terminal UpdateListCommand then writes the collected
            // fields.
            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands =
                {
                    getListCommand,
                    UpdateCommands.UpdateListCommand(_clientExecutionPlanContext, listUpdateFields, true)
                }
            };
        }
    }
}
