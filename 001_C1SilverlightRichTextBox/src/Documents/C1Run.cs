/*
 * Stores a plain string of text and makes every change to it through TextChange. Each call passes
 * the old and new ranges, a map telling how pointers in each affected element are relocated, undo
 * and redo callbacks that receive a pointer, and the action that actually mutates the text or the
 * parent's children. Offsets in this run are character indexes into _text. Split and JoinSibling
 * are inverses and serve as each other's undo. GetContent and SetContent give character-level
 * access.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using C1.Silverlight.RichTextBox.Documents;
namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A Run is a piece of text with one style. At any time there should be no two adjacent
    /// Runs with the same style.
    /// </summary>
    [DebuggerDisplay("C1Run Text=\"{Text}\"")]
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public class C1Run : C1Inline
    {
        /// <summary>
        /// Never null: it starts empty and the setter rejects null.
        /// </summary>
        string _text = "";

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                string oldText = _text;
                // Newlines are normalized once, and the closures below capture the result.
                string newText = TextHelper.NormalizeNewlines(value);

                // Pointers inside the run go to the new end when the boolean is true, otherwise to
                // offset 0. Undo and redo reassign Text on the pointer's element.
                TextChange(
                    TextChangedAction.Replace,
                    ContentRange,
                    new C1TextRange(new C1TextPointer(this, 0), new C1TextPointer(this, newText.Length)),
                    new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>()
                    {
                        { this, (p, ib) => new C1TextPointer(this, ib ? newText.Length : 0) }
                    },
                    p => (p.Element as C1Run).Text = oldText,
                    p => (p.Element as C1Run).Text = newText,
                    () => _text = newText
                );
            }
        }

        public override C1TextPointer ContentStart
        {
            get
            {
                return new C1TextPointer(this, 0);
            }
        }

        public override C1TextPointer ContentEnd
        {
            get
            {
                return new C1TextPointer(this, _text.Length);
            }
        }

        public void Insert(int index, string text)
            {
            // Pointers after index shift by the inserted length. A pointer exactly at index shifts
            // only when the boolean is true. Inserting "ab" at 3 moves 5 to 7, and moves 3 to 5
            // only with the flag. Undo removes at the captured index, not the pointer's offset.
            TextChange(
                TextChangedAction.Insert,
                new C1TextRange(new C1TextPointer(this, index)),
                new C1TextRange(new C1TextPointer(this, index), new C1TextPointer(this, index + text.Length)),
                new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>()
                {
                    { this, (p, ib) => new C1TextPointer(this, p.Offset + (p.Offset > index || (p.Offset == index && ib != false) ? text.Length : 0)) }
                },
                undo: p => p.Element.Remove(index, text.Length),
                redo: p => (p.Element as C1Run).Insert(index, text),
                action: () => _text = _text.Insert(index, text)
            );
            }

        /// <summary>
        /// Removes a segment of text from this run.
        /// </summary>
        /// <param name="start">Offset of the first character to remove.</param>
        /// <param name="count">Amount of characters to remove.</param>
        public override void Remove(int start, int count)
        {
            // A zero count returns before TextChange, so no change is reported or recorded.
            if (count == 0)
            {
                return;
            }

            // Kept for undo. Substring throws on an out-of-range segment before any change starts.
            string oldText = _text.Substring(start, count);

            // Pointers lose min(max(offset - start, 0), count). With start 2 and count 3, offset 1
            // stays 1, 4 becomes 2 and 7 becomes 4. Undo and redo work at the pointer's offset.
            TextChange(
                TextChangedAction.Remove,
                new C1TextRange(new C1TextPointer(this, start), new C1TextPointer(this, start + count)),
                new C1TextRange(new C1TextPointer(this, start)),
                new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>()
                {
                    { this, (p, ib) => new C1TextPointer(this, p.Offset - Math.Max(Math.Min(p.Offset - start, count), 0)) }
                },
                undo: p => (p.Element as C1Run).Insert(p.Offset, oldText),
                redo: p => (p.Element as C1Run).Remove(p.Offset, count),
                action: () => _text = _text.Remove(start, count)
            );
        }

        /// <summary>
        /// Splits the run at the specified offset, leaving text in this run up to <param name="offset" />
        /// and put the rest in a new run that's inserted as the next sibling.
        /// </summary>
        /// <param name="offset">Offset at which to split.</param>
        /// <param name="splitEdges">True if the split should be performed even if the splitting occurs on the
        /// edge of the element.</param>
        /// <returns>A text pointer matching the start of the split segment.</returns>
        public override C1TextPointer Split(int offset, bool splitEdges)
        {
            if (Parent == null)
            {
                throw new InvalidOperationException("Root element cannot be split.");
            }

            // No split at or past the end: the result is the parent position right after this run,
            // and nothing changes.
            if (offset >= _text.Length && !splitEdges)
            {
                return new C1TextPointer(Parent, Index + 1);
            }

            // No split at the start either: the result is this run's own position in the parent.
            if (offset == 0 && !splitEdges)
            {
                return new C1TextPointer(Parent, Index);
            }

            // The tail text and a copy of the style go into a new run before the change is
            // reported.
            var newRun = (C1Run)CreateNewElement();
            newRun.Text = _text.Substring(offset);
            newRun.Style = new C1TextElementStyle(Style);

            // Pointers before the offset, or at it with the boolean false, stay put. The rest move
            // into the new run at offset minus the split point, so with a split at 4, offset 6
            // becomes 2 in the new run. Parent pointers past Index shift by one for the inserted
            // child.
            TextChange(
                TextChangedAction.Insert,
                new C1TextRange(new C1TextPointer(this, offset)),
                new C1TextRange(new C1TextPointer(this, offset), newRun.ContentStart),
                new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>()
                {
                    {
                        this, (p, ib) =>
                            p.Offset <= offset && !(p.Offset == offset && ib)?
                            p :
                            new C1TextPointer(newRun, p.Offset - offset)
                    },
                    {
                        Parent, (p, ib) =>
                                p.Offset > Index ?
                                new C1TextPointer(Parent, p.Offset + 1) :
                                p
                    }
                },
                undo: p => p.Element.JoinSibling(),
                redo: p => p.Element.Split(offset, splitEdges),
                action: () =>
                {
                    // Truncation and insertion at Index + 1 place the tail right after this run.
                    _text = _text.Remove(offset, _text.Length - offset);
                    Parent.PreventCollectionChanged = true;
                    Parent.Children.Insert(Index + 1, newRun);
                    Parent.PreventCollectionChanged = false;
                }
            );

            // Points at the new run's slot in the parent.
            return new C1TextPointer(Parent, Index + 1);
        }

        /// <summary>
        /// Joins the following sibling to this element.
	    /// </summary>
        public override void JoinSibling()
        {
            if (NextSibling == null)
            {
                throw new InvalidOperationException("Invalid join: this element doesn't have a following sibling");
            }

            // The cast of NextSibling to C1Run in the action depends on this type check.
            if (GetType() != NextSibling.GetType())
            {
                throw new InvalidOperationException("Invalid join: next sibling has a different type");
            }

            // Captured before the join. It relocates pointers, places the joined text, and gives
            // the split offset for undo.
            C1TextPointer oldEnd = ContentEnd;


            // With this run "abc" and the next "de", offset 1 in the next run becomes 4 here. A
            // parent pointer between the two runs becomes oldEnd, and later parent pointers move
            // back by one.
            TextChange(
                TextChangedAction.Remove,
                new C1TextRange(ContentEnd, NextSibling.ContentStart),
                new C1TextRange(ContentEnd),
                new Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>>()
                    {
                        { 
                            NextSibling, (p, ib) => 
                                new C1TextPointer(this, p.Offset + oldEnd.Offset)
                        },
                        {
                            Parent, (p, ib) =>
                                p.Offset == Index + 1 ?
                                oldEnd :
                                (p.Offset > Index + 1 ?
                                new C1TextPointer(Parent, p.Offset - 1) :
                                p)
                        }
                    },
                undo: p => p.Element.Split(oldEnd.Offset, false),
                redo: p => p.Element.JoinSibling(),
                action: () =>
                    {
                        _text += ((C1Run)NextSibling).Text;
                        Parent.PreventCollectionChanged = true;
                        Parent.Children.RemoveAt(Index + 1);
                        Parent.PreventCollectionChanged = false;
                    }
            );
        }

        public override C1TextElement Clone()
        {
            // Text is set through the setter, so the copy goes through TextChange like any other
            // change.
            C1TextElement element = ShallowClone();
            (element as C1Run).Text = Text;
            return element;
        }

        internal override object GetContent(int index)
        {
            // Out-of-range indexes return null instead of throwing.
            if (index < 0 || index >= _text.Length)
            {
                return null;
            }

            return _text[index];
        }

        internal override object GetContent(int start, int count)
        {
            // For "hello", start 3 with count 10 becomes count 2 and returns "lo". Start 7 clamps
            // to 5 and leaves count 0, so it returns null, as does any negative count.
            start = Math.Max(0, Math.Min(start, _text.Length));
            count = Math.Min(count, _text.Length - start);
            return count > 0 ? _text.Substring(start, count) : null;
        }

        internal override void SetContent(int index, object content)
        {
            // Null content is ignored. Anything else is inserted as its ToString text through
            // Insert, so it is recorded like any other change.
            if (content != null)
            {
                Insert(index, content.ToString());
            }
        }
    }
}
