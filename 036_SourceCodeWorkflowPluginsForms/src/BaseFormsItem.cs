/*
 * Base for the forms nodes of the object browser tree. Each node holds the shared FormsItemContext
 * and its depth. Subclasses build their children at depth + 1 and use IsAvailableInContext and
 * IsInContextPath to decide which children to add.
 */
using System;
using System.ComponentModel.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Plugins.Forms.Environment;

using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Framework;
namespace SourceCode.Workflow.Plugins.Forms
{
	public abstract class BaseFormsItem : EnvironmentPluginField
  {
    /// <summary>
    /// Depth of this node in the tree; IsInContextPath compares it with the length of the limit
    /// path.
    /// </summary>
    protected int _depth = 0;

    public BaseFormsItem(ObjectBrowserPlugin plugin, FormsServerField environmentfield, FormsItemContext context, int depth)
      : base(plugin, environmentfield)
    {
      this.Context = context;
      this._depth = depth;
    }

    /// <summary>
    /// Leaves Context null, and IsAvailableInContext needs Context to be set before it is called.
    /// </summary>
    public BaseFormsItem(ObjectBrowserPlugin plugin, FormsServerField environmentfield, int depth)
      : base(plugin, environmentfield)
    {
      this._depth = depth;
    }  

    public FormsItemContext Context { get; set; }
    public FormsServerField FormEnvironmentField
    {
      get
      {
        return (FormsServerField)EnvironmentFieldInstance;
      }
    }

    /// <summary>
    /// Returns the nearest ancestor of type T. The walk stops with null at the root or at the first
    /// parent that is not a BaseFormsItem.
    /// </summary>
    internal T GetParentOfType<T>() where T : BaseFormsItem
    {
      if (this.Parent != null)
      {
        if ((this.Parent is T))
        {
          return (this.Parent as T);
        }
        else if (this.Parent is BaseFormsItem)
        {
          return (this.Parent as BaseFormsItem).GetParentOfType<T>();
        }
      }
      return null;
    }

    public bool IsAvailableInContext(FormsContextEnum contextEnum)
    {
      return ContextHelper.IsAvailableInContext(this.Context.PluginContext, contextEnum);
    }

    /// <summary>
    /// Every name passes when there is no limit path, when it is empty, or once depth reaches its
    /// length; otherwise the name must appear somewhere in the path. Example: with the path [A, B],
    /// only A or B pass at depth 1, and anything passes at depth 2.
    /// </summary>
    public bool IsInContextPath(string name)
    {
      if (this.Context == null || this.Context.PluginContext == null || this.Context.PluginContext.LimitTreePath == null)
        return true;

      if (this.Context.PluginContext.LimitTreePath.Count <= 0)
        return true;

      if (this.Context.PluginContext.LimitTreePath.Count <= this._depth)
        return true;

      if (this.Context.PluginContext.LimitTreePath.Contains(name))
        return true;

      return false;
    }

    protected virtual void RefreshItem()
    {

    }

    public string Name { get; set; }
  }
}
