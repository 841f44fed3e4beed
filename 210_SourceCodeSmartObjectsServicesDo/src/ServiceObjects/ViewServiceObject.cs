/*
 * Returns one URL that opens an envelope view: the sender view, the editor view or a recipient's
 * view. Each of the three Read methods yields a single row with a Url column.
 * DescribeServiceObject registers the four properties before the methods, because the method
 * helpers look properties up by name. Every method requires EnvelopeID and ReturnUrl, and only
 * GetRecipientUrl also needs RecipientId. Execute reads these inputs, calls the matching DsClient
 * method and writes its result into a new row of ResultTable.
 */
using System.Data;
using SourceCode.SmartObjects.Services.DocuSign.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SvcProps = SourceCode.SmartObjects.Services.DocuSign.Properties;

namespace SourceCode.SmartObjects.Services.DocuSign.ServiceObjects
{
    internal sealed class ViewServiceObject : BaseServiceObject
    {
        #region Fields

        /// <summary>
        /// Name the service object is registered under; DescribeServiceObject passes it to the
        /// ServiceObject constructor.
        /// </summary>
        private const string ServiceObjectName = "View";

        #endregion Fields

        #region Methods

        /// <summary>
        /// Compared by the helpers and by the switch in Execute to choose which inputs apply and
        /// which DsClient call to make.
        /// </summary>
        private const string MethodGetSenderUrl = "GetSenderUrl";
        private const string MethodGetEditorUrl = "GetEditorUrl";
        private const string MethodGetRecipientUrl = "GetRecipientUrl";
        #endregion Methods

        #region Properties

        /// <summary>
        /// Used as keys into svcObj.Properties and as the result column name, so a rename must hold
        /// for both.
        /// </summary>
        private const string PropRecipientId = "RecipientId";
        private const string PropUrl = "Url";
        private const string PropEnvelopeId = "EnvelopeID";
        private const string PropReturnUrl = "ReturnUrl";

        #endregion Properties

        #region Constructor

        public ViewServiceObject(ServiceObject svcObject, IDsContext settings) : base(svcObject, settings)
        {
        }

        #endregion Constructor

        #region SO Definition

        public static ServiceObject DescribeServiceObject()
        {
            var so = new ServiceObject(ServiceObjectName)
                         {
                             Active = true,
                             MetaData = { DisplayName = SvcProps.SoProps.ViewObj, Description = "" }
                         };

            so.MetaData.ServiceProperties.Add("typeName", typeof(ViewServiceObject).FullName);
            
            // Properties have to exist before AddMethods runs, because every helper indexes
            // svcObj.Properties by these names.
            AddProperties(so);
            AddMethods(so);

            return so;
        }

        private static void AddMethods(ServiceObject svcObj)
        {
            // All three methods are built the same way and differ only in name and display text;
            // the helpers add RecipientId for GetRecipientUrl alone.
            var method = new Method(MethodGetSenderUrl)
                             {
                                 MetaData = { DisplayName = SvcProps.SoProps.ViewMethodGetSenderUrl},
                                 Type = MethodType.Read,
                                 Validation = GetRequiredProperties(svcObj, MethodGetSenderUrl),
                                 MethodParameters = GetMethodParameters(MethodGetSenderUrl),
                                 InputProperties = GetInputProperties(svcObj, MethodGetSenderUrl),
                                 ReturnProperties = GetReturnProperties(svcObj, MethodGetSenderUrl)
                             };
            svcObj.Methods.Create(method);

            method = new Method(MethodGetEditorUrl)
                         {
                             MetaData = { DisplayName = SvcProps.SoProps.ViewMethodGetEditorUrl },
                             Type = MethodType.Read,
                             Validation = GetRequiredProperties(svcObj, MethodGetEditorUrl),
                             MethodParameters = GetMethodParameters(MethodGetEditorUrl),
                             InputProperties = GetInputProperties(svcObj, MethodGetEditorUrl),
                             ReturnProperties = GetReturnProperties(svcObj, MethodGetEditorUrl)
                         };
            svcObj.Methods.Create(method);

            method = new Method(MethodGetRecipientUrl)
                         {
                             MetaData = { DisplayName = SvcProps.SoProps.ViewMethodGetRecipientUrl },
                             Type = MethodType.Read,
                             Validation = GetRequiredProperties(svcObj, MethodGetRecipientUrl),
                             MethodParameters = GetMethodParameters(MethodGetRecipientUrl),
                             InputProperties = GetInputProperties(svcObj, MethodGetRecipientUrl),
                             ReturnProperties = GetReturnProperties(svcObj, MethodGetRecipientUrl)
                         };
            svcObj.Methods.Create(method);
        }

