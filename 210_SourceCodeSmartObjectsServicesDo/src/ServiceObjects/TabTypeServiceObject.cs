/*
 * Publishes a SmartObject service object with a single List method that returns one row for each
 * name in the TabType enum, holding the name and its description. DescribeServiceObject builds the
 * definition. Properties are registered before the method, because GetReturnProperties looks them
 * up in svcObj.Properties by name. At run time Execute switches on ServiceMethodName and fills
 * ResultTable. It reads no input and makes no remote call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.SmartObjects.Services.DocuSign.Data;
using SourceCode.SmartObjects.Services.DocuSign.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SoProps = SourceCode.SmartObjects.Services.DocuSign.Properties.SoProps;
using SsObjects = SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SsTypes = SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.DocuSign.ServiceObjects
{
    /// <summary>
    /// Handles dynamic service object generation, and serving data for the <see cref="TabTypeServiceObject"/> object.
    /// </summary>
    internal sealed class TabTypeServiceObject : BaseServiceObject
    {
        /// <summary>
        /// The name to be used when constructing so instances of this type
        /// </summary>
        internal static string ServiceObjectName = "TabType";

        #region Methods

        /// <summary>
        /// Execute compares ServiceMethodName with this value, so the declared method and the
        /// dispatch must keep the same string.
        /// </summary>
        private const string MethodList = "List";

        #endregion

        #region Properties

        /// <summary>
        /// These names are both the service object property names and the ResultTable column names
        /// that Execute writes into.
        /// </summary>
        private const string PropName = "Name";
        private const string PropDescription = "Description";

        #endregion

        public TabTypeServiceObject(ServiceSDK.Objects.ServiceObject svcObject, IDsContext settings) : base(svcObject, settings) { }

        /// <summary>
        /// The "typeName" service property carries this class's full type name. AddProperties must
        /// run before AddMethods, or the return-property lookups would find nothing to add.
        /// </summary>
        public static ServiceObject DescribeServiceObject()
        {
            var svcObj = new ServiceObject(ServiceObjectName)
            {
                Active = true,
                MetaData = { DisplayName = SoProps.TabTypeObj, Description = "" }
            };
            svcObj.MetaData.ServiceProperties.Add("typeName", typeof(TabTypeServiceObject).FullName);

            AddProperties(svcObj);
            AddMethods(svcObj);
            return svcObj;
        }

        #region Description Methods and Properties

        private static void AddMethods(ServiceObject svcObj)
        {
            var method = new ServiceSDK.Objects.Method(MethodList)
            {
                MetaData = { DisplayName = SoProps.TabTypeMethodList },
                Type = MethodType.List,
                Validation = GetRequiredProperties(svcObj, MethodList),
                MethodParameters = GetMethodParameters(MethodList),
                InputProperties = GetInputProperties(svcObj, MethodList),
                ReturnProperties = GetReturnProperties(svcObj, MethodList)
            };

            svcObj.Methods.Create(method);
        }

        private static void AddProperties(ServiceObject svcObj)
        {
            svcObj.AddProperty(PropName, SoType.Text, SoProps.TabTypePropName);

            svcObj.AddProperty(PropDescription, SoType.Text, SoProps.TabTypePropDescription);
        }

        /// <summary>
        /// methodName is ignored here, so every method of this object returns both Name and
        /// Description.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            var returns = new ReturnProperties();

            returns.Add(svcObj.Properties[PropName]);

            returns.Add(svcObj.Properties[PropDescription]);

            return returns;
        }

        /// <summary>
        /// List takes no inputs, so the collection stays empty.
        /// </summary>
        static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            var returns = new InputProperties();
            return returns;
        }

        static MethodParameters GetMethodParameters(string methodName)
        {
            var methodParameters = new MethodParameters();
            return methodParameters;
        }

        /// <summary>
        /// No property is required, so the attached validation has nothing to enforce.
        /// </summary>
        private static SsObjects.Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            var requiredProperties = new RequiredProperties();

            var valid = new SsObjects.Validation();

            valid.RequiredProperties = requiredProperties;

            return valid;
        }

        #endregion

        #region Overrides

        public override DataTable Execute()
        {
            switch (ServiceMethodName)
            {
                case MethodList:
                    // Enum.GetNames yields the member names ordered by underlying value. Each name
                    // is parsed back to its enum value so the description attribute can be read. A
                    // member named X therefore gives a row with Name "X".
                    foreach (var tabType in Enum.GetNames(typeof(TabType)))
                    {
                        var dr = ResultTable.NewRow();
                        dr[PropName] = tabType;
                        dr[PropDescription] = Extensions.Extensions.GetAttributeDescription((TabType)Enum.Parse(typeof(TabType), tabType));
                        ResultTable.Rows.Add(dr);
                    }

                    // Any other method name matches no case and returns ResultTable with no rows
                    // added here.
                    break;
            }
            return ResultTable;
        }

        #endregion
    }
}
