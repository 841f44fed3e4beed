/*
 * Holds the names and enumerations shared by the Checklist class: method names, property and
 * parameter names, and two enumerations in the Verify Modification region for resolve choices and
 * validation sections. Everything here is a declaration with no logic. The nested types are
 * private, so only code inside Checklist can reach them.
 */
using System.Resources;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.Deployment.Management;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.UI;
using SourceCode.SmartObjects.Services.ServiceSDK.UI.ChangeConditions;

namespace SourceCode.SmartObjects.Services.Deployment
{
    internal partial class Checklist
    {
        /// <summary>
        /// No member has an explicit value, so members are numbered from zero in the order
        /// declared: GetList is 0 and ExcludeComplexType is 10. Inserting a member in the middle
        /// shifts every later number.
        /// </summary>
        private enum ChecklistMethods
        {
            GetList, Get, GetDefaultForm, UseExisting, ResolveMultiple,
            UseSource, GetItemsToResolve, FindItemsUsedBy, FindItemsUsing,
            Exclude, ExcludeComplexType
        };

        /// <summary>
        /// Being const strings, these values are fixed at compile time. Each value spells the same
        /// text as its identifier, except one.
        /// </summary>
        private static class PropertyNames
        {
            public const string SessionName = "SessionName";
            public const string ComplexTypeId = "ComplexTypeId";
            public const string DisplayName = "DisplayName";
            public const string ItemName = "ItemName";
            public const string ItemNamespace = "ItemNamespace";
            public const string ItemBaseDisplayName = "ItemBaseDisplayName";
            public const string ItemBaseTypeName = "ItemBaseTypeName";
            public const string ItemBaseTypeNamespace = "ItemBaseTypeNamespace";
            public const string ItemImagePath = "ItemImagePath";
            public const string MessageTypeImagePath = "MessageTypeImagePath";
            public const string MessageType = "MessageType";
            public const string Message = "Message";
            public const string HasTarget = "HasTarget";
            public const string Resolved = "Resolved";
            public const string ExistingItemDisplayName = "ExistingItemDisplayName";
            public const string ExistingItemName = "ExistingItemName";
            public const string ExistingItemNamespace = "ExistingItemNamespace";
            public const string SourceItemName = "SourceItemName";
            public const string SourceItemNamespace = "SourceItemNamespace";
            /// <summary>
            /// This is the exception: the identifier ProcessMultipleInputs holds the text "Inputs",
            /// so renaming the identifier leaves the string unchanged.
            /// </summary>
            public const string ProcessMultipleInputs = "Inputs";
            public const string ConfigureUrl = "ConfigureUrl";
            public const string UseTarget = "UseTarget";
            public const string AllowUseSource = "AllowUseSource";
            public const string AllowUseTarget = "AllowUseTarget";
            public const string IsExcluded = "IsExcluded";
            public const string DefaultFormName = "DefaultFormName";
            public const string DefaultFormDisplayName = "DefaultFormDisplayName";
            public const string IsSystem = "IsSystem";
            public const string TargetItemImagePath = "TargetItemImagePath";
        }

        /// <summary>
        /// The filter names come in base-type name/namespace pairs. One pair matches the
        /// FindItemsUsing member of ChecklistMethods and the other matches FindItemsUsedBy.
        /// </summary>
        private static class ParameterNames
        {

            public const string FindItemsUsingFilterBaseTypeName = "FindItemsUsingFilterBaseTypeName";
            public const string FindItemsUsingFilterBaseTypeNamespace = "FindItemsUsingFilterBaseTypeNamespace";
            public const string FindItemsUsedByFilterBaseTypeName = "FindItemsUsedByFilterBaseTypeName";
            public const string FindItemsUsedByFilterBaseTypeNamespace = "FindItemsUsedByFilterBaseTypeNamespace";
        }

        #region Verify Modification

        /// <summary>
        /// Each value is set explicitly (0, 1, 2), so reordering the members keeps each member's
        /// number. The three names also appear as members of ChecklistMethods.
        /// </summary>
        private enum ResolveType
        {
            UseSource = 0,
            UseExisting = 1,
            Exclude = 2
        }

        private enum ValidationSection
        {
            /// <summary>
            /// Only Direct is given a value (0). The others count up by one from it, so
            /// DirectNested is 1, Linked is 2 and Indirect is 3.
            /// </summary>
            Direct = 0, DirectNested, Linked, Indirect
        }



        #endregion
    }
}
