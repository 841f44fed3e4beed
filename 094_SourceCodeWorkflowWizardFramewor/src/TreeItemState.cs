namespace SourceCode.Workflow.WizardFramework
{
    /// <summary>
    /// Defines the item state of the selected item. 
    /// </summary>
    public class TreeItemState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TreeItemState"/> class.
        /// </summary>
        public TreeItemState()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeItemState"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="isExpanded">if set to <c>true</c> [is expanded].</param>
        public TreeItemState(string name, bool isExpanded)
            : this(name, isExpanded, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeItemState"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="isExpanded">Is the current item expanded</param>
        /// <param name="isSelected">Is the current item selected</param>
        public TreeItemState(string name, bool isExpanded, bool isSelected)
        {
            // Name is stored as given, and null is accepted. The parameterless constructor leaves
            // Name null and both flags false. The two-argument form passes false for selection, so
            // an item is selected only when a caller asks for it explicitly.
            Name = name;
            IsExpanded = isExpanded;
            // Expansion and selection are independent, and both may be true at once.
            IsSelected = isSelected;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is expanded; otherwise, <c>false</c>.
        /// </value>
        public bool IsExpanded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected { get; set; }
    }
}
