/*
 * Trims the property grid of a component down to a short allow-list. PostFilterProperties removes
 * every key except Name, Metadata and Description, compared case-insensitively under the current
 * culture, and keeps DisplayName only when the component is a workflow Activity. If the app
 * setting "FilterProperties" is present with any value, filtering is skipped entirely and all
 * properties stay visible.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Workflow.Design;
using System.Workflow.ComponentModel;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using VsDesigner = Microsoft.VisualStudio.Designer.Interfaces;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Design;
using Microsoft.VisualStudio.Shell.Design.Serialization;
using Microsoft.VisualStudio.Shell.Interop;

namespace SourceCode.Workflow.VisualStudio
{
    /// <summary>
    /// A custom designer for K2Object.
    /// </summary>
    class K2ObjectDesigner : ComponentDesigner
    {
        #region Public Constructors
        /// <summary>
        /// Instantiates a new instance of K2ObjectDesigner.
        /// </summary>
        public K2ObjectDesigner()
        {
        }
        #endregion

        protected override void PostFilterProperties(IDictionary properties)
        {
            // Only the presence of the key matters; an empty value still disables filtering.
            if(System.Configuration.ConfigurationManager.AppSettings["FilterProperties"] != null)
                return;
            foreach (string prop in GetPropertiesToRemove(properties))
                properties.Remove(prop);
        }

        IEnumerable<string> GetPropertiesToRemove(IDictionary properties)
        {
            // Reverse buffers the whole filtered key sequence before yielding anything, so the
            // Remove calls in PostFilterProperties never run while the live Keys enumeration is
            // still open.
            return properties.Keys.Cast<string>().Where(ShouldExcludeProperty).Reverse();
        }

        bool ShouldExcludeProperty(string key)
        {
            return !ShouldIncludeProperty(key);
        }

        bool ShouldIncludeProperty(string key)
        {
            return key.Equals("Name", StringComparison.CurrentCultureIgnoreCase)
                || key.Equals("Metadata", StringComparison.CurrentCultureIgnoreCase)
                || key.Equals("Description", StringComparison.CurrentCultureIgnoreCase)
                || IsActivityDisplayName(key);
        }

        bool IsActivityDisplayName(string key)
        {
            // DisplayName is kept only for Activity components, so for any other component it is
            // removed along with the rest.
            return key.Equals("DisplayName", StringComparison.CurrentCultureIgnoreCase) && Component is SourceCode.Workflow.Authoring.Activity;
        }
    }
}
