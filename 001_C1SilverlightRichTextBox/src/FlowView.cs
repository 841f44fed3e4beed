/*
 * Breaks a text element's content into lines of fragments that fit the available width, keeps
 * those lines current as the text is edited, and draws the visible ones onto Silverlight canvases.
 * A full Flow runs when the available width changes. Edits and child size changes go through
 * ReFlow, which rebuilds only a window of lines and splices it back into the shared line list.
 * UpdateSize then recomputes the desired size and arranges the nested child views. Draw reads the
 * same line list, fetching style chunks from a DrawContext, and builds background, selection or
 * caret, and text for each line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using C1.Silverlight.RichTextBox.Documents;
using C1.Silverlight.RichTextBox.Documents.Internal;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Windows.Media.Animation;

namespace C1.Silverlight.RichTextBox
{
	internal class FlowView : TextElementView
	{
		#region FragmentPalette
		/// <summary>
		/// Font size per unit of space width in the default font. DrawText multiplies a whitespace
		/// fragment's width by it to get a font size whose single space has that width; for
		/// example, if a size-10 space measures 2.5, the ratio is 4 and a 5-wide gap gets size 20.
		/// </summary>
		static readonly float whitespaceRatio = 10 / (TextHelper.Measure(' ', TextHelper.DefaultFontPack, 10)).Width;
		#endregion FragmentPalette

		#region Construction

		/// <summary>
		/// Subscribes to TextChanging through the ViewManager with paired attach and detach
		/// actions. A change of available width re-flows every line, while a change of container
		/// size only re-arranges child views and leaves the lines as they are.
		/// </summary>
		public FlowView(ViewManager documentView, C1TextElement element)
			: base(documentView, element)
		{
			_lines = new List<Line>();
			InitializeChildren();

			ViewManager.AttachEvent(element,
				() => element.TextChanging += new EventHandler<C1TextChangedEventArgs>(TextChanging),
				() => element.TextChanging -= new EventHandler<C1TextChangedEventArgs>(TextChanging));
			AvailableSizeChanged += (s) =>
			{
				Flow();
			};
			ContainerSizeChanged += (s) =>
			{
				Arrange();
			};
		}

		/// <summary>
		/// Searches depth-first for the nearest descendants that own a view and hands each one this
		/// view's sizes. It descends only through elements that have no view, so views nested
		/// inside other views are left to their own parent.
		/// </summary>
		private void InitializeChildren()
		{
			Stack<C1TextElement> stack = new Stack<C1TextElement>();
			foreach (C1TextElement child in Element.Children)
				stack.Push(child);
			while (stack.Count > 0)
			{
				C1TextElement currentChild = stack.Pop();
				TextElementView childView = ViewManager.GetView(currentChild);
				if (childView != null)
					InitializeChild(currentChild);
				else
					foreach (C1TextElement grandChild in currentChild.Children)
						stack.Push(grandChild);
			}
		}

		private void InitializeChild(C1TextElement child)
		{
			TextElementView childView = ViewManager.GetView(child);
			if (childView != null)
			{
				childView.AvailableSize = AvailableSize;
				childView.ContainerSize = ContainerSize;
			}
		}
		#endregion

		#region Properties

		public override List<Line> Lines
		{
			get { return _lines; }
		}
		#endregion Properties

		#region Methods

		#region Layout

		/// <summary>
		/// Walks the element tree breadth-first and stops descending at each child that has a view.
		/// Block children get the full container width and their own desired height, while inline
		/// children get their desired size. Each child's final width is copied onto the line
		/// fragment that holds it. The resulting width is the widest child (0 if there are none),
		/// and the height is the flowed height.
		/// </summary>
		private void Arrange()
		{
			Queue<C1TextElement> queue = new Queue<C1TextElement>();
			queue.Enqueue(Element);
			float maxLineWidth = 0;
			while (queue.Count > 0)
			{
				C1TextElement current = queue.Dequeue();
				foreach (C1TextElement child in current.Children)
				{
					TextElementView childView = ViewManager.GetView(child);
					if (childView != null)
					{
						if (childView.Element is C1Block)
							childView.ContainerSize = new Sizef(ContainerSize.Width, childView.DesiredSize.Height);
						else
							childView.ContainerSize = childView.DesiredSize;
						if (childView.Parent != null)
							childView.Parent.TotalWidth = childView.Parent.Width = childView.FinalSize.Width;
						maxLineWidth = Math.Max(childView.FinalSize.Width, maxLineWidth);
					}
					else queue.Enqueue(child);
				}
			}

			FinalSize = new Sizef(maxLineWidth, DesiredSize.Height);
		}

		/// <summary>
		/// With zero width no line can hold anything, so layout is skipped. The flag is set while
		/// children are initialized so that ChildSizeChanged, which checks it, starts no nested
		/// reflow. After the lines are replaced, the layout generation is bumped and a redraw is
		/// requested.
		/// </summary>
		private void Flow()
		{
			if (AvailableSize.Width == 0)
				return;

			_flowingChildren = true;
			InitializeChildren();
			_lines = FlowLines(Element.ContentStart, 0, (p) => false);
			_flowingChildren = false;
			UpdateSize();
			ViewManager.IncrementLayoutGeneration();
			ViewManager.Redraw();
		}

		/// <summary>
		/// Builds lines from position up to the element's end, starting at vertical offset top. A
		/// line joins the list only when it gets its first fragment, so empty lines are never
		/// returned, and each new line is linked to the one before it. stopPredicate is asked after
		/// every finished line and ends the flow early when it returns true; ReFlow uses it to stop
		/// once the new lines match the old ones.
		/// </summary>
		private List<Line> FlowLines(C1TextPointer position, float top, Predicate<C1TextPointer> stopPredicate)
		{
			List<Line> lines = new List<Line>();
			Line currentLine = new Line(this) { RelativeTop = top };
			Action<LineFragment> addFragment = (f) =>
			{
				if (currentLine.Fragments.Count == 0)
				{
					currentLine.Previous = lines.LastOrDefault();
					lines.Add(currentLine);
				}
				f.IsVisible = f.Element.Visibility == C1Visibility.Visible;
				currentLine.Add(f);
			};

			// Text indent applies only to the first line, that is, when the element starts with an
			// inline and everything between ContentStart and position is tags with no content.
			float indentation = (float)Element.GetValue<double>(C1Block.TextIndentProperty);
			if (indentation > 0 && Element.Children.FirstOrDefault() is C1Inline)
				if (new C1TextRange(Element.ContentStart, position).Symbols.All(s => s is Tag))
					currentLine.RelativeLeft = indentation;

			bool justify = Element.GetValue<C1TextAlignment>(C1Block.TextAlignmentProperty) == C1TextAlignment.Justify;
			while (position != null && position < Element.ContentEnd)
			{
				bool forceBreak = false;
				TextElementView childView = null;
				// Collapsed elements produce no fragments; the position jumps to just past their
				// end.
				if (position.Element.IsCollapsed)
					position = position.Element.ContentEnd.GetPositionAtOffset(1);
				else
				{
					if (position.Element is C1Run)
					{
						C1Run run = position.Element as C1Run;
						uint fontPack = TextHelper.PackFont(run.FontFamilyCode, run.FontWeightCode, run.FontStyleCode);
						float fontSize = (float)run.FontSize;
						Sizef spaceSize = TextHelper.Measure(' ', fontPack, fontSize);
						bool runDone;
						// FitText sets runDone when justify mode splits the run at a change
						// between whitespace and text. The loop then keeps cutting fragments from
						// the same run at the new offset.
						do
						{
							// Clamped so that a line already wider than the space passes 0 rather
							// than a negative width.
							float remainingWidth = Math.Max(AvailableSize.Width - (currentLine.TotalWidth + currentLine.RelativeLeft), 0);
							LineFragment frag = FitText(run, fontPack, fontSize, spaceSize, currentLine.TotalWidth, position.Offset, remainingWidth, justify, ref forceBreak, out runDone);
							addFragment(frag);
							position = new C1TextPointer(position.Element, frag.End);
						}
						while (runDone);
					}
					else if (position.Element != Element && (childView = ViewManager.GetView(position.Element)) != null)
					{
						addFragment(new LineFragment(childView, childView.DesiredSize));
						position = position.Element.ContentEnd;
						forceBreak = position.Element is C1Block;
					}
					else if (position.Offset < position.Element.Children.Count && position.Element.Children[position.Offset] is C1Block)
						if (currentLine.Fragments.Count > 0)
							forceBreak = true;

					if (currentLine.Width + currentLine.RelativeLeft >= AvailableSize.Width || forceBreak)
					{
						// For a width overflow, Break chooses the break point and the position is
						// moved back to the line's new end, so the cut-off text is flowed again on
						// the next line. A forced break keeps the fragments and only marks the
						// last one.
						if (!forceBreak)
						{
							currentLine.Break();
							position = currentLine.End;
							if (justify)
								Justify(currentLine);
						}
						else
							currentLine.Fragments.Last().ForceBreak = true;
						if (stopPredicate(position))
							break;
						top += currentLine.Height;
						currentLine = new Line(this) { RelativeTop = top };
					}

					// Moves past structural positions, which are inside an element with children
					// or at an element's end. Positions inside run text have already been moved
					// forward by the fragment ends.
					if (position.Element.Children.Count > 0 || position == position.Element.ContentEnd)
						position = position.GetPositionAtOffset(1);
				}
			}
			return lines;
		}

		private void ReFlowFromKnownPosition(C1TextPointer start, C1TextPointer end)
		{
			if (AvailableSize.Width == 0)
				return;

			int lookBehindLine = Algorithms.FindValue(Lines, l => l.Start, l => l.End, start);
			lookBehindLine = lookBehindLine == Lines.Count ? 0 : Math.Max(lookBehindLine - 1, 0);
			ReFlow(lookBehindLine < Lines.Count ? Lines[lookBehindLine].Start : Element.ContentStart, end, lookBehindLine);
		}

		private void ReFlow(C1TextPointer start, C1TextPointer end, int startLine)
		{
			if (AvailableSize.Width == 0)
				return;

			int lookAheadLine = startLine;
			int endLine = Lines.Count;
			List<Line> newLines = FlowLines(start, startLine < Lines.Count ? Lines[startLine].RelativeTop : 0,
				(pointer) =>
				{
					while (lookAheadLine < Lines.Count && pointer.CompareTo(Lines[lookAheadLine].End) >= 0)
					{
						int cmp = pointer.CompareTo(Lines[lookAheadLine].End); 
						if (cmp < 0)
							break;
						else if (cmp == 0 && pointer > end)
						{
							endLine = lookAheadLine + 1;
							return true;
						}						
						lookAheadLine++;
					}
					return false;
				});

			if (newLines.Count > 0)
			{
				// Old lines after the replaced window keep their content but are shifted down to
				// follow the bottom of the last new line.
				float offset = (newLines[newLines.Count - 1].RelativeTop + newLines[newLines.Count - 1].Height);
				for (int i = endLine; i < Lines.Count; i++)
				{
					Lines[i].RelativeTop = offset;
					offset += Lines[i].Height;
				}

				if (startLine > 0)
					newLines.First().Previous = Lines[startLine - 1];
				if (endLine < Lines.Count)
				{
					Line nextLine = Lines[endLine];
					newLines.Last().Next = nextLine;
					if (nextLine.Fragments.Count > 0)
					{
						// The view whose fragment starts the first kept line is given that
						// fragment again as its parent, keeping its link to the line list after
						// the splice.
						TextElementView view = ViewManager.GetView(nextLine.Fragments[0].Element);
						if (view != null)
							view.Parent = nextLine.Fragments[0];
					}
				}
			}

			// This runs even when no new lines came back, in which case the window is simply
			// removed.
			Lines.RemoveRange(startLine, endLine - startLine);
			Lines.InsertRange(startLine, newLines);
			UpdateSize();
			ViewManager.IncrementLayoutGeneration();
			ViewManager.Redraw();
		}

		/// <summary>
		/// Must follow every change to Lines, because Arrange sizes child views from the desired
		/// size computed here.
		/// </summary>
		private void UpdateSize()
		{
			DesiredSize = LinesSize(Lines);
			Arrange();
		}

		#region Editor Logic

		/// <summary>
		/// Style changes that do not affect flow only invalidate drawing of the changed range. Any
		/// other change looks up its starting line before the edit is applied, since line pointers
		/// are only comparable with the old positions, and carries that line's start through
		/// args.Fix afterwards.
		/// </summary>
		private void TextChanging(object sender, C1TextChangedEventArgs args)
		{
			if (args.Action == TextChangedAction.StyleChange && !args.StyleProperty.FlowOnChange)
			{
				args.OnChanged(OnTextChangedHandled);
				ViewManager.InvalidateDraw(args.Range);
				return;
			}

			int startLine = Algorithms.FindValue(Lines, l => l.Start, l => l.End, args.OldRange.Start);
			startLine = startLine == Lines.Count ? 0 : Math.Max(startLine - 1, 0);
			C1TextPointer startLineStart = startLine < Lines.Count ? Lines[startLine].Start : null;

			args.OnChanged(() =>
			{
				// update children
				_flowingChildren = true;
				// Only new elements whose nearest view ancestor is this element are initialized;
				// deeper ones belong to the nested views.
				foreach (C1TextElement child in args.NewElements)
				{
					var firstElement = child.GetParents().AsEnumerable().Reverse().FirstOrDefault(ViewManager.IsViewType);
					// update only direct children
					if (firstElement == Element)
						InitializeChild(child);
				}
				_flowingChildren = false;

				C1TextPointer start = null;
				if (args.Range.Start == Element.ContentStart || Lines.Count == 0)
					start = Element.ContentStart;
				else
				{
					start = args.Fix(startLineStart);
					// If the fixed line start now lies after the edited range, the line boundary
					// is no longer usable, and the whole element is reflowed from the top.
					if (start > args.Range.Start)
					{
						start = Element.ContentStart;
						startLine = 0;
					}
					else
					{
						List<C1TextElement> parents = start.Element.GetParents();
						// If the start falls inside a nested view element below this one, reflow
						// starts at that element's start, because FlowLines handles such an
						// element as one fragment from its ContentStart.
						var firstElement = parents.SkipWhile(p => p != Element).Skip(1).FirstOrDefault(ViewManager.IsViewType);
						if (firstElement != null && firstElement != start.Element)
							start = firstElement.ContentStart;
					}
				}

				ReFlow(start, args.Range.End, startLine);
				OnTextChangedHandled();
			});
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// A child view's size change reflows only the lines around that child. This is skipped
		/// while this view is itself setting child sizes, and when the element does not belong to
		/// the ViewManager's document.
		/// </summary>
		public override
		void ChildSizeChanged(C1TextElement child)
		{
			if (!_flowingChildren && Element.Root == ViewManager.Document)
				ReFlowFromKnownPosition(child.ContentStart, child.ContentEnd);
		}
		#endregion Event Handlers

		#endregion Layout

		#region TextElementView
		/// <summary>
		/// Width the content would take without wrapping. Widths of fragments on soft-wrapped lines
		/// are summed until a forced break or the last line, and the largest sum wins. For example,
		/// wrapped lines of 40 and 30 ending in a hard break give 70. Nested views add their own
		/// preferred width instead of their fragment width.
		/// </summary>
		public override float PreferredWidth
		{
			get
			{
				float maxWidth = 0;
				float lineWidth = 0;
				foreach (Line line in Lines)
				{
					foreach (LineFragment fragment in line.Fragments)
					{
						TextElementView childView = ViewManager.GetView(fragment.Element);
						lineWidth += childView == null ? fragment.TotalWidth : childView.PreferredWidth;
					}
					if (line == Lines.Last() || line.Fragments.Last().ForceBreak)
					{
						maxWidth = Math.Max(lineWidth, maxWidth);
						lineWidth = 0;
					}
				}
				return maxWidth;
			}
		}

		public override void Draw(DrawContext context) 
		{
			// Only lines that overlap the viewport vertically are drawn.
			var lines = Algorithms.FindRange(Lines, i => i.Top, i => i.Top + i.Height, ViewManager.Viewport.Top, ViewManager.Viewport.Bottom);
			foreach (Line line in lines)
			{
				Canvas canvas = ViewManager.Lookup(line) as Canvas;
				// A line with no cached canvas is built in three layers: backgrounds, then
				// selection or caret, then text, so text is drawn above the highlight. The chunk
				// cache lets the background and text passes split each fragment by style only
				// once. Empty canvases are not registered with the ViewManager.
				if (canvas == null)
				{
					canvas = new Canvas();
					var cache = new Dictionary<LineFragment, List<FragmentChunk>>();
					DrawBackground(canvas, line, context, cache);
					DrawSelection(canvas, line);
					DrawContent(canvas, line, context, cache);
					if (canvas.Children.Count > 0)
					{
						Canvas.SetZIndex(canvas, 30);
						ViewManager.Draw(line, canvas);
					}
				}
				else
				{
					// A cached canvas already holds this line's text, but nested views still draw
					// themselves each time.
					foreach (LineFragment fragment in line.Fragments)
					{
						TextElementView childView = ViewManager.GetView(fragment.Element);
						if (childView != null && fragment.IsVisible)
							childView.Draw(context);
					}
				}
				canvas.SetValue(Canvas.LeftProperty, (double)line.Left);
				canvas.SetValue(Canvas.TopProperty, (double)line.Top);
				// The draw context is advanced past each line so the next style lookup starts
				// where this line ends.
				context = context.Skip(line.End);
			}
		}


		/// <summary>
		/// Cuts a fragment into chunks at style range boundaries from the draw context and lays
		/// them out left to right from the fragment's left edge. The last chunk takes whatever
		/// width is left; for example, a 50-wide fragment whose first style range measures 20 ends
		/// with a 30-wide chunk.
		/// </summary>
		private List<FragmentChunk> GetFragmentChunks(LineFragment fragment, DrawContext context, Dictionary<LineFragment, List<FragmentChunk>> cache)
		{
			List<FragmentChunk> chunks;
			if (cache.TryGetValue(fragment, out chunks))
				return chunks;

			chunks = new List<FragmentChunk>();
			C1RangeStyle range = context.NextRangeStyle(fragment.StartPosition);
			bool lastChunk;
			double totalWidth = 0;
			do
			{
				lastChunk = range.Range.End >= fragment.EndPosition;

				double width = lastChunk ? fragment.TotalWidth - totalWidth // precision is an issue, use known value
					: Measure(fragment, range.Range.Start.Offset, range.Range.End.Offset);

				chunks.Add(new FragmentChunk()
				{
					Fragment = fragment,
					Left = totalWidth + fragment.RelativeLeft,
					Width = width,
					Range = new C1TextRange(range.Range.Start, lastChunk ? fragment.EndPosition : range.Range.End),
					Style = range.Style
				});

				totalWidth += width;
				range = context.NextRangeStyle(range.Range.End);
			}
			while(!lastChunk);

			return cache[fragment] = chunks;
		}

		/// <summary>
		/// Adds one rectangle per styled chunk that has a background, as tall as the fragment.
		/// Widths and heights are clamped to zero because rectangles do not accept negatives.
		/// </summary>
		private void DrawBackground(Canvas canvas, Line line, DrawContext context, Dictionary<LineFragment, List<FragmentChunk>> chunkCache)
		{
			foreach (LineFragment fragment in line.Fragments)
			{
				if (fragment.IsVisible && fragment.Element is C1Run)
				{
					var chunks = GetFragmentChunks(fragment, context, chunkCache);
					foreach (FragmentChunk chunk in chunks)
					{
						Brush background = chunk.Background;
						if (background != null)
						{

							var rect = new Rectangle()
							{
								Fill = background,
								Width = Math.Max(chunk.Width, 0),
								Height = Math.Max(fragment.Height, 0)
							};
							canvas.Children.Add(rect);
							rect.SetValue(Canvas.LeftProperty, chunk.Left);
							rect.SetValue(Canvas.TopProperty, (double)fragment.RelativeTop);
						}
					}
				}
				context = context.Skip(fragment.EndPosition);
			}
		}

		/// <summary>
		/// Consecutive run fragments are grouped. Within a group, chunks share one text block only
		/// when both are baseline-aligned, have the same visibility and the same TextEffect
		/// instance, and any whitespace among them is wider than whitespaceRatio. Other fragments
		/// are drawn by their own view.
		/// </summary>
		private void DrawContent(Canvas canvas, Line line, DrawContext context, Dictionary<LineFragment, List<FragmentChunk>> chunkCache)
		{
			var runs = Algorithms.GroupSequences(line.Fragments, (f1, f2) => f1.Element is C1Run && f2.Element is C1Run);
			foreach (var run in runs)
			{
				if (run.First().Element is C1Run)
				{
					var chunkRun = run.SelectMany(f => GetFragmentChunks(f, context, chunkCache));
					var chunkBlocks = Algorithms.GroupSequences(chunkRun,
						(c1, c2) => c1.InlineAlignment == InlineAlignment.Baseline && c2.InlineAlignment == InlineAlignment.Baseline
						&& c1.Fragment.IsVisible == c2.Fragment.IsVisible && ReferenceEquals(c1.TextEffect, c2.TextEffect)
						&& (!c1.Fragment.Whitespace || c1.Fragment.TotalWidth > whitespaceRatio)
						&& (!c2.Fragment.Whitespace || c2.Fragment.TotalWidth > whitespaceRatio)).ToList();
					DrawText(canvas, chunkBlocks);
				}
				else
				{
					LineFragment fragment = run.First();
					TextElementView childView = ViewManager.GetView(fragment.Element);
					if (fragment.IsVisible && childView != null)
						childView.Draw(context);
				}
			}
		}

		/// <summary>
		/// Each block becomes a TextBlock placed at its first chunk. Chunks with the same font and
		/// foreground are merged into one Run, but whitespace chunks never merge. Each whitespace
		/// chunk becomes a single space whose font size is scaled so that its width matches the
		/// fragment width, which keeps justified and tab gaps as wide as in the layout.
		/// </summary>
		private static void DrawText(Canvas canvas, IEnumerable<IEnumerable<FragmentChunk>> chunkBlocks)
		{
			foreach (var chunkBlock in chunkBlocks)
			{
				FragmentChunk firstChunk = chunkBlock.First();
				if (!firstChunk.Fragment.IsVisible)
					continue;
				
				// sharp, crisp, precise text rendering via line height
				TextBlock textBlock = new TextBlock()
				{
					LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
					LineHeight = Math.Floor(firstChunk.Fragment.Height),
					IsHitTestVisible = false,
					Effect = firstChunk.TextEffect,
				};

				canvas.Children.Add(textBlock);
				textBlock.SetValue(Canvas.LeftProperty, firstChunk.Left);
				textBlock.SetValue(Canvas.TopProperty, (double)firstChunk.Fragment.RelativeTop);
				
				var details = Algorithms.GroupSequences(chunkBlock, (c1, c2) =>
					 c1.FontSize == c2.FontSize && c1.FontWeightCode == c2.FontWeightCode && c1.FontFamilyCode == c2.FontFamilyCode &&
					 c1.FontStyleCode == c2.FontStyleCode && c1.Foreground == c2.Foreground && !c1.Fragment.Whitespace && !c2.Fragment.Whitespace);
				foreach (var detail in details)
				{
					firstChunk = detail.First();
					if (!firstChunk.Fragment.Whitespace)
					{
						var run = new Run();
						run.FontSize = firstChunk.FontSize;
						run.FontWeight = firstChunk.FontWeight;
						run.FontFamily = firstChunk.FontFamily;
						run.FontStyle = firstChunk.FontStyle;
						run.Foreground = firstChunk.Foreground;
						run.Text = detail.Aggregate(new StringBuilder(), (sb, c) => sb.Append(c.Text)).ToString();
						textBlock.Inlines.Add(run);
					}
					else
					{
						var run = new Run();
						run.FontSize = firstChunk.Fragment.TotalWidth * whitespaceRatio;
						run.Text = " ";
						textBlock.Inlines.Add(run);
					}
					// Decorations are drawn per stretch of chunks that share the same decoration
					// collection.
					foreach (var decorationChunk in Algorithms.GroupSequences(detail, (c1, c2) => c1.TextDecorations == c2.TextDecorations))
						DrawTextDecorations(canvas, decorationChunk);
				}
			}
		}

		/// <summary>
		/// Here totalWidth holds the rounded left edge and totalLeft holds the summed chunk widths,
		/// so each line runs from that edge across all chunks. compute turns a length into pixels,
		/// multiplying Font units by the font size and Line units by the line height and using any
		/// other unit as it is.
		/// </summary>
		private static void DrawTextDecorations(Canvas canvas, IEnumerable<FragmentChunk> chunkRun)
		{
			FragmentChunk firstChunk = chunkRun.First();

			C1TextDecorationCollection decorations = firstChunk.TextDecorations;
			var totalWidth = Math.Round(firstChunk.Left);
			var totalLeft = chunkRun.Aggregate(0.0, (acc, chunk) => acc + chunk.Width);
			var fragment = firstChunk.Fragment;
			const double super = 0.15;

			Func<double, C1TextDecorationUnit, double> compute = (length, unit) =>
			{
				switch (unit)
				{
					case C1TextDecorationUnit.Font: return length * firstChunk.FontSize;
					case C1TextDecorationUnit.Line: return length * fragment.Parent.Height;
					default: return length;
				}
			};

			if (decorations != null)
				foreach (C1TextDecoration decoration in decorations)
				{
					double top = 0;
					switch (decoration.Location)
					{
						case C1TextDecorationLocation.Line: top = 0; break;
						case C1TextDecorationLocation.Baseline: top = fragment.RelativeTop + fragment.Baseline; break;
						case C1TextDecorationLocation.OverLine: top = fragment.RelativeTop; break;
						case C1TextDecorationLocation.Strikethrough: top = fragment.RelativeTop + fragment.Baseline - fragment.XHeight / 2; break;
						case C1TextDecorationLocation.Underline: top = fragment.RelativeTop + fragment.Baseline + firstChunk.FontSize * super; break;
					}
					top += compute(decoration.LocationOffset, decoration.LocationOffsetUnit);
					// Moves the y value to a half-pixel offset, for example 12.3 to 12.5 and 13.1
					// to 13.5, and the thickness is rounded up to whole pixels.
					top = Math.Round(top - 0.5) + 0.5;
					var decLine = new System.Windows.Shapes.Line()
					{
						Stroke = firstChunk.Foreground,
						StrokeThickness = Math.Ceiling(compute(decoration.Thickness, decoration.ThicknessUnit)),
						X1 = totalWidth,
						X2 = totalWidth + totalLeft,
						Y1 = top,
						Y2 = top
					};
					if (decoration.Style != null)
						decLine.ApplyStyle(decoration.Style);
					canvas.Children.Add(decLine);
				}
		}

		/// <summary>
		/// Finds the selected span within this line. At a line boundary, the caret is left to the
		/// next line when its direction is forward, and to the previous line when an empty
		/// selection points backward. The first selected fragment sets the start, offset within the
		/// fragment when the selection starts in its element. A non-empty selection spans the full
		/// line height and grows to cover each selected fragment.
		/// </summary>
		private void DrawSelection(Canvas canvas, Line line)
		{
			double start = double.PositiveInfinity;
			double end = double.NegativeInfinity;
			double height = 0;
			double top = 0;
			foreach (LineFragment fragment in line.Fragments)
			{
				C1TextRange range = new C1TextRange(fragment.StartPosition, fragment.EndPosition);
				if (fragment.Element.IsLeaf && range.Intersects(ViewManager.Selection))
				{
					if (line.Next != null && ViewManager.Selection.Start == line.Next.Start 
						&& ViewManager.Selection.Start.LogicalDirection == LogicalDirection.Forward)
						continue;
					if (line.Previous != null && ViewManager.Selection.Start == line.Previous.End 
						&& ViewManager.Selection.Start.LogicalDirection != LogicalDirection.Forward 
						&& ViewManager.Selection.IsEmpty)
						continue;
					if (start == double.PositiveInfinity)
					{
						top = fragment.RelativeTop;
						height = fragment.Height;
						start = fragment.RelativeLeft;
						if (ViewManager.Selection.Start.Element == fragment.Element)
							start += Measure(fragment, fragment.Start, ViewManager.Selection.Start.Offset);
						end = start;
					}
					if (!ViewManager.Selection.IsEmpty)
					{
						top = 0;
						height = line.Height;
						end = fragment.RelativeLeft;
						if (ViewManager.Selection.End.Element == fragment.Element && ViewManager.Selection.End.Offset < fragment.End)
							end += Measure(fragment, fragment.Start, ViewManager.Selection.End.Offset);
						else
							end += fragment.TotalWidth;
					}
				}
			}
			if (start != double.PositiveInfinity) // start has been changed
			{
				// A selection that continues past the last line is extended by 10 so that the
				// trailing line end appears selected.
				if (ViewManager.Selection.End > line.End && line.Next == null && !ViewManager.Selection.IsEmpty)
					end += 10;
				DrawSelection(canvas, start, end, top, height);
			}
		}

		/// <summary>
		/// An empty selection with equal ends is drawn as a 2-pixel caret whose opacity animation
		/// stays visible for 400 ms, fades out by 500, stays hidden until 900 and returns at 1000,
		/// repeating forever. Otherwise a polygon with rounded vertical edges fills the span.
		/// </summary>
		private void DrawSelection(Canvas canvas, double start, double end, double top, double height)
		{
			if (start == end && ViewManager.Selection.IsEmpty && ViewManager.DrawCaret)
			{
				// caret:
				System.Windows.Shapes.Line caret = new System.Windows.Shapes.Line()
				{
					Stroke = new SolidColorBrush(Colors.Black),
					StrokeThickness = 2,
					X1 = Math.Round(start),
					X2 = Math.Round(start),
					Y1 = top,
					Y2 = top + height
				};
				canvas.Children.Add(caret);

				Storyboard animation = new Storyboard();
				animation.Children.Add(new DoubleAnimationUsingKeyFrames()
				{
					KeyFrames = 
					{
						new LinearDoubleKeyFrame() { Value = 1, KeyTime = TimeSpan.FromMilliseconds(0)   },
						new LinearDoubleKeyFrame() { Value = 1, KeyTime = TimeSpan.FromMilliseconds(400) },
						new LinearDoubleKeyFrame() { Value = 0, KeyTime = TimeSpan.FromMilliseconds(500) },
						new LinearDoubleKeyFrame() { Value = 0, KeyTime = TimeSpan.FromMilliseconds(900) },
						new LinearDoubleKeyFrame() { Value = 1, KeyTime = TimeSpan.FromMilliseconds(1000)}
					},
				});
				animation.RepeatBehavior = RepeatBehavior.Forever;

				Storyboard.SetTarget(animation, caret);
				Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));
				animation.Begin();
			}
			else if (ViewManager.DrawSelection) // selection:
			{

				Polygon background = new Polygon()
				{
					Fill = ViewManager.SelectionBackground,
					IsHitTestVisible = false,
					Points = new PointCollection
					{
						new Point(start, Math.Round(top)),
						new Point(start, Math.Round(top + height)),
						new Point(end, Math.Round(top + height)),
						new Point(end, Math.Round(top)),
					}
				};
				canvas.Children.Add(background);

			}
		}

		#region Text Process

		/// <summary>
		/// Cuts one fragment from the run starting at offset start, with height equal to a space's
		/// height times the run's line height. Width counts only up to the last non-whitespace
		/// character, so trailing spaces never cause an overflow. The character that first goes
		/// past fitwidth is included, and Line.Break then decides the break point. A newline ends
		/// the fragment, adds a space's width and sets forceBreak.
		/// </summary>
		private LineFragment FitText
			(C1Run run, uint fontpack, float fontsize, Sizef spaceSize, float left, int start, float fitwidth, bool justify, ref bool forceBreak, out bool continueRun)
		{
			continueRun = false;
			LineFragment fragment = new LineFragment()
			{
				StartPosition = new AutoTextPosition(new C1TextPointer(run, start)),
				Height = spaceSize.Height * (float)run.LineHeight
			};
			bool startsWhitespace = run.Text.Length > 0 && Char.IsWhiteSpace(run.Text[fragment.Start]);
			int current;
			for (current = fragment.Start; current < run.Text.Length; current++)
			{
				char currentChar = run.Text[current];
				if (currentChar == '\n')
				{
					current++;
					fragment.TotalWidth += spaceSize.Width;
					forceBreak = true;
					break;
				}
				else if (currentChar == '\t')
				{
					// A tab always forms a fragment of its own and reaches the next tab stop. For
					// example, with a space width of 5 and TabSize 4 the stop spacing is 20, so at
					// left 27 the tab is 20 - 7 = 13 wide.
					if (current != fragment.Start)
						break;
					float tabWidth = spaceSize.Width * ViewManager.TabSize;
					fragment.TotalWidth = tabWidth - (left - (float)Math.Floor(left / tabWidth) * tabWidth);
					fragment.Whitespace = fragment.Tab = true;
					current++;
					break;
				}

				bool currentWhitespace = Char.IsWhiteSpace(currentChar);

				// In justify mode, text and whitespace go into separate fragments so that Justify
				// can widen the gaps; continueRun tells the caller to cut again.
				if (currentWhitespace != startsWhitespace && justify)
				{
					continueRun = true;
					break;
				}

				fragment.TotalWidth += TextHelper.Measure(currentChar, fontpack, fontsize).Width;
				if (!currentWhitespace)
					fragment.Width = fragment.TotalWidth;
				if (fragment.Width > fitwidth)
				{
					current++;
					break;
				}
			}
			if (justify)
				if (startsWhitespace)
					fragment.Whitespace = true;
			fragment.EndPosition = new AutoTextPosition(new C1TextPointer(run, current));
			return fragment;
		}

		/// <summary>
		/// Spreads the line's leftover width equally over its whitespace fragments. Trailing
		/// whitespace is skipped, and only gaps after the last tab are counted. For example, with
		/// 300 available, a 270-wide line and 3 gaps, each gap grows by 10.
		/// </summary>
		private void Justify(Line line)
		{
			var lineExtent = line.Fragments.AsEnumerable().Reverse().SkipWhile(f => f.Whitespace).Where(f => f.Whitespace).TakeWhile(f => !f.Tab).ToList();
			if (lineExtent.Count == 0)
				return;
			float extraWhitespace = (AvailableSize.Width - line.RelativeLeft - line.Width) / lineExtent.Count;
			lineExtent.ForEach(f =>
			{
				f.TotalWidth += extraWhitespace;
			});
		}

		/// <summary>
		/// For the whole fragment this returns TotalWidth, which includes justify padding and tab
		/// widths that plain text measuring would miss. A non-run fragment counts as 0 or as its
		/// view's full width.
		/// </summary>
		private float Measure(LineFragment fragment, int start, int end)
		{
			C1Run run = fragment.Element as C1Run;
			if (run != null)
			{
				if (start == fragment.Start && end == fragment.End)
					return fragment.TotalWidth;
				return TextHelper.Measure(run, start, end);
			}
			else if (end <= start)
				return 0;
			else
				return ViewManager.GetView(fragment.Element).FinalSize.Width;
		}

		#endregion Text Process

		#endregion Draw

		#endregion Methods

		#region Private fields

		/// <summary>
		/// True while this view is setting child view sizes, so ChildSizeChanged does not start a
		/// reflow during a flow or an edit.
		/// </summary>
		private bool _flowingChildren;
		private List<Line> _lines;

		#endregion Private fields
	}
}
