using System;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants
{
    /// <summary>
    /// Service Object Service Property Name
    /// </summary>
    public static class FieldServiceProperty
    {
        /// <summary>
        /// Field service property name hidden.
        /// </summary>
        public const string Hidden = "hidden";

        /// <summary>
        /// Field service property name sealed.
        /// </summary>
        public const string Sealed = "sealed";

        /// <summary>
        /// Field service property name Internal Name.
        /// </summary>
        public const string InternalName = "internalname";

        /// <summary>
        /// Field service property name Default Value.
        /// </summary>
        public const string DefaultValue = "defaultvalue";

        /// <summary>
        /// Field service property name Description.
        /// </summary>
        public const string Description = "description";

        /// <summary>
        /// Field service property name Read Only.
        /// </summary>
        public const string ReadOnly = "readonly";

        /// <summary>
        /// Field service property name Required.
        /// </summary>
        public const string Required = "required";

        /// <summary>
        /// Field service property name Type As String.
        /// </summary>
        public const string TypeAsString = "typeasstring";

        /// <summary>
        /// Field service property name Lookup Parent Field.
        /// </summary>
        public const string LookupParentField = "lookupparentfield";

        /// <summary>
        /// Field service property name Lookup Field.
        /// </summary>
        public const string LookupField = "lookupfield";

        /// <summary>
        /// Field service property name Lookup List.
        /// </summary>
        public const string LookupList = "lookuplist";

        /// <summary>
        /// Field service property name Lookup List Site Url.
        /// </summary>
        public const string LookupListSiteUrl = nameof(LookupListSiteUrl);


        /// <summary>
        /// Field service property name Association Property Name.
        /// </summary>
        public const string AssociationPropertyName = "associationpropname";

        /// <summary>
        /// Field service property name Primary Field Id.
        /// </summary>
        public const string PrimaryFieldId = "primaryfieldid";

        /// <summary>
        /// Field service property name Is Relationship.
        /// </summary>
        public const string IsRelationship = "isrelationship";

        /// <summary>
        /// Field service property name Is Dependent Lookup.
        /// </summary>
        public const string IsDependentLookup = "isdependentlookup";

        /// <summary>
        /// Field service property name Service Defined.
        /// </summary>
        public const string ServiceDefined = "servicedefined";

        /// <summary>
        /// Field service property name Search Name.
        /// </summary>
        public const string SearchName = "searchname";

        /// <summary>
        /// Field service property name Has Source Field.
        /// </summary>
        public const string HasSourceField = "hassourcefield";

        /// <summary>
        /// Field service property name Term Store Id.
        /// </summary>
        public const string TermStoreId = "termstoreid";

        /// <summary>
        /// Field service property name Term Set Id.
        /// </summary>
        public const string TermSetId = "termsetid";

        /// <summary>
        /// Field service property name Related Field Internal Name.
        /// </summary>
        public const string RelatedFieldInternalName = "relatedfieldinternalname";

        /// <summary>
        /// Field service property name Entity Property Name.
        /// </summary>
        public const string EntityPropertyName = "entitypropertyname";

        /// <summary>
        /// Field service property name Internal Use.
        /// </summary>
        public const string InternalUse = "internaluse";

        /// <summary>
        /// Field service property name Calculated Field type As String.
        /// </summary>
        public const string CalculatedFieldTypeAsString = "calculatedfieldtypeasstring";

        /// <summary>
        /// Field service property name Validation Formula.
        /// </summary>
        public const string ValidationFormula = "validationformula";

        /// <summary>
        /// Field service property name Validation Message.
        /// </summary>
        public const string ValidationMessage = "validationmessage";

        /// <summary>
        /// Field service property name Enforce Unique Values.
        /// </summary>
        public const string EnforceUniqueValues = "EnforceUniqueValues";

        /// <summary>
        /// Field service property name Append Only.
        /// </summary>
        public const string AppendOnly = "AppendOnly";

        /// <summary>
        /// Field service property name Rich Text.
        /// </summary>
        public const string RichText = "RichText";

        /// <summary>
        /// Field service property name Url Display Format.
        /// </summary>
        public const string UrlDisplayFormat = "UrlDisplayFormat";

        /// <summary>
        /// Field service property name Character Length.
        /// </summary>
        public const string CharacterLength = "CharacterLength";

        /// <summary>
        /// Field service property name Percentage.
        /// </summary>
        public const string Percentage = "Percentage";

        /// <summary>
        /// Field service property name Maximum Value.
        /// </summary>
        public const string MaximumValue = "MaximumValue";

        /// <summary>
        /// Field service property name Minimum Value.
        /// </summary>
        public const string MinimumValue = "MinimumValue";

        /// <summary>
        /// Field service property name Decimals.
        /// </summary>
        public const string Decimals = "Decimals";

        /// <summary>
        /// Field service property name Display Format.
        /// </summary>
        public const string DisplayFormat = "DisplayFormat";

        ///<summary>
        /// Field service property name Friendly Display Format.
        /// </summary>
        public const string FriendlyDisplayFormat = "FriendlyDisplayFormat";

        /// <summary>
        /// Field service property name Currency Locale Id.
        /// </summary>
        public const string CurrencyLocaleId = "CurrencyLocaleId";

        /// <summary>
        /// Field service property name Fill In Choice.
        /// </summary>
        public const string FillInChoice = "FillInChoice";

        /// <summary>
        /// Field service property name Edit Format.
        /// </summary>
        public const string EditFormat = "EditFormat";
    }
}
