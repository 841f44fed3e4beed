/*
 * Describes the schema of one service object that reads a single column value from a SharePoint
 * list item or document. DescribeSchema creates the object, adds seven properties and then two
 * read methods, and registers it on the given service instance. The methods refer to properties
 * only by name string, so every name they list must match a Name set in DescribeProperties.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK;

namespace SourceCode.SmartObjects.Services.SharePointFunctions.Definition
{
    /// <summary>
    /// Keeps no state of its own, so each DescribeSchema call builds a new service object and adds
    /// it to the service again.
    /// </summary>
    class MetaData
    {
        internal void DescribeSchema(ServiceInstance Service)
        {
            ServiceObject so = new ServiceObject();
            so.Active = true;
            so.Name = "SharePoint Metadata";
            so.MetaData.DisplayName = "SharePoint Metadata";

            DescribeProperties(so);

            DescribeGetListItemColumnValue(so);
            DescribeGetDocumentColumnValue(so);
            
            // The object is registered only after its properties and methods are filled in, so it
            // joins the service complete.
            Service.ServiceObjects.Add(so);
        }

        /// <summary>
        /// Adds the properties that both methods draw on. Each SoType is paired with a matching
        /// .NET type name, such as Text with System.String and Number with System.Int32, and the
        /// two must be changed together.
        /// </summary>
        internal void DescribeProperties(ServiceObject serviceObject)
        {
            Property pSharePointSiteURL = new Property();
            pSharePointSiteURL.Name = "SharePointSiteURL";
            pSharePointSiteURL.MetaData.DisplayName = "SharePoint Site URL";
            pSharePointSiteURL.SoType = SoType.Text;
            pSharePointSiteURL.Type = "System.String";
            serviceObject.Properties.Add(pSharePointSiteURL);

            Property pListName = new Property();
            pListName.Name = "ListName";
            pListName.MetaData.DisplayName = "List Name";
            pListName.SoType = SoType.Text;
            pListName.Type = "System.String";
            serviceObject.Properties.Add(pListName);
            
            // ID is the only numeric property, and only the list-item method uses it.
            Property pID = new Property();
            pID.Name = "ID";
            pID.MetaData.DisplayName = "ID";
            pID.SoType = SoType.Number;
            pID.Type = "System.Int32";
            serviceObject.Properties.Add(pID);
            
            // Folder and FileName are used only by the document method.
            Property pFolder = new Property();
            pFolder.Name = "Folder";
            pFolder.MetaData.DisplayName = "Folder";
            pFolder.SoType = SoType.Text;
            pFolder.Type = "System.String";
            serviceObject.Properties.Add(pFolder);
            
            Property pFileName = new Property();
            pFileName.Name = "FileName";
            pFileName.MetaData.DisplayName = "File Name";
            pFileName.SoType = SoType.Text;
            pFileName.Type = "System.String";
            serviceObject.Properties.Add(pFileName);


            // The display name "Column Name" is a label only; the methods refer to this property
            // by its Name, "InternalName".
            Property pInternalName = new Property();
            pInternalName.Name = "InternalName";
            pInternalName.MetaData.DisplayName = "Column Name";
            pInternalName.SoType = SoType.Text;
            pInternalName.Type = "System.String";
            serviceObject.Properties.Add(pInternalName);
            
            // Value is the only return property of both methods, and it is described as text
            // whatever type the column holds.
            Property pValue = new Property();
            pValue.Name = "Value";
            pValue.MetaData.DisplayName = "Value";
            pValue.SoType = SoType.Text;
            pValue.Type = "System.String";
            serviceObject.Properties.Add(pValue);
        }

        /// <summary>
        /// All four inputs are required, so a call without the item's ID fails validation.
        /// </summary>
        internal void DescribeGetListItemColumnValue(ServiceObject serviceObject)
        {
            Method method = new Method("LoadListColumnValue");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = "Load List Column Value";
            
            method.InputProperties.Add("SharePointSiteURL");
            method.InputProperties.Add("ListName");
            method.InputProperties.Add("ID");
            method.InputProperties.Add("InternalName");
            method.Validation.RequiredProperties.Add("SharePointSiteURL");
            method.Validation.RequiredProperties.Add("ListName");
            method.Validation.RequiredProperties.Add("ID");
            method.Validation.RequiredProperties.Add("InternalName");
            method.ReturnProperties.Add("Value");
            
            serviceObject.Methods.Add(method);
        }

        /// <summary>
        /// Folder is an input but not required, so a caller may leave it out while FileName must be
        /// given. Unlike the other describers, this method is private.
        /// </summary>
        private void DescribeGetDocumentColumnValue(ServiceObject serviceObject)
        {
            Method method = new Method("LoadDocumentColumnValue");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = "Load Document Column Value";
            
            method.InputProperties.Add("SharePointSiteURL");
            method.InputProperties.Add("ListName");
            method.InputProperties.Add("Folder");
            method.InputProperties.Add("FileName");
            method.InputProperties.Add("InternalName");
            method.Validation.RequiredProperties.Add("SharePointSiteURL");
            method.Validation.RequiredProperties.Add("ListName");
            method.Validation.RequiredProperties.Add("FileName");
            method.Validation.RequiredProperties.Add("InternalName");
            method.ReturnProperties.Add("Value");
            
            serviceObject.Methods.Add(method);
        }
    }
}
