/*
 * Builds a data browser node that lists one ActivityRootItem child per activity of a workflow
 * process. Each child is filled with that activity's data fields or XML fields, depending on the
 * CollectionType passed in. The process comes from the constructor or, failing that, from the
 * plugin's TopMostParent. Unless that parent is a line, the node subscribes to the process's
 * ItemAdded and ItemRemoved events and adds or removes children to match. OnLoadItems picks which
 * activities to show from the plugin's parent and context, and CreateActivityRootItem builds each
 * child. The process subscriptions are released when the context changes and on Dispose.
 */
using System;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using A = SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
  public class ActivitiesRootItem : ObjectBrowserItem, IDisposable
  {
    #region Private Members

    /// <summary>
    /// Process whose activities are listed; it is the source of the ItemAdded and ItemRemoved
    /// events and is set to null on Dispose.
    /// </summary>
    private A.Process _process;
    /// <summary>
    /// Collection kind handed to every ActivityRootItem child; it decides which fields
    /// CreateActivityRootItem adds under each activity.
    /// </summary>
    private CollectionType _type;

    #endregion Private Members

    #region Constructors

    public ActivitiesRootItem(ObjectBrowserPlugin plugin, A.Process process, CollectionType type)
      : base(plugin)
    {
      Text = Properties.Resources.DataBrowserActivitiesRootItem;
      // A null process argument falls back to the nearest Process containing TopMostParent; if
      // none is found, no events are wired and _type keeps its default value.
      _process = process ?? DataBrowserPlugin.FindContainer<A.Process>(((DataBrowserPlugin)plugin).TopMostParent);
      if (_process != null)
      {
        // Under a line, the item does not track the process; a line leaving a start activity also
        // turns querying off.
        if (((DataBrowserPlugin)plugin).TopMostParent is A.Line)
        {
          _type = type;
          A.Activity activity = DataBrowserPlugin.FindContainer<A.Activity>(((DataBrowserPlugin)plugin).TopMostParent);
          if (activity is A.StartActivity)
            AllowQuery = false;
        }
        else
        {
          _type = type;
          // The handlers are wired only in this branch, so a node built under a line does not
          // follow activities added to or removed from the process later.
          _process.ItemAdded += new EventHandler<SourceCode.Framework.ItemChangeEventArgs>(OnProcessItemAdded);
          _process.ItemRemoved += new EventHandler<SourceCode.Framework.ItemChangeEventArgs>(OnProcessItemRemoved);
        }
      }
    }

    #endregion Constructors

    #region Public Methods

    public A.Process Process
    {
      get { return _process; }
    }

    /// <summary>
    /// Removes the child that shows a removed activity; any other removed item is ignored.
    /// </summary>
    private void OnProcessItemRemoved(object sender, SourceCode.Framework.ItemChangeEventArgs e)
    {
      if (e.Item != null && e.Item is A.Activity)
      {
        IObjectBrowserItem item = null;
        foreach (IObjectBrowserItem child in this.Items)
        {
          ActivityRootItem aitem = child as ActivityRootItem;
          if (aitem != null)
          {
            // Matching is by Name, not by reference, and only the first child with that activity
            // name is removed.
            if (aitem.Activity.Name.Equals(((A.Activity)e.Item).Name))
            {
              item = child;
              break;
            }
          }
        }
        if (item != null)
        {
          this.Items.Remove(item as ObjectBrowserItem);
        }
      }
    }

    /// <summary>
    /// Adds a child for a new activity unless a child with the same activity name is already
    /// listed, so a repeated ItemAdded does not produce a duplicate.
    /// </summary>
    private void OnProcessItemAdded(object sender, SourceCode.Framework.ItemChangeEventArgs e)
    {
      if (e.Item != null && e.Item is A.Activity)
      {

        foreach (object obj in this.Items)
        {
          ActivityRootItem aitem = obj as ActivityRootItem;
          if (aitem != null)
          {
            if (aitem.Activity.Name.Equals(((A.Activity)e.Item).Name))
            {

              return;
            }
          }
        }
        this.Items.Add(CreateActivityRootItem(e.Item as A.Activity), true);

      }
    }

    protected override void OnContextChanged(object oldContext, object newContext)
    {
      base.OnContextChanged(oldContext, newContext);
      // The handlers are detached whenever the context object changes; nothing here attaches them
      // again.
      if (oldContext != newContext && _process != null)
      {
        _process.ItemAdded -= new EventHandler<SourceCode.Framework.ItemChangeEventArgs>(OnProcessItemAdded);
        _process.ItemRemoved -= new EventHandler<SourceCode.Framework.ItemChangeEventArgs>(OnProcessItemRemoved);
      }
    }

    protected override void OnLoadItems()
    {
      // With a process as the top parent, every activity except StartActivity instances gets a
      // child.
      if (((DataBrowserPlugin)ObjectBrowserPlugin).TopMostParent is A.Process)
      {
        foreach (A.Activity activity in _process.Activities)
        {
          if (!(activity is A.StartActivity))
          {
            ActivityRootItem aitem = CreateActivityRootItem(activity);
            this.Items.Add(aitem, true);
          }
        }
      }
      else if (((DataBrowserPlugin)ObjectBrowserPlugin).TopMostParent is A.Activity || ((DataBrowserPlugin)ObjectBrowserPlugin).TopMostParent is A.Line || ((DataBrowserPlugin)ObjectBrowserPlugin).TopMostParent is A.Event || ObjectBrowserPlugin.Context is A.SucceedingRule || ObjectBrowserPlugin.Context is A.LineRule)
      {
        // The activity is looked up from Context, not TopMostParent, so a rule or line selected
        // inside an activity shows only that one activity.
        A.Activity activity = DataBrowserPlugin.FindContainer<A.Activity>(ObjectBrowserPlugin.Context);
        if (activity is A.StartActivity)
          return;
        else if (activity != null)
        {
          ActivityRootItem aitem = CreateActivityRootItem(activity);
          this.Items.Add(aitem, true);
        }
        else
        {
          if (DataBrowserPlugin.FindContainer<A.Process>(ObjectBrowserPlugin.Context) is A.Process process)
          {
            // Context has no containing activity, so a LineRule is traced back through the finish
            // lines of the process's activities to the activity the rule leaves from.
            if (ObjectBrowserPlugin.Context is A.LineRule)
            {
              Boolean added = false;
              foreach (A.Activity a in process.Activities)
              {
                if (!(a is A.StartActivity))
                {
                  foreach (A.Line l in a.FinishLines)
                  {
                    if (l.LineRule != null && l.LineRule.Equals(ObjectBrowserPlugin.Context))
                    {
                      ActivityRootItem aitem = CreateActivityRootItem(a);
                      Items.Add(aitem, true);
                      added = true;
                      break;
                    }
                  }
                }
                // The search stops at the first matching activity, so this path adds at most one
                // child.
                if (added)
                  return;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Builds the child node for one activity and copies that activity's data fields or XML fields
    /// under it, depending on _type.
    /// </summary>
    private ActivityRootItem CreateActivityRootItem(A.Activity activity)
    {
      ActivityRootItem aitem = new ActivityRootItem(ObjectBrowserPlugin, activity, _type);
      switch (_type)
      {
        case CollectionType.DataFields:
          foreach (A.DataField df in activity.DataFields)
          {
            DataFieldItem dfitem = new DataFieldItem(ObjectBrowserPlugin, df);
            aitem.Items.Add(dfitem, true);
          }
          break;
        case CollectionType.XmlFields:
          foreach (A.XmlField xmlfield in activity.XmlFields)
          {
            XmlFieldItem xmlfitem = new XmlFieldItem(ObjectBrowserPlugin, xmlfield);
            aitem.Items.Add(xmlfitem, true);
          }
          break;
        default:
          // Any other collection type gives an empty activity node that cannot be queried.
          aitem.AllowQuery = false;
          break;
      }
      return aitem;
    }

    #endregion Public Methods


    /// <summary>
    /// Detaches the process handlers before releasing _process, so the process no longer calls back
    /// into this disposed node.
    /// </summary>
    protected override void Dispose(bool disposing)
    {

      if (_process != null)
      {
        _process.ItemAdded -= OnProcessItemAdded;
        _process.ItemRemoved -= OnProcessItemRemoved;
      }
      _process = null;

      base.Dispose(disposing);
    }
  }
}
