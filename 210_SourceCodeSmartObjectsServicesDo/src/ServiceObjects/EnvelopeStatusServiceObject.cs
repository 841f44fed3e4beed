/*
 * Exposes envelope status data as a SmartObject service object with three methods. Load returns
 * the current status of one envelope, List returns status changes across envelopes filtered by a
 * date range, and ListByEnvelope returns the status changes of a single envelope.
 * DescribeServiceObject registers the three properties before the methods, because per-method
 * helpers build each method's validation, input and return sets by looking properties up by name.
 * At run time Execute switches on the method name, and the matching Execute method reads inputs
 * and parameters, calls DsClient and appends rows to the shared ResultTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.SmartObjects.Services.DocuSign.Extensions;
using SourceCode.SmartObjects.Services.DocuSign.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.DocuSign.ServiceObjects
{
    /// <summary>
    /// Static members describe the schema; each instance runs one call using ServiceMethodName,
    /// Properties, Parameters, DsClient and ResultTable inherited from BaseServiceObject.
    /// </summary>
    internal sealed class EnvelopeStatusServiceObject : BaseServiceObject
    {
        #region Service Object & Service Property Names

        internal static string ServiceObjectName = "EnvelopeStatus";

        /// <summary>
        /// Each method name is the switch key in the Get* helpers and in Execute, so a change here
        /// applies to all of them at once.
        /// </summary>
        private const string MethodLoad = "Load";

        private const string MethodListByEnvelope = "ListByEnvelope";

        private const string MethodList = "List";

        /// <summary>
        /// Property names, also used as ResultTable column names when rows are filled.
        /// </summary>
        private const string PropEnvelopeId = "EnvelopeID";

        private const string PropStatus = "Status";

        private const string PropStatusChangedDateTime = "StatusChangedDateTime";

        /// <summary>
        /// These are method parameters rather than properties: they only filter the List and
        /// ListByEnvelope calls and are never written into result rows.
        /// </summary>
        private const string ParamFromDate = "p_FromDate";

        private const string ParamToDate = "p_ToDate";

        #endregion Service Object & Service Property Names

        public EnvelopeStatusServiceObject(ServiceObject svcObject,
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
                    DisplayName = SoProps.EnvelopeStatusObj
                }
            };
            // Records this class's full type name under the key typeName in the object's service
            // properties.
            so.MetaData.ServiceProperties.Add("typeName", typeof (EnvelopeStatusServiceObject).FullName);

            // Properties must be added before methods, because every Get* helper indexes
            // svcObj.Properties by name.
            AddProperties(so);
            AddMethods(so);
            return so;
        }

        private static void AddMethods(ServiceObject svcObj)
        {
            // Load is a Read method: it takes EnvelopeID and returns one row holding only Status.
            var load = new Method(MethodLoad)
            {
                MetaData =
                {
                    DisplayName = SoProps.EnvelopeStatusMethodLoad,
                },
                Type = MethodType.Read,
                Validation = GetRequiredProperties(svcObj, MethodLoad),
                MethodParameters = GetMethodParameters(svcObj, MethodLoad),
                InputProperties = GetInputProperties(svcObj, MethodLoad),
                ReturnProperties = GetReturnProperties(svcObj, MethodLoad)
            };
            svcObj.Methods.Create(load);

            // List has no input or required properties; it is driven only by the two date
            // parameters.
            var list = new Method(MethodList)
            {
                MetaData =
                {
                    DisplayName = SoProps.EnvelopeStatusMethodList,
                },
                Type = MethodType.List,
                Validation = GetRequiredProperties(svcObj, MethodList),
                MethodParameters = GetMethodParameters(svcObj, MethodList),
                InputProperties = GetInputProperties(svcObj, MethodList),
                ReturnProperties = GetReturnProperties(svcObj, MethodList)
            };
            svcObj.Methods.Create(list);

            // ListByEnvelope combines the required EnvelopeID input with two date parameters, both
            // flagged false.
            var listByEnvelope = new Method(MethodListByEnvelope)
            {
                MetaData =
                {
                    DisplayName = SoProps.EnvelopeStatusMethodListByEnvelope,
                },
                Type = MethodType.List,
                Validation = GetRequiredProperties(svcObj, MethodListByEnvelope),
                MethodParameters = GetMethodParameters(svcObj, MethodListByEnvelope),
                InputProperties = GetInputProperties(svcObj, MethodListByEnvelope),
                ReturnProperties = GetReturnProperties(svcObj, MethodListByEnvelope)
            };
            svcObj.Methods.Create(listByEnvelope);
        }

        private static void AddProperties(ServiceObject svcObj)
        {
            svcObj.AddProperty(PropEnvelopeId, SoType.Text, 
                                    SoProps.EnvelopeStatusPropEnvelopeId);

            svcObj.AddProperty(PropStatus, SoType.Text, 
                                    SoProps.EnvelopeStatusPropStatus);

            svcObj.AddProperty(PropStatusChangedDateTime, SoType.DateTime,
                                    SoProps.EnvelopeStatusPropStatusChangedDateTime);
        }

        /// <summary>
        /// Load returns only Status, ListByEnvelope adds StatusChangedDateTime, and List also
        /// returns EnvelopeID because its rows can span many envelopes. An unknown name gets an
        /// empty set.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            var returnProps = new ReturnProperties();
            switch (methodName)
            {
                case MethodList:
                    returnProps.Add(svcObj.Properties[PropEnvelopeId]);
                    returnProps.Add(svcObj.Properties[PropStatus]);
                    returnProps.Add(svcObj.Properties[PropStatusChangedDateTime]);
                    break;

                case MethodListByEnvelope:
                    returnProps.Add(svcObj.Properties[PropStatus]);
                    returnProps.Add(svcObj.Properties[PropStatusChangedDateTime]);
                    break;

                case MethodLoad:
                    returnProps.Add(svcObj.Properties[PropStatus]);
                    break;
            }
            return returnProps;
        }

        /// <summary>
        /// EnvelopeID is the input for Load and ListByEnvelope; List and unknown names get an empty
        /// collection.
        /// </summary>
        private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            var inputProps = new InputProperties();
            switch (methodName)
            {
                case MethodLoad:
                    inputProps.Add(svcObj.Properties[PropEnvelopeId]);
                    break;

                case MethodListByEnvelope:
                    inputProps.Add(svcObj.Properties[PropEnvelopeId]);
                    break;
            }
            return inputProps;
        }

        /// <summary>
        /// List passes true for p_FromDate and false for p_ToDate, ListByEnvelope passes false for
        /// both, and Load gets no parameters. These flags match the ones ExeucteMethodList and
        /// ExecuteMethodListByEnvelope pass to TryGetValue.
        /// </summary>
        private static MethodParameters GetMethodParameters(ServiceObject svcObj, string methodName)
        {
            var methodParams = new MethodParameters();
            switch (methodName)
            {
                case MethodList:
                    methodParams.AddParameter(ParamFromDate, SoType.DateTime, true,
                                                           SoProps.EnvelopeStatusParamFromDate);
                    methodParams.AddParameter(ParamToDate, SoType.DateTime, false,
                                                          SoProps.EnvelopeStatusParamToDate);
                    break;

                case MethodListByEnvelope:
                    methodParams.AddParameter(ParamFromDate, SoType.DateTime, false,
                                                          SoProps.EnvelopeStatusParamFromDate);
                    methodParams.AddParameter(ParamToDate, SoType.DateTime, false,
                                                         SoProps.EnvelopeStatusParamToDate);
                    break;
            }
            return methodParams;
        }

        /// <summary>
        /// Only Load and ListByEnvelope require EnvelopeID; List ends up with an empty
        /// RequiredProperties collection.
        /// </summary>
        private static Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            var reqProps = new RequiredProperties();
            var validation = new Validation();

            switch (methodName)
            {
                case MethodLoad:
                    reqProps.Add(svcObj.Properties[PropEnvelopeId]);
                    break;

                case MethodListByEnvelope:
                    reqProps.Add(svcObj.Properties[PropEnvelopeId]);
                    break;
            }

            validation.RequiredProperties = reqProps;
            return validation;
        }

        public override DataTable Execute()
        {
            // Exact, case-sensitive dispatch; an unrecognised method name returns ResultTable with
            // no rows added.
            switch (ServiceMethodName)
            {
                case MethodList:
                    ExeucteMethodList();
                    break;

                case MethodListByEnvelope:
                    ExecuteMethodListByEnvelope();
                    break;

                case MethodLoad:
                    ExecuteLoad();
                    break;
            }
            return ResultTable;
        }

        /// <summary>
        /// Produces exactly one row, setting only Status from the loaded envelope; the other
        /// columns stay unset.
        /// </summary>
        private void ExecuteLoad()
        {
            string envelopeId = Properties.TryGetValue<string>(PropEnvelopeId, true);
            var env = DsClient.LoadEnvelope(envelopeId);

            DataRow row = ResultTable.NewRow();
            row.SetValue(PropStatus, env.Status);
            ResultTable.Rows.Add(row);
        }

        private void ExeucteMethodList()
        {
            // The date flags mirror the parameter definitions: true for p_FromDate and false for
            // p_ToDate. Both values go unchanged to GetEnvelopeStatusChanges.
            DateTime fromDate = Parameters.TryGetValue<DateTime>(ParamFromDate, true);
            DateTime toDate = Parameters.TryGetValue<DateTime>(ParamToDate, false);
            var statusChanges = DsClient.GetEnvelopeStatusChanges(fromDate, toDate);

            // A null result returns early with no rows, because a foreach over null would throw.
            // An empty collection also adds no rows.
            if (statusChanges == null)
                return;

            // Each status change becomes its own row, so an envelope that changed status three
            // times in the range produces three rows.
            foreach (var sc in statusChanges)
            {
                DataRow row = ResultTable.NewRow();
                row.SetValue(PropEnvelopeId, sc.EnvelopeId);
                row.SetValue(PropStatus, sc.Status);
                row.SetValue(PropStatusChangedDateTime, sc.StatusChangedDateTime);

                ResultTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Same row shape and null handling as ExeucteMethodList, but scoped to one envelope, and
        /// both dates are read with the flag false.
        /// </summary>
        private void ExecuteMethodListByEnvelope()
        {
            string envelopId = Properties.TryGetValue<string>(PropEnvelopeId, true);
            DateTime fromDate = Parameters.TryGetValue<DateTime>(ParamFromDate, false);
            DateTime toDate = Parameters.TryGetValue<DateTime>(ParamToDate, false);
            // The envelope ID and both dates are passed on unchanged; any filtering by date
            // happens inside the client call.
            var statusChanges = DsClient.GetEnvelopeStatusChangesByEnvelope(envelopId, fromDate, toDate);
            if (statusChanges == null)
                return;

            foreach (var sc in statusChanges)
            {
                // Each row records the envelope ID, status and change time reported for that
                // change.
                DataRow row = ResultTable.NewRow();
                row.SetValue(PropEnvelopeId, sc.EnvelopeId);
                row.SetValue(PropStatus, sc.Status);
                row.SetValue(PropStatusChangedDateTime, sc.StatusChangedDateTime);
                ResultTable.Rows.Add(row);
            }
        }
    }
}
