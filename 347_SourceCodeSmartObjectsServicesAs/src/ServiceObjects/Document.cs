/*
 * Publishes the documents of one signing envelope as a list-type service object named Document.
 * DescribeServiceObject builds the schema. It adds the properties before the method, because the
 * Get*Properties helpers look the properties up by name through svcObj.Properties. At run time
 * Execute sends GetDocuments to ExecuteGetDocuments. That method reads the envelope and account
 * identifiers from the method parameters and calls the AssureSign client with a copy of the
 * settings. It then writes one result-table row per returned document. The same Prop* constants
 * name the schema properties, the return-property entries and the DataRow columns, which keeps all
 * three in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.AssureSign.Clients;
using SourceCode.SmartObjects.Services.AssureSign.Extensions;
using SourceCode.SmartObjects.Services.AssureSign.Interfaces;
using SourceCode.SmartObjects.Services.AssureSign.Properties;
using SourceCode.SmartObjects.Services.AssureSign.Models;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.AssureSign.ServiceObjects
{
    /// <summary>
    /// Defines Document service object
    /// </summary>
    internal class Document : ServiceObjectBase
    {
        /// <summary>
        /// Passed to the ServiceObject constructor in DescribeServiceObject as the published object
        /// name.
        /// </summary>
        internal const string ServiceObjectName = "Document";
        /// <summary>
        /// Each value is both the registered property name and the ResultTable column key written
        /// in ExecuteGetDocuments. Changing one alters the published property and the row mapping
        /// together.
        /// </summary>
        private const string PropAdditionalAgreement = "additionalAgreement";
        private const string PropAdditionalDisclosures = "additionalDisclosures";
        private const string PropAdditionalTerms = "additionalTerms";
        private const string PropCultureType = "cultureType";
        private const string PropDocumentID = "documentID";
        private const string PropName = "name";
        private const string PropFileExtension = "fileExtension";
        private const string PropPageCount = "pageCount";
        private const string PropSigningDeviceEnabled = "signingDeviceEnabled";
        private const string PropIsFinalized = "isFinalized";
        private const string PropCompletionDate = "completionDate";
        private const string PropDeclinedDate = "declinedDate";
        
        /// <summary>
        /// Keys looked up in the parameter dictionary built in ExecuteGetDocuments.
        /// </summary>
        private const string ParamAccountID = "accountID";
        private const string ParamEnvelopeID = "envelopeID";
        /// <summary>
        /// Compared in each Get* helper and in Execute. Any other method name gets empty
        /// collections from the helpers and no work from Execute.
        /// </summary>
        private const string MethodGetDocuments = "GetDocuments";

        /// <summary>
        /// Only forwards to ServiceObjectBase. ServiceMethodName, Settings, ServiceObject and
        /// ResultTable, all used by Execute, are inherited members.
        /// </summary>
        public Document(ServiceObject svcServiceObject, IServiceContext settings, IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
            : base(svcServiceObject, settings, serviceMarshalling, serverMarshalling)
        {
        }

        /// <summary>
        /// Creates the active object, records this class's full type name under the typeName
        /// service property, adds properties and then methods, and stamps the version.
        /// </summary>
        public static ServiceObject DescribeServiceObject()
        {
            ServiceObject serviceObject = new ServiceObject(Document.ServiceObjectName)
            {
                Active = true,
                MetaData = { DisplayName = Resources.DocumentObject }
            };

            serviceObject.MetaData.ServiceProperties.Add("typeName", typeof(Document).FullName);

            // Must run before AddMethods, because AddMethods resolves properties by name and they
            // have to exist by then.
            Document.AddProperties(serviceObject);
            Document.AddMethods(serviceObject);
            serviceObject.Version = "2.0";

            return serviceObject;
        }

        /// <summary>
        /// Registers GetDocuments as a List method so it can return many rows. The envelope is
        /// chosen through a method parameter rather than an input property.
        /// </summary>
        private static void AddMethods(ServiceObject svcObj)
        {
            svcObj.Methods.Create(new Method(Document.MethodGetDocuments)
            {
                MetaData = { DisplayName = Resources.DocumentMethodGetDocumentsLabel, Description = Resources.DocumentMethodGetDocumentsDescription },
                Type = MethodType.List,
                Validation = Document.GetRequiredProperties(svcObj, Document.MethodGetDocuments),
                MethodParameters = Document.GetMethodParameters(Document.MethodGetDocuments),
                InputProperties = Document.GetInputProperties(svcObj, Document.MethodGetDocuments),
                ReturnProperties = Document.GetReturnProperties(svcObj, Document.MethodGetDocuments)
            });
        }

        /// <summary>
        /// Declares twelve properties. pageCount is Number, signingDeviceEnabled and isFinalized
        /// are YesNo, the two dates are DateTime, and the other seven are Memo.
        /// </summary>
        private static void AddProperties(ServiceObject svcObj)
        {
            svcObj.Properties.AddProperty(
                PropAdditionalAgreement, SoType.Memo,
                label: Resources.DocumentAdditionalAgreementLabel,
                description: Resources.DocumentAdditionalAgreementDescription);

            svcObj.Properties.AddProperty(
                PropAdditionalDisclosures, SoType.Memo,
                label: Resources.DocumentAdditionalExtendedDisclosuresLabel,
                description: Resources.DocumentAdditionalExtendedDisclosuresDescription);

            svcObj.Properties.AddProperty(
                PropAdditionalTerms, SoType.Memo,
                label: Resources.DocumentAdditionalTermsLabel,
                description: Resources.DocumentAdditionalTermsDesciption);

            svcObj.Properties.AddProperty(
                PropCultureType, SoType.Memo,
                label: Resources.CultureTypeLabel);

            svcObj.Properties.AddProperty(
                PropDocumentID, SoType.Memo,
                label: Resources.DocumentIdLabel,
                description: Resources.DocumentIdDescription);

            svcObj.Properties.AddProperty(
                PropName, SoType.Memo,
                label: Resources.DocumentNameLabel);

            svcObj.Properties.AddProperty(
                    PropFileExtension, SoType.Memo,
                    label: Resources.DocumentFileExtensionLabel);

            svcObj.Properties.AddProperty(
                    PropPageCount, SoType.Number,
                    label: Resources.DocumentPageCountLabel);

            svcObj.Properties.AddProperty(
                    PropSigningDeviceEnabled, SoType.YesNo,
                    label: Resources.SigningDeviceEnabledLabel);

            svcObj.Properties.AddProperty(
                    PropIsFinalized, SoType.YesNo,
                    label: Resources.DocumentIsFinalizedLabel);

            // The DateTime columns are filled only when the service returns a non-empty date
            // string. Otherwise ExecuteGetDocuments leaves the cell unset.
            svcObj.Properties.AddProperty(
                    PropCompletionDate, SoType.DateTime,
                    label: Resources.CompletionDateLabel);

            svcObj.Properties.AddProperty(
                    PropDeclinedDate, SoType.DateTime,
                    label: Resources.DeclinedDateLabel);
        }

        /// <summary>
        /// For GetDocuments every declared property is returned, so each row exposes all twelve
        /// fields. Any other name yields an empty set.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            var properties = new ReturnProperties();

            if (methodName == Document.MethodGetDocuments)
            {
                properties.Add(svcObj.Properties[Document.PropAdditionalAgreement]);
                properties.Add(svcObj.Properties[Document.PropAdditionalDisclosures]);
                properties.Add(svcObj.Properties[Document.PropAdditionalTerms]);
                properties.Add(svcObj.Properties[Document.PropCultureType]);
                properties.Add(svcObj.Properties[Document.PropDocumentID]);
                properties.Add(svcObj.Properties[Document.PropName]);
                properties.Add(svcObj.Properties[Document.PropFileExtension]);
                properties.Add(svcObj.Properties[Document.PropPageCount]);
                properties.Add(svcObj.Properties[Document.PropSigningDeviceEnabled]);
                properties.Add(svcObj.Properties[Document.PropIsFinalized]);
                properties.Add(svcObj.Properties[Document.PropCompletionDate]);
                properties.Add(svcObj.Properties[Document.PropDeclinedDate]);
            }

            return properties;
        }

        /// <summary>
        /// GetDocuments declares no input properties. Its envelope identifier arrives as a method
        /// parameter instead, so this returns an empty collection.
        /// </summary>
        private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            var properties = new InputProperties();

            if (methodName == Document.MethodGetDocuments)
            {

            }

            return properties;
        }

        private static MethodParameters GetMethodParameters(string methodName)
        {
            var parameters = new MethodParameters();

            if (methodName == Document.MethodGetDocuments)
            {
                // Declares envelopeID as a Memo parameter, passing true along with its label and
                // description to AddParameter.
                parameters.AddParameter(ParamEnvelopeID, SoType.Memo, true,
                    Resources.EnvelopeIdLabel,
                    Resources.EnvelopeIdDescription);                
            }
            return parameters;
        }

        /// <summary>
        /// GetDocuments adds no required properties, so the Validation carries an empty
        /// RequiredProperties set.
        /// </summary>
        private static Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            var requiredProperties = new RequiredProperties();

            if (methodName == Document.MethodGetDocuments)
            {

            }

            return new Validation { RequiredProperties = requiredProperties };
        }

        /// <summary>
        /// Routes on ServiceMethodName. An unrecognised method skips all work and returns
        /// ResultTable unchanged.
        /// </summary>
        public override DataTable Execute()
        {
            var currentMethod = this.ServiceMethodName;
            if (currentMethod == Document.MethodGetDocuments)
            {
                this.ExecuteGetDocuments();
            }

            return this.ResultTable;
        }

        private void ExecuteGetDocuments()
        {
            // Reads from Methods[0], which holds GetDocuments only while it is the first
            // registered method. Null or whitespace values are dropped, so an envelopeID of "   "
            // trims to "" and counts as absent. ToDictionary throws on duplicate parameter names.
            var parameters = this.ServiceObject.Methods[0].MethodParameters.Where(parameter => parameter.Value != null && !string.IsNullOrEmpty(parameter.Value.ToString().Trim())).
                ToDictionary(parameter => parameter.Name, parameter => parameter.Value);

            string accountID = parameters.TryGetValue<string>(Document.ParamAccountID);
            string envelopeID = parameters.TryGetValue<string>(Document.ParamEnvelopeID);

            // AccountID is overridden on the clone, not on this.Settings, and only when a
            // non-empty accountID was supplied.
            var settings = ((ServiceContext)this.Settings).Clone() as IServiceContext;
            if (!string.IsNullOrEmpty(accountID))
                settings.AccountID = accountID;

            // Both identifiers also go straight into the client call. The returned list is
            // iterated without a null check, so foreach needs a non-null list.
            List<Models.Document> items = ((IAssureSignClient)new AssureSignClient(settings)).GetEnvelopeDocuments(envelopeID, accountID);

            // The table is initialised only after the service call returns. An exception from the
            // client therefore happens before any table setup.
            this.ServiceObject.Properties.InitResultTable();

            foreach (var item in items)
            {
                DataRow dataRow = ResultTable.NewRow();
                dataRow[PropAdditionalAgreement] = item.AdditionalAgreement;
                dataRow[PropAdditionalDisclosures] = item.AdditionalDisclosures;
                dataRow[PropAdditionalTerms] = item.AdditionalTerms;
                dataRow[PropCultureType] = item.CultureType;
                dataRow[PropDocumentID] = item.DocumentID;
                dataRow[PropName] = item.Name;
                dataRow[PropFileExtension] = item.FileExtension;
                dataRow[PropPageCount] = item.PageCount;
                dataRow[PropSigningDeviceEnabled] = item.SigningDeviceEnabled;
                dataRow[PropIsFinalized] = item.IsFinalized;
                // Dates arrive as strings. DateTime.Parse uses the current culture and throws
                // FormatException on text it cannot read, which aborts the whole listing mid-loop.
                if(!string.IsNullOrEmpty(item.CompletionDate))
                    dataRow[PropCompletionDate] = DateTime.Parse(item.CompletionDate);
                if(!string.IsNullOrEmpty(item.DeclinedDate))
                    dataRow[PropDeclinedDate] = DateTime.Parse(item.DeclinedDate);
                ResultTable.Rows.Add(dataRow);
            }

            // Runs once after the loop, so it also runs when the list is empty and the table has
            // zero rows.
            this.ServiceObject.Properties.BindPropertiesToResultTable();
        }
    }
}
