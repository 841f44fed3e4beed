using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The part of a document between two positions; an empty range where both are the same.
    /// </summary>
    public class C1TextRange
    {
        public C1TextRange(C1TextPointer position)
            : this(position, position)
        {
        }

        public C1TextRange(C1TextPointer start, C1TextPointer end)
        {
            Start = start;
            End = end;
        }

        public C1TextPointer Start { get; private set; }

        public C1TextPointer End { get; private set; }

        /// <summary>Takes the characters of the text, not the tags of the elements.</summary>
        public static readonly System.Predicate<object> TextTagFilter = new System.Predicate<object>(IsCharacter);

        private static bool IsCharacter(object symbol)
        {
            return symbol is char;
        }

        public bool IsEmpty
        {
            get { return Start == End; }
        }

        /// <summary>
        /// The symbols of the range in document order: a start tag or end tag for each element
        /// boundary, and a character of a run or the element a user interface container holds.
        /// </summary>
        public IEnumerable<object> Symbols
        {
            get
            {
                int start = Start.Symbol;
                return SymbolsOf(Start.Element.Root).Skip(start).Take(End.Symbol - start);
            }
        }

        private static IEnumerable<object> SymbolsOf(C1TextElement element)
        {
            yield return new StartTag(element);
            if (element.Children.Count == 0)
            {
                for (int i = 0; i < element.ContentEnd.Offset; i++)
                {
                    yield return element.GetContent(i);
                }
            }
            foreach (C1TextElement child in element.Children)
            {
                foreach (object symbol in SymbolsOf(child))
                {
                    yield return symbol;
                }
            }
            yield return new EndTag(element);
        }

        /// <summary>Whether the ranges share a position; ranges that only touch do.</summary>
        public bool Intersects(C1TextRange range)
        {
            return Start.GetOffsetToPosition(range.End) >= 0 && range.Start.GetOffsetToPosition(End) >= 0;
        }

        /// <summary>
        /// The text of the range: the characters of its runs, a line break between blocks and an
        /// object replacement character for each hosted user interface element.
        /// </summary>
        public string Text
        {
            get
            {
                var text = new System.Text.StringBuilder();
                foreach (object symbol in Symbols)
                {
                    var end = symbol as EndTag;
                    if (symbol is char)
                    {
                        text.Append((char)symbol);
                    }
                    else if (symbol is FrameworkElement)
                    {
                        text.Append('\uFFFC');
                    }
                    else if (end != null && end.Element is C1Block && end.Element.NextSibling is C1Block)
                    {
                        text.Append('\n');
                    }
                }
                return text.ToString();
            }
            set
            {
                EditExtensions.Delete(this);
                var run = Start.Element as C1Run;
                if (run != null)
                {
                    run.Insert(Start.Offset, value);
                }
                else
                {
                    EditExtensions.InsertInline(Start, new C1Run { Text = value });
                }
            }
        }

        /// <summary>The runs the range meets; for an empty range, the run it is in.</summary>
        internal List<C1Run> Runs
        {
            get
            {
                return Start.Element.Root.EnumerateSubtree().OfType<C1Run>()
                    .Where(r => IsEmpty ? Start.Element == r : r.ContentStart < End && Start < r.ContentEnd)
                    .ToList();
            }
        }

        /// <summary>The nearest blocks of the runs and hosted elements the range meets, else of its start.</summary>
        internal List<C1Block> Blocks
        {
            get
            {
                List<C1TextElement> leaves = Start.Element.Root.EnumerateSubtree()
                    .Where(e => e.IsLeaf && (IsEmpty ? Start.Element == e : e.ContentStart < End && Start < e.ContentEnd))
                    .ToList();
                if (leaves.Count == 0)
                {
                    leaves.Add(Start.Element);
                }
                return leaves.Select(e => e as C1Block ?? e.GetParents().OfType<C1Block>().LastOrDefault())
                    .Where(b => b != null).Distinct().ToList();
            }
        }

        /// <summary>The value all the runs share, or null where they differ or there are none.</summary>
        private T? Common<T>(IEnumerable<C1TextElement> elements, System.Func<C1TextElement, T> value) where T : struct
        {
            List<T> values = elements.Select(value).Distinct().ToList();
            return values.Count == 1 ? values[0] : (T?)null;
        }

        private T CommonReference<T>(IEnumerable<C1TextElement> elements, System.Func<C1TextElement, T> value) where T : class
        {
            List<T> values = elements.Select(value).Distinct().ToList();
            return values.Count == 1 ? values[0] : null;
        }

        /// <summary>Sets a style property on the text of the range, cutting the runs at its ends.</summary>
        private void SetOnRuns(StyleProperty property, object value)
        {
            if (IsEmpty)
            {
                return;
            }
            var pieces = Runs.Select(r => new { Run = r, Start = Start.Element == r ? Start.Offset : 0, End = End.Element == r ? End.Offset : r.Text.Length }).ToList();
            foreach (var piece in pieces)
            {
                C1Run run = piece.Run;
                if (piece.End < run.Text.Length)
                {
                    run.Split(piece.End, false);
                }
                if (piece.Start > 0)
                {
                    run.Split(piece.Start, false);
                    run = (C1Run)run.NextSibling;
                }
                run.SetValue(property, value);
            }
        }

        private void SetOnBlocks(StyleProperty property, object value)
        {
            foreach (C1Block block in Blocks)
            {
                block.SetValue(property, value);
            }
        }

        public FontWeight? FontWeight
        {
            get { return Common(Runs, r => r.FontWeight); }
            set { SetOnRuns(C1TextElement.FontWeightProperty, value); }
        }

        public FontStyle? FontStyle
        {
            get { return Common(Runs, r => r.FontStyle); }
            set { SetOnRuns(C1TextElement.FontStyleProperty, value); }
        }

        public double? FontSize
        {
            get { return Common(Runs, r => r.FontSize); }
            set { SetOnRuns(C1TextElement.FontSizeProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return CommonReference(Runs, r => r.FontFamily); }
            set { SetOnRuns(C1TextElement.FontFamilyProperty, value); }
        }

        public Brush Foreground
        {
            get { return CommonReference(Runs, r => r.Foreground); }
            set { SetOnRuns(C1TextElement.ForegroundProperty, value); }
        }

        public Brush InlineBackground
        {
            get { return CommonReference(Runs, r => r.Background); }
            set { SetOnRuns(C1TextElement.BackgroundProperty, value); }
        }

        public C1TextDecorationCollection TextDecorations
        {
            get { return CommonReference(Runs, r => r.TextDecorations); }
            set { SetOnRuns(C1TextElement.TextDecorationsProperty, value); }
        }

        public Brush BlockBackground
        {
            get { return CommonReference(Blocks, b => b.Background); }
            set { SetOnBlocks(C1TextElement.BackgroundProperty, value); }
        }

        public C1TextAlignment? TextAlignment
        {
            get { return Common(Blocks, b => b.GetValue<C1TextAlignment>(C1Block.TextAlignmentProperty)); }
            set { SetOnBlocks(C1Block.TextAlignmentProperty, value); }
        }
    }
}
