using System;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Specifies a group of changes that must be undone/redone in a single operation
    /// in the document history.
    /// Usage: a <see cref="DocumentHistoryGroup" /> marks the beginning of the group, and
    /// disposing it marks the end of the group.
    /// </summary>
    public sealed class DocumentHistoryGroup : IDisposable
    {
        /// <summary>
        /// Begins the group on construction; Dispose ends it, so use with a using block. Disposing
        /// twice ends two groups.
        /// </summary>
        DocumentHistory _history;

        /// <summary>
        /// Creates a new group.
        /// </summary>
        /// <param name="history">History to group the actions into.</param>
        public DocumentHistoryGroup(DocumentHistory history)
        {
            _history = history;
            _history.BeginGroup();
        }

        /// <summary>
        /// Ends the group and releases its resources.
        /// </summary>
        public void Dispose()
        {
            _history.EndGroup();
        }
    }
}