        private static void AddProperties(ServiceObject svcObj)
        {
            svcObj.AddProperty(PropRecipientId, SoType.Text, SvcProps.SoProps.ViewPropRecipientId);
            svcObj.AddProperty(PropUrl, SoType.Text, SvcProps.SoProps.ViewPropUrl);
            svcObj.AddProperty(PropEnvelopeId, SoType.Text, SvcProps.SoProps.ViewPropEnvelopeId);
            svcObj.AddProperty(PropReturnUrl, SoType.Text, SvcProps.SoProps.ViewPropReturnUrl);
        }
        /// <summary>
        /// Every method returns only Url, whatever methodName is.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            var retProp = new ReturnProperties();
            retProp.Add(svcObj.Properties[PropUrl]);

            return retProp;
        }

        /// <summary>
        /// The collection initializer gives every method EnvelopeID and ReturnUrl; GetRecipientUrl
        /// then gets RecipientId as a third input, so GetSenderUrl ends with two inputs and
        /// GetRecipientUrl with three.
        /// </summary>
        private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            var inputProps = new InputProperties
                                 {
                                     svcObj.Properties[PropEnvelopeId],
                                     svcObj.Properties[PropReturnUrl]
                                 };
            if (methodName == MethodGetRecipientUrl)
            {
                inputProps.Add(svcObj.Properties[PropRecipientId]);
            }

            return inputProps;
        }
        private static MethodParameters GetMethodParameters(string methodName)
        {
            return new MethodParameters();
        }
        /// <summary>
        /// The required list mirrors GetInputProperties, so each declared input is also mandatory.
        /// </summary>
        private static Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            var reqProp = new RequiredProperties();
            var retval = new Validation();

            reqProp.Add(svcObj.Properties[PropEnvelopeId]);
            reqProp.Add(svcObj.Properties[PropReturnUrl]);
            if (methodName == MethodGetRecipientUrl)
            {
                reqProp.Add(svcObj.Properties[PropRecipientId]);
            }
            
            retval.RequiredProperties = reqProp;

            return retval;
        }
        #endregion SO Definition

        #region Method Execution
        /// <summary>
        /// EnvelopeID and ReturnUrl are read before the switch because all three methods pass them
        /// to DsClient.
        /// </summary>
        public override DataTable Execute()
        {
            var envelopeId = Properties.TryGetValue<string>(PropEnvelopeId);
            var returnUrl = Properties.TryGetValue<string>(PropReturnUrl);
            // Starts empty, so an unrecognised method name still yields a row whose Url is an
            // empty string.
            var url = string.Empty;

            switch (ServiceMethodName)
            {
                case MethodGetEditorUrl:
                    url = DsClient.GetEditorUrl(envelopeId, returnUrl);
                    break;
                case MethodGetSenderUrl:
                    url = DsClient.GetSenderUrl(envelopeId, returnUrl);
                    break;
                case MethodGetRecipientUrl:
                    // RecipientId is read only in this branch, since only GetRecipientUrl declares
                    // it as an input.
                    var recipientId = Properties.TryGetValue<string>(PropRecipientId);
                    url = DsClient.GetRecipientUrl(envelopeId, returnUrl, recipientId);
                    break;
            }
            // Exactly one row is added on every call, whichever branch ran.
            var row = ResultTable.NewRow();

            row[PropUrl] = url;

            ResultTable.Rows.Add(row);

            return ResultTable;
        }

        #endregion Method Execution
    }
}
