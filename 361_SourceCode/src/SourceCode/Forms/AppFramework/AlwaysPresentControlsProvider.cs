/*
 * Tracks control types that must always have their bundles delivered, each with a flag saying
 * whether it has already been added. Add registers a type with the flag false, UpdateAsAdded sets
 * the flag to true, and ProvideContent creates each type still flagged false and merges its bundle
 * list into the given collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Controls.Web.SDK;

namespace SourceCode.Forms.AppFramework
{
    class AlwaysPresentControlsProvider : IAlwaysPresentControlsProvider
    {
        private Dictionary<Type, bool> _controls = new Dictionary<Type, bool>();
        public void Add(Type dependentControlType)
        {
            // IsSubclassOf is false for BaseControl itself, so only strictly derived types are
            // accepted.
            if (!dependentControlType.IsSubclassOf(typeof(BaseControl)))
            {
                throw new ArgumentException("The dependentControlType you are trying to add needs to be a derivative of the SDK.BaseControl type.");
            }
            // Adding a type again keeps its existing flag, so a type already marked as added is
            // not reset to false.
            if (!_controls.ContainsKey(dependentControlType))
            {
            _controls[dependentControlType] = false;
        }

        }
        public void UpdateAsAdded(Type controlType)
        {
            // Types that were never registered through Add are ignored rather than inserted.
            if (_controls.ContainsKey(controlType))
            {
                _controls[controlType] = true;
            }
        }
        public void ProvideContent(IBundleInfoCollection controlBundles)
        {
            var controls = _controls.
                Where(t => t.Value.Equals(false)).
                Select(t => t.Key).
                AsEnumerable();

            foreach (var controlType in controls)
            {
                // Each pending type needs a public parameterless constructor, or
                // Activator.CreateInstance throws.
                var control = (BaseControl) Activator.CreateInstance(controlType);
                controlBundles.MergeList(control.GetBundleList());
            }
        }
    }
}
