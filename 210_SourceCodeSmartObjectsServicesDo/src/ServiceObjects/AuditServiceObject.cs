/*
 * Exposes the audit events of an envelope as a SmartObject service object with a single List
 * method that takes an envelope ID and returns one row per audit event. DescribeServiceObject
 * builds the metadata. AddProperties registers the named properties first, and AddMethods then
 * builds the List method, whose validation, input and return sets are looked up from those
 * properties by name, so this order matters. At run time Execute dispatches on the method name to
 * ListEnvelopeAuditEvents. That method reads the envelope ID, fetches events through DsClient and
 * copies each event's name/value fields onto columns of the shared ResultTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.SmartObjects.Services.DocuSign.Data;
using SourceCode.SmartObjects.Services.DocuSign.Extensions;
using SourceCode.SmartObjects.Services.DocuSign.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
namespace SourceCode.SmartObjects.Services.DocuSign.ServiceObjects
{
    /// <summary>
    /// Static members describe the schema, and instance members run a call using ServiceMethodName,
    /// Properties, DsClient and ResultTable inherited from BaseServiceObject.
    /// </summary>
    internal sealed class AuditServiceObject : BaseServiceObject
    {
        #region Service Object & Service Property Names

        /// <summary>
        /// Name under which the object is described; it is passed to the ServiceObject constructor
        /// in DescribeServiceObject.
        /// </summary>
        internal static string ServiceObjectName = "EnvelopeAuditEvent";

        /// <summary>
        /// These constants are the keys into svcObj.Properties and the column names written in
        /// ResultTable rows. Most also equal the field names of incoming audit events, which the
        /// case labels in ListEnvelopeAuditEvents depend on.
        /// </summary>
        private const string PropLoggedOn = "LoggedOn";

        private const string PropSource = "Source";

        private const string PropLoggedBy = "LoggedBy";

        private const string PropAction = "Action";

        private const string PropMessage = "Message";

        private const string PropEnvelopeStatus = "EnvelopeStatus";

        private const string PropClientIpAddress = "ClientIPAddress";

        private const string PropInformation = "Information";

        private const string PropGeoLocation = "GeoLocation";

        private const string PropLanguage = "Language";

        private const string PropEnvelopId = "EnvelopeID";

        /// <summary>
        /// The only method name; Execute and every Get* helper compare against it.
        /// </summary>
        private const string MethodList = "List";

        #endregion Service Object & Service Property Names

        public AuditServiceObject(ServiceObject svcObject,
                                                IDsContext settings)
          : base(svcObject, settings)
        {
        }


        public static ServiceObject DescribeServiceObject()
        {
            var so = new ServiceObject(ServiceObjectName)
            {
                Active = true,
                MetaData =
                {
                    DisplayName = SoProps.EnvelopeAuditEventObj
                }
            };
            // Records this class's full type name under the key typeName in the object's service
            // properties.
            so.MetaData.ServiceProperties.Add("typeName", typeof(AuditServiceObject).FullName);

            // Properties must exist before AddMethods runs, because the Get* helpers index
            // svcObj.Properties by these names.
            AddProperties(so);
            AddMethods(so);
            return so;
        }

        private static void AddMethods(ServiceObject svcObj)
        {
            // Each helper is given the method name and returns the matching set: for List,
            // EnvelopeID is the required input and ten properties are returned.
            var list = new Method(MethodList)
            {
                MetaData =
                {
                    DisplayName = SoProps.EnvelopeAuditEventsPropMethodList,
                },
                Type = MethodType.List,
                Validation = GetRequiredProperties(svcObj, MethodList),
                MethodParameters = GetMethodParameters(MethodList),
                InputProperties = GetInputProperties(svcObj, MethodList),
                ReturnProperties = GetReturnProperties(svcObj, MethodList)
            };
            svcObj.Methods.Create(list);
        }

        /// <summary>
        /// LoggedOn is typed DateTime and every other property Text; EnvelopeID is registered here
        /// as well, since the input and validation helpers look it up.
        /// </summary>
        private static void AddProperties(ServiceObject svcObj)
        {
            svcObj.AddProperty(PropLoggedOn, SoType.DateTime,
                               SoProps.EnvelopeAuditEventsPropLoggedOn);
            svcObj.AddProperty(PropSource, SoType.Text,
                               SoProps.EnvelopeAuditEventsPropSource);
            svcObj.AddProperty(PropLoggedBy, SoType.Text,
                               SoProps.EnvelopeAuditEventsPropLoggedBy);
            svcObj.AddProperty(PropAction, SoType.Text,
                               SoProps.EnvelopeAuditEventsPropAction);
            svcObj.AddProperty(PropMessage, SoType.Text,
                               SoProps.EnvelopeAuditEventsPropMessage);
            svcObj.AddProperty(PropEnvelopeStatus, SoType.Text,
                               SoProps.EnvelopeAuditEventsPropEnvelopeStatus);
            svcObj.AddProperty(PropClientIpAddress, SoType.Text,
                               SoProps.EnvelopeAuditEventsPropClientIpAddress);
            svcObj.AddProperty(PropInformation, SoType.Text,
                               SoProps.EnvelopeAuditEventsPropInformation);
            svcObj.AddProperty(PropGeoLocation, SoType.Text,
                               SoProps.EnvelopeAuditEventsPropGeoLocation);
            svcObj.AddProperty(PropLanguage, SoType.Text,
                               SoProps.EnvelopeAuditEventsPropLanguage);
            svcObj.AddProperty(PropEnvelopId, SoType.Text,
                               SoProps.EnvelopeAuditEventsPropEnvelopeId);
        }

        /// <summary>
        /// For List, returns every property except EnvelopeID, which serves only as input; any
        /// other method name yields an empty set.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            var returnProps = new ReturnProperties();
            if (methodName == MethodList)
            {
                returnProps.Add(svcObj.Properties[PropLoggedOn]);
                returnProps.Add(svcObj.Properties[PropSource]);
                returnProps.Add(svcObj.Properties[PropLoggedBy]);
                returnProps.Add(svcObj.Properties[PropAction]);
                returnProps.Add(svcObj.Properties[PropMessage]);
                returnProps.Add(svcObj.Properties[PropEnvelopeStatus]);
                returnProps.Add(svcObj.Properties[PropClientIpAddress]);
                returnProps.Add(svcObj.Properties[PropInformation]);
                returnProps.Add(svcObj.Properties[PropGeoLocation]);
                returnProps.Add(svcObj.Properties[PropLanguage]);
            }
            return returnProps;
        }

        private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            var inputProps = new InputProperties();
            if (methodName == MethodList)
            {
                // This changes the metadata of the property held by svcObj itself, not a copy
                // inside the input collection, so the IncludeInItemReference flag stays on
                // EnvelopeID for the whole object.
                svcObj.Properties[PropEnvelopId].MetaData.ServiceProperties.Add("IncludeInItemReference", "true");
                inputProps.Add(svcObj.Properties[PropEnvelopId]);
            }
            return inputProps;
        }

        /// <summary>
        /// Ignores methodName and always returns an empty collection, because List takes its only
        /// input as a property.
        /// </summary>
        private static MethodParameters GetMethodParameters(string methodName)
        {
            var methodParams = new MethodParameters();
            // no method parameters.
            return methodParams;
        }

        private static Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            var reqProps = new RequiredProperties();
            var validation = new Validation();

            // Compares case-insensitively, so "list" or "LIST" would also match. On a match
            // EnvelopeID becomes required; otherwise the validation has no required properties.
            var lMethod = methodName.ToLowerInvariant();
            if (lMethod == MethodList.ToLowerInvariant())
            {
                reqProps.Add(svcObj.Properties[PropEnvelopId]);
            }

            validation.RequiredProperties = reqProps;
            return validation;
        }

        /// <summary>
        /// Handles the List call by adding one row per event returned from DsClient.GetAuditEvents,
        /// in the order the client yields them.
        /// </summary>
        internal void ListEnvelopeAuditEvents()
        {
            // Reads EnvelopeID from the call's input properties with the flag set to true, in line
            // with EnvelopeID being declared required in GetRequiredProperties.
            string envelopeId = Properties.TryGetValue<string>(PropEnvelopId, true);
            var auditEvents = DsClient.GetAuditEvents(envelopeId);

            foreach (var ae in auditEvents)
            {
                // A fresh row is created for each event and added to the table only after all of
                // that event's fields have been mapped.
                DataRow row = ResultTable.NewRow();
                foreach (DsEventField ef in ae.EventFields)
                {
                    // Field names are matched exactly and case-sensitively. Names not listed are
                    // ignored, and columns whose field is absent stay unset; for example, an event
                    // holding only UserName and Action fills just LoggedBy and Action.
                    switch (ef.Name)
                    {
                        case PropAction:
                            row.SetValue(PropAction, ef.Value);
                            break;

                        case PropClientIpAddress:
                            row.SetValue(PropClientIpAddress, ef.Value);
                            break;

                        case PropEnvelopeStatus:
                            row.SetValue(PropEnvelopeStatus, ef.Value);
                            break;

                        case PropGeoLocation:
                            row.SetValue(PropGeoLocation, ef.Value);
                            break;

                        case PropInformation:
                            row.SetValue(PropInformation, ef.Value);
                            break;

                        case PropLanguage:
                            row.SetValue(PropLanguage, ef.Value);
                            break;

                        // The event timestamp arrives under logTime and is stored in the LoggedOn
                        // column.
                        case "logTime":
                            row.SetValue(PropLoggedOn, ef.Value);
                            break;

                        case PropMessage:
                            row.SetValue(PropMessage, ef.Value);
                            break;

                        case PropSource:
                            row.SetValue(PropSource, ef.Value);
                            break;

                        // The acting user arrives under UserName and is stored in the LoggedBy
                        // column.
                        case "UserName":
                            row.SetValue(PropLoggedBy, ef.Value);
                            break;
                    }
                }
                ResultTable.Rows.Add(row);
            }
        }

        public override DataTable Execute()
        {
            string lcemtd = ServiceMethodName;
            // Exact, case-sensitive comparison with List; any other method name returns
            // ResultTable without adding rows.
            if (lcemtd == MethodList)
                ListEnvelopeAuditEvents();
            return ResultTable;
        }
    }
}
