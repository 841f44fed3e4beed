/*
 * Declares a service object for working with attributes of CRM entities; nothing here calls CRM,
 * it only defines inputs, required values and outputs. DescribeSchema creates the object and calls
 * DescribeProperties to add eleven shared properties. It then calls one describer per method, each
 * of which refers to those properties by name, and finally registers the object with the service
 * instance. Every method takes CRMServerURL, OrganizationName and EntityType, and every input a
 * method lists is also marked required. Values can pass between methods through shared names: the
 * EntityId returned by AddCRMAttributes is the same property that the Get, Update and Delete
 * methods take as input.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.CRM5Functions.Definition
{
    class MetaData
    {
        internal void DescribeSchema(ServiceInstance Service)
        {

            ServiceObject obj = new ServiceObject();
            obj.Active = true;
            obj.Name = "CRM5 Metadata";
            obj.MetaData.DisplayName = "CRM5 Metadata";
            DescribeProperties(obj);
            DescribeGetCRMAttributeValueMethod(obj);
            DescribeUpdateCRMAttributesMethod(obj);
            DescribeAddCRMAttributeMethod(obj);
            DescribeDeleteCRMEntityMethod(obj);
            DescribeListCRMAttributesMethod(obj);
            
            // Registration comes only after all five methods are attached to the object.
            Service.ServiceObjects.Create(obj);
        }

        internal void DescribeProperties(ServiceObject serviceObject)
        {
            // The properties belong to the object, not to any one method; each method picks its
            // inputs and outputs from this list by name. EntityId is the only property here typed
            // Guid/System.Guid, so ids passed into or returned from these methods use that type.
            // All other properties pair Text with System.String.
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
            prop.Name = "EntityType";
            prop.MetaData.DisplayName = "Entity Type";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "EntityId";
            prop.MetaData.DisplayName = "Entity Id";
            prop.SoType = SoType.Guid;
            prop.Type = "System.Guid";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            // The Get and Update methods ask for EntityIdField alongside EntityId, but
            // DeleteCRMEntity takes EntityId without it.
            prop.Name = "EntityIdField";
            prop.MetaData.DisplayName = "Entity Id Field";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "AttributeLogicalName";
            prop.MetaData.DisplayName = "Attibute Logical Name";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "AttributeName";
            prop.MetaData.DisplayName = "Attibute Name";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "AttributeType";
            prop.MetaData.DisplayName = "Attibute Type";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "AttributeValue";
            prop.MetaData.DisplayName = "Attribute Value";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "CRMVersion";
            prop.MetaData.DisplayName = "CRM Version";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            // AttributesXml is a single text value. It is the payload input of both
            // UpdateCRMAttributes and AddCRMAttributes.
            prop.Name = "AttributesXml";
            prop.MetaData.DisplayName = "Attributes Xml";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
        }

        internal void DescribeGetCRMAttributeValueMethod(ServiceObject serviceObject)
        {
            // Six inputs, all required: the connection pair, the entity's type and id,
            // EntityIdField, and the AttributeName to read. The only output is AttributeValue,
            // which is declared as text.
            Method method = new Method("GetCRMAttributeValue");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = "Get Attribute Value";
            method.InputProperties.Add("CRMServerURL");
            method.InputProperties.Add("OrganizationName");
            method.InputProperties.Add("EntityType");
            method.InputProperties.Add("EntityId");
            method.InputProperties.Add("EntityIdField");
            method.InputProperties.Add("AttributeName");
            method.Validation.RequiredProperties.Add("CRMServerURL");
            method.Validation.RequiredProperties.Add("OrganizationName");
            method.Validation.RequiredProperties.Add("EntityType");
            method.Validation.RequiredProperties.Add("EntityId");
            method.Validation.RequiredProperties.Add("EntityIdField");
            method.Validation.RequiredProperties.Add("AttributeName");
            method.ReturnProperties.Add("AttributeValue");
            serviceObject.Methods.Add(method);        
        }

        internal void DescribeUpdateCRMAttributesMethod(ServiceObject serviceObject)
        {
            // Takes the same target inputs as GetCRMAttributeValue, but with AttributesXml in
            // place of AttributeName. It declares no return properties.
            Method method = new Method("UpdateCRMAttributes");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = "Update Multiple Attributes";
            method.InputProperties.Add("CRMServerURL");
            method.InputProperties.Add("OrganizationName");
            method.InputProperties.Add("EntityType");
            method.InputProperties.Add("EntityId");
            method.InputProperties.Add("EntityIdField");
            method.InputProperties.Add("AttributesXml");
            method.Validation.RequiredProperties.Add("CRMServerURL");
            method.Validation.RequiredProperties.Add("OrganizationName");
            method.Validation.RequiredProperties.Add("EntityType");
            method.Validation.RequiredProperties.Add("EntityId");
            method.Validation.RequiredProperties.Add("EntityIdField");
            method.Validation.RequiredProperties.Add("AttributesXml");
            serviceObject.Methods.Add(method);        
        }

        internal void DescribeDeleteCRMEntityMethod(ServiceObject serviceObject)
        {
            // Needs only the connection pair, EntityType and EntityId. Like the update method, it
            // declares no return properties.
            Method method = new Method("DeleteCRMEntity");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = "Delete Entity";
            method.InputProperties.Add("CRMServerURL");
            method.InputProperties.Add("OrganizationName");
            method.InputProperties.Add("EntityType");
            method.InputProperties.Add("EntityId");
            method.Validation.RequiredProperties.Add("CRMServerURL");
            method.Validation.RequiredProperties.Add("OrganizationName");
            method.Validation.RequiredProperties.Add("EntityType");
            method.Validation.RequiredProperties.Add("EntityId");
            serviceObject.Methods.Add(method);        
        }

        internal void DescribeAddCRMAttributeMethod(ServiceObject serviceObject)
        {
            // Does not take EntityId as input; instead EntityId is its single return value.
            // Because the property is shared, that value can be fed into the Get, Update or Delete
            // methods of this same object.
            Method method = new Method("AddCRMAttributes");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = "Add multiple Attributes";
            method.InputProperties.Add("CRMServerURL");
            method.InputProperties.Add("OrganizationName");
            method.InputProperties.Add("EntityType");
            method.InputProperties.Add("AttributesXml");
            method.Validation.RequiredProperties.Add("CRMServerURL");
            method.Validation.RequiredProperties.Add("OrganizationName");
            method.Validation.RequiredProperties.Add("EntityType");
            method.Validation.RequiredProperties.Add("AttributesXml");
            method.ReturnProperties.Add("EntityId");
            serviceObject.Methods.Add(method);        
        }

        internal void DescribeListCRMAttributesMethod(ServiceObject serviceObject)
        {
            // The only List method on this object. Its inputs are just the connection pair and
            // EntityType, and it returns four columns: AttributeLogicalName, AttributeName,
            // AttributeType and AttributeValue.
            Method method = new Method("ListCRMAttributes");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = "List Attributes";
            method.InputProperties.Add("CRMServerURL");
            method.InputProperties.Add("OrganizationName");
            method.InputProperties.Add("EntityType");
            method.Validation.RequiredProperties.Add("CRMServerURL");
            method.Validation.RequiredProperties.Add("OrganizationName");
            method.Validation.RequiredProperties.Add("EntityType");
            method.ReturnProperties.Add("AttributeLogicalName");
            method.ReturnProperties.Add("AttributeName");
            method.ReturnProperties.Add("AttributeType");
            method.ReturnProperties.Add("AttributeValue");
            serviceObject.Methods.Add(method);        
        }

    }
}
