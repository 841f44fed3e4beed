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
  BothShare,
  /// <summary>
  /// The designer's names for the modes above: not shared, copied, edited, or both.
  /// </summary>
  None = NoShare,
  Copy = CopyShare,
  Editable = EditShare,
  Both = BothShare,
  /// <summary>
  /// Shared with others to edit ("share").
  /// </summary>
  Share,
  /// <summary>
  /// Offered to others to reuse as a copy ("reuse").
  /// </summary>
  Reuse,
  /// <summary>
  /// No share type was asked for: the process opens as the system holds it.
  /// </summary>
  System,
  /// <summary>
  /// A running instance's process: opening it keeps its id and name.
  /// </summary>
  Instance
}
