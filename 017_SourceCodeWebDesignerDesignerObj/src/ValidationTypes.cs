namespace SourceCode.WebDesigner.Designer.ObjectModel;

/// <summary>
/// Describes the different types of Validation modes that can be set
/// on a process object.
/// </summary>
public enum ValidationTypes
{
  /// <summary>
  /// Some basic validation is performed, only the most
  /// vital tests are run against the document.
  /// </summary>
  None,
  /// <summary>
  /// No validation is seem to be required, a complete
  /// bypass of the system is attempted where possible.
  /// </summary>
  Simple,
  /// <summary>
  /// Moderate level of validation to be performed, all
  /// key elements are tested for.
  /// </summary>
  Moderate,
  /// <summary>
  /// Extensive tests and validation performed, do not
  /// attempt to use this mode unless you know what 
  /// you are doing.
  /// </summary>
  Extensive
}
