/*
 * Defines a List-only service object that reports the members of the Data.RecipientType
 * enumeration, one row per member with its name and a description. DescribeServiceObject registers
 * the Name and Description text properties before the List method, because the return set reads
 * them back from svcObj.Properties by name. Execute builds the rows directly from the enumeration,
 * so the result does not depend on any input.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.DocuSign.Properties;
using SourceCode.SmartObjects.Services.DocuSign.Types.Attributes;
using SourceCode.SmartObjects.Services.DocuSign.Extensions;

namespace SourceCode.SmartObjects.Services.DocuSign.ServiceObjects
{
    sealed class RecipientTypeServiceObject : BaseServiceObject
    {
        #region Constructor

        public RecipientTypeServiceObject(ServiceObject svcObject, IDsContext settings) : base(svcObject, settings)
        {
        }

        #endregion

        #region ServiceObject definition

        internal static string ServiceObjectName = "RecipientType";

        private const string MethodList = "List";
        private const string PropName = "Name";
        private const string PropDescription = "Description";

        public static ServiceObject DescribeServiceObject()
        {
            ServiceObject svcObj = new ServiceObject(ServiceObjectName)
            {
                Active = true,
                MetaData =
                {
                    DisplayName = SoProps.RecipientTypeSvcObj,
                    Description = @""
                }
            };
            // Stores this class's full type name under the typeName key of the object's service
            // properties.
            svcObj.MetaData.ServiceProperties.Add("typeName", typeof(RecipientTypeServiceObject).FullName);
            AddProperties(svcObj);
            AddMethods(svcObj);
            return svcObj;
        }

        private static void AddMethods(ServiceObject svcObj)
        {
            // The List method declares no inputs, parameters or required properties; each helper
            // returns an empty collection and ignores its methodName argument.
            Method list = new Method(MethodList)
            {
                MetaData = { DisplayName = SoProps.RecipientTypeMethodList },
                Type = MethodType.List,
                Validation = GetRequiredProperties(svcObj, MethodList),
                MethodParameters = GetMethodParameters(MethodList),
                InputProperties = GetInputProperties(svcObj, MethodList),
                ReturnProperties = GetReturnProperties(svcObj, MethodList)
            };
            svcObj.Methods.Create(list);
        }

        private static void AddProperties(ServiceObject svcObj)
        {
            svcObj.AddProperty(PropName, SoType.Text, SoProps.FolderPropName, @"");
            svcObj.AddProperty(PropDescription, SoType.Text, SoProps.RecipientTypePropDescription, @"");
        }

        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, String methodName)
        {
            ReturnProperties returnProperties = new ReturnProperties();
            // The return set holds both registered properties, so a List call yields Name and
            // Description for every row.
            returnProperties.Add(svcObj.Properties[PropName]);
            returnProperties.Add(svcObj.Properties[PropDescription]);
            return returnProperties;
        }

        private static InputProperties GetInputProperties(ServiceObject svcObj, String methodName)
        {
            InputProperties inputProperties = new InputProperties();
            return inputProperties;
        }

        private static MethodParameters GetMethodParameters(String methodName)
        {
            MethodParameters methodParams = new MethodParameters();
            return methodParams;
        }

        private static Validation GetRequiredProperties(ServiceObject svcObj, String methodName)
        {
            RequiredProperties _requiredProperties = new RequiredProperties();
            Validation validation = new Validation
            {
                RequiredProperties = _requiredProperties
            };
            return validation;
        }
        #endregion

        public override DataTable Execute()
        {
            DsClient client = new DsClient(Settings);
            var methodName = ServiceMethodName;
            // Any method name other than List adds no rows and returns ResultTable as it is.
            switch (methodName)
            {
                case MethodList:
                    // Enum.GetNames yields one name per declared member, ordered by underlying
                    // value, so each member becomes one row in that order, and a member that
                    // shares its value with another still gets its own row.
                    foreach(string recipientTypeName in Enum.GetNames(typeof(Data.RecipientType)))
                    {
                        var row = ResultTable.NewRow();
                        row[PropName] = recipientTypeName;
                        // Parsing the name back to its enum value lets the GetAttributeDescription
                        // extension supply the Description column, while the Name column keeps the
                        // member name as declared.
                        row[PropDescription] = ((Data.RecipientType)Enum.Parse(typeof(Data.RecipientType), recipientTypeName)).GetAttributeDescription();
                        ResultTable.Rows.Add(row);
                    }
                    break;
            }
            return ResultTable;
        }
    }
}
