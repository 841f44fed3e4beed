/*
 * Shows a K2Field as a single line of text inside a transparent border 20 units high. Each part of
 * the field becomes either a plain text run or an inline FieldPartVisual chip. Changes to the
 * K2Field dependency property reach Update through a property-descriptor hook, and so do the
 * field's item added, removed and property-changed events. Update marshals to the dispatcher
 * thread and has UpdateUI rebuild all inlines from scratch. _hookedK2Field remembers which field
 * UpdateUI subscribed to, so the next rebuild can detach from it after the property has moved on,
 * and Dispose removes the remaining hooks.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public class FieldPartRenderer : Border, IDisposable
    {
        /// <summary>
        /// Shared by every instance and assigned to each inner TextBlock, so all renderers start
        /// with the same face.
        /// </summary>
        private static FontFamily _font = new FontFamily("Arial");
        /// <summary>
        /// Registered with a null default; because the constructor hooks value changes through a
        /// descriptor, assignments through SetValue or bindings rebuild the text too, not only the
        /// CLR setter below.
        /// </summary>
        public static readonly DependencyProperty K2FieldProperty = DependencyProperty.Register(name: "K2Field", propertyType: typeof(K2Field), ownerType: typeof(FieldPartRenderer), typeMetadata: new UIPropertyMetadata(null));
        private TextBlock _text;
        /// <summary>
        /// Kept so Dispose can pass the same delegate instance to RemoveValueChanged; a newly
        /// created delegate would not match the registered one.
        /// </summary>
        EventHandler _k2FieldChangedEvent;
        /// <summary>
        /// The field whose item events UpdateUI last subscribed to; null before the first rebuild
        /// and after K2Field is cleared.
        /// </summary>
        private K2Field _hookedK2Field;
        #region Constructors

        public FieldPartRenderer()
            : base()
        {
            // The TextBlock is the border's only child; no wrapping plus character-ellipsis
            // trimming keeps long field contents on one line within the fixed height.
            _text = new TextBlock();
            _text.FontFamily = _font;
            _text.FontSize = 11;
            _text.FontWeight = FontWeights.Normal;
            _text.Foreground = Brushes.Black;
            _text.VerticalAlignment = VerticalAlignment.Center;
            _text.TextTrimming = TextTrimming.CharacterEllipsis;
            _text.TextWrapping = TextWrapping.NoWrap;
            _text.Background = Brushes.Transparent;

            Background = Brushes.Transparent;
            Height = 20;
            Child = _text;

            // FromProperty can return null, and then no handler is attached, so property changes
            // would not rebuild the text.
            DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(
                   K2FieldProperty,
                   typeof(FieldPartRenderer));
            if (descriptor != null)
            {
                _k2FieldChangedEvent = new EventHandler(K2Field_Changed);
                descriptor.AddValueChanged(this, _k2FieldChangedEvent);
            }

        }
        #endregion
        private void K2Field_Changed(object sender, EventArgs e)
        {
            Update();
        }
        #region Private Methods
        private void Update()
        {
            // Inlines belong to the dispatcher thread; a change raised on another thread is run
            // through a synchronous Invoke, so the caller waits until the rebuild is done.
            if (Dispatcher.CheckAccess())
            {
                UpdateUI();
                return;
            }
            Dispatcher.Invoke(priority: DispatcherPriority.Normal, method: new Action(
                             () =>
                             {
                                 UpdateUI();
                             }));
        }

        private void UpdateUI()
        {
            // Detaching from the previously rendered field first means a field that was replaced
            // no longer triggers rebuilds of this control.
            if (_hookedK2Field != null)
            {
                _hookedK2Field.AnyItemAdded -= value_AnyItemAdded;
                _hookedK2Field.AnyItemPropertyChanged -= value_AnyItemPropertyChanged;
                _hookedK2Field.AnyItemRemoved -= value_AnyItemRemoved;
                _hookedK2Field = null;
            }
            // Clearing before the null check leaves the control empty when K2Field is set to null.
            _text.Inlines.Clear();
            if (K2Field == null)
                return;

            // Removing before adding stops repeated rebuilds of the same field from adding one
            // more of UpdateUI's own subscriptions each time.
            K2Field.AnyItemAdded -= value_AnyItemAdded;
            K2Field.AnyItemPropertyChanged -= value_AnyItemPropertyChanged;
            K2Field.AnyItemRemoved -= value_AnyItemRemoved;
            foreach (K2FieldPart part in K2Field.Parts)
            {
                // Value-type parts render as plain runs; every other part is hosted as a
                // FieldPartVisual in an InlineUIContainer. For example, parts "Dear ", a field
                // reference and "," give run, chip, run.
                if (part is ValueTypePart)
                {
                    Run run = new Run((part as ValueTypePart).Text);
                    run.BaselineAlignment = BaselineAlignment.Center;
                    _text.Inlines.Add(run);

                }
                else
                {
                    FieldPartVisual visual = new FieldPartVisual();
                    visual.Text = part.Text;
                    InlineUIContainer ui = new InlineUIContainer();
                    ui.BaselineAlignment = BaselineAlignment.Center;
                    _text.Inlines.Add(new InlineUIContainer(visual));
                }
            }
            K2Field.AnyItemAdded += value_AnyItemAdded;
            K2Field.AnyItemPropertyChanged += value_AnyItemPropertyChanged;
            K2Field.AnyItemRemoved += value_AnyItemRemoved;
            _hookedK2Field = K2Field;

            // The ToolTip is assigned only when the description is non-empty.
            if (K2Field != null && !string.IsNullOrEmpty(K2Field.Description))
            {
                ToolTip = K2Field.Description;
            }
        }

        /// <summary>
        /// Each item change rebuilds the whole line rather than patching only the affected inline.
        /// </summary>
        void value_AnyItemRemoved(object sender, ItemChangeEventArgs e)
        {
            Update();
        }

        void value_AnyItemPropertyChanged(object sender, SourceCode.Framework.PropertyChangedEventArgs e)
        {
            Update();
        }

        void value_AnyItemAdded(object sender, ItemChangeEventArgs e)
        {
            Update();
        }

        #endregion
        #region Public Members
        /// <summary>
        /// Reads and writes the inner TextBlock's brush, which the constructor set to black.
        /// </summary>
        public Brush Foreground
        {
            get { return _text.Foreground; }
            set { _text.Foreground = value; }
        }
        /// <summary>
        /// Write-only; sets the inner TextBlock's size, which starts at 11.
        /// </summary>
        public double FontSize
        {
            set { _text.FontSize = value; }
        }
        public K2Field K2Field
        {
            get { return (K2Field)GetValue(FieldPartRenderer.K2FieldProperty); }
            // Detaches from the old field before storing the new value and attaches afterwards;
            // SetValue itself fires the descriptor hook, which runs the rebuild.
            set
            {
                K2Field k2FieldExisting = K2Field;
                if (k2FieldExisting != null)
                {
                    k2FieldExisting.AnyItemAdded -= value_AnyItemAdded;
                    k2FieldExisting.AnyItemPropertyChanged -= value_AnyItemPropertyChanged;
                    k2FieldExisting.AnyItemRemoved -= value_AnyItemRemoved;
                }
                SetValue(FieldPartRenderer.K2FieldProperty, value);
                if (value != null)
                {
                    value.AnyItemAdded += value_AnyItemAdded;
                    value.AnyItemPropertyChanged += value_AnyItemPropertyChanged;
                    value.AnyItemRemoved += value_AnyItemRemoved;
                }
            }
        }
        #endregion

        #region IDisposable Members

        bool _isDisposed = false;
        /// <summary>
        /// The finalizer path only drops the delegate reference; detaching from the descriptor and
        /// the field happens only when disposing is true.
        /// </summary>
        ~FieldPartRenderer()
        {
            Dispose(false);
            _isDisposed = true;
        }
        public void Dispose()
        {
            // A second call returns at once, so the handlers are not removed twice.
            if (_isDisposed) return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }
        protected virtual void Dispose(bool disposing)
        {
            // Removing the value-changed handler releases the property descriptor's hold on this
            // control, which would otherwise keep it reachable.
            if (disposing)
            {
                DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(
                   K2FieldProperty,
                   typeof(FieldPartRenderer));
                if (descriptor != null)
                {
                    descriptor.RemoveValueChanged(this, _k2FieldChangedEvent);
                }

                if (K2Field != null)
                {
                    K2Field.AnyItemAdded -= value_AnyItemAdded;
                    K2Field.AnyItemPropertyChanged -= value_AnyItemPropertyChanged;
                    K2Field.AnyItemRemoved -= value_AnyItemRemoved;
                }

                _text = null;
            }

            _k2FieldChangedEvent = null;
        }
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        #endregion
    }
}
