using System;

namespace SourceCode.WebDesigner.Designer.ObjectModel;

/// <summary>
/// Defines the behaviours associated to a clipboard service.
/// </summary>
public interface IClipboard
{
  /// <summary>
  /// Sets the data within the clipboard to the string data given.
  /// </summary>
  /// <param name="data">The data to be associated to the clipboard.</param>
  /// <returns></returns>
  /// <exception cref="ArgumentNullException">Argument data is null.</exception>
  /// <exception cref="InvalidOperationException">Cannot interact with the clipboard until Silverlight has initialized.</exception>
  bool SetText(string data);
  /// <summary>
  /// Returns the data currently held within the clipboard.
  /// </summary>
  /// <returns></returns>
  /// <exception cref="InvalidOperationException">Cannot interact with the clipboard until Silverlight has initialized.</exception>
  string GetText();
}
