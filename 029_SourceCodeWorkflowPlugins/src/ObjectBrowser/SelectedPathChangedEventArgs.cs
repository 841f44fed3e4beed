using System;
using System.Collections.Generic;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Carries the path of tree items now selected in the ObjectBrowser.
    /// </summary>
    public class SelectedPathChangedEventArgs : EventArgs
    {
        private List<TreeItemState> _selectedPath;

        public SelectedPathChangedEventArgs(List<TreeItemState> selectedPath)
        {
            _selectedPath = selectedPath;
        }

        public List<TreeItemState> SelectedPath
        {
            get { return _selectedPath; }
        }
    }
}
