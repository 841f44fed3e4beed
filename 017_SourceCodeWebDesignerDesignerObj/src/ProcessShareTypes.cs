namespace SourceCode.WebDesigner.Designer.ObjectModel;

/// <summary>
/// Defines the various modes that a process can be shared
/// as between users.
/// </summary>
public enum ProcessShareTypes
{
  /// <summary>
  /// Process cannot be shared between users
  /// </summary>
  NoShare,
  /// <summary>
  /// Process can be shared, but only if 
  /// only allowing it to be copied.
  /// </summary>
  CopyShare,
  /// <summary>
  /// Spectator mode, users have ability to
  /// edit the XML directly from the source
  /// of the document.
  /// </summary>
  EditShare,
  /// <summary>
  /// Both Copy and Edit modes are supported.
  /// </summary>
  BothShare
}
