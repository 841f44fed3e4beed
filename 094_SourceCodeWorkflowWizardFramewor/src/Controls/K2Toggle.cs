/*
 * Toggle button whose static constructor points its default style key at its own type, so its look
 * comes from a style keyed to K2Toggle. It carries two lists of framework elements, created with
 * each instance; the getters expose the list objects themselves, so callers fill them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public class K2Toggle : ToggleButton
    {
        static K2Toggle()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(K2Toggle),
                                      	new FrameworkPropertyMetadata(typeof(K2Toggle)));
        }

        /// <summary>
        /// Gets the initial controls to hide
        /// </summary>
        public List<FrameworkElement> InitialControls
        {
            get
            {
                return _initialControls;
            }
        }

        /// <summary>
        /// Gets the toggle controls to hide
        /// </summary>
        public List<FrameworkElement> ToggleControls
        {
            get
            {
                return _toggleControls;
            }
        }

        private List<FrameworkElement> _initialControls = new List<FrameworkElement>();
        private List<FrameworkElement> _toggleControls = new List<FrameworkElement>();
    }
}
