/*
 * Exposes the recipient roles of a stored template as a service object with two methods: List
 * returns the recipients of one template that carry a role name, and Load returns the one
 * recipient whose role name matches the input. DescribeServiceObject builds the schema by adding
 * properties before methods, because the method helpers look properties up by name in
 * svcObj.Properties. At run time Execute dispatches on ServiceMethodName, fetches the template
 * through DsClient, and writes rows into ResultTable through PopulateTemplateRoleRow. Both methods
 * therefore return the same seven columns, while TemplateID is only an input and is never written
 * to a result row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.SmartObjects.Services.DocuSign.Extensions;
using SvcProps = SourceCode.SmartObjects.Services.DocuSign.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.DocuSign.ServiceObjects
{
    internal sealed class TemplateRoleServiceObject : BaseServiceObject
    {
        #region Fields

        /// <summary>
        /// Name the service object is registered under; DescribeServiceObject passes it to the
        /// ServiceObject constructor.
        /// </summary>
        internal static string ServiceObjectName = "TemplateRole";

        #endregion Fields

        #region Properties

        /// <summary>
        /// These names are both the keys used to index svcObj.Properties and the column names
        /// passed to row.SetValue, so a rename has to hold for both uses.
        /// </summary>
        private const string PropName = "Name";
        private const string PropEmail = "Email";
        private const string PropNote = "Note";
        private const string PropDefaultRecipient = "DefaultRecipient";
        private const string PropRoutingOrder = "RoutingOrder";
        private const string PropRecipientId = "RecipientID";
        private const string PropTemplateId = "TemplateID";
        private const string PropType = "Type";

        #endregion

        #region Methods

        /// <summary>
        /// Method names matched by the switches in the Get* helpers and in Execute; a name that
        /// matches no case gets empty property sets and an empty result table.
        /// </summary>
        private const string MethodList = "List";
        private const string MethodLoad = "Load";

        #endregion

        #region Constructor

        public TemplateRoleServiceObject(ServiceObject svcObject, IDsContext settings) : base(svcObject, settings)
        {
        }

        #endregion Constructor

        #region SO Definition

        public static ServiceObject DescribeServiceObject()
        {
            var so = new ServiceObject(ServiceObjectName)
                         {
                             Active = true,
                             MetaData = { DisplayName = SvcProps.SoProps.TemplateRoleSvcObj, Description = "" }
                         };

            so.MetaData.ServiceProperties.Add("typeName", typeof(TemplateRoleServiceObject).FullName);

            // AddProperties has to run first: AddMethods builds its input, return and required
            // lists by indexing svcObj.Properties, so those properties must already exist.
            AddProperties(so);
            AddMethods(so);

            return so;
        }

        private static void AddMethods(ServiceObject svcObj)
        {
            // List requires only TemplateID and returns one row per role-bearing recipient.
            var method = new Method(MethodList)
                             {
                                 MetaData =
                                     {
                                         DisplayName = SvcProps.SoProps.TemplateRoleMethodList
                                     },
                                 Type = MethodType.List,
                                 Validation = GetRequiredProperties(svcObj, MethodList),
                                 MethodParameters = GetMethodParameters(MethodList),
                                 InputProperties = GetInputProperties(svcObj, MethodList),
                                 ReturnProperties = GetReturnProperties(svcObj, MethodList)
                             };
            svcObj.Methods.Create(method);

            // Load is a Read method that needs TemplateID plus Name; Name acts as the lookup key
            // and is also returned.
            method = new Method(MethodLoad)
                         {
                             MetaData =
                                 {
                                     DisplayName = SvcProps.SoProps.TemplateMethodLoad
                                 },
                             Type = MethodType.Read,
                             Validation = GetRequiredProperties(svcObj, MethodLoad),
                             MethodParameters = GetMethodParameters(MethodLoad),
                             InputProperties = GetInputProperties(svcObj, MethodLoad),
                             ReturnProperties = GetReturnProperties(svcObj, MethodLoad)
                         };
            svcObj.Methods.Create(method);
        }

        /// <summary>
        /// RoutingOrder is numeric, Note is a memo and DefaultRecipient is yes/no; the other five
        /// are plain text.
        /// </summary>
        private static void AddProperties(ServiceObject svcObj)
        {
            svcObj.AddProperty(PropName, SoType.Text, SvcProps.SoProps.TemplatePropName);
            svcObj.AddProperty(PropRoutingOrder, SoType.Number, SvcProps.SoProps.TemplateRolePropRoutingOrder);
            svcObj.AddProperty(PropRecipientId, SoType.Text, SvcProps.SoProps.TemplateRolePropRecipientId);
            svcObj.AddProperty(PropEmail, SoType.Text, SvcProps.SoProps.TemplateRolePropEmail);
            svcObj.AddProperty(PropNote, SoType.Memo, SvcProps.SoProps.TemplateRolePropNote);
            svcObj.AddProperty(PropDefaultRecipient, SoType.YesNo, SvcProps.SoProps.TemplateRolePropDefaultRecipient);
            svcObj.AddProperty(PropTemplateId, SoType.Text,  SvcProps.SoProps.TemplateRolePropTemplateId);
            svcObj.AddProperty(PropType, SoType.Text, SvcProps.SoProps.TemplateRolePropType);
        }


        /// <summary>
        /// Both cases add the same seven properties in the same order; TemplateID is left out
        /// because the result rows never set it.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            var retProp = new ReturnProperties();

            switch (methodName)
            {
                case MethodList:
                    retProp.Add(svcObj.Properties[PropName]);
                    retProp.Add(svcObj.Properties[PropRoutingOrder]);
                    retProp.Add(svcObj.Properties[PropRecipientId]);
                    retProp.Add(svcObj.Properties[PropEmail]);
                    retProp.Add(svcObj.Properties[PropNote]);
                    retProp.Add(svcObj.Properties[PropDefaultRecipient]);
                    retProp.Add(svcObj.Properties[PropType]);
                    break;
                case MethodLoad:
                    retProp.Add(svcObj.Properties[PropName]);
                    retProp.Add(svcObj.Properties[PropRoutingOrder]);
                    retProp.Add(svcObj.Properties[PropRecipientId]);
                    retProp.Add(svcObj.Properties[PropEmail]);
                    retProp.Add(svcObj.Properties[PropNote]);
                    retProp.Add(svcObj.Properties[PropDefaultRecipient]);
                    retProp.Add(svcObj.Properties[PropType]);
                    break;
            }

            return retProp;
        }
        /// <summary>
        /// The inputs match the required properties from GetRequiredProperties exactly: TemplateID
        /// for List, and TemplateID plus Name for Load.
        /// </summary>
        private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            var inputProps = new InputProperties();

            switch (methodName)
            {
                case MethodList:
                    inputProps.Add(svcObj.Properties[PropTemplateId]);
                    break;
                case MethodLoad:
                    inputProps.Add(svcObj.Properties[PropTemplateId]);
                    inputProps.Add(svcObj.Properties[PropName]);
                    break;
            }

            return inputProps;
        }
        /// <summary>
        /// Neither method declares parameters, so methodName does not affect the result.
        /// </summary>
        private static MethodParameters GetMethodParameters(string methodName)
        {
            return new MethodParameters();
        }
        /// <summary>
        /// Builds the Validation object whose RequiredProperties list mirrors the inputs of each
        /// method.
        /// </summary>
        private static Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            var reqProp = new RequiredProperties();
            var retval = new Validation();

            switch (methodName)
            {
                case MethodList:
                    reqProp.Add(svcObj.Properties[PropTemplateId]);
                    break;
                case MethodLoad:
                    reqProp.Add(svcObj.Properties[PropTemplateId]);
                    reqProp.Add(svcObj.Properties[PropName]);
                    break;
            }

            retval.RequiredProperties = reqProp;

            return retval;
        }

        #endregion SO Definition
        #region Method Execution
        /// <summary>
        /// Each branch appends rows to ResultTable; for an unrecognised method name the table comes
        /// back with no rows.
        /// </summary>
        public override DataTable Execute()
        {
            switch (ServiceMethodName)
            {
                case MethodList:
                    ExecuteListTemplateRoles();
                    break;
                 case MethodLoad:
                    ExecuteLoadTemplateRole();
                    break;
            }

            return ResultTable;
        }

        private void ExecuteLoadTemplateRole()
        {
            var templateId = Properties.TryGetValue<string>(PropTemplateId);
            var roleName = Properties.TryGetValue<string>(PropName);

            // SingleOrDefault yields null when no recipient has the role name and throws
            // InvalidOperationException if two or more share it. The == comparison is ordinal and
            // case-sensitive, so with roles "Signer" and "Approver" an input of "signer" matches
            // nothing.
            var result = DsClient.LoadTemplate(templateId).TemplateRecipients.SingleOrDefault(p => p.RoleName == roleName);

            // A missing role is not treated as an error; the caller simply gets a table with zero
            // rows.
            if (result == null)
            {
                return;
            }

            var row = ResultTable.NewRow();

            PopulateTemplateRoleRow(row, result);

            ResultTable.Rows.Add(row);


        }

        private void ExecuteListTemplateRoles()
        {
            var templateId = Properties.TryGetValue<string>(PropTemplateId);

            // Recipients whose RoleName is null or empty are skipped, so a template with three
            // recipients, one of them without a role name, produces two rows.
            var results = DsClient.LoadTemplate(templateId).TemplateRecipients.Where(p => !string.IsNullOrEmpty(p.RoleName)) ?? Enumerable.Empty<Data.TemplateRecipient>();
            foreach (var templateRep in results)
            {
                
                // Rows are added in the order the template lists its recipients.
                var row = ResultTable.NewRow();

                PopulateTemplateRoleRow(row, templateRep);

                ResultTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Shared by List and Load so that both methods fill identical columns; Type is converted
        /// with ToString to match the Text property it is declared as.
        /// </summary>
        private static void PopulateTemplateRoleRow(DataRow row, Data.TemplateRecipient templateRep)
        {
            row.SetValue(PropName, templateRep.RoleName);
            row.SetValue(PropRoutingOrder, templateRep.RoutingOrder);
            row.SetValue(PropRecipientId, templateRep.RecipientId);
            row.SetValue(PropEmail, templateRep.Email);
            row.SetValue(PropNote, templateRep.Note);
            row.SetValue(PropDefaultRecipient, templateRep.DefaultRecipient);
            row.SetValue(PropType, templateRep.Type.ToString());
        }

        #endregion Method Execution
    }
}
