/*
 * Tree view that lists K2ActionItem entries with a striped background and can scroll to an item.
 * Once its template is applied, it finds the scroll viewer part and gives every even-indexed
 * action item a fixed brush. ScrollIntoView needs that scroll viewer; calls made before the
 * template is applied only record the item.
 */
namespace SourceCode.Workflow.WizardFramework.Controls
{
    #region Namespaces

    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Controls;


    #endregion

    public class K2ActionSelector : TreeView,IDisposable 
    {
        #region Global Variables

        private ScrollViewer _scrollView;
        private SolidColorBrush _brush;

        /// <summary>
        /// Item recorded by ScrollIntoView while no scroll viewer is known.
        /// </summary>
        private object _itemToScrollTo;

        #endregion
        #region C'tor

        static K2ActionSelector()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(K2ActionSelector),
                                                                      new FrameworkPropertyMetadata(
                                                                          typeof(K2ActionSelector)));
        }


        public K2ActionSelector()
        {
            // One brush instance is shared by every striped item.
            _brush = new SolidColorBrush(Color.FromRgb(246, 246, 245));
        }

        #endregion
        #region Overridden Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must name its ScrollViewer "SelectorScrollViewer". If the part is
            // missing the field stays null, and ScrollIntoView then only records items.
            _scrollView = (ScrollViewer)GetTemplateChild("SelectorScrollViewer");

            for(int i = 0; i < Items.Count; i++)
            {
                if(Items[i] is K2ActionItem)
                {
                    // Example: items at index 0, 2 and 4 get the stripe brush. Entries of other
                    // types still count toward the index, so the stripe follows position in Items.
                    if(i % 2 == 0)
                    (Items[i] as K2ActionItem).BorderBackground = _brush;
                }
            }

        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Scrolls an item into view (or selects it).
        /// </summary>
        /// <param name="item">The item to display.</param>
        public void ScrollIntoView(object item)
        {
            // Only FrameworkElement items are handled; plain data items are ignored.
            if (item is FrameworkElement)
            {
                if (_scrollView == null)
                {
                    _itemToScrollTo = item;
                    return;
                }

                int itemIndex = Items.IndexOf(item);
                int selectedIndex = Items.IndexOf(SelectedItem);
                if (selectedIndex == -1)
                    selectedIndex = 0;

                // Brings the target into view from the current scroll position, and only when the
                // target lies below the selected item. When nothing is selected, the comparison
                // starts from the first item.
                int sign = Math.Sign(itemIndex - selectedIndex);
                if (sign == 1)
                {
                    ((FrameworkElement)item).BringIntoView();
                }

            }


        }
        #endregion

        #region IDisposeable

        /// <summary>
        /// Indicates whether the object has been disposed.
        /// </summary>
        private bool _isDisposed;

        ~K2ActionSelector()
        {
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);

            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the brush and template references; the unmanaged path has nothing to
                // clear.
                _brush = null;
                _itemToScrollTo = null;
                _scrollView = null;
            }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }
}
