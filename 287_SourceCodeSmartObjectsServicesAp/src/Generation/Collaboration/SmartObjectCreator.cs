/*
 * Defines the two SmartObjects that back authorization in the Collaboration app, both under the
 * AppAdministrator component. The first holds the catalogue of authorization levels, with a flag
 * marking the list default and one marking which levels users may hold. The second records
 * per-user overrides and links each one back to a level through a child association. The level
 * object has to be created first, because its IDColumn, SystemName and ObjectName are read when
 * the user object and its association are declared.
 */
namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration
{
    using System.Collections.Generic;
    using Generation.Base;
    using SmartObjects.Authoring;

    /// <summary>
    ///     Create SmartObjects for the Collaboration Application.
    /// </summary>
    internal class SmartObjectCreator : Base.SmartObjectCreator
    {
        public SmartObjectCreator(AppCreator appCreator)
            : base(appCreator) { }

        /// <summary>
        /// Six properties describe a level and ten describe a user override; each object is keyed
        /// by an AutoGuid property named from its prefix plus "ID".
        /// </summary>
        public void CreateAppSpecificSmartObjects(IntermediateApp iApp)
        {
            #region Authorization Level SmartObject

            // The item views look up SmartObjects by the object names "AuthorizationLevel" and
            // "UserAuthorization", the same strings used as prefixes here; with "ID" appended this
            // one also names the key property "AuthorizationLevelID".
            string authPrefix = "AuthorizationLevel";

            // Properties for a record with AccessRight configuration
            // to be set for the app and all other users unless
            // authorized otherwise
            var il = new List<IntermediateProperty>
            {
                CreateIntermediateProperty(
                    authPrefix + "ID",
                    "Auto Generated: The key used to identify a specific record.",
                    PropertyDefinitionType.AutoGuid),
                CreateIntermediateProperty(
                    "Title",
                    "Auto Generated: The friendly name associated with a given authorization item.",
                    PropertyDefinitionType.Text,
                    true,
                    true),
                CreateIntermediateProperty(
                    "SortBy",
                    "Auto Generated: System value used to change the sort order for values in the relevant list views.",
                    PropertyDefinitionType.Number,
                    true,
                    true),
                CreateIntermediateProperty(
                    "Description",
                    "Auto Generated: Detail describing what the authorization Title enforces.",
                    PropertyDefinitionType.Memo,
                    false,
                    true),
                CreateIntermediateProperty(
                    "IsListDefault",
                    "Auto Generated: Indicates that a given title will be used as the default authorization for that list.",
                    PropertyDefinitionType.YesNo),
                CreateIntermediateProperty(
                    "ValidForUser",
                    "Auto Generated: Indicates that this value may be assigned to a user. Needed for the 'Restricted' option that only applies to the app and not users.",
                    PropertyDefinitionType.YesNo),
            };

            // Create the SmartObject
            IntermediateSmartObject authSO = CreateIntermediateSmartObject(
                iApp,
                AppComponentType.AppAdministrator,
                "Authorization Level",
                authPrefix,
                authPrefix + "ID",
                "UniqueName",
                il);

            // The property names Title, SortBy, Description, IsListDefault and ValidForUser are
            // written by name in the deployment configuration's seeding rule, so a rename here has
            // to be matched there.
            authSO.Description =
                "This SmartObject lists all available authorization levels available for a list. There is also the ability to set one of these values as a default authorization level for this list.";

            #endregion

            #region User Authorization SmartObject

            // Reassigning il further down points the variable at a new list; the six-property list
            // already handed to the level object is unaffected. The user object's creation call
            // also takes the level object's ObjectName and this association list.
            string prefix = "UserAuthorization";

            // declare metadata on association to Authorization Level 
            var iass = new List<IntermediateAssociation>
            {
                new IntermediateAssociation
                {
                    // PropertyName and AssociatedPropertySystemName both take the level object's
                    // IDColumn, so the link joins equally named columns on the two objects. The
                    // Guid property AuthorizationLevelID declared below supplies that column on
                    // the user side when IDColumn equals the key name given above.
                    PropertyName = authSO.IDColumn,
                    AssociatedPropertySystemName = authSO.IDColumn,
                    AssociatedSmartObjectSystemName = authSO.SystemName,
                    Type = SourceCode.SmartObjects.Services.AppWizard.Generation.Base.AssociationType.Child
                }
            };

            // declare properties of a user authorization level as described in the Authorization Level SmartObject
            il = new List<IntermediateProperty>
            {
                CreateIntermediateProperty(
                    prefix + "ID",
                    "Auto Generated: The key used to identify a specific record.",
                    PropertyDefinitionType.AutoGuid),
                CreateIntermediateProperty(
                    "UniqueName",
                    "Auto Generated: The unique system name of the person assigned with specific list permissions.",
                    PropertyDefinitionType.Text,
                    true,
                    true),
                CreateIntermediateProperty(
                    "DisplayName",
                    "Auto Generated: The display name of the person assigned with specific list permissions.",
                    PropertyDefinitionType.Text,
                    false,
                    true),
                CreateIntermediateProperty(
                    "AuthorizationLevelID",
                    "Auto Generated: A foreign key reference to the Authorization Level SmartObject.",
                    PropertyDefinitionType.Guid,
                    true,
                    true),
                CreateIntermediateProperty(
                    "CreatedByDisplayName",
                    "Auto Generated: Indicates the human readable name of the person who created this user with specific authorization levels. This value is used in emails and lists in your application."),
                CreateIntermediateProperty(
                    "CreatedByUniqueName",
                    "Auto Generated: Indicates the system name of the person who created this user with specific authorization levels. System names are used to retrieve user specific detail from CALRELIO."),
                CreateIntermediateProperty(
                    "CreatedOn",
                    "Auto Generated: Indicates the date on which this user with specific authorization levels was created.",
                    PropertyDefinitionType.DateTime),
                CreateIntermediateProperty(
                    "ModifiedByDisplayName",
                    "Auto Generated: Indicates the human readable name of the person who last updated this user with specific authorization levels. This value is used in emails and lists in your application."),
                CreateIntermediateProperty(
                    "ModifiedByUniqueName",
                    "Auto Generated:  Indicates the system name of the person who last updated this user with specific authorization levels. System names are used to retrieve user specific detail from CALRELIO."),
                CreateIntermediateProperty(
                    "ModifiedOn",
                    "Auto Generated: Indicates the date on which this user with specific authorization levels were last updated.",
                    PropertyDefinitionType.DateTime),
            };

            // Create the list SmartObject
            IntermediateSmartObject userAuthSO = CreateIntermediateSmartObject(
                iApp,
                AppComponentType.AppAdministrator,
                "User Authorization",
                prefix,
                prefix + "ID",
                "UniqueName",
                authSO.ObjectName,
                il,
                iass);

            userAuthSO.Description =
                "All users specified in this SmartObjects will override the list permissions as stated in the 'Authorization Level' SmartObject.";
            #endregion
        }
    }
}
