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
  Extensive,
  /// <summary>
  /// Field-specific modes, appended as flags since callers combine them (ProcessName | SoftcoText).
  /// Each is checked against the character set of the level above that it stands for.
  /// </summary>
  SimpleInput = 4,
  SimpleValidation = 8,
  SimpleAllowedValuesOnly = 16,
  SimpleInvalidCharacters = 32,
  ProcessDescription = 64,
  SpecialCharacters = 128,
  FileFolderNames = 256,
  ExtensiveValidation = 512,
  ExtensiveAllowedValuesOnly = 1024,
  ExtensiveInvalidCharacters = 2048,
  ProcessName = 4096,
  SoftcoText = 8192,
  NameOnly = 16384,
  Outcome = 32768,
  /// <summary>A project path: checked as file and folder names.</summary>
  Path = 65536,
  /// <summary>Names of content fields the event pages create: checked as file and folder names.</summary>
  ReservedAndContentFieldProperties = 131072,
  InvalidFilenameCharacters = 262144,
  FieldName = 524288,
  /// <summary>Checked with the full (extensive) set, like ProcessName.</summary>
  Process = 1048576,
  WizardStep = 2097152
}
