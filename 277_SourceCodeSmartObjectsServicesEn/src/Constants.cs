/*
 * Gathers the names and fixed values that the Salesforce endpoint refers to, split by use into
 * nested static classes: defaults, method and parameter names, property and result property names,
 * SObject names, the service name and service property keys. Every member is const, so its value
 * is compiled into each place that reads it. Several property names reappear in camelCase under
 * RestApi.Constants.FieldName, which is a separate class.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce
{
    internal static class Constants
    {
        internal static class Defaults
        {
            internal const string Scnull = "scnull";
            internal const int SoqlLimit = 1000;
            /// <summary>
            /// This is an int, unlike ServicePropertyName.DecimalMaxValue below, which is the
            /// string key "DecimalMaxValue"; the two share only a name.
            /// </summary>
            internal const int DecimalMaxValue = 38;
            /// <summary>
            /// The address has no trailing slash, so any path joined to it has to bring its own
            /// leading slash.
            /// </summary>
            internal const string SalesforceProductionLoginUrl = "https://login.salesforce.com";
        }

        internal static class MethodName
        {
            internal const string ConvertLead = "ConvertLead";
            internal const string Create = "Create";
            internal const string Delete = "Delete";
            internal const string List = "List";
            internal const string ListDeleted = "ListDeleted";
            internal const string ListUpdated = "ListUpdated";
            internal const string ListWithoutContent = "ListWithoutContent";
            internal const string Load = "Load";
            internal const string LoadWithoutContent = "LoadWithoutContent";
            internal const string Merge = "Merge";
            internal const string Undelete = "Undelete";
            internal const string Update = "Update";
        }

        /// <summary>
        /// These members are declared public, but the enclosing classes are internal, so they are
        /// visible only inside this assembly. SOQLQuery is capitalised differently from its member
        /// name.
        /// </summary>
        internal static class MethodParameterName
        {
            public const string IncludeDeleted = "IncludeDeleted";
            public const string SoqlQuery = "SOQLQuery";
        }

        /// <summary>
        /// Each value equals its member name in PascalCase. FieldName in RestApi.Constants spells
        /// many of the same words in camelCase, such as convertedStatus and ownerId, so the two
        /// sets are not interchangeable.
        /// </summary>
        internal static class PropertyName
        {
            internal const string AccountId = "AccountId";
            internal const string Active = "Active";
            internal const string ContactId = "ContactId";
            internal const string ConvertedStatus = "ConvertedStatus";
            internal const string CreateOpportunity = "CreateOpportunity";
            internal const string DefaultValue = "DefaultValue";
            internal const string DeletedDate = "DeletedDate";
            internal const string EndDate = "EndDate";
            internal const string Id = "Id";
            internal const string IsDeleted = "IsDeleted";
            internal const string Label = "Label";
            internal const string MergeId1 = "MergeId1";
            internal const string MergeId2 = "MergeId2";
            internal const string OpportunityId = "OpportunityId";
            internal const string OpportunityName = "OpportunityName";
            internal const string OverwriteLeadSource = "OverwriteLeadSource";
            internal const string OwnerId = "OwnerId";
            internal const string SendNotificationEmail = "SendNotificationEmail";
            internal const string StartDate = "StartDate";
            internal const string Value = "Value";
            internal const string Name = "Name";
            internal const string Body = "Body";
            internal const string ParentId = "ParentId";
        }

        /// <summary>
        /// Result Property names
        /// </summary>
        internal static class ResultProperty
        {
            internal const string ContentFileName = "ContentFileName";
        }

        internal static class SObjectName
        {
            internal const string Account = "Account";
            internal const string Contact = "Contact";
            internal const string Lead = "Lead";
        }

        internal static class Service
        {
            internal const string Name = "Salesforce";
        }

        /// <summary>
        /// Property names
        /// </summary>
#pragma warning disable CA1724
        internal static class ServicePropertyName
        {
            /// <summary>
            /// Unlike the other groups, most keys here are lower case and several differ from their
            /// member names: SObjectUrl is "sobject" and SObjectFieldName is "sobjectfieldName"
            /// with one capital. The value, not the member name, is the exact key.
            /// </summary>
            public const string Blob = "blob";
            public const string DescribeUrl = "describeurl";
            public const string SObjectFieldName = "sobjectfieldName";
            public const string SObjectFieldType = "sobjectfieldtype";
            public const string SObjectUrl = "sobject";
            public const string DecimalMaxValue = "DecimalMaxValue";
            public const string InstanceUrl = "instanceUrl";
            public const string ApiVersion = "apiVersion";
        }
#pragma warning restore CA1724
    }
}
