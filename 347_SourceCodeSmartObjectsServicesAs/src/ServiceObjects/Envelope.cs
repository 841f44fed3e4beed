/*
 * Publishes a single signing envelope as a read-type service object named Envelope.
 * DescribeServiceObject registers nineteen properties and one method. The method takes envelopeID
 * and accountID as input properties, and envelopeID is required. At run time Execute sends the
 * method to ExecuteGetEvelope. That method reads both identifiers from the input property values
 * and calls the AssureSign client with a copied settings object. It writes exactly one result row.
 * A null envelope from the client becomes an exception carrying the requested ID rather than an
 * empty result.
 */
using System;
using System.Data;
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
    /// Defines Envelope service object
    /// </summary>
    internal class Envelope : ServiceObjectBase
    {
        /// <summary>
        /// Passed to the ServiceObject constructor in DescribeServiceObject as the published object
        /// name.
        /// </summary>
        internal const string ServiceObjectName = "Envelope";
        /// <summary>
        /// Each value is both the registered property name and the ResultTable column key in
        /// ExecuteGetEvelope. accountID and envelopeID also serve as the method's inputs.
        /// </summary>
        private const string PropAccountID = "accountID";
        private const string PropAccountName = "accountName";
        private const string PropCancelledDate = "cancelledDate";
        private const string PropCompletionDate = "completionDate";
        private const string PropDeclineBehavior = "declineBehavior";
        private const string PropDeclinedDate = "declinedDate";
        private const string PropExpiredDate = "expiredDate";
        /// <summary>
        /// staledDate and staleDate are distinct properties with distinct columns, filled from the
        /// model's StaledDate and StaleDate fields respectively.
        /// </summary>
        private const string PropStaledDate = "staledDate";
        private const string PropStaleDate = "staleDate";
        private const string PropHasPassword = "hasPassword";
        private const string PropEnvelopeID = "envelopeID";
        private const string PropName = "name";
        private const string PropRedirectUrl = "redirectUrl";
        private const string PropSignerAuthFailureDate = "signerAuthFailureDate";
        private const string PropUserAccountID = "userAccountID";
        private const string PropViewBehavior = "viewBehavior";
        private const string PropClosedDate = "closedDate";
        private const string PropEnvelopeStatusType = "envelopeStatusType";
        private const string PropIsFinalized = "isFinalized";
        /// <summary>
        /// Compared in each Get* helper and in Execute. Other names receive empty collections and
        /// no work.
        /// </summary>
        private const string MethodGetEvelope = "GetEnvelope";

        /// <summary>
        /// Only forwards to ServiceObjectBase, which supplies ServiceMethodName, Properties,
        /// Settings and ResultTable.
        /// </summary>
        public Envelope(ServiceObject svcServiceObject, IServiceContext settings, IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
            : base(svcServiceObject, settings, serviceMarshalling, serverMarshalling)
        {
        }

        /// <summary>
        /// Same build order as Document: create the object, record typeName, add properties, add
        /// methods, set the version.
        /// </summary>
        public static ServiceObject DescribeServiceObject()
        {
            ServiceObject serviceObject = new ServiceObject(Envelope.ServiceObjectName)
            {
                Active = true,
                MetaData = { DisplayName = Resources.EnvelopeObject }
            };

            serviceObject.MetaData.ServiceProperties.Add("typeName", typeof(Envelope).FullName);

            // Must run before AddMethods, because the input, return and required-property helpers
            // index svcObj.Properties by name.
            Envelope.AddProperties(serviceObject);
            Envelope.AddMethods(serviceObject);
            serviceObject.Version = "2.0";

            return serviceObject;
        }

        /// <summary>
        /// Registers the method as Read. ExecuteGetEvelope produces at most one row, selected by
        /// the envelopeID input.
        /// </summary>
        private static void AddMethods(ServiceObject svcObj)
        {
            svcObj.Methods.Create(new Method(Envelope.MethodGetEvelope)
            {
                MetaData = { DisplayName = Resources.EnvelopeMethodGetLabel, Description = Resources.EnvelopeMethodGetDescription },
                Type = MethodType.Read,
                Validation = Envelope.GetRequiredProperties(svcObj, Envelope.MethodGetEvelope),
                MethodParameters = Envelope.GetMethodParameters(Envelope.MethodGetEvelope),
                InputProperties = Envelope.GetInputProperties(svcObj, Envelope.MethodGetEvelope),
                ReturnProperties = Envelope.GetReturnProperties(svcObj, Envelope.MethodGetEvelope)
            });
        }

        /// <summary>
        /// Declares nineteen properties. The eight dates are DateTime and hasPassword and
        /// isFinalized are YesNo. The remaining nine are Memo, including declineBehavior and
        /// envelopeStatusType, which are written as the text of their values.
        /// </summary>
        private static void AddProperties(ServiceObject svcObj)
        {
            svcObj.AddProperty(
                PropAccountID, SoType.Memo,
                label: Resources.AccountIdLabel,
                description: Resources.AccountIdDescription);

            svcObj.AddProperty(
                PropAccountName, SoType.Memo,
                label: Resources.AccountNameLabel,
                description: Resources.AccountNameDescription);

            svcObj.AddProperty(
                PropCancelledDate, SoType.DateTime,
                label: Resources.CancelledDateLabel);

            svcObj.AddProperty(
                PropCompletionDate, SoType.DateTime,
                label: Resources.CompletionDateLabel);

            svcObj.AddProperty(
                PropDeclineBehavior, SoType.Memo,
                label: Resources.DeclineBehaviorTypeLabel,
                description: Resources.DeclineBehaviorTypeDescription);

            svcObj.AddProperty(
                PropDeclinedDate, SoType.DateTime,
                label: Resources.DeclinedDateLabel);

            svcObj.AddProperty(
                PropExpiredDate, SoType.DateTime,
                label: Resources.ExpiredDateLabel);

            svcObj.AddProperty(
                PropStaledDate, SoType.DateTime,
                label: Resources.StaledDateLabel);

            svcObj.AddProperty(
                PropStaleDate, SoType.DateTime,
                label: Resources.StaleDateLabel);

            svcObj.AddProperty(
                PropHasPassword, SoType.YesNo,
                label: Resources.HasPasswordLabel);

            svcObj.AddProperty(
                PropEnvelopeID, SoType.Memo,
                label: Resources.EnvelopeIdLabel,
                description: Resources.EnvelopeIdDescription);

            svcObj.AddProperty(
                PropName, SoType.Memo,
                label: Resources.EnvelopeNameLabel,
                description: Resources.EnvelopeNameDescription);

            svcObj.AddProperty(
                PropRedirectUrl, SoType.Memo,
                label: Resources.RedirectUrlLabel,
                description: Resources.RedirectUrlDescription);

            svcObj.AddProperty(
                PropSignerAuthFailureDate, SoType.DateTime,
                label: Resources.SignerAuthFailureDateLabel);

            svcObj.AddProperty(
                PropUserAccountID, SoType.Memo,
                label: Resources.UserAccountIdLabel);

            svcObj.AddProperty(
                PropViewBehavior, SoType.Memo,
                label: Resources.ViewBehaviorTypeLabel,
                description: Resources.ViewBehaviorTypeDescription);

            svcObj.AddProperty(
                PropClosedDate, SoType.DateTime,
                label: Resources.ClosedDateLabel);

            svcObj.AddProperty(
                PropEnvelopeStatusType, SoType.Memo,
                label: Resources.EnvelopeStatusTypeLabel);

            svcObj.AddProperty(
                PropIsFinalized, SoType.YesNo,
                label: Resources.EnvelopeIsFinalizedLabel,
                description: Resources.EnvelopeIsFinalizedDescription);
        }

        /// <summary>
        /// Every declared property is returned, the two input properties included, so a read echoes
        /// back the envelope and account identifiers from the service.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            var properties = new ReturnProperties();

            if (methodName == Envelope.MethodGetEvelope)
            {
                properties.Add(svcObj.Properties[Envelope.PropAccountID]);
                properties.Add(svcObj.Properties[Envelope.PropAccountName]);
                properties.Add(svcObj.Properties[Envelope.PropCancelledDate]);
                properties.Add(svcObj.Properties[Envelope.PropCompletionDate]);
                properties.Add(svcObj.Properties[Envelope.PropDeclineBehavior]);
                properties.Add(svcObj.Properties[Envelope.PropDeclinedDate]);
                properties.Add(svcObj.Properties[Envelope.PropExpiredDate]);
                properties.Add(svcObj.Properties[Envelope.PropStaledDate]);
                properties.Add(svcObj.Properties[Envelope.PropStaleDate]);
                properties.Add(svcObj.Properties[Envelope.PropHasPassword]);
                properties.Add(svcObj.Properties[Envelope.PropEnvelopeID]);
                properties.Add(svcObj.Properties[Envelope.PropName]);
                properties.Add(svcObj.Properties[Envelope.PropRedirectUrl]);
                properties.Add(svcObj.Properties[Envelope.PropSignerAuthFailureDate]);
                properties.Add(svcObj.Properties[Envelope.PropUserAccountID]);
                properties.Add(svcObj.Properties[Envelope.PropViewBehavior]);
                properties.Add(svcObj.Properties[Envelope.PropClosedDate]);
                properties.Add(svcObj.Properties[Envelope.PropEnvelopeStatusType]);
                properties.Add(svcObj.Properties[Envelope.PropIsFinalized]);
            }

            return properties;
        }

        /// <summary>
        /// envelopeID and accountID are input properties that ExecuteGetEvelope reads back through
        /// this.Properties. Unlike Document, this method defines no method parameters.
        /// </summary>
        private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            var properties = new InputProperties();

            if (methodName == Envelope.MethodGetEvelope)
            {
                properties.Add(svcObj.Properties[Envelope.PropEnvelopeID]);
                properties.Add(svcObj.Properties[Envelope.PropAccountID]);
            }

            return properties;
        }

        /// <summary>
        /// GetEnvelope declares no method parameters, so this always returns an empty collection.
        /// </summary>
        private static MethodParameters GetMethodParameters(string methodName)
        {
            var parameters = new MethodParameters();

            if (methodName == Envelope.MethodGetEvelope)
            {
                
            }
            return parameters;
        }

        /// <summary>
        /// Marks only envelopeID as required in the method's Validation. accountID stays optional
        /// and is applied only when non-empty.
        /// </summary>
        private static Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            var requiredProperties = new RequiredProperties();
            var validation = new Validation();

            if (methodName == Envelope.MethodGetEvelope)
            {
                requiredProperties.Add(svcObj.Properties[Envelope.PropEnvelopeID]);
            }
            validation.RequiredProperties = requiredProperties;
            return validation;
        }

        /// <summary>
        /// Routes on ServiceMethodName. An unrecognised method skips all work and returns
        /// ResultTable unchanged.
        /// </summary>
        public override DataTable Execute()
        {
            var currentMethod = this.ServiceMethodName;
            if (currentMethod == Envelope.MethodGetEvelope)
            {
                this.ExecuteGetEvelope();
            }

            return this.ResultTable;
        }

        private void ExecuteGetEvelope()
        {
            // Inputs come from the bound property values, not from method parameters as in
            // Document.
            string accountID = this.Properties.TryGetValue<string>(Envelope.PropAccountID);
            string envelopeID = this.Properties.TryGetValue<string>(Envelope.PropEnvelopeID);

            // AccountID is overridden on the clone, not on this.Settings, and only when accountID
            // is non-empty. An empty or missing value keeps the configured account.
            var settings = ((ServiceContext)this.Settings).Clone() as IServiceContext;
            if (!string.IsNullOrEmpty(accountID))
                settings.AccountID = accountID;

            // The client receives the identifiers directly as well as through the settings it was
            // built with.
            Models.Envelope item = ((IAssureSignClient)new AssureSignClient(settings)).GetEnvelope(envelopeID, accountID);

            // InitResultTable runs only on success, so the error path throws before any table
            // setup.
            if (item != null)
            {
                this.ServiceObject.Properties.InitResultTable();                

                DataRow dataRow = this.ResultTable.NewRow();
                dataRow[PropEnvelopeID] = item.EnvelopeID;                
                dataRow[PropAccountID] = item.AccountID;
                dataRow[PropAccountName] = item.AccountName;
                // Each date string is parsed only when non-empty. DateTime.Parse uses the current
                // culture and throws FormatException on unreadable text, failing the whole read.
                if (!string.IsNullOrEmpty(item.CancelledDate))
                    dataRow[PropCancelledDate] = DateTime.Parse(item.CancelledDate);
                if (!string.IsNullOrEmpty(item.CompletionDate))
                    dataRow[PropCompletionDate] = DateTime.Parse(item.CompletionDate);
                // ToString stores the text form in the Memo column. viewBehavior is assigned as
                // is.
                dataRow[PropDeclineBehavior] = item.DeclineBehavior.ToString();
                if (!string.IsNullOrEmpty(item.DeclinedDate))
                    dataRow[PropDeclinedDate] = DateTime.Parse(item.DeclinedDate);
                if (!string.IsNullOrEmpty(item.ExpiredDate))
                    dataRow[PropExpiredDate] = DateTime.Parse(item.ExpiredDate);
                if (!string.IsNullOrEmpty(item.StaledDate))
                    dataRow[PropStaledDate] = DateTime.Parse(item.StaledDate);
                if (!string.IsNullOrEmpty(item.StaleDate))
                    dataRow[PropStaleDate] = DateTime.Parse(item.StaleDate);                
                dataRow[PropHasPassword] = item.HasPassword;                
                dataRow[PropName] = item.Name;                
                dataRow[PropRedirectUrl] = item.RedirectUrl;
                if (!string.IsNullOrEmpty(item.SignerAuthFailureDate))
                    dataRow[PropSignerAuthFailureDate] = DateTime.Parse(item.SignerAuthFailureDate);                
                dataRow[PropUserAccountID] = item.UserAccountID;
                dataRow[PropViewBehavior] = item.ViewBehavior;
                if (!string.IsNullOrEmpty(item.ClosedDate))
                    dataRow[PropClosedDate] = DateTime.Parse(item.ClosedDate);
                dataRow[PropEnvelopeStatusType] = item.EnvelopeStatusType.ToString();
                dataRow[PropIsFinalized] = item.IsFinalized;
                // A single row is added, matching the Read method type, and the properties are
                // bound only after the row is in place.
                this.ResultTable.Rows.Add(dataRow);
                this.ServiceObject.Properties.BindPropertiesToResultTable();
            }
            else
            {
                // Formats the Errors.EnvelopeNotFoundException template with the requested
                // envelopeID, so the message names the ID that was looked up.
                ThrowHelper.ThrowGenericException(string.Format(Errors.EnvelopeNotFoundException, envelopeID));
            }
        }
    }
}
