/*
 * Declares a second attribute-handling service object. Here every method takes one ItemReference
 * text value where the CRM5 Metadata methods take server URL, organization, entity type and id.
 * DescribeSchema creates the object, adds five properties and attaches four methods that name
 * those properties as inputs and outputs, then registers the object last. Each method requires
 * every input it declares, and every one of them includes ItemReference.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.CRM5Functions.Definition
{
    class MetaDataItemReference
    {
        internal void DescribeSchema(ServiceInstance Service)
        {

            ServiceObject obj = new ServiceObject();
            obj.Active = true;
            obj.Name = "CRM5 Metadata Item Reference";
            obj.MetaData.DisplayName = "CRM5 Metadata Item Reference";
            DescribeProperties(obj);
            DescribeGetCRMAttributeValueItemReferenceMethod(obj);
            DescribeUpdateCRMAttributesItemReferenceMethod(obj);
            DescribeDeleteCRMEntityItemReferenceMethod(obj);
            DescribeAddCRMAttributeItemReferenceMethod(obj);
            
            Service.ServiceObjects.Create(obj);
        }

        internal void DescribeProperties(ServiceObject serviceObject)
        {
            // All five properties are typed Text/System.String. This includes EntityId, which the
            // Metadata and Workflow objects declare as Guid/System.Guid.
            Property prop = new Property();
            prop.Name = "ItemReference";
            prop.MetaData.DisplayName = "Item Reference Data";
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
            prop.Name = "AttributeValue";
            prop.MetaData.DisplayName = "Attribute Value";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "AttributesXml";
            prop.MetaData.DisplayName = "Attributes Xml";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
            prop = new Property();
            prop.Name = "EntityId";
            prop.MetaData.DisplayName = "Entity Id";
            prop.SoType = SoType.Text;
            prop.Type = "System.String";
            serviceObject.Properties.Add(prop);
        }

        internal void DescribeGetCRMAttributeValueItemReferenceMethod(ServiceObject serviceObject)
        {
            // ItemReference and AttributeName are both required. The only output is
            // AttributeValue, returned as text.
            Method method = new Method("GetCRMItemReferenceAttributeValue");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = "Get CRM Item Reference Attribute Value";
            method.InputProperties.Add("ItemReference");
            method.InputProperties.Add("AttributeName");
            method.Validation.RequiredProperties.Add("ItemReference");
            method.Validation.RequiredProperties.Add("AttributeName");
            method.ReturnProperties.Add("AttributeValue");
            serviceObject.Methods.Add(method);        
        }

        internal void DescribeUpdateCRMAttributesItemReferenceMethod(ServiceObject serviceObject)
        {
            // Both ItemReference and AttributesXml must be supplied, and the method declares no
            // return properties.
            Method method = new Method("UpdateCRMItemReferenceAttributes");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = "Update Multiple CRM Item Reference Attributes";
            method.InputProperties.Add("ItemReference");
            method.InputProperties.Add("AttributesXml");
            method.Validation.RequiredProperties.Add("ItemReference");
            method.Validation.RequiredProperties.Add("AttributesXml");
            serviceObject.Methods.Add(method);        
        }

        internal void DescribeDeleteCRMEntityItemReferenceMethod(ServiceObject serviceObject)
        {
            // The smallest signature on this object: ItemReference is its sole input, and it
            // declares no return properties.
            Method method = new Method("DeleteCRMItemReferenceEntity");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = "Delete CRM Item Reference Entity";
            method.InputProperties.Add("ItemReference");
            method.Validation.RequiredProperties.Add("ItemReference");
            serviceObject.Methods.Add(method);        
        }

        internal void DescribeAddCRMAttributeItemReferenceMethod(ServiceObject serviceObject)
        {
            // Same inputs as the update method, but it returns EntityId. Because EntityId is a
            // text property on this object, the returned value is passed on as a string.
            Method method = new Method("AddCRMItemReferenceAttributes");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = "Add multiple CRM Item Reference Attributes";
            method.InputProperties.Add("ItemReference");
            method.InputProperties.Add("AttributesXml");
            method.Validation.RequiredProperties.Add("ItemReference");
            method.Validation.RequiredProperties.Add("AttributesXml");
            method.ReturnProperties.Add("EntityId");
            serviceObject.Methods.Add(method);        
        }

    }
}
