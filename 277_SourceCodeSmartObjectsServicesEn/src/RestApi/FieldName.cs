/*
 * Supplies the member names of Salesforce REST API JSON bodies, gathered in the single nested
 * class FieldName. The outer class is public but FieldName is internal, so nothing here is
 * reachable outside this assembly. Code in the RestApi namespace that writes Constants unqualified
 * gets this class rather than the Salesforce namespace's own Constants, because C# name lookup
 * searches the innermost namespace first. Most values are camelCase, while the OAuth token keys
 * use snake_case. Each value is const and is compiled into the code that reads it.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi
{
    /// <summary>
    /// This class contains the constants for the Salesforce REST API.
    /// </summary>
    public static class Constants
    {
        internal static class FieldName
        {
            /// <summary>
            /// access_token and refresh_token are the standard OAuth 2.0 parameter names, so their
            /// underscores are part of the key and must not be turned into camelCase like the rest.
            /// </summary>
            internal const string AccessToken = "access_token";
            internal const string AccountId = "accountId";
            /// <summary>
            /// The spellings activateable, createable, retrieveable and replicateable are the ones
            /// the Salesforce describe result uses, and they are kept as they are; a corrected
            /// spelling would name a different key.
            /// </summary>
            internal const string Activateable = "activateable";
            internal const string Active = "active";
            internal const string ApprovalLayouts = "approvalLayouts";
            internal const string AutoNumber = "autoNumber";
            /// <summary>
            /// length and byteLength bound text fields, precision and scale describe numeric
            /// fields, and digits applies to integer fields in a describe result.
            /// </summary>
            internal const string ByteLength = "byteLength";
            internal const string Calculated = "calculated";
            internal const string CalculatedFormula = "calculatedFormula";
            internal const string CascadeDelete = "cascadeDelete";
            internal const string CaseArticleSuggestions = "caseArticleSuggestions";
            internal const string CaseRowArticleSuggestions = "caseRowArticleSuggestions";
            internal const string CaseSensitive = "caseSensitive";
            internal const string ChildRelationships = "childRelationships";
            internal const string ChildSObject = "childSObject";
            internal const string CompactLayouts = "compactLayouts";
            internal const string ContactId = "contactId";
            internal const string ControllerName = "controllerName";
            internal const string ConvertedStatus = "convertedStatus";
            internal const string Createable = "createable";
            internal const string Custom = "custom";
            internal const string CustomSetting = "customSetting";
            internal const string DefaultedOnCreate = "defaultedOnCreate";
            internal const string DefaultValue = "defaultValue";
            internal const string DefaultValueFormula = "defaultValueFormula";
            internal const string Deletable = "deletable";
            internal const string DeletedDate = "deletedDate";
            /// <summary>
            /// deletedRecords, deletedDate, earliestDateAvailable and latestDateCovered are keys of
            /// the Salesforce deleted-records result.
            /// </summary>
            internal const string DeletedRecords = "deletedRecords";
            internal const string DependentPicklist = "dependentPicklist";
            internal const string DeprecatedAndHidden = "deprecatedAndHidden";
            internal const string Describe = "describe";
            internal const string Digits = "digits";
            internal const string DisplayLocationInDecimal = "displayLocationInDecimal";
            /// <summary>
            /// done, records, totalSize and nextRecordsUrl are the keys of a Salesforce query
            /// result; when done is false, nextRecordsUrl holds the relative URL of the next batch.
            /// </summary>
            internal const string Done = "done";
            /// <summary>
            /// doNotCreateOpportunity is worded as the negation of PropertyName.CreateOpportunity
            /// in Salesforce.Constants.
            /// </summary>
            internal const string DoNotCreateOpportunity = "doNotCreateOpportunity";
            internal const string EarliestDateAvailable = "earliestDateAvailable";
            /// <summary>
            /// errorCode and message are the keys of each entry in a Salesforce REST error list.
            /// </summary>
            internal const string ErrorCode = "errorCode";
            internal const string Errors = "errors";
            internal const string ExternalId = "externalId";
            internal const string ExtraTypeInfo = "extraTypeInfo";
            internal const string FeedEnabled = "feedEnabled";
            internal const string Field = "field";
            internal const string Fields = "fields";
            internal const string Filterable = "filterable";
            internal const string FilteredLookupInfo = "filteredLookupInfo";
            internal const string Groupable = "groupable";
            internal const string HtmlFormatted = "htmlFormatted";
            /// <summary>
            /// This lower-case id is the key the REST write result returns; it differs from the
            /// record field Id in Salesforce.Constants.PropertyName.
            /// </summary>
            internal const string Id = "id";
            internal const string IdLookup = "idLookup";
            internal const string Ids = "ids";
            internal const string InlineHelpText = "inlineHelpText";
            /// <summary>
            /// instance_url comes back with the token as the org's base URL for API calls. Unlike
            /// ServicePropertyName.InstanceUrl in Salesforce.Constants, it is snake_case.
            /// </summary>
            internal const string InstanceUrl = "instance_url";

            /// <summary>Time of seassion being issued.</summary>
            internal const string IssuedAt = "issued_at";

            internal const string JunctionIdListName = "junctionIdListName";
            internal const string JunctionReferenceTo = "junctionReferenceTo";
            internal const string KeyPrefix = "keyPrefix";
            internal const string Label = "label";
            internal const string LabelPlural = "labelPlural";
            internal const string LatestDateCovered = "latestDateCovered";
            internal const string Layoutable = "layoutable";
            internal const string Layouts = "layouts";
            internal const string LeadId = "leadId";
            internal const string Length = "length";
            internal const string Listviews = "listviews";
            internal const string Mask = "mask";
            internal const string MaskType = "maskType";
            internal const string Mergeable = "mergeable";
            internal const string MergedRecordIds = "mergedRecordIds";
            internal const string MergeIds = "mergeIds";
            internal const string Message = "message";
            internal const string Name = "name";
            internal const string NamedLayouts = "namedLayouts";
            internal const string NameField = "nameField";
            internal const string NamePointing = "namePointing";
            internal const string NextRecordsUrl = "nextRecordsUrl";
            internal const string Nillable = "nillable";
            internal const string OpportunityId = "opportunityId";
            internal const string OpportunityName = "opportunityName";
            internal const string OverwriteLeadSource = "overwriteLeadSource";
            internal const string OwnerId = "ownerId";
            internal const string PasswordUtilities = "passwordUtilities";
            internal const string Permissionable = "permissionable";
            /// <summary>
            /// picklistValues, validFor, controllerName, dependentPicklist and restrictedPicklist
            /// together describe a picklist field, including which controlling values make a
            /// dependent entry valid.
            /// </summary>
            internal const string PicklistValues = "picklistValues";
            internal const string Precision = "precision";
            internal const string Queryable = "queryable";
            internal const string QueryByDistance = "queryByDistance";
            internal const string QuickActions = "quickActions";
            internal const string Records = "records";
            internal const string ReferenceTargetField = "referenceTargetField";
            internal const string ReferenceTo = "referenceTo";
            internal const string RefreshToken = "refresh_token";
            internal const string RelationshipName = "relationshipName";
            internal const string RelationshipOrder = "relationshipOrder";
            internal const string Replicateable = "replicateable";
            internal const string RestrictedDelete = "restrictedDelete";
            internal const string RestrictedPicklist = "restrictedPicklist";
            internal const string Retrieveable = "retrieveable";
            internal const string RowTemplate = "rowTemplate";
            internal const string Scale = "scale";
            internal const string Searchable = "searchable";
            internal const string SendNotificationEmail = "sendNotificationEmail";
            internal const string Signature = "signature";
            /// <summary>
            /// soapType gives a field's XML Schema type name, while type gives the Salesforce field
            /// type, such as picklist or reference.
            /// </summary>
            internal const string SoapType = "soapType";
            internal const string SObject = "sobject";
            internal const string Sortable = "sortable";
            internal const string Success = "success";
            internal const string TotalSize = "totalSize";
            internal const string Triggerable = "triggerable";
            internal const string Type = "type";
            internal const string Undeletable = "undeletable";
            internal const string Unique = "unique";
            internal const string Updateable = "updateable";
            internal const string UpdatedRecords = "updatedRecords";
            internal const string UpdatedRelatedIds = "updatedRelatedIds";
            /// <summary>
            /// urls maps names such as describe, sobject and rowTemplate, each of which is also a
            /// constant here, to relative REST paths.
            /// </summary>
            internal const string Urls = "urls";
            internal const string ValidFor = "validFor";
            internal const string Value = "value";
            internal const string WriteRequiresMasterRead = "writeRequiresMasterRead";
        }
    }
}
