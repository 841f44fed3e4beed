/*
 * BrandServiceObject publishes DocuSign brands as a service object. Its static side describes the
 * schema: five properties and one List method with no inputs, parameters or required properties,
 * returning all five. Its instance side runs List by fetching the brands through DsClient and
 * adding one row per brand. Two yes/no columns mark the brands whose ids match the account's
 * sender and recipient defaults.
 */
using SourceCode.SmartObjects.Services.DocuSign.Data;
using SourceCode.SmartObjects.Services.DocuSign.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Data;
using System.Linq;

namespace SourceCode.SmartObjects.Services.DocuSign.ServiceObjects
{
    internal sealed class BrandServiceObject : BaseServiceObject
    {
        /// <summary>
        /// The service object is registered under this name when DescribeServiceObject runs.
        /// </summary>
        internal static string ServiceObjectName = "Brand";

        private const string MethodList = "List";

        /// <summary>
        /// These property names must match exactly across AddProperties, GetReturnProperties and
        /// the SetValue calls in ExecuteGetBrands, including the lowercase "company".
        /// </summary>
        private const string PropId = "ID";

        private const string PropCompany = "company";

        private const string PropName = "Name";

        private const string PropIsRecipientDefault = "IsRecipientDefault";
        
        private const string PropIsSenderDefault = "IsSenderDefault";
        
        public BrandServiceObject(ServiceObject svcObject, IDsContext settings) : base(svcObject, settings)
        {
        }

        /// <summary>
        /// Create ServiceObject for Brand
        /// </summary>
        /// <returns>Created ServiceObject</returns>
        public static ServiceObject DescribeServiceObject()
        {
            var serviceObject = new ServiceObject(ServiceObjectName)
            {
                Active = true,
                MetaData = {
                    DisplayName = DocuSign.Properties.SoProps.BrandSvcObj, Description = ""
                }
            };
            // Broker.Execute reads typeName to create this class again, so it must remain this
            // class's FullName.
            serviceObject.MetaData.ServiceProperties.Add("typeName", typeof (BrandServiceObject).FullName);

            AddProperties(serviceObject);
            AddMethods(serviceObject);

            return serviceObject;
        }

        private static void AddMethods(ServiceObject svcObj)
        {
            // List is the only method created, so Execute acts only on that name.
            var listMethod = new Method(MethodList)
            {
                MetaData = { DisplayName = DocuSign.Properties.SoProps.BrandMethodList },
                Type = MethodType.List,
                Validation = GetRequiredProperties(svcObj, MethodList),
                MethodParameters = GetMethodParameters(MethodList),
                InputProperties = GetInputProperties(svcObj, MethodList),
                ReturnProperties = GetReturnProperties(svcObj, MethodList)
            };

            svcObj.Methods.Create(listMethod);
        }

        private static void AddProperties(ServiceObject svcObj)
        {
            ServiceObjectBuilder.AddProperty(svcObj, PropId, SoType.Text, DocuSign.Properties.SoProps.BrandPropID, "");
            ServiceObjectBuilder.AddProperty(svcObj, PropName, SoType.Text, DocuSign.Properties.SoProps.FolderPropName, "");
            ServiceObjectBuilder.AddProperty(svcObj, PropCompany, SoType.Text, DocuSign.Properties.SoProps.BrandPropCompany, "");
            ServiceObjectBuilder.AddProperty(svcObj, PropIsSenderDefault, SoType.YesNo, DocuSign.Properties.SoProps.BrandPropIsSenderDefault, "");
            ServiceObjectBuilder.AddProperty(svcObj, PropIsRecipientDefault, SoType.YesNo, DocuSign.Properties.SoProps.BrandPropIsRecipientDefault, "");
        }
        
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, string methodName)
        {
            var returnProperties = new ReturnProperties();

            returnProperties.Add(svcObj.Properties[PropId]);
            returnProperties.Add(svcObj.Properties[PropName]);
            returnProperties.Add(svcObj.Properties[PropCompany]);
            returnProperties.Add(svcObj.Properties[PropIsRecipientDefault]);
            returnProperties.Add(svcObj.Properties[PropIsSenderDefault]);
            return returnProperties;
        }

        /// <summary>
        /// List takes no inputs, so it always returns every brand.
        /// </summary>
        private static InputProperties GetInputProperties(ServiceObject svcObj, string methodName)
        {
            var inputProperties = new InputProperties();

            return inputProperties;
        }

        private static MethodParameters GetMethodParameters(string methodName)
        {
            var methodParameters = new MethodParameters();

            return methodParameters;
        }

        /// <summary>
        /// With no required properties, the host can call List without any values filled in.
        /// </summary>
        private static Validation GetRequiredProperties(ServiceObject svcObj, string methodName)
        {
            var requiredProperties = new RequiredProperties();

            var validations = new Validation()
            {
                RequiredProperties = requiredProperties
            };
            return validations;
        }

        public override DataTable Execute()
        {
            var methodName = ServiceMethodName;
            // For any other method name nothing is fetched and ResultTable is returned unchanged.
            if (methodName == MethodList)
            {
                ExecuteGetBrands();
            }

            return ResultTable;
        }

        private void ExecuteGetBrands()
        {
            BrandsInfo brandsInfo = this.DsClient.GetBrands();
            // A null response leaves the table with no rows and does not raise an error.
            if (brandsInfo == null)
            {
                return;
            }

            var list = brandsInfo.Brands;
            // A null Brands list counts as empty, so it also gives zero rows.
            foreach (Brand brand in list ?? Enumerable.Empty<Brand>())
            {
                var row = ResultTable.NewRow();
                row.SetValue(PropId, brand.BrandId);
                row.SetValue(PropName, brand.BrandName);
                row.SetValue(PropCompany, brand.BrandCompany);
                // The flags are computed by comparing ids: if RecipientBrandIdDefault is "b1",
                // only the brand with id "b1" gets IsRecipientDefault true. If no default is set,
                // every row gets false unless an id equals that value.
                row.SetValue(PropIsRecipientDefault, brand.BrandId == brandsInfo.RecipientBrandIdDefault);
                row.SetValue(PropIsSenderDefault, brand.BrandId == brandsInfo.SenderBrandIdDefault);
                ResultTable.Rows.Add(row);
            }
        }
    }
}
