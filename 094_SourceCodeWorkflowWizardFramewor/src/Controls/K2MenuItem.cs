/*
 * Extends MenuItem with a bitmap icon setter and an opt-in checkable mode that raises one
 * CheckedChanged event for both check and uncheck. For submenu headers it finds the template's
 * Popup and ScrollViewer, caps the popup height to the primary screen height minus 80, and scrolls
 * 40 units per wheel event. A Header change listener is registered in the constructor and removed
 * in Dispose(true).
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public class K2MenuItem : MenuItem, System.IDisposable
    {
        /// <summary>
        /// Static and shared by all items; Dispose on any item sets it to null for every instance.
        /// </summary>
        private static FontFamily _fontFamily = new FontFamily("Arial");
        /// <summary>
        /// Kept so Dispose can pass the same delegate to RemoveValueChanged.
        /// </summary>
        private EventHandler _headerChangedEvent;
        private Popup _subMenu;
        private ScrollViewer _itemHost;
        private bool _isDisposed;

        static K2MenuItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(K2MenuItem), new FrameworkPropertyMetadata(typeof(K2MenuItem)));
        }

        public K2MenuItem()
        {
            // AddValueChanged keeps a reference to this item until Dispose(true) removes it.
            DependencyPropertyDescriptor propertyDescriptor = DependencyPropertyDescriptor.FromProperty(HeaderedItemsControl.HeaderProperty, typeof(K2MenuItem));
            if (propertyDescriptor != null)
            {
                _headerChangedEvent = new EventHandler(OnHeaderChanged);
                propertyDescriptor.AddValueChanged(this, this._headerChangedEvent);
            }
            propertyDescriptor = null;
        }

        public K2MenuItem(string text)
            : this()
        {
            this.Header = text;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Only submenu headers look up the template parts named "Popup" and "ItemsHost" and
            // hook the popup's events.
            if (this.Role == MenuItemRole.SubmenuHeader)
            {
                _subMenu = (Popup)this.GetTemplateChild("Popup");
                _subMenu.Loaded += new RoutedEventHandler(_subMenu_Loaded);
                _subMenu.MouseWheel += new MouseWheelEventHandler(_subMenu_MouseWheel);
                _itemHost = (ScrollViewer)this.GetTemplateChild("ItemsHost");
            }
        }

        public event RoutedEventHandler CheckedChanged;

        private void K2MenuItem_Checked(object sender, RoutedEventArgs e)
        {
            if (CheckedChanged != null)
            {
                // Sender is the item and the args are null, so subscribers read IsChecked from the
                // sender.
                CheckedChanged(this, null);
            }
        }

        private void K2MenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            if (CheckedChanged != null)
            {
                CheckedChanged(this, null);
            }
        }

        private void _subMenu_Loaded(object sender, RoutedEventArgs e)
        {
            // On a 1080-pixel-high primary screen, a popup taller than 1000 is cut to 1000 and
            // scrolled through the wheel handler.
            if (_subMenu.ActualHeight > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - 80)
            {
                _subMenu.Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - 80;
            }
        }

        private void _subMenu_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The step is always 40 in the wheel's direction, whatever the size of Delta.
            if (e.Delta > 0) //Scroll up
            {
                _itemHost.ScrollToVerticalOffset(_itemHost.VerticalOffset - 40);
            }
            else //Scroll down
            {
                _itemHost.ScrollToVerticalOffset(_itemHost.VerticalOffset + 40);
            }
        }

        public void OnHeaderChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The image takes the bitmap's pixel width and height and is not stretched.
        /// </summary>
        public void SetIcon(System.Drawing.Bitmap icon)
        {
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();
            img.Width = icon.Width;
            img.Height = icon.Height;
            img.Stretch = Stretch.None;
            img.Source = CommonMethods.CreateBitmapSourceFromBitmap(icon);
            base.Icon = img;
        }

        /// <summary>
        /// CheckedChanged fires only after this call has made the item checkable and subscribed
        /// both handlers.
        /// </summary>
        public void SetAsCheckable()
        {
            this.IsCheckable = true;
            this.Checked += new RoutedEventHandler(K2MenuItem_Checked);
            this.Unchecked += new RoutedEventHandler(K2MenuItem_Unchecked);
        }

        #region IDisposable Members

        ~ K2MenuItem()
        {
          // Call Dispose with false.  Since we're in the
          // destructor call, the managed resources will be
          // disposed of anyways.
          Dispose(false);
          _isDisposed = true;
        }
 
        /// <summary>
        /// Disposes of the resources (other than memory) used by 
        /// the object.
        /// </summary>
        public void Dispose()
        {
          if (_isDisposed)
            return;
          Dispose(true);
          GC.SuppressFinalize(this);
          _isDisposed = true;
        }
        /// <summary>
        /// Disposes of the resources (other than memory) used by the 
        /// object.
        /// </summary>
        /// <param name="disposing">
        /// Indicate whether the object is being disposed of or finalized.
        /// Specify true if the object is being disposed of. 
        /// Specify false if the object is being finalized.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
          if (disposing)
          {
            DependencyPropertyDescriptor propertyDescriptor = DependencyPropertyDescriptor.FromProperty(HeaderedItemsControl.HeaderProperty, typeof(K2MenuItem));
            if (propertyDescriptor != null)
            {
              propertyDescriptor.RemoveValueChanged(this, this._headerChangedEvent);
            }
            propertyDescriptor = null;
            if (this._subMenu != null)
            {
              this._subMenu.Loaded -= new RoutedEventHandler(_subMenu_Loaded);
              this._subMenu.MouseWheel -= new MouseWheelEventHandler(_subMenu_MouseWheel);
            }


          }
          
            // Runs on both paths, including the shared static font.
            _headerChangedEvent = null;
            _fontFamily = null;
            _itemHost = null;
            _subMenu = null;
           
        }

       

        /// <summary>
        /// Gets whether the object has been disposed or not.
        /// </summary>
        public bool IsDisposed
        {
          get { return _isDisposed; }
        }

        #endregion
    }
}
