/*
 * Defines a List-only service object that returns folders as flat rows, one row per folder
 * including nested ones. DescribeServiceObject builds the definition: it registers seven text
 * properties first and then the List method, whose return set picks those properties back out by
 * name. At run time Execute dispatches on the requested method name, and the List path fetches the
 * folder list and writes rows into ResultTable. It walks each folder's Folders collection
 * recursively, so subfolders follow their parent.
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
    sealed class FolderServiceObject : BaseServiceObject
    {
        #region Constructor

        public FolderServiceObject(ServiceObject svcObject, IDsContext settings) : base(svcObject, settings)
        {
        }

        #endregion

        #region ServiceObject definition

        internal static string ServiceObjectName = "Folder";
        /// <summary>
        /// The method and property name constants are used by the definition, by the return set and
        /// by the row setters alike, so a rename here carries through to all three.
        /// </summary>
        private const string MethodList = "List";

        private const string PropOwnerName = "OwnerName";
        private const string PropOwnerEmail = "OwnerEmail";
        private const string PropOwnerUserId = "OwnerUserId";
        private const string PropType = "Type";
        private const string PropName = "Name";
        private const string PropParentFolderId = "ParentFolderID";
        private const string PropFolderId = "FolderID";

        public static ServiceObject DescribeServiceObject()
        {
            ServiceObject svcObj = new ServiceObject(ServiceObjectName)
            {
                Active = true,
                MetaData =
                {
                    DisplayName = SoProps.FolderSvcObj,
                    Description = @""
                }
            };
            // Records this class's full type name in the object's service properties under the key
            // typeName.
            svcObj.MetaData.ServiceProperties.Add("typeName", typeof(FolderServiceObject).FullName);
            // Properties must be added before methods, because GetReturnProperties looks them up
            // in svcObj.Properties by name.
            AddProperties(svcObj);
            AddMethods(svcObj);
            return svcObj;
        }

        private static void AddMethods(ServiceObject svcObj)
        {
            // List takes no inputs, parameters or required properties, since the three helpers
            // return empty collections, so the method returns every folder the client gives back.
            Method list = new Method(MethodList)
            {
                MetaData = { DisplayName = SoProps.FolderMethodList },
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
            svcObj.AddProperty(PropFolderId, SoType.Text, SoProps.FolderPropFolderId, @"");
            svcObj.AddProperty(PropName, SoType.Text, SoProps.FolderPropName, @"");
            svcObj.AddProperty(PropOwnerName, SoType.Text, SoProps.FolderPropOwnerName, @"");
            svcObj.AddProperty(PropOwnerEmail, SoType.Text, SoProps.FolderPropOwnerEmail, @"");
            svcObj.AddProperty(PropOwnerUserId, SoType.Text, SoProps.FolderPropOwnerUserId, @"");
            svcObj.AddProperty(PropType, SoType.Text, SoProps.FolderPropType, @"");
            svcObj.AddProperty(PropParentFolderId, SoType.Text, SoProps.FolderPropParentFolderId, @"");
        }

        /// <summary>
        /// The methodName argument is not consulted, so every call yields the same seven properties
        /// that AddProperties registered.
        /// </summary>
        private static ReturnProperties GetReturnProperties(ServiceObject svcObj, String methodName)
        {
            ReturnProperties returnProperties = new ReturnProperties();
            returnProperties.Add(svcObj.Properties[PropFolderId]);
            returnProperties.Add(svcObj.Properties[PropName]);
            returnProperties.Add(svcObj.Properties[PropOwnerName]);
            returnProperties.Add(svcObj.Properties[PropOwnerEmail]);
            returnProperties.Add(svcObj.Properties[PropOwnerUserId]);
            returnProperties.Add(svcObj.Properties[PropType]);
            returnProperties.Add(svcObj.Properties[PropParentFolderId]);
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
            // Only the List name is handled; any other method name falls through and returns
            // ResultTable without adding rows.
            switch (methodName)
            {
                case MethodList:
                    ExecuteList();
                    break;
            }
            return ResultTable;
        }

        public void ExecuteList()
        {
            List<Data.DsFolder> folders = DsClient.GetFolders();
            // A null list leaves ResultTable with no rows rather than raising an error.
            if (folders == null)
            {
                return;
            }
            foreach (Data.DsFolder folder in folders)
            {
                AddFolderRow(folder);
            }
        }

        private void AddFolderRow(Data.DsFolder folder)
        {
            // A null entry, whether in the top-level list or in a Folders collection, adds no row.
            if (folder == null)
            {
                return;
            }
            // Each folder gets its row before its subfolders are visited, giving a depth-first,
            // parent-first order: folder A with children B and C, where B holds D, yields rows A,
            // B, D, C.
            var row = ResultTable.NewRow();
            row.SetValue(PropFolderId, folder.FolderId);
            row.SetValue(PropName, folder.Name);
            row.SetValue(PropOwnerEmail, folder.OwnerEmail);
            row.SetValue(PropOwnerUserId, folder.OwnerUserId);
            // The OwnerName column is filled from the folder's OwnerUserName field.
            row.SetValue(PropOwnerName, folder.OwnerUserName);
            row.SetValue(PropParentFolderId, folder.ParentFolderId);
            row.SetValue(PropType, folder.Type);
            ResultTable.Rows.Add(row);
            // Rows are added as the tree is walked, so every occurrence of a folder in the tree
            // produces its own row.
            if (folder.Folders != null && folder.Folders.Count > 0)
            {
                foreach(Data.DsFolder innerFolder in folder.Folders)
                {
                    AddFolderRow(innerFolder);
                }
            }
        }
    }
}
