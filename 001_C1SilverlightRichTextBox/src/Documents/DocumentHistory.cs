using System;
using System.Collections.Generic;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// This class maintains the state of a historial of changes.
    /// </summary>
    public class DocumentHistory
    {
        private C1Document _document;
        private bool _ignoreChanges;
        private int _grouping;
        private bool _groupCreated;
        private Func<C1TextRange> _getSelection;
        private Action<C1TextRange> _setSelection;

        /// <summary>
        /// Each entry is a group of actions undone or redone as one step, together with the
        /// selection before and after it.
        /// </summary>
        private Stack<ActionGroup> _undos = new Stack<ActionGroup>();
        private Stack<ActionGroup> _redos = new Stack<ActionGroup>();

        internal DocumentHistory(C1Document document, Func<C1TextRange> getSelection, Action<C1TextRange> setSelection)
        {
            _document = document;
            _document.TextChanging += TextChanging;
            _getSelection = getSelection;
            _setSelection = setSelection;
        }

        /// <summary>
        /// Undoes the last change made to the document. The undone change is stored
        /// so it can be redone later.
        /// </summary>
        public void Undo()
        {
            // Undo restores the selection captured before the group; Redo restores the one
            // captured after it.
            Do(
                _undos,
                _redos,
                (a, p) => a.Undo(p),
                g => g.SelectionBefore
            );
        }

        /// <summary>
        /// Redoes the last undone change. This method can only be called immediately after
        /// calling <see cref="Undo" />.
        /// </summary>
        public void Redo()
        {
            Do(
                _redos,
                _undos,
                (a, p) => a.Redo(p),
                g => g.SelectionAfter
            );
        }

        /// <summary>
        /// Marks the beginning of a group of changes. This is useful mainly for raw document
        /// change operations, since the text servic historial will automatically group changes
        /// when performing a global text operation. For example, typing text returns a single
        /// undone action, even though there may have been some changes in the document tree.
        /// When performing document manipulation through other means, like WinForms control,
        /// or directly inside the xaml, a single high level action may make many document
        /// changes that should be stored as a single undone action. In those cases, grouping
        /// changes is recommended.
        /// </summary>
        public void BeginGroup()
        {
            _grouping++;

            // Only the outermost BeginGroup resets the flag, so nested groups add to a single undo
            // entry.
            if (_grouping == 1)
            {
                _groupCreated = false;
            }
        }

        /// <summary>
        /// Ends a previously started group. This operation must be later in time than
        /// wehn the group was started.
        /// </summary>
        public void EndGroup()
        {
            _grouping--;

            // Closing the outermost group drops the group if it recorded nothing, otherwise stores
            // the selection at that moment as the selection after.
            if (_grouping == 0 && _undos.Count > 0)
            {
                if (_undos.Peek().Actions.Count == 0)
                {
                    _undos.Pop();
                }
                else
                {
                    C1TextRange selection = _getSelection();
                    _undos.Peek().SelectionAfter = new int[]
                    {
                        _document.ContentStart.GetOffsetToPosition(selection.Start),
                        _document.ContentStart.GetOffsetToPosition(selection.End),
                    };
                }
            }

            // Raised on every EndGroup, including nested ones.
            OnHistoryChanged();
        }

        /// <summary>
        /// Clears all the historial actions.
        /// </summary>
        public void Clear()
        {
            _undos.Clear();
            _redos.Clear();
            OnHistoryChanged();
        }

        /// <summary>
        /// Gets a value indicating if there are done changes that can be undone.
        /// </summary>
        public bool CanUndo
        {
            get
            {
                return _undos.Count > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating if there are undone changes that can be redone.
        /// </summary>
        public bool CanRedo
        {
            get
            {
                return _redos.Count > 0;
            }
        }

        /// <summary>
        /// Occurs when there are changes that affects the <see cref="CanUndo" />
        /// or <see cref="CanRedo" /> properties.
        /// </summary>
        public event EventHandler HistoryChanged;
        private void OnHistoryChanged()
        {
            if (HistoryChanged != null)
                HistoryChanged(this, EventArgs.Empty);
        }

        private void TextChanging(object sender, C1TextChangedEventArgs e)
        {
            // Changes made while undoing or redoing are not recorded again.
            if (_ignoreChanges)
            {
                return;
            }

            var action = new Action()
            {
                Position = _document.ContentStart.GetOffsetToPosition(e.OldRange.Start),
                Redo = e.Redo,
                Undo = e.Undo,
            };

            // Outside a group every change starts its own undo entry; inside a group only the
            // first change creates one.
            if (_grouping == 0 || !_groupCreated)
            {
                _groupCreated = true;
                var selection = _getSelection();

                _undos.Push(new ActionGroup()
                {
                    Actions = new Stack<Action>(),
                    SelectionBefore = new int[]
                    {
                        _document.ContentStart.GetOffsetToPosition(selection.Start),
                        _document.ContentStart.GetOffsetToPosition(selection.End)   
                    }
                });
            }

            _undos.Peek().Actions.Push(action);
            // Any new change discards redo history.
            _redos.Clear();

            // The selection after is read once the change is applied, so it reflects the caret
            // moved by the edit.
            e.OnChanged(
                () =>
                {
                    C1TextRange selection = _getSelection();

                    _undos.Peek().SelectionAfter = new int[]
                    {
                        _document.ContentStart.GetOffsetToPosition(selection.Start),
                        _document.ContentStart.GetOffsetToPosition(selection.End)
                    };

                    OnHistoryChanged();
                }
            );
        }

        private void Do(
            Stack<ActionGroup> from,
            Stack<ActionGroup> to,
            Action<Action, C1TextPointer> act,
            Func<ActionGroup, int[]> getSelection
        )
        {
            if (from.Count == 0)
            {
                return;
            }

            // Suppresses TextChanging while actions replay, so the replay does not push new
            // entries.
            _ignoreChanges = true;
            var group = from.Pop();

            var actions = new Stack<Action>();
            // Actions are popped newest first and pushed onto a new stack, which reverses their
            // order; the group moved to the other stack then replays in the opposite order next
            // time.
            while (group.Actions.Count > 0)
            {
                var documentAction = group.Actions.Pop();
                act(documentAction, _document.ContentStart.GetPositionAtOffset(documentAction.Position));
                actions.Push(documentAction);
            }

            // The selection is restored from offsets, which only match if the document is back in
            // the state they were taken from.
            _setSelection(new C1TextRange(
                _document.ContentStart.GetPositionAtOffset(getSelection(group)[0]),
                _document.ContentStart.GetPositionAtOffset(getSelection(group)[1])
            ));

            group.Actions = actions;

            to.Push(group);

            // Not reset if an action throws, in which case later changes stay unrecorded.
            _ignoreChanges = false;

            OnHistoryChanged();
        }

        class Action
        {
            public int Position;
            public Action<C1TextPointer> Undo;
            public Action<C1TextPointer> Redo;
        }

        class ActionGroup
        {
            public int[] SelectionBefore;
            public int[] SelectionAfter;
            public Stack<Action> Actions;
        }
    }
}
