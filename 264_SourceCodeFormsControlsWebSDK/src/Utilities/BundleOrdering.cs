/*
 * Turns BundleOrderAttribute declarations on registered controls into one shared list of bundle
 * names, and that list gives each bundle its sort position. LoadOrdering fills the static list the
 * first time it is needed, and later calls reuse it. To fill it, the code asks the forms manager
 * for control types and gathers the attributes from each control's class hierarchy. It builds a
 * dependency graph with AddDependancy, topologically sorts it, and puts the core web bundle in
 * front. GetOrder then looks a name up in that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Controls.Web.Extensions;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Management;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
  /// <summary>
  /// Used to create a ordering on the bundle references within a page and its controls
  /// </summary>
  public class BundleOrdering
  {
    private static object _lock = new object();
    /// <summary>
    /// Filled at most once by LoadOrdering and shared by every instance after that; index 0 always
    /// holds the core web bundle name.
    /// </summary>
    internal static List<string> _orderedList = null;
    private static IControlUtils _controlUtils;
    internal static Func<IFormsManager> GetFormsManager;

    private static IFormsManager DefaultGetFormsManager()
    {
      return ConnectionClass.GetInternalFormsManager();
    }

    /// <summary>
    /// Constructor for bundle order
    /// </summary>
    /// <param name="controlUtilsInstance"></param>
    public BundleOrdering(IControlUtils controlUtilsInstance = null)
    {
      // The constructor writes static fields, so each new instance replaces the control utilities
      // and forms-manager factory that every later lazy load uses.
      _controlUtils = controlUtilsInstance ?? ControlUtils.Instance;
      GetFormsManager = DefaultGetFormsManager;

    }
    /// <summary>
    /// Used to get a specfic order for a bundle
    /// </summary>
    /// <param name="bundleName">Name of the bundle</param>
    /// <returns>Order of the bundle</returns>
    public int GetOrder(string bundleName)
    {
      LoadOrdering();

      // IndexOf matches names exactly, including case. With the list [core, A, B], "B" gives 2 and
      // an unknown name gives 3, so all unknown bundles tie after every known one.
      int order = _orderedList.IndexOf(bundleName);

      // if the bundle hasn't been found then it should be loaded last.
      order = order >= 0 ? order : _orderedList.Count;
      return order;
    }

    private static List<object> GetCustomAttributes()
    {
      var customAttributes = new List<object>();
      // The manager comes from the replaceable GetFormsManager delegate and is disposed once all
      // control types have been read.
      using (var manager = GetFormsManager())
      {
        var controlTypes = manager.GetControlTypes();
        foreach (var controlTypeInfo in controlTypes.ControlTypes)
        {
          int startIndex = controlTypeInfo.FullName.IndexOf(',');
          string assemblyName = controlTypeInfo.FullName.Substring(startIndex + 1).Trim();
          string controlTypeName = controlTypeInfo.FullName.Substring(0, startIndex).Trim();
          // Only controls that derive from BaseControl add attributes; types that cannot be
          // resolved, or that resolve to something else, add nothing.
          var instance = _controlUtils.RetrieveControl(controlTypeInfo.FullName, null) as BaseControl;
          if (instance != null)
          {
            customAttributes.AddRange(GetControlAttributes(instance.GetType()));
          }
        }
      }
      return customAttributes;
    }

    /// <summary>
    /// Used to set up the kind of ordering want for the bundles.
    /// </summary>
    internal static void LoadOrdering()
    {
      // Double-checked lock: the unlocked test skips the lock once the list exists, and the second
      // test stops two threads that waited on the lock from both building it.
      if (_orderedList == null)
      {
        lock (_lock)
        {
          if (_orderedList == null)
          {
            LoadOrdering(GetCustomAttributes());
          }
        }
      }
    }

    internal static void LoadOrdering(List<object> customAttributes)
    {
      var orderedList = new List<string>();
      var fields = new List<Field>();
      // The foreach casts each element, so the list must hold only BundleOrderAttribute instances;
      // any other object throws InvalidCastException.
      foreach (BundleOrderAttribute att in customAttributes)
      {
        AddDependancy(fields, att.BundleName, att.LoadsAfter);
      }

      int[] sortOrder = getTopologicalSortOrder(fields);

      orderedList.Add("SourceCode.Forms.Controls.Web");

      // Reads the sorter's indices from last to first, so the names come out in the reverse of the
      // sorter's order.
      for (int i = sortOrder.Length - 1; i > -1; i--)
      {
        orderedList.Add(fields[sortOrder[i]].Name);
      }

      _orderedList = orderedList;
    }

    /// <summary>
    /// Recurses up to BaseControl before adding this type's own attributes, so base-class
    /// attributes come first. The type must be BaseControl or derive from it.
    /// </summary>
    internal static List<object> GetControlAttributes(Type type)
    {
      var customAttributes = new List<object>();

      if (type != typeof(BaseControl))
      {
        customAttributes = GetControlAttributes(type.BaseType);
      }

      customAttributes.AddRange(type.GetCustomAttributes(typeof(BundleOrderAttribute), false).ToList());

      return customAttributes;
    }

    private static int[] getTopologicalSortOrder(List<Field> fields)
    {
      var sorter = new TopologicalSorter(fields.Count);
      var vertexLookup = new Dictionary<string, int>();

      // Add all of the vertices to the sorter
      for (int i = 0; i < fields.Count; i++)
      {
        // Keys are lower-cased so that dependency names in any case reach the same vertex.
        vertexLookup[fields[i].Name.ToLower()] = sorter.AddVertex(i);
      }

      for (int i = 0; i < fields.Count; i++)
      {
        if (fields[i].DependsOn != null)
        {
          // Add all of the edges to the sorter
          for (int j = 0; j < fields[i].DependsOn.Count; j++)
          {
            // Adds an edge from field i to the field it loads after. The lookup always finds a
            // vertex because AddDependancy creates a field for every dependency name.
            sorter.AddEdge(i, vertexLookup[fields[i].DependsOn[j].ToLower()]);
          }
        }
      }

      // Perform the sorting
      return sorter.Sort();
    }


    /// <summary>
    /// Example: the pairs (B after A) and (C after B) give the fields [B→A, A, C→B]. Empty
    /// dependencies and repeated pairs add no edge.
    /// </summary>
    private static void AddDependancy(List<Field> fields, string name, string dependsOn)
    {
      var field = fields.Find(x => x.Name == name);
      if (field == null)
      {
        field = new Field();
        field.Name = name;
        fields.Add(field);
      }
      if (!string.IsNullOrEmpty(dependsOn) && !field.DependsOn.Contains(dependsOn))
      {
        var dependantField = fields.Find(x => x.Name == dependsOn);
        if (dependantField == null)
        {
          dependantField = new Field();
          dependantField.Name = dependsOn;
          fields.Add(dependantField);
        }

        field.DependsOn.Add(dependsOn);
      }
    }
  }

  internal class Field
  {
    /// <summary>
    /// Starts with an empty list, so AddDependancy can call Contains and Add without checking for
    /// null.
    /// </summary>
    public Field()
    {
      Name = "";
      DependsOn = new List<string>();
    }

    public string Name { get; set; }
    public List<string> DependsOn { get; set; }
  }
}
