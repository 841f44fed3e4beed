using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// An element of a rich text document: a container of child elements, or a leaf such as a run
    /// of text. Every change goes through TextChange, which tells the document before and after,
    /// with how to undo and redo it, so the document's history can take it back.
    /// </summary>
    public abstract class C1TextElement
    {
        private readonly C1TextElementCollection _children;
        private C1TextElementStyle _style = new C1TextElementStyle();

        protected C1TextElement()
        {
            _children = new C1TextElementCollection(this);
        }

        public C1TextElement Parent { get; internal set; }

        /// <summary>Raised before each change of this element or of one inside it.</summary>
        public event EventHandler<C1TextChangedEventArgs> TextChanging;

        /// <summary>Raised after each change of this element or of one inside it.</summary>
        public event EventHandler<C1TextChangedEventArgs> TextChanged;

        public static readonly StyleProperty FontFamilyProperty = new StyleProperty("FontFamily", null, true, true);
        public static readonly StyleProperty FontSizeProperty = new StyleProperty("FontSize", null, true, true);
        public static readonly StyleProperty FontWeightProperty = new StyleProperty("FontWeight", null, true, true);
        public static readonly StyleProperty FontStyleProperty = new StyleProperty("FontStyle", null, true, true);
        public static readonly StyleProperty MarginProperty = new StyleProperty("Margin", null, false, true);
        public static readonly StyleProperty PaddingProperty = new StyleProperty("Padding", null, false, true);
        public static readonly StyleProperty BorderThicknessProperty = new StyleProperty("BorderThickness", null, false, true);
        public static readonly StyleProperty BorderBrushProperty = new StyleProperty("BorderBrush", null, false, false);
        public static readonly StyleProperty BackgroundProperty = new StyleProperty("Background", null, false, false);
        public static readonly StyleProperty ForegroundProperty = new StyleProperty("Foreground", null, true, false);
        public static readonly StyleProperty TextDecorationsProperty = new StyleProperty("TextDecorations", null, true, false);
        public static readonly StyleProperty TextEffectProperty = new StyleProperty("TextEffect", null, true, false);
        public static readonly StyleProperty LineHeightProperty = new StyleProperty("LineHeight", 1.0, true, true);
        public static readonly StyleProperty VerticalAlignmentProperty = new StyleProperty("VerticalAlignment", C1VerticalAlignment.Baseline, false, true);
        public static readonly StyleProperty VisibilityProperty = new StyleProperty("Visibility", C1Visibility.Visible, false, true);

        /// <summary>
        /// The value of a style property: the element's own, else, for an inherited property, its
        /// nearest parent's, else the property's default.
        /// </summary>
        public T GetValue<T>(StyleProperty property)
        {
            for (C1TextElement element = this; element != null; element = property.Inherited ? element.Parent : null)
            {
                object value = element.Style[property.Name];
                if (value != null)
                {
                    return (T)value;
                }
            }
            // No default (null) gives the type's own: no thickness, no brush, the first member.
            return property.DefaultValue == null ? default(T) : (T)property.DefaultValue;
        }

        /// <summary>Sets a style property of this element, as a change the history can undo.</summary>
        public void SetValue(StyleProperty property, object value)
        {
            object oldValue = Style[property.Name];
            TextChange(
                TextChangedAction.StyleChange,
                ContentRange,
                ContentRange,
                null,
                undo: p => p.Element.SetValue(property, oldValue),
                redo: p => p.Element.SetValue(property, value),
                action: () => Style[property.Name] = value,
                styleProperty: property);
        }

        public Thickness Margin { get { return GetValue<Thickness>(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public Thickness Padding { get { return GetValue<Thickness>(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public Thickness BorderThickness { get { return GetValue<Thickness>(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public Brush BorderBrush { get { return GetValue<Brush>(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Brush Background { get { return GetValue<Brush>(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush Foreground { get { return GetValue<Brush>(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public C1TextDecorationCollection TextDecorations { get { return GetValue<C1TextDecorationCollection>(TextDecorationsProperty); } set { SetValue(TextDecorationsProperty, value); } }
        public double LineHeight { get { return GetValue<double>(LineHeightProperty); } set { SetValue(LineHeightProperty, value); } }
        public C1VerticalAlignment VerticalAlignment { get { return GetValue<C1VerticalAlignment>(VerticalAlignmentProperty); } set { SetValue(VerticalAlignmentProperty, value); } }
        public C1Visibility Visibility { get { return GetValue<C1Visibility>(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }

        /// <summary>A collapsed element takes no room and is skipped by layout.</summary>
        public bool IsCollapsed
        {
            get { return Visibility == C1Visibility.Collapsed; }
        }

        /// <summary>An element whose content is not elements: text, or a hosted user interface element.</summary>
        public bool IsLeaf
        {
            get { return this is C1Run || this is C1InlineUIContainer || this is C1BlockUIContainer; }
        }

        /// <summary>The elements that hold this one, the root first; the element itself is not in it.</summary>
        public List<C1TextElement> GetParents()
        {
            var parents = new List<C1TextElement>();
            for (C1TextElement parent = Parent; parent != null; parent = parent.Parent)
            {
                parents.Insert(0, parent);
            }
            return parents;
        }

        /// <summary>This element and every element inside it, parents before their children.</summary>
        public IEnumerable<C1TextElement> EnumerateSubtree()
        {
            yield return this;
            foreach (C1TextElement child in Children)
            {
                foreach (C1TextElement element in child.EnumerateSubtree())
                {
                    yield return element;
                }
            }
        }

        public C1TextElementCollection Children
        {
            get { return _children; }
        }

        /// <summary>Set while the element changes its own children, so the change is not recorded twice.</summary>
        public bool PreventCollectionChanged { get; set; }

        public C1TextElementStyle Style
        {
            get { return _style; }
            set { _style = value ?? new C1TextElementStyle(); }
        }

        /// <summary>The font the element takes from its style, or else from its parent's.</summary>
        public FontFamily FontFamily
        {
            get { return (FontFamily)GetStyleValue("FontFamily") ?? TextHelper.DefaultFontFamily; }
            set { SetValue(FontFamilyProperty, value); }
        }

        public double FontSize
        {
            get { return (double?)GetStyleValue("FontSize") ?? 11.0; }
            set { SetValue(FontSizeProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight?)GetStyleValue("FontWeight") ?? FontWeights.Normal; }
            set { SetValue(FontWeightProperty, value); }
        }

        public FontStyle FontStyle
        {
            get { return (FontStyle?)GetStyleValue("FontStyle") ?? FontStyles.Normal; }
            set { SetValue(FontStyleProperty, value); }
        }

        /// <summary>The codes the text measuring packs a font into.</summary>
        internal uint FontFamilyCode
        {
            get { return TextHelper.EncodeFamily(FontFamily); }
        }

        internal uint FontWeightCode
        {
            get { return TextHelper.EncodeWeight(FontWeight); }
        }

        internal uint FontStyleCode
        {
            get { return TextHelper.EncodeStyle(FontStyle); }
        }

        private object GetStyleValue(string property)
        {
            for (C1TextElement element = this; element != null; element = element.Parent)
            {
                object value = element.Style[property];
                if (value != null)
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>The top element: the document, once the element is in one.</summary>
        public C1TextElement Root
        {
            get
            {
                C1TextElement root = this;
                while (root.Parent != null)
                {
                    root = root.Parent;
                }
                return root;
            }
        }

        public int Index
        {
            get { return Parent == null ? -1 : Parent.Children.IndexOf(this); }
        }

        public C1TextElement NextSibling
        {
            get
            {
                int index = Index;
                return Parent != null && index + 1 < Parent.Children.Count ? Parent.Children[index + 1] : null;
            }
        }

        public C1TextElement PreviousSibling
        {
            get
            {
                int index = Index;
                return Parent != null && index > 0 ? Parent.Children[index - 1] : null;
            }
        }

        public virtual C1TextPointer ContentStart
        {
            get { return new C1TextPointer(this, 0); }
        }

        public virtual C1TextPointer ContentEnd
        {
            get { return new C1TextPointer(this, Children.Count); }
        }

        public C1TextRange ContentRange
        {
            get { return new C1TextRange(ContentStart, ContentEnd); }
        }

        /// <summary>Removes count children from start.</summary>
        public virtual void Remove(int start, int count)
        {
            if (count == 0)
            {
                return;
            }

            List<C1TextElement> removed = Children.Skip(start).Take(count).ToList();
            TextChange(
                TextChangedAction.Remove,
                new C1TextRange(new C1TextPointer(this, start), new C1TextPointer(this, start + count)),
                new C1TextRange(new C1TextPointer(this, start)),
                null,
                undo: p =>
                {
                    for (int i = 0; i < removed.Count; i++)
                    {
                        p.Element.Children.Insert(p.Offset + i, removed[i]);
                    }
                },
                redo: p => p.Element.Remove(p.Offset, count),
                action: () =>
                {
                    PreventCollectionChanged = true;
                    for (int i = 0; i < count; i++)
                    {
                        Children.RemoveAt(start);
                    }
                    PreventCollectionChanged = false;
                });
        }

        /// <summary>
        /// Splits the element in two at offset, the children after it going to a new element of the
        /// same type and style after this one; returns the position between the two. At either edge,
        /// without splitEdges, nothing is split and the position before or after this element is given.
        /// </summary>
        public virtual C1TextPointer Split(int offset, bool splitEdges)
        {
            if (Parent == null)
            {
                throw new InvalidOperationException("Root element cannot be split.");
            }

            if (offset >= ContentEnd.Offset && !splitEdges)
            {
                return new C1TextPointer(Parent, Index + 1);
            }

            if (offset == 0 && !splitEdges)
            {
                return new C1TextPointer(Parent, Index);
            }

            C1TextElement element = ShallowClone();
            List<C1TextElement> moved = Children.Skip(offset).ToList();
            TextChange(
                TextChangedAction.Insert,
                new C1TextRange(new C1TextPointer(this, offset)),
                new C1TextRange(new C1TextPointer(this, offset), element.ContentStart),
                null,
                undo: p => p.Element.JoinSibling(),
                redo: p => p.Element.Split(offset, splitEdges),
                action: () =>
                {
                    PreventCollectionChanged = true;
                    element.PreventCollectionChanged = true;
                    foreach (C1TextElement child in moved)
                    {
                        Children.Remove(child);
                        element.Children.Add(child);
                    }
                    element.PreventCollectionChanged = false;
                    PreventCollectionChanged = false;
                    Parent.PreventCollectionChanged = true;
                    Parent.Children.Insert(Index + 1, element);
                    Parent.PreventCollectionChanged = false;
                });

            return new C1TextPointer(Parent, Index + 1);
        }

        /// <summary>Takes the children of the next sibling, of the same type, which is then removed.</summary>
        public virtual void JoinSibling()
        {
            C1TextElement next = NextSibling;
            if (next == null)
            {
                throw new InvalidOperationException("Invalid join: this element doesn't have a following sibling");
            }

            if (GetType() != next.GetType())
            {
                throw new InvalidOperationException("Invalid join: next sibling has a different type");
            }

            C1TextPointer oldEnd = ContentEnd;
            TextChange(
                TextChangedAction.Remove,
                new C1TextRange(ContentEnd, next.ContentStart),
                new C1TextRange(ContentEnd),
                null,
                undo: p => p.Element.Split(oldEnd.Offset, false),
                redo: p => p.Element.JoinSibling(),
                action: () =>
                {
                    List<C1TextElement> moved = next.Children.ToList();
                    next.PreventCollectionChanged = true;
                    next.Children.Clear();
                    next.PreventCollectionChanged = false;
                    PreventCollectionChanged = true;
                    foreach (C1TextElement child in moved)
                    {
                        Children.Add(child);
                    }
                    PreventCollectionChanged = false;
                    Parent.PreventCollectionChanged = true;
                    Parent.Children.Remove(next);
                    Parent.PreventCollectionChanged = false;
                });
        }

        /// <summary>A copy of the element with copies of its children.</summary>
        public virtual C1TextElement Clone()
        {
            C1TextElement element = ShallowClone();
            foreach (C1TextElement child in Children)
            {
                element.Children.Add(child.Clone());
            }
            return element;
        }

        /// <summary>A new element of the same type with a copy of the style, and no content.</summary>
        protected C1TextElement ShallowClone()
        {
            C1TextElement element = CreateNewElement();
            element.Style = new C1TextElementStyle(Style);
            return element;
        }

        protected virtual C1TextElement CreateNewElement()
        {
            return (C1TextElement)Activator.CreateInstance(GetType());
        }

        internal virtual object GetContent(int index)
        {
            return index >= 0 && index < Children.Count ? Children[index] : null;
        }

        internal virtual object GetContent(int start, int count)
        {
            List<C1TextElement> children = Children.Skip(Math.Max(0, start)).Take(count).ToList();
            return children.Count > 0 ? children : null;
        }

        internal virtual void SetContent(int index, object content)
        {
            var element = content as C1TextElement;
            if (element != null)
            {
                Children.Insert(index, element);
            }
        }

        /// <summary>
        /// Applies a change: the element and those that hold it, up to the document, hear of it
        /// before (TextChanging) and after (TextChanged), then what waits for the change to be
        /// applied runs. The pointer map tells, for each
        /// element changed, where a position in it moves.
        /// </summary>
        protected void TextChange(
            TextChangedAction changeAction,
            C1TextRange oldRange,
            C1TextRange newRange,
            Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>> pointerMap,
            Action<C1TextPointer> undo,
            Action<C1TextPointer> redo,
            Action action,
            StyleProperty styleProperty = null)
        {
            var e = new C1TextChangedEventArgs(changeAction, oldRange, newRange, undo, redo, pointerMap) { StyleProperty = styleProperty };
            var elements = new List<C1TextElement> { this };
            elements.AddRange(GetParents().AsEnumerable().Reverse());
            foreach (C1TextElement element in elements)
            {
                if (element.TextChanging != null)
                {
                    element.TextChanging(element, e);
                }
            }
            action();
            e.TakeNewElements();
            foreach (C1TextElement element in elements)
            {
                if (element.TextChanged != null)
                {
                    element.TextChanged(element, e);
                }
            }
            e.RaiseChanged();
        }

        internal void ChangeChildren(TextChangedAction changeAction, C1TextRange oldRange, C1TextRange newRange, Action<C1TextPointer> undo, Action<C1TextPointer> redo, Action action)
        {
            TextChange(changeAction, oldRange, newRange, null, undo, redo, action);
        }

        /// <summary>The symbols of the content: characters of a leaf, or each child with its two tags.</summary>
        internal int SymbolLength
        {
            get { return SymbolsBefore(Children.Count == 0 ? ContentEnd.Offset : Children.Count); }
        }

        /// <summary>The symbols of the content before the given offset.</summary>
        internal int SymbolsBefore(int offset)
        {
            if (Children.Count == 0)
            {
                return offset;
            }
            int symbols = 0;
            for (int i = 0; i < offset && i < Children.Count; i++)
            {
                symbols += Children[i].SymbolLength + 2;
            }
            return symbols;
        }
    }
}
