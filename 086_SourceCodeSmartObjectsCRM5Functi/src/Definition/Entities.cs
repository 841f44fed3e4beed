/*
 * Builds the schema of one service object for listing CRM entities. DescribeSchema creates the
 * object, fills in its five properties, attaches the single GetAllEntities method and then
 * registers the object with the service instance. The method refers to properties only by name
 * string. The properties are added first, and every name the method uses must match one added in
 * DescribeProperties exactly.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.CRM5Functions.Definition
{
    class Entities
    {
        internal void DescribeSchema(ServiceInstance Service)
        {

            ServiceObject obj = new ServiceObject();
            obj.Active = true;
            obj.Name = "CRM5 Entities";
            obj.MetaData.DisplayName = "CRM5 Entities";
            DescribeProperties(obj);
            DescribeGetAllEntities(obj);
            
            // Create is the last step, reached only once the object carries its properties and its
            // method.
            Service.ServiceObjects.Create(obj);
        }

        internal void DescribeProperties(ServiceObject serviceObject)
        {
            // Each property gets its own new Property instance; the prop variable only holds
            // whichever one is being filled in. SoType and Type are kept in step: Text goes with
            // System.String, Guid with System.Guid.
            Property prop = new Property();
            prop.Name = "CRMServerURL";
            prop.MetaData.DisplayName = "CRM Server Url";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "OrganizationName";
            prop.MetaData.DisplayName = "Organization Name";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "MetadataID";
            prop.MetaData.DisplayName = "Metadata ID";
            prop.SoType = SoType.Guid;
            prop.Type = "System.Guid";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "DisplayName";
            prop.MetaData.DisplayName = "Display Name";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "SystemName";
            prop.MetaData.DisplayName = "System Name";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
        }

        internal void DescribeGetAllEntities(ServiceObject serviceObject)
        {
            // Every input is also marked required, so both connection values must be supplied.
            // MetadataID, DisplayName and SystemName are the return columns of this List method.
            Method method = new Method("GetAllEntities");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = "Get all CRM Entities";
            method.InputProperties.Add("CRMServerURL");
            method.InputProperties.Add("OrganizationName");
            method.Validation.RequiredProperties.Add("CRMServerURL");
            method.Validation.RequiredProperties.Add("OrganizationName");
            method.ReturnProperties.Add("MetadataID");
            method.ReturnProperties.Add("DisplayName");
            method.ReturnProperties.Add("SystemName");
            serviceObject.Methods.Add(method);        
        }
    }
}
