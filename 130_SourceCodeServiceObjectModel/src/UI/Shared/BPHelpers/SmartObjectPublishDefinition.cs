//SourceCode.SmartObjects.Authoring
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;

namespace SourceCode.ServiceObjectModel.UI.Shared.BPHelpers
{
  /// <summary>
  /// Groups a SmartObjectDefinition, a SmartObjectInfo and a boolean flag into one object; each
  /// property reads or writes its backing field without checks, so unset properties stay null or
  /// false.
  /// </summary>
  public class SmartObjectPublishDefinition
  {
    private SmartObjectDefinition _sodef;
    private SmartObjectInfo _soinfo;
    private bool _newversion;

    public SmartObjectPublishDefinition() {}

    public SmartObjectDefinition SODefinition
    {
      get { return _sodef; }
      set { _sodef = value; }
    }

    public SmartObjectInfo SOInfo
    {
      get { return _soinfo; }
      set { _soinfo = value; }
    }

    /// <summary>
    /// Starts as false, since the empty constructor sets no field.
    /// </summary>
    public bool NewVersion
    {
      get { return _newversion; }
      set { _newversion = value; }
    }
  }
}
