using System.Xml.Xsl;
using System.CodeDom;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

namespace SourceCode.Workflow.Authoring.Design.Serialization
{
  /// <summary>
  ///   Generation options for generating data for the XOMLSerializer
  /// </summary>
  public enum GenerationOptions
  {
    /// <summary>
    ///   Structure, only data required to run the workflow
    /// </summary>
    Structure = 0x01,

    /// <summary>
    ///   Complete data, K2.NET specific information in addition to structure
    /// </summary>
    Complete = 0x02
  }
}
