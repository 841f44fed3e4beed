/*
 * Read-only warning and error messages from analysing SVG content.
 */
using System.Collections.Generic;

namespace SourceCode.Designer.Client.CustomSteps
{
  public interface ISvgAnalysisResult
  {
    IEnumerable<string> Warnings { get; }

    IEnumerable<string> Errors { get; }
  }
}
