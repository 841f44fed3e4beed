/*
 * Works out the load order of control bundles from the BundleOrderAttribute declarations on the
 * control types the forms manager reports. On first use, GetOrder builds one shared static list of
 * bundle names. GetCustomAttributes gathers the attributes, AddDependancy turns each name and
 * LoadsAfter pair into a Field, and getTopologicalSortOrder passes those Fields to a
 * TopologicalSorter. Every later call reuses the list, and a bundle's order is its index in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Management;
using SourceCode.Forms.Controls.Web.Utilities;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
    /// <summary>
    /// A graph node holding a bundle name and the names it loads after. The constructor starts with
    /// an empty name and an empty list, so DependsOn can be added to at once.
    /// </summary>
    internal class Field
    {
        public string Name { get; set; }
        public List<string> DependsOn { get; set; }

        public Field()
        {
            Name = "";
            DependsOn = new List<string>();
        }
    }

    public class BundleOrdering
    {
        #region Fields

        private static object _lock;
        /// <summary>
        /// Stays null until LoadOrdering assigns a complete list, and is then shared by all
        /// callers.
        /// </summary>
        internal static List<string> _orderedList;
        /// <summary>
        /// Supplies the forms manager used to gather attributes. The static constructor points it
        /// at DefaultGetFormsManager.
        /// </summary>
        internal static Func<IFormsManager> GetFormsManager;

        private static IFormsManager DefaultGetFormsManager()
        {
            return ConnectionClass.GetInternalFormsManager();
        }

        #endregion Fields

        #region Constructors

        static BundleOrdering()
        {
            _lock = new object();
            _orderedList = null;
            GetFormsManager = DefaultGetFormsManager;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Matches by exact string. An unknown name gets the list's count, so it sorts after every
        /// known bundle. Example: with [core, A, B], "B" gives 2 and "X" gives 3.
        /// </summary>
        public static int GetOrder(string bundleName)
        {
            LoadOrdering();
            var order = _orderedList.IndexOf(bundleName);
            order = order >= 0 ? order : _orderedList.Count;
            return order;
        }

        private static List<object> GetCustomAttributes()
        {
            var customAttributes = new List<object>();
            using (var fMgr = GetFormsManager())
            {
                foreach (var ctrlTypeInfo in fMgr.GetControlTypes().ControlTypes)
                {
                    var typeParts = ctrlTypeInfo.FullName.IndexOf(',');
                    var assemblyName = ctrlTypeInfo.FullName.Substring(typeParts + 1).Trim();
                    var fullName = ctrlTypeInfo.FullName.Substring(0, typeParts).Trim();

                    var control = ControlUtils.Instance.RetrieveControl(ctrlTypeInfo.FullName) as BaseControl;
                    if (control != null)
                    {
                        customAttributes.AddRange(GetControlAttributes(control.GetType()));
                    }
                }
            }

            return customAttributes;
        }

        /// <summary>
        /// Double-checked lock: the outer test skips locking once the list exists. The inner test
        /// stops a thread that waited on the lock from rebuilding it.
        /// </summary>
        internal static void LoadOrdering()
        {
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

        /// <summary>
        /// The loop casts each item, so every item must be a BundleOrderAttribute. The shared field
        /// is assigned only after the list is complete.
        /// </summary>
        internal static void LoadOrdering(List<object> customAttributes)
        {
            var orderedList = new List<string>();
            var fields = new List<Field>();

            foreach (BundleOrderAttribute bundleOrderAttribute in customAttributes)
            {
                // Create a list of dependencies
                AddDependancy(fields, bundleOrderAttribute.BundleName, bundleOrderAttribute.LoadsAfter);
            }

            // Get topological ordering
            var order = getTopologicalSortOrder(fields);


            // Forms Platform control bundle is not currently attributed, it is
            // core to the platform so will not have a native equalivent.
            orderedList.Add("SourceCode.Forms.Controls.Web");
            // The sorter's result is appended from last to first, after the core bundle, which
            // therefore always has order 0.
            for (int counter = order.Length - 1; counter > -1; counter--)
            {
                orderedList.Add(fields[order[counter]].Name);
            }
            _orderedList = orderedList;
        }


        /// <summary>
        /// Recurses through BaseType down to BaseControl and adds each type's own attributes on the
        /// way back, so ancestors' attributes come first. Because inherit is false, no attribute is
        /// picked up twice.
        /// </summary>
        internal static List<object> GetControlAttributes(Type type)
        {
            var retVal = new List<object>();
            if (type != typeof(BaseControl))
            {
                retVal = GetControlAttributes(type.BaseType);
            }
            retVal.AddRange(type.GetCustomAttributes(typeof(BundleOrderAttribute), false).ToList());
            return retVal;
        }

        /// <summary>
        /// Gives each field a vertex keyed by its lowercased name, then adds an edge from each
        /// field to every bundle it depends on. Each dependency has a vertex because AddDependancy
        /// creates a field for it.
        /// </summary>
        private static int[] getTopologicalSortOrder(List<Field> fields)
        {
            var sorter = new TopologicalSorter(fields.Count);
            var vertices = new Dictionary<string, int>();

            for (var counter = 0; counter < fields.Count; counter++)
            {
                vertices[fields[counter].Name.ToLower()] = sorter.AddVertex(counter);
            }

            for (var counter = 0; counter < fields.Count; counter++)
            {
                if (fields[counter].DependsOn != null)
                {
                    for (var i = 0; i < fields[counter].DependsOn.Count; i++)
                    {
                        sorter.AddEdge(counter, vertices[fields[counter].DependsOn[i].ToLower()]);
                    }
                }
            }
            return sorter.Sort();
        }

        /// <summary>
        /// Example: (B after A) then (C after B) yields B{A}, A{}, C{B}. Repeating (B after A) adds
        /// nothing new.
        /// </summary>
        private static void AddDependancy(List<Field> fields, string name, string dependsOn)
        {
            var field = fields.Find(x =>
            {
                return x.Name == name;
            });
            if (field == null) // If null then we need to build a dependancy entry
            {
                field = new Field
                {
                    Name = name
                };
                fields.Add(field);
            }

            if (!string.IsNullOrEmpty(dependsOn) && !field.DependsOn.Contains(dependsOn))
            {
                var dependency = fields.Find(x =>
                {
                    return x.Name == dependsOn;
                });
                if (dependency == null) // If null then we need to build a dependancy entry
                {
                    dependency = new Field
                    {
                        Name = dependsOn
                    };
                    fields.Add(dependency);
                }
                field.DependsOn.Add(dependsOn);
            }
        }

        #endregion Methods
    }
}
