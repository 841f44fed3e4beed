/*
 * Carries a category's data item for the SmartObject layer, with internal slots for the matching
 * form, process, SmartObject, view or wizard-step details. GetEnumerable gives the whole input
 * collection to a CategoryDataCreator. It then walks the input in its own order and yields each
 * item for which the creator's dictionary holds a converted value.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Categories.Client
{
  using System.Collections.Generic;
  using SourceCode.Categories.Client;
  using SourceCode.Designer.Client;
  using SourceCode.Forms.Management;
  using SourceCode.SmartObjects.Management;
  using SourceCode.WebDesigner.Management;

  public class CategoryData
  {
    public int CategoryId { get; set; }

    public string Data { get; set; }

    public string DataType { get; set; }

    public string DisplayName { get; set; }

    internal CategoryServer.dataType CategoryDataType { get; set; }

    internal FormInfo FormInfo { get; set; }

    internal bool IsInternal { get; set; }

    public string Name { get; set; }

    internal ProcessInfo ProcessInfo { get; set; }

    internal SmartObjectInfo SmartObjectInfo { get; set; }

    internal ViewInfo ViewInfo { get; set; }

    internal IWizardStepInfo WizardStepInfo { get; set; }

    /// <summary>
    /// Output keeps the input order, and an item with no dictionary entry is left out, so the
    /// result can be shorter than the input. Nothing runs until the result is enumerated, including
    /// building the creator.
    /// </summary>
    internal static IEnumerable<CategoryData> GetEnumerable(IEnumerable<SourceCode.Categories.Client.CategoryData> categoryDataCollection, BrokerBase brokerBase)
    {
      var categoryDataCreator = new CategoryDataCreator(categoryDataCollection, brokerBase);

      foreach (var categoryData in categoryDataCollection)
      {
        if (categoryDataCreator.CategoryDataDictionary.TryGetValue(categoryData, out var value))
        {
          yield return value;
        }
      }
    }
  }
}
