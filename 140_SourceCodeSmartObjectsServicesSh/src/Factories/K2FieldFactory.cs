using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.K2Objects;
using SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
  /// <summary>
  /// Output order is visible fields first, then hidden ones, each keeping its processed order, with
  /// Folder placed last within its group.
  /// </summary>
  public class K2FieldFactory : IFactory<IList<IK2Field>>
  {
    private readonly K2FieldCreationInfo _k2FieldCreationInfo;

    public K2FieldFactory(K2FieldCreationInfo k2FieldCreationInfo)
    {
      _k2FieldCreationInfo = k2FieldCreationInfo;
    }


    public IList<IK2Field> Create()
    {
      var orderedFieldsStandard = new List<IK2Field>(); //this will be our return list
      var spHiddenFields = new List<IK2Field>(); //these are 'hidden' fields to be added to our return list at the end
      var spDisplayOrderedFields = new List<IK2Field>(); //these are visible fields to be added at the start of our return list

      // The list base type decides which hidden fields are skipped, according to the library and
      // list include flags.
      var baseType = (BaseType)_k2FieldCreationInfo.K2List.GetProperty<int>(SharePointList.BaseType);

      // create k2 fields
      foreach (K2Field spField in _k2FieldCreationInfo.K2List.Fields)
      {
        if (spField.ShouldIgnoreFieldCreation(
          baseType,
          _k2FieldCreationInfo.IncludeHiddenLibraryFields,
          _k2FieldCreationInfo.IncludeHiddenListFields)) continue;

        var fieldType = spField.GetProperty<string>(SharePointField.TypeAsString);
        var locator = new K2FieldBuilderLocator(spField, _k2FieldCreationInfo);

        var spOutput = locator.Locate<IK2FieldBuilder<IList<IK2Field>>>(fieldType).Create();
        // Results build up on the shared creation info, so running this factory twice on the same
        // info adds duplicates.
        _k2FieldCreationInfo.CreatedFields.AddRange(spOutput);
      }

      // create k2 specific fields (non sharepoint)
      var k2SpecificFields = new K2SpecificFieldBuilder(null, _k2FieldCreationInfo).Create();
      _k2FieldCreationInfo.CreatedFields.AddRange(k2SpecificFields);

      // remove fields if needed
      var processedK2Fields = _k2FieldCreationInfo.CreatedFields.FilterFieldsByConfiguredProperties(SharePointVersion.Version16);

      // add link to item field if it was created
      var linkToItemField = new K2LinkToItemFieldBuilder(_k2FieldCreationInfo).Create().FirstOrDefault();
      if (linkToItemField != null) processedK2Fields.Add(linkToItemField);

      // move Folder to the end of the list, so it can be found by our runtime method
      var folderTypeField = processedK2Fields.FirstOrDefault(f => f.GetProperty(SharePointField.InternalName).ToString() == "Folder");

      if (folderTypeField != null)
      {
        // Moving Folder to the end keeps it after the other fields in its hidden or visible group
        // once the split below is done.
        processedK2Fields.Remove(folderTypeField);
        processedK2Fields.Add(folderTypeField);
      }

      foreach (IK2Field processedK2Field in processedK2Fields)
      {
        // FIELD RENDERING ORDER
        // sort out hidden fields - these need to be at the bottom....
        if (processedK2Field.GetProperty<bool>(SharePointField.Hidden))
        {
          spHiddenFields.Add(processedK2Field);
        }
          //leave visible sharepoint fields in order, they are displayed at the top
        else
        {
          spDisplayOrderedFields.Add(processedK2Field);
        }
      }

      //add the ordered sharepoint display fields to the output list
      orderedFieldsStandard.AddRange(spDisplayOrderedFields);
      //add the ordered sharepoint hidden fields to the output list
      orderedFieldsStandard.AddRange(spHiddenFields);

      //return our completed data type
      return orderedFieldsStandard;
    }
  }
}
