/*
 * Collection of toolbar commands for BrowserOptions in which commands are found by their action.
 * Lookup scans the list and returns the first command with that action, or null. Add checks that
 * the action is absent before changing the list, and Remove checks that it is present.
 */
namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Options
{
  public class ToolbarCommandCollection : DesignerCollection
  {
    internal ToolbarCommandCollection(BrowserOptions parent) : base(parent) {}

    #region Public Properties

    public new ToolbarCommand this[int index]
    {
      get { return base[index] as ToolbarCommand; }
      set { base[index] = value; }
    }

    public new ToolbarCommand this[ToolbarCommand item]
    {
      get { return base[item] as ToolbarCommand; }
      set { base[item] = value; }
    }

    public ToolbarCommand this[ToolbarCommandActions action]
    {
      get
      {
        // Linear scan in list order; the result is null when no command has the action.
        foreach (ToolbarCommand tc in List)
        {
          if (tc.Action == action)
          {
            return tc;
          }
        }

        return null;
      }
    }

    #endregion

    #region Public Methods

    public int Add(ToolbarCommand item)
    {
      ValidateArgument("ActionNotExists", "item", item);

      return base.Add(item);
    }

    /// <summary>
    /// Wraps the action in a new command, so the duplicate check in the other Add applies.
    /// </summary>
    public int Add(ToolbarCommandActions action)
    {
      return Add(new ToolbarCommand(action));
    }

    public bool Contains(ToolbarCommandActions action)
    {
      if (this[action] != null)
      {
        return true;
      }

      return false;
    }

    public int IndexOf(ToolbarCommandActions action)
    {
      if (this[action] == null)
      {
        return -1;
      }

      return IndexOf(this[action]);
    }

    public void Remove(ToolbarCommandActions action)
    {
      ValidateArgument("ActionExists", "action", action);

      // Runs only after validation confirms the action is present; a missing action throws
      // ArgumentException instead.
      Remove(this[action]);
    }

    #endregion

    #region Protected Methods

    protected override void ValidateArgument(string key, string name, object value)
    {
      if (key.CompareTo("ActionNotExists") == 0)
      {
        // A null item passes this check and is left to the base validation.
        if (value != null &&
            Contains((value as ToolbarCommand).Action))
        {
          throw new System.ArgumentException("A toolbar command with this action already exists.", name);
        }
      }
      else if (key.CompareTo("ActionExists") == 0)
      {
        if (Contains((ToolbarCommandActions)value) == false)
        {
          throw new System.ArgumentException("A toolbar command with this action does not exist.", name);
        }
      }

      base.ValidateArgument(key, name, value);
    }

    #endregion
  }
}
