/*
 * Exposes the recipients of an envelope as a SmartObject service object with Add, Update, List,
 * Remove and ResendEnvelope methods. The static DescribeServiceObject builds the metadata: it
 * registers the property catalog first, then the methods, whose input, return and required
 * property sets come from switch statements keyed on the method name constants. At run time
 * Execute dispatches on the inherited ServiceMethodName, reads values from the inherited
 * Properties, calls DsClient and writes rows to the inherited ResultTable. Add and Update build a
 * typed Recipient through BuildRecipient, whose factories share PopulateRecipient and, for the two
 * signer kinds, PopulateSignatory.
 */
using SourceCode.SmartObjects.Services.DocuSign.Data;
using SourceCode.SmartObjects.Services.DocuSign.Extensions;
using SourceCode.SmartObjects.Services.DocuSign.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SO = SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.DocuSign.ServiceObjects
{
    /// <summary>
    /// Each instance serves one method call. The static half describes the metadata and the
    /// instance half carries out the call, and both halves key everything on the same string
    /// constants.
    /// </summary>
    internal sealed class RecipientServiceObject : BaseServiceObject
    {
        /// <summary>
        /// Used as the service object's system name in DescribeServiceObject. It is a mutable
        /// static field, so any assignment elsewhere changes the name for every later description.
        /// </summary>
        internal static string ServiceoObjectName = "Recipient";

        #region Properties constants

        /// <summary>
        /// These property constants do three jobs at once: metadata property names, keys into the
        /// runtime Properties, and column names in ResultTable rows. Renaming one changes all three
        /// together, which keeps them consistent but renames the public SmartObject property.
        /// </summary>
        private const string PropEnvelopeId = "EnvelopeID";
        #region Recipient
        private const string PropId = "ID";
        private const string PropRoutingOrder = "RoutingOrder";
        #endregion
        #region RecipientInformation
        private const string PropAccessCode = "AccessCode";
        private const string PropAddAccessCodeToEmail = "AddAccessCodeToEmail";
        private const string PropCanEditRecipientEmails = "CanEditRecipientEmails";
        private const string PropCanEditRecipientNames = "CanEditRecipientNames";
        private const string PropClientUserId = "ClientUserID";
        private const string PropEmailAddress = "EmailAddress";
        private const string PropEmailBody = "EmailBody";
        private const string PropEmailSubject = "EmailSubject";
        private const string PropEmailSupportedLanguage = "Email";
        private const string PropEmbeddedRecipientStartUrl = "EmbeddedRecipientStartUrl";
        private const string PropHostEmail = "HostEmail";
        private const string PropHostName = "HostName";
        private const string PropInheritEmailNotificationConfiguration = "InheritEmailNotificationConfiguration";
        private const string PropName = "Name";
        private const string PropNote = "Note";
        private const string PropAttachment = "RecipientAttachment";
        private const string PropRequireIdLookup = "RequireIDLookup";
        private const string PropRequireSignOnPaper = "RequireSignOnPaper";
        private const string PropRoleName = "RoleName";
        private const string PropSmsNumber = "SmsNumber";
        private const string PropTemplateAccessCodeRequired = "TemplateAccessCodeRequired";
        private const string PropTemplateLocked = "TemplateLocked";
        private const string PropTemplateRequired = "TemplateRequired";
        #endregion
        #region RecipientSignatureProviders
        #endregion
        #region RecipientSignature
        #endregion
        #region RecipientTabs
        #endregion
        #region Signatory
        /// <summary>
        /// These three are read only by PopulateSignatory, so they take effect only for Signer and
        /// InPersonSigner recipients even though Add and Update accept them for every type.
        /// </summary>
        private const string PropAutoNavigation = "AutoNavigation";
        private const string PropDefaultRecipient = "DefaultRecipient";
        private const string PropSignInEachLocation = "SignInEachLocation";
        #endregion
        #region inPersonSigner
        /// <summary>
        /// Read only by CreateInPersonSigner. The in-person signer takes its identity from these
        /// two rather than from EmailAddress and Name.
        /// </summary>
        private const string PropSignerEmail = "SignerEmail";
        private const string PropSignerName = "SignerName";
        #endregion

        #region More properties
        /// <summary>
        /// Carries the recipient type as the text name of a RecipientType member. Add parses it,
        /// and List writes it back with ToString, so a listed value can be fed straight into Add.
        /// </summary>
        private const string PropTypeName = "TypeName";
        #endregion

        #region Status properties
        /// <summary>
        /// Output values. Status is returned by every method, while SignedOn and DeliveredOn are
        /// filled only by List.
        /// </summary>
        private const string PropStatus = "Status";
        private const string PropSignedOn = "SignedOn";
        private const string PropDeliveredOn = "DeliveredOn";
        #endregion


        #endregion Properties constants

        #region Methods constants

        /// <summary>
        /// Execute compares ServiceMethodName against these values, and the Get* helpers use them
        /// to choose metadata, so a method name must match in both places to be both described and
        /// executable.
        /// </summary>
        private const string MethodAdd = "Add";
        private const string MethodRemove = "Remove";
        private const string MethodResendEnvelope = "ResendEnvelope";
        private const string MethodList = "List";
        private const string MethodUpdate = "Update";

        #endregion Methods constants

        public RecipientServiceObject(ServiceObject svcObject, IDsContext settings)
            : base(svcObject, settings) { }

        #region DescribeServiceObject

        /// <summary>
        /// Produces the complete metadata for this service object: the properties, then the five
        /// methods, each with its validation, inputs and returns.
        /// </summary>
        public static ServiceObject DescribeServiceObject()
        {
            var svcObject = new ServiceObject(ServiceoObjectName)
            {
                Active = true,
                MetaData =
                {
                    DisplayName = SoProps.RecipientObj,
                    Description = ""
                }
            };

            // Stores the full CLR type name of this class as a service property on the metadata.
            svcObject.MetaData.ServiceProperties.Add("typeName", typeof(RecipientServiceObject).FullName);


            // The order matters. AddMethods builds each method from svcObj.Properties looked up by
            // name, so the properties must already exist when it runs.
            AddProperties(svcObject);
            AddMethods(svcObject);
            return svcObject;
        }

        /// <summary>
        /// Registers the five methods in turn. Each one gets its validation, parameters, inputs and
        /// returns from the helper switches below, keyed on the same constant that names the
        /// method.
        /// </summary>
        static void AddMethods(ServiceObject svcObj)
        {

            var method = new Method(MethodAdd)
            {
                MetaData =
                {
                    DisplayName = SoProps.RecipientMethodAdd
                },
                Type = MethodType.Create,
                Validation = GetRequiredProperties(svcObj, MethodAdd),
                MethodParameters = GetMethodParameters(MethodAdd),
                InputProperties = GetInputProperties(svcObj, MethodAdd),
                ReturnProperties = GetReturnProperties(svcObj, MethodAdd)
            };
            svcObj.Methods.Create(method);
            
            method = new Method(MethodUpdate)
            {
                MetaData =
                {
                    DisplayName = SoProps.RecipientMethodUpdate
                },
                Type = MethodType.Update,
                Validation = GetRequiredProperties(svcObj, MethodUpdate),
                MethodParameters = GetMethodParameters(MethodUpdate),
                InputProperties = GetInputProperties(svcObj, MethodUpdate),
                ReturnProperties = GetReturnProperties(svcObj, MethodUpdate)
            };
            svcObj.Methods.Create(method);

            method = new Method(MethodList)
            {
                MetaData =
                {
                    DisplayName = SoProps.RecipientMethodList
                },
                Type = MethodType.List,
                Validation = GetRequiredProperties(svcObj, MethodList),
                MethodParameters = GetMethodParameters(MethodList),
                InputProperties = GetInputProperties(svcObj, MethodList),
                ReturnProperties = GetReturnProperties(svcObj, MethodList)
            };
            svcObj.Methods.Create(method);
            method = new Method(MethodRemove)
            {
                MetaData =
                {
                    DisplayName = SoProps.RecipientMethodRemove
                },
                Type = MethodType.Delete,
                Validation = GetRequiredProperties(svcObj, MethodRemove),
                MethodParameters = GetMethodParameters(MethodRemove),
                InputProperties = GetInputProperties(svcObj, MethodRemove),
                ReturnProperties = GetReturnProperties(svcObj, MethodRemove)
            };
            svcObj.Methods.Create(method);
            method = new Method(MethodResendEnvelope)
            {
                MetaData =
                {
                    DisplayName = SoProps.RecipientMethodResendEnvelope
                },
                Type = MethodType.Execute,
                Validation = GetRequiredProperties(svcObj, MethodResendEnvelope),
                MethodParameters = GetMethodParameters(MethodResendEnvelope),
                InputProperties = GetInputProperties(svcObj, MethodResendEnvelope),
                ReturnProperties = GetReturnProperties(svcObj, MethodResendEnvelope)
            };
            svcObj.Methods.Create(method);
        }

        /// <summary>
        /// Declares every property once with its SoType. The method helpers only pick subsets of
        /// this catalog by name, so a property that is missing here breaks the lookup for any
        /// method that lists it.
        /// </summary>
        static void AddProperties(ServiceObject svcObj)
        {
            svcObj.AddProperty(PropEnvelopeId, SoType.Text, SoProps.RecipientPropEnvelopeId);
            svcObj.AddProperty(PropId, SoType.Memo, SoProps.RecipientPropId);
            svcObj.AddProperty(PropRoutingOrder, SoType.Number, SoProps.RecipientPropRoutingOrder);
            svcObj.AddProperty(PropName, SoType.Memo, SoProps.RecipientPropName);
            svcObj.AddProperty(PropAccessCode, SoType.Memo, SoProps.RecipientPropAccessCode);
            svcObj.AddProperty(PropAddAccessCodeToEmail, SoType.YesNo, SoProps.RecipientPropAddAccessCodeToEmail);
            svcObj.AddProperty(PropCanEditRecipientEmails, SoType.YesNo, SoProps.RecipientPropCanEditRecipientEmails);
            svcObj.AddProperty(PropCanEditRecipientNames, SoType.YesNo, SoProps.RecipientPropCanEditRecipientNames);
            svcObj.AddProperty(PropEmailAddress, SoType.Memo, SoProps.RecipientPropEmailAddress);
            svcObj.AddProperty(PropClientUserId, SoType.Memo, SoProps.RecipientPropClientUserId);
            svcObj.AddProperty(PropEmailBody, SoType.Memo, SoProps.RecipientPropEmailBody);
            svcObj.AddProperty(PropEmailSubject, SoType.Memo, SoProps.RecipientPropEmailSubject);
            svcObj.AddProperty(PropEmailSupportedLanguage, SoType.Memo, SoProps.RecipientPropEmailSupportedLanguage);
            svcObj.AddProperty(PropEmbeddedRecipientStartUrl, SoType.Memo, SoProps.RecipientPropEmbeddedRecipientStartUrl);
            svcObj.AddProperty(PropHostEmail, SoType.Memo, SoProps.RecipientPropHostEmail);
            svcObj.AddProperty(PropHostName, SoType.Memo, SoProps.RecipientPropHostName);
            svcObj.AddProperty(PropInheritEmailNotificationConfiguration, SoType.YesNo, SoProps.RecipientPropInheritEmailNotificationConfiguration);
            svcObj.AddProperty(PropNote, SoType.Memo, SoProps.RecipientPropNote);
            svcObj.AddProperty(PropAttachment, SoType.File, SoProps.RecipientPropRecipientAttachment);
            svcObj.AddProperty(PropRequireIdLookup, SoType.YesNo, SoProps.RecipientPropRequireIdLookup);
            svcObj.AddProperty(PropRequireSignOnPaper, SoType.YesNo, SoProps.RecipientPropRequireSignOnPaper);
            svcObj.AddProperty(PropRoleName, SoType.Memo, SoProps.RecipientPropRoleNAme);
            svcObj.AddProperty(PropSignedOn, SoType.DateTime, SoProps.RecipientPropSignedOn);
            svcObj.AddProperty(PropDeliveredOn, SoType.Memo, SoProps.RecipientPropDeliveredOn);
            svcObj.AddProperty(PropAutoNavigation, SoType.YesNo, SoProps.RecipientPropAutoNavigation);
            svcObj.AddProperty(PropDefaultRecipient, SoType.YesNo, SoProps.RecipientPropDefaultRecipient);
            svcObj.AddProperty(PropSignInEachLocation, SoType.YesNo, SoProps.RecipientPropSignInEachLocation);
            svcObj.AddProperty(PropSignerEmail, SoType.Memo, SoProps.RecipientPropSignerEmail);
            svcObj.AddProperty(PropSignerName, SoType.Memo, SoProps.RecipientPropSignerName);
            svcObj.AddProperty(PropSmsNumber, SoType.Memo, SoProps.RecipientPropSmsNumber);
            svcObj.AddProperty(PropStatus, SoType.Memo, SoProps.RecipientPropStatus);
            svcObj.AddProperty(PropTypeName, SoType.Memo, SoProps.RecipientPropRecipientType);
            svcObj.AddProperty(PropTemplateAccessCodeRequired, SoType.YesNo, SoProps.RecipientPropTemplateAccessCodeRequired);
            svcObj.AddProperty(PropTemplateLocked, SoType.YesNo, SoProps.RecipientPropTemplateLocked);
            svcObj.AddProperty(PropTemplateRequired, SoType.YesNo, SoProps.RecipientPropTemplateRequired);
        }

        /// <summary>
        /// Builds the columns a method returns. Any name not matched by a case gets an empty set.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            var retProps = new ReturnProperties();
            switch (methodName)
            {
                // Add returns the new recipient's ID and Status, which is exactly what
                // ExecuteAddRecipient writes.
                case MethodAdd:
                    retProps.Add(svcObj.Properties[PropId]);
                    retProps.Add(svcObj.Properties[PropStatus]);
                    break;
                // Remove and ResendEnvelope fall through to the same case because each of them
                // only reports a status string.
                case MethodRemove:
                case MethodResendEnvelope:
                    retProps.Add(svcObj.Properties[PropStatus]);
                    break;
                // These twelve properties match the twelve columns that ExecuteListRecipients
                // fills for each recipient.
                case MethodList:
                    retProps.Add(svcObj.Properties[PropId]);
                    retProps.Add(svcObj.Properties[PropRequireIdLookup]);
                    retProps.Add(svcObj.Properties[PropRoutingOrder]);
                    retProps.Add(svcObj.Properties[PropStatus]);
                    retProps.Add(svcObj.Properties[PropEmailAddress]);
                    retProps.Add(svcObj.Properties[PropName]);
                    retProps.Add(svcObj.Properties[PropRoleName]);
                    retProps.Add(svcObj.Properties[PropSignInEachLocation]);
                    retProps.Add(svcObj.Properties[PropTypeName]);
                    retProps.Add(svcObj.Properties[PropSignedOn]);
                    retProps.Add(svcObj.Properties[PropDeliveredOn]);
                    retProps.Add(svcObj.Properties[PropClientUserId]);
                    break;
                case MethodUpdate:
                    retProps.Add(svcObj.Properties[PropId]);
                    retProps.Add(svcObj.Properties[PropStatus]);
                    break;
                default:
                    break;
            }
            return retProps;
        }

        /// <summary>
        /// Builds the inputs a method accepts. Add and Update share one long list, and Add alone
        /// also takes TypeName, because Update reads the type from the existing recipient.
        /// </summary>
        private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            var inputProps = new InputProperties();
            switch (methodName)
            {
                case MethodAdd:
                case MethodUpdate:
                    inputProps.Add(svcObj.Properties[PropId]);
                    inputProps.Add(svcObj.Properties[PropEnvelopeId]);
                    inputProps.Add(svcObj.Properties[PropRoutingOrder]);
                    inputProps.Add(svcObj.Properties[PropName]);
                    inputProps.Add(svcObj.Properties[PropAccessCode]);
                    inputProps.Add(svcObj.Properties[PropAddAccessCodeToEmail]);
                    inputProps.Add(svcObj.Properties[PropCanEditRecipientEmails]);
                    inputProps.Add(svcObj.Properties[PropCanEditRecipientNames]);
                    inputProps.Add(svcObj.Properties[PropEmailAddress]);
                    inputProps.Add(svcObj.Properties[PropEmailBody]);
                    inputProps.Add(svcObj.Properties[PropEmailSubject]);
                    inputProps.Add(svcObj.Properties[PropEmailSupportedLanguage]);
                    inputProps.Add(svcObj.Properties[PropEmbeddedRecipientStartUrl]);
                    inputProps.Add(svcObj.Properties[PropHostEmail]);
                    inputProps.Add(svcObj.Properties[PropHostName]);
                    inputProps.Add(svcObj.Properties[PropInheritEmailNotificationConfiguration]);
                    inputProps.Add(svcObj.Properties[PropNote]);
                    inputProps.Add(svcObj.Properties[PropAttachment]);
                    inputProps.Add(svcObj.Properties[PropRequireSignOnPaper]);
                    inputProps.Add(svcObj.Properties[PropRoleName]);
                    inputProps.Add(svcObj.Properties[PropAutoNavigation]);
                    inputProps.Add(svcObj.Properties[PropDefaultRecipient]);
                    inputProps.Add(svcObj.Properties[PropSignInEachLocation]);
                    inputProps.Add(svcObj.Properties[PropSignerEmail]);
                    inputProps.Add(svcObj.Properties[PropSignerName]);
                    inputProps.Add(svcObj.Properties[PropSmsNumber]);
                    inputProps.Add(svcObj.Properties[PropTemplateAccessCodeRequired]);
                    inputProps.Add(svcObj.Properties[PropTemplateLocked]);
                    inputProps.Add(svcObj.Properties[PropTemplateRequired]);
                    inputProps.Add(svcObj.Properties[PropClientUserId]);
                    // Only Add needs TypeName as an input, since ExecuteUpdateRecipient takes the
                    // type from the recipient status it looks up.
                    if (methodName == MethodAdd)
                    {
                        inputProps.Add(svcObj.Properties[PropTypeName]);
                    }
                    break;
                // Remove and ResendEnvelope accept the same two keys and differ only in the order
                // they are listed.
                case MethodRemove:
                    inputProps.Add(svcObj.Properties[PropEnvelopeId]);
                    inputProps.Add(svcObj.Properties[PropId]);
                    break;
                case MethodResendEnvelope:
                    inputProps.Add(svcObj.Properties[PropId]);
                    inputProps.Add(svcObj.Properties[PropEnvelopeId]);
                    break;
                case MethodList:
                    inputProps.Add(svcObj.Properties[PropEnvelopeId]);
                    break;
                default:
                    break;
            }
            return inputProps;
        }

        /// <summary>
        /// Every method receives an empty parameter collection, so all input travels through the
        /// input properties.
        /// </summary>
        private static MethodParameters GetMethodParameters(string methodName)
        {
            var parameters = new MethodParameters();
            return parameters;
        }

        /// <summary>
        /// Wraps each method's mandatory properties in a Validation object. These are the keys that
        /// the Execute* methods read with true as the second TryGetValue argument.
        /// </summary>
        private static SO.Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            var oRequired = new RequiredProperties();
            var oValidation = new SO.Validation();

            switch (methodName)
            {
                case MethodRemove:
                    oRequired.Add(svcObj.Properties[PropId]);
                    oRequired.Add(svcObj.Properties[PropEnvelopeId]);
                    break;
                // RoutingOrder is required for Add, yet it is read through PopulateRecipient with
                // false, like the optional inputs.
                case MethodAdd:
                    oRequired.Add(svcObj.Properties[PropEnvelopeId]);
                    oRequired.Add(svcObj.Properties[PropRoutingOrder]);
                    oRequired.Add(svcObj.Properties[PropTypeName]);
                    break;
                // Update needs ID even when RoleName is supplied, although in that case the ID is
                // replaced by the one found by role.
                case MethodUpdate:
                    oRequired.Add(svcObj.Properties[PropId]);
                    oRequired.Add(svcObj.Properties[PropEnvelopeId]);
                    break;
                case MethodResendEnvelope:
                    oRequired.Add(svcObj.Properties[PropId]);
                    oRequired.Add(svcObj.Properties[PropEnvelopeId]);
                    break;
                case MethodList:
                    oRequired.Add(svcObj.Properties[PropEnvelopeId]);
                    break;
                default:
                    break;
            }

            oValidation.RequiredProperties = oRequired;
            return oValidation;
        }
        #endregion DescribeServiceObject

        #region Execute
        /// <summary>
        /// Routes the call to the handler for ServiceMethodName and always returns ResultTable. A
        /// name with no matching case adds no rows.
        /// </summary>
        public override DataTable Execute()
        {
            switch (ServiceMethodName)
            {
                case MethodAdd:
                    ExecuteAddRecipient();
                    break;
                case MethodList:
                    ExecuteListRecipients();
                    break;
                case MethodRemove:
                    ExecuteRemoveRecipient();
                    break;
                case MethodResendEnvelope:
                    ExecuteResendEnvelope();
                    break;
                case MethodUpdate:
                    ExecuteUpdateRecipient();
                    break;
                default:
                    break;
            }
            return ResultTable;
        }

        /// <summary>
        /// Creates a recipient of the requested type on an envelope and returns one row holding the
        /// new ID and the status.
        /// </summary>
        private void ExecuteAddRecipient()
        {
            var rType = this.Properties.TryGetValue<string>(PropTypeName, true);
            var envelopId = this.Properties.TryGetValue<string>(PropEnvelopeId, true);
            // Enum.Parse is case-sensitive here and throws on a name that matches no member. A
            // numeric string that matches no member parses without error and then reaches the
            // default branch of BuildRecipient.
            var rTypeEnum = (RecipientType)Enum.Parse(typeof(RecipientType), rType);
           
            var recipient = BuildRecipient(rTypeEnum);
            // The type is set again after building, so the object sent to DsClient always carries
            // the parsed type.
            recipient.Type = rTypeEnum;
            var status = DsClient.CreateRecipient(envelopId, recipient);
            var row = ResultTable.NewRow().SetValue(PropId, status.RecipientId);
            // The status text is passed through FirstCharToUpper before it is stored.
            row.SetValue(PropStatus, status.Status.FirstCharToUpper());
            ResultTable.Rows.Add(row);
        }

        /// <summary>
        /// Deletes one recipient from an envelope. Both keys are required, and the returned status
        /// is written as-is into a single row.
        /// </summary>
        private void ExecuteRemoveRecipient()
        {
            var envelopId = this.Properties.TryGetValue<string>(PropEnvelopeId, true);
            var recId = this.Properties.TryGetValue<string>(PropId, true);
            var status = DsClient.DeleteRecipient(envelopId, recId);
            var row = ResultTable.NewRow().SetValue(PropStatus, status);
            ResultTable.Rows.Add(row);
        }

        /// <summary>
        /// Asks DsClient to resend the envelope for the given envelope and recipient IDs, and
        /// stores the resulting status in a single row.
        /// </summary>
        private void ExecuteResendEnvelope()
        {
            var envelopId = this.Properties.TryGetValue<string>(PropEnvelopeId, true);
            var recId = this.Properties.TryGetValue<string>(PropId, true);

            var status = DsClient.ResendEnvelope(envelopId, recId);
            var row = ResultTable.NewRow().SetValue(PropStatus, status);
            ResultTable.Rows.Add(row);
        }

        /// <summary>
        /// Writes one row per recipient status returned for the envelope, which gives one row for
        /// each recipient that GetRecipientsStatus reports.
        /// </summary>
        private void ExecuteListRecipients()
        {
            var envelopeId = this.Properties.TryGetValue<string>(PropEnvelopeId, true);
            IEnumerable<RecipientStatus> resp = this.DsClient.GetRecipientsStatus(envelopeId);
            // A null response is treated as an empty sequence, so the result then has zero rows
            // rather than failing.
            foreach (var entity in resp ?? Enumerable.Empty<RecipientStatus>())
            {
                var row = ResultTable.NewRow();
                row.SetValue(PropStatus, entity.Status.ToProper());
                row.SetValue(PropSignedOn, entity.SignedDateTime );
                row.SetValue(PropDeliveredOn, entity.DeliveredDateTime);
                row.SetValue(PropEmailAddress, entity.Email );
                row.SetValue(PropName, entity.Name );
                row.SetValue(PropId, entity.RecipientId);
                row.SetValue(PropRoutingOrder, entity.RoutingOrder );
                row.SetValue(PropSignInEachLocation, entity.SignInEachLocation );
                row.SetValue(PropRequireIdLookup, entity.RequireIdLookup );
                row.SetValue(PropRoleName, entity.RoleName );
                // The enum is written by member name, which is the same form ExecuteAddRecipient
                // parses from TypeName.
                row.SetValue(PropTypeName, entity.Type.ToString());
                row.SetValue(PropClientUserId, entity.ClientUserId);
                ResultTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Updates an existing recipient. The recipient is found either by role name or by ID, and
        /// its current type decides which Recipient subclass is built from the inputs.
        /// </summary>
        private void ExecuteUpdateRecipient()
        {
            var envelopId = this.Properties.TryGetValue<string>(PropEnvelopeId, true);
            var recId = this.Properties.TryGetValue<string>(PropId, true);          
            RecipientStatus recStatus = null;

            // A non-empty RoleName takes priority over the supplied ID. For example, with ID "1"
            // and RoleName "Manager", the recipient whose role matches "Manager" is updated,
            // whatever ID it has.
            var roleName = this.Properties.TryGetValue<string>(PropRoleName, false);
            if (!string.IsNullOrEmpty(roleName))
            {
                // An empty or null list is passed to ThrowHelper before any role matching is
                // attempted.
                List<RecipientStatus> lstRes = DsClient.GetRecipientsStatus(envelopId);
                if (lstRes == null || lstRes.Count < 1)
                {
                    ThrowHelper.ThrowRecipientRoleNotFoundException(roleName);
                }
                // Role names are compared ignoring case under the invariant culture, and
                // recipients with no role are skipped. SingleOrDefault throws if two recipients
                // share the role.
                recStatus  = lstRes.SingleOrDefault(prop => !string.IsNullOrEmpty(prop.RoleName) && prop.RoleName.Equals(roleName, StringComparison.InvariantCultureIgnoreCase));
                if (recStatus == null)
                {
                    ThrowHelper.ThrowRecipientRoleNotFoundException(roleName);
                }
                // From here on the resolved ID replaces the input ID, both in the update request
                // and in the returned row.
                recId = recStatus.RecipientId;
            }
            else
            {
                // Without a role name the recipient is looked up directly by envelope and ID, and
                // a null result goes to ThrowHelper.
                recStatus = DsClient.GetRecipientStatus(envelopId, recId);
                if (recStatus == null)
                {
                    ThrowHelper.ThrowRecipientNotFound(recId);
                }
            }

            // The type comes from the stored recipient and not from input, so Update cannot change
            // a recipient's type.
            var rType = recStatus.Type;
            var recipient = BuildRecipient(rType);
            // Set after BuildRecipient, because PopulateRecipient has already copied the raw input
            // ID, which differs from this one when the role lookup chose the recipient.
            recipient.RecipientId = recId;
            recipient.Type = rType;

            var status = DsClient.UpdateRecipient(envelopId, recipient);
            var row = ResultTable.NewRow();
            row.SetValue(PropId, recId);
            row.SetValue(PropStatus, status);
            ResultTable.Rows.Add(row);
        }

        /// <summary>
        /// Maps each handled RecipientType to its factory. Every factory fills the common fields
        /// from Properties, and any other value throws.
        /// </summary>
        Recipient BuildRecipient(RecipientType type)
        {
            switch (type)
            {
                case RecipientType.Agent:
                    return CreateAgent();
                case RecipientType.CarbonCopy:
                    return CreateCarbonCopy();
                case RecipientType.CertifiedDelivery:
                    return CreateCertifiedDelivery();
                case RecipientType.Editor:
                    return CreateEditor();
                case RecipientType.InPersonSigner:
                    return CreateInPersonSigner();
                case RecipientType.Intermediary:
                    return CreateIntermediary();
                case RecipientType.Signer:
                    return CreateSigner();
                default:
                    throw new Exception("Recipient type unknown");
            }
        }

        /// <summary>
        /// Copies the fields shared by all recipient types from Properties. Optional keys are read
        /// with false, so absent values leave nullable fields unset.
        /// </summary>
        void PopulateRecipient(Recipient recipient)
        {
            recipient.RecipientId = this.Properties.TryGetValue<string>(PropId, false);
            recipient.AddAccessCodeToEmail = this.Properties.TryGetValue<bool?>(PropAddAccessCodeToEmail, false);
            recipient.AccessCode = this.Properties.TryGetValue<string>(PropAccessCode, false);
            recipient.ClientUserId = this.Properties.TryGetValue<string>(PropClientUserId, false);
            // An EmailNotification is created only when at least one of the three email keys is
            // present, so supplying only EmailBody still yields a notification with the subject
            // and language unset.
            if (this.Properties.ContainsKey(PropEmailSubject) || this.Properties.ContainsKey(PropEmailBody) || this.Properties.ContainsKey(PropEmailSupportedLanguage))
            {
                recipient.EmailNotification = new EmailNotification()
                {
                    EmailBody = this.Properties.TryGetValue<string>(PropEmailBody, false),
                    EmailSubject = this.Properties.TryGetValue<string>(PropEmailSubject, false),
                    SupportedLanguage = this.Properties.TryGetValue<string>(PropEmailSupportedLanguage, false)
                };
            }
            // The InheritEmailNotificationConfiguration property feeds the
            // InheritEmailNotificationChange field.
            recipient.InheritEmailNotificationChange = this.Properties.TryGetValue<bool?>(PropInheritEmailNotificationConfiguration, false);
            recipient.Note = this.Properties.TryGetValue<string>(PropNote, false);
            recipient.RoleName = this.Properties.TryGetValue<string>(PropRoleName, false);
            // Read as int? even though the property is declared as Number, so an absent value
            // leaves RoutingOrder null.
            recipient.RoutingOrder = this.Properties.TryGetValue<int?>(PropRoutingOrder, false);
            // The presence of the key triggers SMS settings, regardless of its value.
            // RequireIdLookup is not an input of Add or Update, so this branch is the only place
            // it gets set.
            if (this.Properties.ContainsKey(PropSmsNumber))
            {
                /*The SMS security method initially requires a text message
                 to be sent to the recipient followed shortly by a second
                 text message with the 6 digit code that is used to validate
                 the recipient using the standard eSigning authentication
                 widget.
                 [1] http://admindemo.docusign.com/features/sms-authentication*/
                recipient.RequireIdLookup = true;
                recipient.IdCheckConfigurationName = "SMS Auth $";
                recipient.SmsAuthentication = new SmsAuthentication();
                // Reads the raw value through the indexer and ToString rather than TryGetValue,
                // and adds it as the only number in a new SmsAuthentication.
                recipient.SmsAuthentication.SenderProvidedNumbers.Add(this.Properties[PropSmsNumber].ToString());
            }

            // The three template flags are nullable and are left null when not supplied.
            recipient.TemplateAccessCodeRequired = this.Properties.TryGetValue<bool?>(PropTemplateAccessCodeRequired, false);
            recipient.TemplateLocked = this.Properties.TryGetValue<bool?>(PropTemplateLocked, false);
            recipient.TemplateRequired = this.Properties.TryGetValue<bool?>(PropTemplateRequired, false);
        }

        /// <summary>
        /// Adds the signatory-only flags on top of the common recipient fields. Only CreateSigner
        /// and CreateInPersonSigner call it.
        /// </summary>
        void PopulateSignatory(Signatory signatory)
        {
            PopulateRecipient(signatory);
            signatory.AutoNavigation = this.Properties.TryGetValue<bool?>(PropAutoNavigation, false);
            signatory.DefaultRecipient = this.Properties.TryGetValue<bool?>(PropDefaultRecipient, false);
            signatory.RequiresSignOnPaper = this.Properties.TryGetValue<bool?>(PropRequireSignOnPaper, false);
            signatory.SignInEachLocation = this.Properties.TryGetValue<bool?>(PropSignInEachLocation, false);
        }

        /// <summary>
        /// The in-person signer ignores EmailAddress and Name and takes the host and signer details
        /// instead.
        /// </summary>
        InPersonSigner CreateInPersonSigner()
        {
            var sighatory = new InPersonSigner();
            PopulateSignatory(sighatory);
            // These four are set after PopulateSignatory, so they never depend on the shared
            // population order.
            sighatory.HostEmail = this.Properties.TryGetValue<string>(PropHostEmail, false);
            sighatory.HostName = this.Properties.TryGetValue<string>(PropHostName, false);
            sighatory.SignerEmail = this.Properties.TryGetValue<string>(PropSignerEmail, false);
            sighatory.SignerName = this.Properties.TryGetValue<string>(PropSignerName, false);
            return sighatory;
        }

        /// <summary>
        /// A signer gets the common fields, the signatory flags, and the email address and name.
        /// </summary>
        Signer CreateSigner()
        {
            var sighatory = new Signer();
            PopulateSignatory(sighatory);
            sighatory.EmailAddress = this.Properties.TryGetValue<string>(PropEmailAddress, false);
            sighatory.Name = this.Properties.TryGetValue<string>(PropName, false);
            return sighatory;
        }

        /// <summary>
        /// Intermediary, Editor, CertifiedDelivery, CarbonCopy and Agent are all built the same
        /// way: the common recipient fields plus the email address and name, without the signatory
        /// flags.
        /// </summary>
        Intermediary CreateIntermediary()
        {
            var sighatory = new Intermediary();
            PopulateRecipient(sighatory);
            sighatory.EmailAddress = this.Properties.TryGetValue<string>(PropEmailAddress, false);
            sighatory.Name = this.Properties.TryGetValue<string>(PropName, false);
            return sighatory;
        }

        Editor CreateEditor()
        {
            var sighatory = new Editor();
            PopulateRecipient(sighatory);
            sighatory.EmailAddress = this.Properties.TryGetValue<string>(PropEmailAddress, false);
            sighatory.Name = this.Properties.TryGetValue<string>(PropName, false);
            return sighatory;
        }

        CertifiedDelivery CreateCertifiedDelivery()
        {
            var sighatory = new CertifiedDelivery();
            PopulateRecipient(sighatory);
            sighatory.EmailAddress = this.Properties.TryGetValue<string>(PropEmailAddress, false);
            sighatory.Name = this.Properties.TryGetValue<string>(PropName, false);
            return sighatory;
        }

        CarbonCopy CreateCarbonCopy()
        {
            var sighatory = new CarbonCopy();
            PopulateRecipient(sighatory);
            sighatory.EmailAddress = this.Properties.TryGetValue<string>(PropEmailAddress, false);
            sighatory.Name = this.Properties.TryGetValue<string>(PropName, false);
            return sighatory;
        }

        Agent CreateAgent()
        {
            var sighatory = new Agent();
            PopulateRecipient(sighatory);
            sighatory.EmailAddress = this.Properties.TryGetValue<string>(PropEmailAddress, false);
            sighatory.Name = this.Properties.TryGetValue<string>(PropName, false);
            return sighatory;
        }
        #endregion
    }
}
