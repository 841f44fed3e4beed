namespace SourceCode.Workflow.Wizards.References.Project
{
    /// <summary>
    /// A tab of the add reference canvas: the item it has selected, typing to jump to an item, and
    /// the references the user picked on it.
    /// </summary>
    internal interface IReferenceControl
    {
        object SelectedItem { get; }

        void OnKeysPressed(string inputSequence);

        ReferenceItem[] OnSelectReference();
    }
}
