/*
 * Pairs a name with an extension as two unvalidated, independently settable strings.
 */
namespace SourceCode.WebDesigner.Designer.Events.WDE.ConvertMultipleDocuments
{
  public class NameExtension
  {
    public string Name { get; set; }
    public string Extension { get; set; }

  }
} 
