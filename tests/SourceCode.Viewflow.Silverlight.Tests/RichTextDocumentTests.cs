/*
 * Tests the rich text document model: undo and redo through DocumentHistory, grouped edits,
 * offsets that count element tags, and the rule that unlike siblings are not joined.
 * DocumentHistory is built through its non-public constructor by reflection. It receives the
 * document plus the selection getter and setter that the text box would otherwise supply.
 */
using System;
using System.Linq;
using System.Reflection;
using C1.Silverlight.RichTextBox.Documents;
using Xunit;

namespace SourceCode.Viewflow.Silverlight.Tests
{
    public class RichTextDocumentTests
    {
        private static C1Run AddRun(C1Document document, string text)
        {
            var run = new C1Run();
            document.Children.Add(run);
            run.Insert(0, text);
            return run;
        }

        private static DocumentHistory NewHistory(C1Document document)
        {
            // The rich text box hands the history its selection; here the selection is the start.
            Func<C1TextRange> getSelection = () => new C1TextRange(document.ContentStart);
            // The selection setter is ignored, since the tests check only text.
            Action<C1TextRange> setSelection = range => { };
            return (DocumentHistory)Activator.CreateInstance(typeof(DocumentHistory), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { document, getSelection, setSelection }, null);
        }

        private static string Text(C1Document document)
        {
            // Cast assumes every child is a run and would throw on any other element.
            return string.Join("|", document.Children.Cast<C1Run>().Select(r => r.Text));
        }

        [Fact]
        public void TypedTextIsUndoneAndRedone()
        {
            var document = new C1Document();
            var run = AddRun(document, "Hello");
            // The history is made after "Hello" is in place, so only " world" can be undone.
            var history = NewHistory(document);

            run.Insert(5, " world");
            history.Undo();
            Assert.Equal("Hello", Text(document));

            history.Redo();
            Assert.Equal("Hello world", Text(document));
            // After redoing the only change, nothing is left to redo.
            Assert.False(history.CanRedo);
        }

        [Fact]
        public void GroupedChangesAreUndoneAsOne()
        {
            var document = new C1Document();
            var run = AddRun(document, "HelloWorld");
            var history = NewHistory(document);

            using (new DocumentHistoryGroup(history))
            {
                // (A split sets the new run's text through the text measuring, which needs WPF.)
                run.Insert(5, " ");
                // Trace: inserting " " at 5 gives "Hello World"; removing the first character
                // gives "ello World".
                run.Remove(0, 1);
            }
            // Disposing the group closed it, so both edits form a single undo entry.
            Assert.Equal("ello World", Text(document));

            history.Undo();
            Assert.Equal("HelloWorld", Text(document));
            // One Undo reverts both edits and leaves nothing to undo.
            Assert.False(history.CanUndo);
        }

        [Fact]
        public void PositionsCountTagsAndCharacters()
        {
            var document = new C1Document();
            AddRun(document, "ab");
            var second = AddRun(document, "cd");

            // Document start, run "ab" with its two tags, the second run's start tag, then "c".
            var position = new C1TextPointer(second, 1);
            Assert.Equal(6, document.ContentStart.GetOffsetToPosition(position));
            // GetPositionAtOffset is the inverse, turning offset 6 back into the same pointer.
            Assert.Equal(position, document.ContentStart.GetPositionAtOffset(6));
        }

        [Fact]
        public void RunsOfDifferentTypesAreNotJoined()
        {
            var document = new C1Document();
            var run = AddRun(document, "ab");
            // A nested document sits as the run's next sibling.
            document.Children.Add(new C1Document());

            // Joining a run with a sibling of another element type throws.
            Assert.Throws<InvalidOperationException>(() => run.JoinSibling());
        }
    }
}
