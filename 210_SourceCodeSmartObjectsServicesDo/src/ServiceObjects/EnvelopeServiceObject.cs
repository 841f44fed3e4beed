/*
 * Exposes envelope operations as a service object in two phases. A static description phase builds
 * the property schema and seven methods. An instance phase runs the one method the host names.
 * DescribeServiceObject must add properties before methods, because every helper that fills a
 * method's inputs, returns, parameters and required list looks properties up by name in
 * svcObj.Properties. At run time Execute dispatches on ServiceMethodName to one Execute routine,
 * which reads the inherited Properties and Parameters, calls DsClient, and adds rows to the
 * inherited ResultTable that Execute then returns.
 */
using System;
using System.Data;
using SourceCode.SmartObjects.Services.DocuSign.Data;
using SourceCode.SmartObjects.Services.DocuSign.Extensions;
using SourceCode.SmartObjects.Services.DocuSign.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.DocuSign.ServiceObjects
{
    /// <summary>
    /// Schema building below is static and needs no client, so it can run before any instance
    /// exists. The instance members use DsClient, Properties, Parameters and ResultTable, all
    /// supplied through the base class from the constructor's arguments.
    /// </summary>
    internal sealed class EnvelopeServiceObject : BaseServiceObject
    {
        /// <summary>
        /// This name is given to the ServiceObject in DescribeServiceObject, and it is internal so
        /// that other code in the assembly can refer to the object by that same name.
        /// </summary>
        internal const string ServiceObjectName = "Envelope";

        /// <summary>
        /// Property names serve as keys in three places: AddProperties registers them, the Get
        /// helpers reference them, and the Execute routines read inputs and write result columns
        /// with them. A name changed here changes all of these at once, so they stay consistent.
        /// </summary>
        private const string PropId = "ID";
        private const string PropAllowReassign = "AllowReassign";
        private const string PropAllowMarkup = "AllowMarkup";
        private const string PropAllowRecipientRecursion = "AllowRecipientRecursion";
        private const string PropAsynchronous = "Asynchronous";
        private const string PropAuthoritativeCopy = "AuthoritativeCopy";
        private const string PropAutoNavigation = "AutoNavigation";
        private const string PropBrandId = "BrandID";
        private const string PropEmailBlurb = "EmailBlurb";
        private const string PropEmailSubject = "EmailSubject";
        private const string PropEnableWetSign = "EnableWetSign";
        private const string PropEnforceSignerVisibility = "EnforceSignerVisibility";
        private const string PropEnvelopeIdStamping = "EnvelopeIDStamping";
        private const string PropMessageLocked = "MessageLocked";
        private const string PropStatus = "Status";
        private const string PropStatusChangedDateTime = "StatusChangedOn";
        private const string PropCreatedOn = "CreatedOn";
        private const string PropCompletedOn = "CompletedOn";
        private const string PropOwnerEmail = "OwnerEmail";
        private const string PropOwnerName = "OwnerName";
        private const string PropSenderEmail = "SenderEmail";
        private const string PropSenderName = "SenderName";
        private const string PropSentOn = "SentOn";
        private const string PropSigningLocation = "SigningLocation";
        private const string PropTemplateId = "TemplateID";

        /// <summary>
        /// Parameter names are method-specific inputs, read through Parameters rather than
        /// Properties. They never appear as result columns.
        /// </summary>
        private const string ParamFolderId = "p_FolderID";
        private const string ParamVoidReason = "p_VoidReason";
        private const string ParamStartPosition = "p_StartPosition";
        private const string ParamFromDate = "p_FromDate";
        private const string ParamToDate = "ToDate";
        private const string ParamSearchText = "SearchText";

        /// <summary>
        /// Method names are matched as strings in every Get helper switch and in Execute. A new
        /// method must be added to each of these switches. Otherwise it gets empty input, return
        /// and required lists, and Execute runs nothing for it and returns the result table without
        /// adding rows.
        /// </summary>
        private const string MethodCreate = "Create";
        private const string MethodSend = "Send";
        private const string MethodDelete = "Delete";
        private const string MethodMoveToFolder = "MoveToFolder";
        private const string MethodVoid = "Void";
        private const string MethodList = "List";
        private const string MethodLoad = "Load";

        public EnvelopeServiceObject(ServiceObject svcObject, IDsContext settings)
            : base(svcObject, settings)
        {
        }

        /// <summary>
        /// Builds the full schema for the host. The properties go on first, and the method
        /// definitions that refer to them come after.
        /// </summary>
        public static ServiceObject DescribeServiceObject()
        {
            var so = new ServiceObject(ServiceObjectName)
            {
                Active = true,
                MetaData =
                {
                    DisplayName = SoProps.EnvelopeObj
                }
            };
            // Records the full type name of this class as a service property under the key
            // typeName, next to the display name taken from the resources.
            so.MetaData.ServiceProperties.Add("typeName", typeof (EnvelopeServiceObject).FullName);
            // The order matters here: AddMethods resolves svcObj.Properties[name] for every
            // method, so running it first would leave no registered properties for those lookups.
            AddProperties(so);
            AddMethods(so);
            return so;
        }

        /// <summary>
        /// Each method is built from the same four helpers, keyed by its name, so all of its
        /// per-method rules live in those switches. MethodType marks Create as create, Load as read
        /// and List as list. Send, Delete, MoveToFolder and Void are all declared as updates,
        /// Delete included.
        /// </summary>
        private static void AddMethods(ServiceObject svcObj)
        {
            var method = new Method(MethodCreate)
            {
                MetaData = {DisplayName = SoProps.EnvelopeMethodCreate},
                Type = MethodType.Create,
                Validation = GetRequiredProperties(svcObj, MethodCreate),
                MethodParameters = GetMethodParameters(svcObj, MethodCreate),
                InputProperties = GetInputProperties(svcObj, MethodCreate),
                ReturnProperties = GetReturnProperties(svcObj, MethodCreate)
            };
            svcObj.Methods.Create(method);

            method = new Method(MethodLoad)
            {
                MetaData = { DisplayName = SoProps.EnvelopeMethodLoad },
                Type = MethodType.Read,
                Validation = GetRequiredProperties(svcObj, MethodLoad),
                MethodParameters = GetMethodParameters(svcObj, MethodLoad),
                InputProperties = GetInputProperties(svcObj, MethodLoad),
                ReturnProperties = GetReturnProperties(svcObj, MethodLoad)
            };
            svcObj.Methods.Create(method);

            method = new Method(MethodSend)
            {
                MetaData = { DisplayName = SoProps.EnvelopeMethodSend },
                Type = MethodType.Update,
                Validation = GetRequiredProperties(svcObj, MethodSend),
                MethodParameters = GetMethodParameters(svcObj, MethodSend),
                InputProperties = GetInputProperties(svcObj, MethodSend),
                ReturnProperties = GetReturnProperties(svcObj, MethodSend)
            };
            svcObj.Methods.Create(method);

            method = new Method(MethodDelete)
            {
                MetaData = { DisplayName = SoProps.EnvelopeMethodDelete },
                Type = MethodType.Update,
                Validation = GetRequiredProperties(svcObj, MethodDelete),
                MethodParameters = GetMethodParameters(svcObj, MethodDelete),
                InputProperties = GetInputProperties(svcObj, MethodDelete),
                ReturnProperties = GetReturnProperties(svcObj, MethodDelete)
            };
            svcObj.Methods.Create(method);

            method = new Method(MethodMoveToFolder)
            {
                MetaData = { DisplayName = SoProps.EnvelopeMethodMoveToFolder },
                Type = MethodType.Update,
                Validation = GetRequiredProperties(svcObj, MethodMoveToFolder),
                MethodParameters = GetMethodParameters(svcObj, MethodMoveToFolder),
                InputProperties = GetInputProperties(svcObj, MethodMoveToFolder),
                ReturnProperties = GetReturnProperties(svcObj, MethodMoveToFolder)
            };
            svcObj.Methods.Create(method);

            method = new Method(MethodVoid)
            {
                MetaData = { DisplayName = SoProps.EnvelopeMethodVoid },
                Type = MethodType.Update,
                Validation = GetRequiredProperties(svcObj, MethodVoid),
                MethodParameters = GetMethodParameters(svcObj, MethodVoid),
                InputProperties = GetInputProperties(svcObj, MethodVoid),
                ReturnProperties = GetReturnProperties(svcObj, MethodVoid)
            };
            svcObj.Methods.Create(method);

            method = new Method(MethodList)
            {
                MetaData = { DisplayName = SoProps.EnvelopeMethodList },
                Type = MethodType.List,
                Validation = GetRequiredProperties(svcObj, MethodList),
                MethodParameters = GetMethodParameters(svcObj, MethodList),
                InputProperties = GetInputProperties(svcObj, MethodList),
                ReturnProperties = GetReturnProperties(svcObj, MethodList)
            };
            svcObj.Methods.Create(method);
        }

        /// <summary>
        /// Registers every property with its type: YesNo for the envelope flags, Memo for the
        /// longer email blurb, DateTime for the timestamps, and Text for everything else. Methods
        /// can only refer to names that are added here.
        /// </summary>
        private static void AddProperties(ServiceObject svcObj)
        {
            svcObj.AddProperty(PropId, SoType.Text, SoProps.EnvelopePropId);
            svcObj.AddProperty(PropAllowReassign, SoType.YesNo, SoProps.EnvelopePropAllowReassign);
            svcObj.AddProperty(PropAllowMarkup, SoType.YesNo, SoProps.EnvelopePropAllowMarkup);
            svcObj.AddProperty(PropAsynchronous, SoType.YesNo, SoProps.EnvelopePropAsynchronous);
            svcObj.AddProperty(PropAutoNavigation, SoType.YesNo, SoProps.EnvelopePropAutoNavigation);
            svcObj.AddProperty(PropAllowRecipientRecursion, SoType.YesNo, SoProps.EnvelopePropAllowRecipientRecursion);
            svcObj.AddProperty(PropAuthoritativeCopy, SoType.YesNo, SoProps.EnvelopePropAuthorativeCopy);
            svcObj.AddProperty(PropBrandId, SoType.Text, SoProps.EnvelopePropBrandId);
            svcObj.AddProperty(PropEmailBlurb, SoType.Memo, SoProps.EnvelopePropEmailBlurb);
            svcObj.AddProperty(PropEmailSubject, SoType.Text, SoProps.EnvelopePropEmailSubject);
            svcObj.AddProperty(PropEnableWetSign, SoType.YesNo, SoProps.EnvelopePropEnableWetSign);
            svcObj.AddProperty(PropEnforceSignerVisibility, SoType.YesNo, SoProps.EnvelopePropEnforceSignerVisibility);
            svcObj.AddProperty(PropEnvelopeIdStamping, SoType.YesNo, SoProps.EnvelopePropEnvelopeIdStamping);
            svcObj.AddProperty(PropMessageLocked, SoType.YesNo, SoProps.EnvelopePropMessageLocked);
            svcObj.AddProperty(PropStatus, SoType.Text, SoProps.EnvelopePropStatus);
            svcObj.AddProperty(PropStatusChangedDateTime, SoType.DateTime, SoProps.EnvelopePropStatusChangedDateTime);
            svcObj.AddProperty(PropSigningLocation, SoType.Text, SoProps.EnvelopePropSigningLocation);
            svcObj.AddProperty(PropCreatedOn, SoType.DateTime, SoProps.EnvelopePropCreatedOn);
            svcObj.AddProperty(PropCompletedOn, SoType.DateTime, SoProps.EnvelopePropCompletedOn);
            svcObj.AddProperty(PropOwnerEmail, SoType.Text, SoProps.EnvelopePropOwnerEmail);
            svcObj.AddProperty(PropOwnerName, SoType.Text, SoProps.EnvelopePropOwnerName);
            svcObj.AddProperty(PropSenderEmail, SoType.Text, SoProps.EnvelopePropSenderEmail);
            svcObj.AddProperty(PropSenderName, SoType.Text, SoProps.EnvelopePropSenderName);
            svcObj.AddProperty(PropSentOn, SoType.DateTime, SoProps.EnvelopePropSentOn);
            svcObj.AddProperty(PropTemplateId, SoType.Text, SoProps.EnvelopePropTemplateId);
        }

        /// <summary>
        /// Picks which registered properties come back as result columns for each method. These
        /// lists match the columns the Execute routines fill. Send, Void, Delete and MoveToFolder
        /// return only Status, because each of them writes one row holding just the status string.
        /// A method name not matched by the switch gets an empty collection.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            var retProps = new ReturnProperties();
            switch (methodName)
            {
                case MethodCreate:
                    retProps.Add(svcObj.Properties[PropId]);
                    retProps.Add(svcObj.Properties[PropStatus]);
                    break;
                case MethodSend:
                case MethodVoid:
                case MethodDelete:
                case MethodMoveToFolder:
                    retProps.Add(svcObj.Properties[PropStatus]);
                    break;
                // List returns a summary of each envelope, with ten columns per row, one row per
                // folder item.
                case MethodList:
                    retProps.Add(svcObj.Properties[PropId]);
                    retProps.Add(svcObj.Properties[PropCreatedOn]);
                    retProps.Add(svcObj.Properties[PropCompletedOn]);
                    retProps.Add(svcObj.Properties[PropOwnerName]);
                    retProps.Add(svcObj.Properties[PropOwnerEmail]);
                    retProps.Add(svcObj.Properties[PropSenderEmail]);
                    retProps.Add(svcObj.Properties[PropSenderName]);
                    retProps.Add(svcObj.Properties[PropSentOn]);
                    retProps.Add(svcObj.Properties[PropStatus]);
                    retProps.Add(svcObj.Properties[PropEmailSubject]);
                    break;
                // Load returns six columns, and ExecuteLoadEnvelope writes each of them from the
                // loaded envelope status.
                case MethodLoad:
                    retProps.Add(svcObj.Properties[PropAllowReassign]);
                    retProps.Add(svcObj.Properties[PropEmailBlurb]);
                    retProps.Add(svcObj.Properties[PropEmailSubject]);
                    retProps.Add(svcObj.Properties[PropEnableWetSign]);
                    retProps.Add(svcObj.Properties[PropStatus]);
                    retProps.Add(svcObj.Properties[PropStatusChangedDateTime]);
                    break;
            }
            return retProps;
        }


        /// <summary>
        /// Picks the properties a caller may supply for each method. Load and the four action
        /// methods take only ID. Create takes the fourteen settable envelope fields listed below.
        /// List takes Status, OwnerEmail and OwnerName as filter properties.
        /// </summary>
        private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            var inputProps = new InputProperties();
            switch (methodName)
            {
                case MethodLoad:
                    inputProps.Add(svcObj.Properties[PropId]);
                    break;
                case MethodCreate:
                    inputProps.Add(svcObj.Properties[PropAllowReassign]);
                    inputProps.Add(svcObj.Properties[PropAllowMarkup]);
                    inputProps.Add(svcObj.Properties[PropAllowRecipientRecursion]);
                    inputProps.Add(svcObj.Properties[PropAsynchronous]);
                    inputProps.Add(svcObj.Properties[PropAuthoritativeCopy]);
                    inputProps.Add(svcObj.Properties[PropAutoNavigation]);
                    inputProps.Add(svcObj.Properties[PropBrandId]);
                    inputProps.Add(svcObj.Properties[PropEmailSubject]);
                    inputProps.Add(svcObj.Properties[PropEnableWetSign]);
                    inputProps.Add(svcObj.Properties[PropEnforceSignerVisibility]);
                    inputProps.Add(svcObj.Properties[PropEnvelopeIdStamping]);
                    inputProps.Add(svcObj.Properties[PropMessageLocked]);
                    inputProps.Add(svcObj.Properties[PropEmailBlurb]);
                    inputProps.Add(svcObj.Properties[PropTemplateId]);
                    break;
                case MethodSend:
                case MethodDelete:
                case MethodMoveToFolder:
                case MethodVoid:
                    inputProps.Add(svcObj.Properties[PropId]);
                    break;
                case MethodList:
                    inputProps.Add(svcObj.Properties[PropStatus]);
                    inputProps.Add(svcObj.Properties[PropOwnerEmail]);
                    inputProps.Add(svcObj.Properties[PropOwnerName]);
                    break;
            }
            return inputProps;
        }

        /// <summary>
        /// Adds method parameters, where the boolean argument marks whether the parameter is
        /// required. MoveToFolder needs a folder ID and Void needs a void reason. List needs a
        /// folder ID, and its dates, search text and start position are optional. Create, Load,
        /// Send and Delete get an empty parameter collection.
        /// </summary>
        private static MethodParameters GetMethodParameters(ServiceObject svcObj, string methodName)
        {
            var methodParams = new MethodParameters();
            switch (methodName)
            {
                case MethodMoveToFolder:
                    methodParams.AddParameter(ParamFolderId, SoType.Text, true, SoProps.EnvelopeParamFolderId);
                    break;
                case MethodVoid:
                    methodParams.AddParameter(ParamVoidReason, SoType.Text, true, SoProps.EnvelopeParamVoidReason);
                    break;
                case MethodList:
                    methodParams.AddParameter(ParamFolderId, SoType.Text, true, SoProps.EnvelopeParamFolderId);
                    methodParams.AddParameter(ParamFromDate, SoType.DateTime, false, SoProps.EnvelopeParamFromDate);
                    methodParams.AddParameter(ParamToDate, SoType.DateTime, false, SoProps.EnvelopeParamToDate);
                    methodParams.AddParameter(ParamSearchText, SoType.Text, false, SoProps.EnvelopeParamSearchText);
                    methodParams.AddParameter(ParamStartPosition, SoType.Number, false, SoProps.EnvelopeParamStartPosition);
                    break;
            }
            return methodParams;
        }

        /// <summary>
        /// Wraps the required properties for a method in a Validation object. Create requires only
        /// EmailSubject, and Load and the four action methods require ID. List and any unmatched
        /// name get an empty required set. These lists match the reads that pass true as the second
        /// argument to TryGetValue in the Execute routines.
        /// </summary>
        private static Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            var requiredProps = new RequiredProperties();
            var valid = new Validation();
            switch (methodName)
            {
                case MethodLoad:
                    requiredProps.Add(svcObj.Properties[PropId]);
                    break;
                case MethodCreate:
                    requiredProps.Add(svcObj.Properties[PropEmailSubject]);
                    break;
                case MethodSend:
                case MethodDelete:
                case MethodMoveToFolder:
                case MethodVoid:
                    requiredProps.Add(svcObj.Properties[PropId]);
                    break;
            }
            valid.RequiredProperties = requiredProps;
            return valid;
        }

        /// <summary>
        /// Runs exactly one routine for the requested method and always returns ResultTable. If the
        /// method name is unknown, no routine runs and the table comes back as it was.
        /// </summary>
        public override DataTable Execute()
        {
            switch (ServiceMethodName)
            {
                case MethodDelete:
                    ExecuteDelete();
                    break;
                case MethodMoveToFolder:
                    ExecuteMoveToFolder();
                    break;
                case MethodVoid:
                    ExecuteVoid();
                    break;
                case MethodSend:
                    ExecuteSend();
                    break;
                case MethodCreate:
                    ExecuteCreate();
                    break;
                case MethodList:
                    ExecuteList();
                    break;
                case MethodLoad:
                    ExecuteLoadEnvelope();
                    break;
            }
            return ResultTable;
        }

        private void ExecuteDelete()
        {
            // Passing true flags ID as required, matching the Validation that the schema declares
            // for Delete.
            string envelopeId = Properties.TryGetValue<string>(PropId, true);
            string status = DsClient.DeleteEnvelope(envelopeId);
            // NewRow gives a row with the table's columns, but the row is not part of the table
            // until Rows.Add. SetValue returns the row, so the call can be chained straight off
            // NewRow.
            DataRow row = ResultTable.NewRow().SetValue(PropStatus, status);
            ResultTable.Rows.Add(row);
        }

        private void ExecuteMoveToFolder()
        {
            string envelopeId = Properties.TryGetValue<string>(PropId, true);
            // MoveToFolder needs two values: the envelope ID, taken as a property, and the target
            // folder, taken as a required parameter.
            string folderId = Parameters.TryGetValue<string>(ParamFolderId, true);
            string status = DsClient.MoveEnvelope(envelopeId, folderId);
            DataRow row = ResultTable.NewRow().SetValue(PropStatus, status);
            ResultTable.Rows.Add(row);
        }

        private void ExecuteVoid()
        {
            string envelopeId = Properties.TryGetValue<string>(PropId, true);
            // The void reason is a required parameter, and it is passed to the client together
            // with the envelope ID.
            string voidReason = Parameters.TryGetValue<string>(ParamVoidReason, true);
            string status = DsClient.VoidEnvelope(envelopeId, voidReason);
            DataRow row = ResultTable.NewRow().SetValue(PropStatus, status);
            ResultTable.Rows.Add(row);
        }

        private void ExecuteSend()
        {
            // Sending needs only the envelope ID. The status string returned by the client becomes
            // the single result row.
            string envelopeId = Properties.TryGetValue<string>(PropId, true);
            string status = DsClient.SendEnvelope(envelopeId);
            DataRow row = ResultTable.NewRow().SetValue(PropStatus, status);
            ResultTable.Rows.Add(row);
        }

        private void ExecuteCreate()
        {
            // EmailSubject is the one required read. Each flag is read as bool?, so a flag the
            // caller leaves unset stays null instead of turning into false. Text settings are read
            // the same way and can also stay null.
            var envelope = new DsEnvelope
            {
                EmailSubject = Properties.TryGetValue<string>(PropEmailSubject, true),
                EmailBlurb = Properties.TryGetValue<string>(PropEmailBlurb),
                AllowMarkup = Properties.TryGetValue<bool?>(PropAllowMarkup),
                AllowReassign = Properties.TryGetValue<bool?>(PropAllowReassign),
                AllowRecipientRecursion = Properties.TryGetValue<bool?>(PropAllowRecipientRecursion),
                Asynchronous = Properties.TryGetValue<bool?>(PropAsynchronous),
                AuthoritativeCopy = Properties.TryGetValue<bool?>(PropAuthoritativeCopy),
                AutoNavigation = Properties.TryGetValue<bool?>(PropAutoNavigation),
                BrandId = Properties.TryGetValue<string>(PropBrandId),
                EnableWetSign = Properties.TryGetValue<bool?>(PropEnableWetSign),
                EnforceSignerVisibility = Properties.TryGetValue<bool?>(PropEnforceSignerVisibility),
                EnvelopeIdStamping = Properties.TryGetValue<bool?>(PropEnvelopeIdStamping),
                MessageLocked = Properties.TryGetValue<bool?>(PropMessageLocked),
                SigningLocation = Properties.TryGetValue<string>(PropSigningLocation),
                TemplateId = Properties.TryGetValue<string>(PropTemplateId)
            };

            // The client returns both the new envelope ID and its status. Status goes through
            // ToProper before it is written, the same way List and Load handle status.
            EnvelopeMinimal envCreated = DsClient.CreateEnvelope(envelope);
            DataRow row = ResultTable.NewRow().SetValue(PropId, envCreated.EnvelopeId);
            row.SetValue(PropStatus, envCreated.Status.ToProper());
            ResultTable.Rows.Add(row);
        }

        private void ExecuteList()
        {
            // The folder ID is a required parameter. The date filters are read as DateTime?, so a
            // missing bound can stay null. OwnerEmail and OwnerName come from properties rather
            // than parameters, because the List schema declares them as input properties.
            string folderId = Parameters.TryGetValue<string>(ParamFolderId, true);
            var searchParameters = new DsEnvelopeSearchParameters()
            {
                FromDate = Parameters.TryGetValue<DateTime?>(ParamFromDate),
                ToDate = Parameters.TryGetValue<DateTime?>(ParamToDate),
                OwnerEmail = Properties.TryGetValue<string>(PropOwnerEmail),
                OwnerName = Properties.TryGetValue<string>(PropOwnerName),
                SearchText = Parameters.TryGetValue<string>(ParamSearchText),
                StartPosition = Parameters.TryGetValue<int>(ParamStartPosition)
            };

            // The client searches within a single folder, using the filters collected above, and
            // returns the matching items in FolderItems.
            DsEnvelopeSearchResults envelopes = DsClient.GetEnvelopesByFolder(folderId, searchParameters);
            // Each folder item becomes one result row. If FolderItems is empty, the method returns
            // a table with no rows.
            foreach (DsFolderItem item in envelopes.FolderItems)
            {
                DataRow row = ResultTable.NewRow();
                row.SetValue(PropCreatedOn, item.CreatedDateTime);
                row.SetValue(PropCompletedOn, item.CompletedDateTime);
                row.SetValue(PropEmailSubject, item.Subject);
                row.SetValue(PropId, item.EnvelopeId);
                row.SetValue(PropOwnerEmail, item.OwnerName);
                row.SetValue(PropOwnerName, item.OwnerName);
                row.SetValue(PropSenderEmail, item.SenderEmail);
                row.SetValue(PropSenderName, item.SenderName);
                row.SetValue(PropSentOn, item.SentDateTime);
                // Status is passed through ToProper here, the same as in Create and Load.
                row.SetValue(PropStatus, item.Status.ToProper());
                ResultTable.Rows.Add(row);
            }
        }

        private void ExecuteLoadEnvelope()
        {
            string envelopeId = Properties.TryGetValue<string>(PropId, true);
            // Load reads exactly one envelope by its required ID.
            EnvelopeStatus envStatus = DsClient.LoadEnvelope(envelopeId);

            // When the client returns null, the routine stops without adding a row, so the caller
            // gets an empty table instead of a row full of empty values.
            if (envStatus == null)
                return;

            // This row fills exactly the six columns that GetReturnProperties declares for Load.
            DataRow row = ResultTable.NewRow();
            row.SetValue(PropAllowReassign, envStatus.AllowReassign);
            row.SetValue(PropEmailBlurb, envStatus.EmailBlurb);
            row.SetValue(PropEmailSubject, envStatus.EmailSubject);
            row.SetValue(PropEnableWetSign, envStatus.EnableWetSign);
            row.SetValue(PropStatus, envStatus.Status.ToProper());
            row.SetValue(PropStatusChangedDateTime, envStatus.StatusChangedDateTime);
            ResultTable.Rows.Add(row);
        }
    }
}
