using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SourceCode.ComponentModel
{
  /// <summary>Base class for model items that can contain other items.</summary>
  [Serializable]
  [DebuggerDisplay("{DebuggerDisplay}")]
  public abstract class MemberItemBase : TypedItemBase, IReferableItem<MemberRefBase>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _displayName;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private MemberScope _scope;

    /// <summary>
    /// Main constructor.
    /// </summary>
    public MemberItemBase()
    {
    }

    /// <summary>
    /// Public constructor.
    /// </summary>
    public MemberItemBase(string name, string ns)
      : base(name, ns)
    {
      // Display name starts out equal to the name.
      _displayName = name;
    }

    /// <summary>
    /// Serialization construcotr.
    /// </summary>
    protected MemberItemBase(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      DisplayName = info.GetString("DisplayName");
      // Must read the same keys that GetObjectData writes.
      Scope = (MemberScope)info.GetValue("Scope", typeof(MemberScope));
    }

    /// <summary>Clones a member item.</summary>
    protected override object OnClone()
    {
      var memberItem = (MemberItemBase)base.OnClone();
      memberItem.DisplayName = this.DisplayName;
      memberItem.Scope = this.Scope;
      return memberItem;
    }

    /// <summary>
    /// Display Name of the item.
    /// </summary>
    public string DisplayName
    {
      get { return _displayName; }
      set { this.ChangeProperty("DisplayName", ref _displayName, value, AssociationType.None); }
    }

    /// <summary>Whether the item is static.</summary>
    public MemberScope Scope
    {
      get { return _scope; }
      set { this.ChangeProperty("Scope", ref _scope, value, AssociationType.None); }
    }

    /// <summary>
    /// Returns data required for serializing the object.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue("DisplayName", _displayName);
      info.AddValue("Scope", _scope);
    }

    /// <summary>Overridden. See <see cref="Object.GetHashCode">Object.GetHashCode</see>.</summary>
    public override int GetHashCode()
    {
      // Hash includes DisplayName and Scope, to stay consistent with Equals.
      var hash = AdvancedMath.CalculateHashCode(
        base.GetHashCode(),
        this.DisplayName,
        (Int32)this.Scope
        );

      return hash;
    }

    /// <summary>Overridden. See <see cref="Object.Equals">Object.Equals</see>.</summary>
    public override bool Equals(object obj)
    {
      var value = obj as MemberItemBase;

      if (value == null)
        return false;

      if (!base.Equals(value))
        return false;

      if (!SystemExtensions.IsEqual(this.DisplayName, value.DisplayName))
        return false;

      if (this.Scope != value.Scope)
        return false;

      return true;
    }

    /// <summary>
    /// Returns the reference for the member.
    /// </summary>
    MemberRefBase IReferableItem<MemberRefBase>.GetReference()
    {
      // Returns null when OnGetReference does not produce a MemberRefBase.
      return this.OnGetReference() as MemberRefBase;
    }
  }
}
