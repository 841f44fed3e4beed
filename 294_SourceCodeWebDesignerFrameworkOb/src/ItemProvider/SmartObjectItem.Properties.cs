/*
 * Holds the state of one SmartObject item for the item provider: optional counts and flags as
 * nullable values, names, filters and a definition as strings, and lists of inputs, returns,
 * object types, names, service types and groupings. InitializeComponent gives the collection
 * properties and result empty instances. GetDefaultValue uses reflection to give the default value
 * of any named property on the runtime type.
 */
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartObjectResult;
using System;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
   public partial class SmartObjectItem : ItemBase<SmartObjectItem, SmartObjectItemTypes>
   {

      #region Properties

      /// <summary>
      /// Nullable properties such as this one, catId and isRequired can hold null as an unset
      /// value, separate from zero or false.
      /// </summary>
      public int? childrenCount { get; set; }

      public Int32? catId { get; set; }

      public Boolean? isRequired { get; set; }

      public String parentName { get; set; }

      public String sysName { get; set; }

      public Boolean returnInputProperties { get; set; }

      public String targetControl { get; set; }

      public List<String> inputs { get; set; }

      public List<String> returns { get; set; }

      public SmartObjectResult result { get; set; }

      public List<String> objectTypes { get; set; }

      public List<String> objectNames { get; set; }

      public List<String> serviceTypes { get; set; }

      public String url { get; set; }

      public String smartObjectName { get; set; }

      public String smartObjectDisplayName { get; set; }

      public String smartObjectDescription { get; set; }

      public String smartObjectMethod { get; set; }

      public String smartObjectDefaultLoadMethod { get; set; }

      public String smartObjectMethodType { get; set; }

      public String referenceMethod { get; set; }

      public String methodNameFilter { get; set; }

      public String methodTypeFilter { get; set; }

      public String methodMetadataKey { get; set; }

      public String definition { get; set; }

      public List<String> parentGroupings { get; set; }

      public VariantListCollection<SmartObjectMethodGrouping> groupings { get; set; }

      public string smartObjectPath { get; set; }

      public bool isParameter { get; set; }

      public bool isUnique { get; set; }
      #endregion Properties

      #region Methods
      /// <summary>
      /// Sets every list and collection property, and result, to a new empty instance so callers
      /// can add to them without null checks; any items they held before are dropped.
      /// </summary>
      private void InitializeComponent()
      {
         this.inputs = new List<String>();
         this.returns = new List<String>();
         this.result = new SmartObjectResult();
         this.objectTypes = new List<String>();
         this.objectNames = new List<String>();
         this.serviceTypes = new List<String>();
         this.parentGroupings = new List<string>();
         this.groupings = new VariantListCollection<SmartObjectMethodGrouping>();
      }
      private object GetDefaultValue(string propName)
      {
         // The lookup runs on the runtime type, so properties declared on derived types are found
         // too; for an unknown name GetProperty returns null and reading PropertyType throws.
         Type propertyType = GetType().GetProperty(propName).PropertyType;

         if (propertyType.IsValueType)
         {
            // Creates the type's default value, for example false for isParameter; for a nullable
            // such as childrenCount the boxed result is null.
            return Activator.CreateInstance(propertyType);
         }
         else
         {
            return null;
         }
      }

      #endregion Methods
   }
}
