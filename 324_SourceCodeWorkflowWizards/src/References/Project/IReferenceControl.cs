using System;

namespace SourceCode.Workflow.Wizards.References.Project
{
    /// <summary>
    /// A tab of the add reference canvas: the item it has selected, typing to jump to an item, and
    /// the references the user picked on it.
    /// </summary>
    internal interface IReferenceControl
    {
        event EventHandler<DoubleClickEventArgs> OnDoubleClicked;

        event EventHandler<EventArgs> OnSelectionChanged;

        object SelectedItem { get; set; }

        bool AllowBrowseButton { get; }

        void EnableFocusVisual();

        void OnKeysPressed(string inputSequence);

        ReferenceItem[] OnSelectReference();
    }
}
