/*
 * An items control that hosts WizardAreaItem entries, relays a left mouse button release on any
 * tracked item as the WizardClicked event with that item as sender, and marks items selected
 * through the CurrentWizard setter. OnItemsChanged keeps a private list in step with the Items
 * collection, so that on a Reset it can still unhook and dispose the items. A Reset reports no old
 * items, which is why the list is needed. OnApplyTemplate looks up named parts of the control
 * template, so the template must provide them. Dispose detaches handlers, disposes the items and
 * drops every reference.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Framework;

namespace SourceCode.Workflow.DesignerFramework
{
    public class WizardArea : ItemsControl, IDisposable
    {
        private Button TopScrollerButton;
        private Button BottomScrollerButton;
        private ScrollViewer Scroller;
        /// <summary>
        /// Mirrors the WizardAreaItem entries in Items that carry the click relay, so that they can
        /// still be found when a Reset arrives.
        /// </summary>
        private List<WizardAreaItem> _referenceList;
        /// <summary>
        /// Set only at the end of the public Dispose, so a second call returns at once.
        /// </summary>
        private bool _isDisposed;

        public event EventHandler WizardClicked;

        static WizardArea()
        {
            // Makes the control look up its default style by the WizardArea type instead of the
            // base ItemsControl style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardArea), new FrameworkPropertyMetadata(typeof(WizardArea)));
        }

        public WizardArea()
        {
            _referenceList = new List<WizardAreaItem>();
        }

        void item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (WizardClicked != null)
                WizardClicked(this, EventArgs.Empty);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must contain a Button named TopScrollerButton: a missing part returns
            // null and the Click subscription below throws, and a part of another type fails the
            // cast.
            TopScrollerButton = (Button)GetTemplateChild("TopScrollerButton");
            TopScrollerButton.Click += new RoutedEventHandler(TopScrollerButton_Click);

            BottomScrollerButton = (Button)GetTemplateChild("BottomScrollerButton");

            Scroller = (ScrollViewer)GetTemplateChild("Scroller");
        }

        void TopScrollerButton_Click(object sender, RoutedEventArgs e)
        {
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Only WizardAreaItem instances get the relay and are tracked; other objects
                    // are added to Items without either.
                    foreach (object o in e.NewItems)
                    {
                        if (o is WizardAreaItem)
                        {
                            ((WizardAreaItem)o).MouseLeftButtonUp += new MouseButtonEventHandler(WizardArea_MouseLeftButtonUp);
                            _referenceList.Add((WizardAreaItem)o);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removed items are unhooked and disposed, which clears their Content and
                    // Wizard, so a removed item should not be added again.
                    foreach (object o in e.OldItems)
                    {
                        if (o is WizardAreaItem)
                        {
                            ((WizardAreaItem)o).MouseLeftButtonUp -= new MouseButtonEventHandler(WizardArea_MouseLeftButtonUp);
                            ((WizardAreaItem)o).Dispose();
                            _referenceList.Remove((WizardAreaItem)o);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    // The tracked list is the only record of what was hooked, since a Reset
                    // carries no OldItems.
                    foreach (object o in _referenceList)
                    {
                        if (o is WizardAreaItem)
                        {
                            ((WizardAreaItem)o).MouseLeftButtonUp -= new MouseButtonEventHandler(WizardArea_MouseLeftButtonUp);
                            ((WizardAreaItem)o).Dispose();
                        }
                    }

                    // Cleared after the loop, because removing entries while enumerating the list
                    // would throw.
                    _referenceList.Clear();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Passes the clicked item as sender, so handlers can read its Wizard to learn which wizard
        /// was chosen.
        /// </summary>
        void WizardArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (WizardClicked != null)
                WizardClicked(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Selects each item whose Wizard equals the value and deselects all others. Every element
        /// of Items must be a WizardAreaItem with a non-null Wizard, or the cast or the Equals call
        /// throws.
        /// </summary>
        public IPropertyWizard CurrentWizard
        {
            set
            {
                foreach (WizardAreaItem item in Items)
                {
                    item.IsSelected = false;

                    if (item.Wizard.Equals(value))
                        item.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// The finalizer passes false, so only the final reference fields are cleared and no UI
        /// objects are touched.
        /// </summary>
        ~WizardArea()
        {
            Dispose(false);
        }

        #region IDisposable Members
        public void Dispose()
        {
            if (_isDisposed) return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Clearing Items raises a Reset through OnItemsChanged while the tracked list is still
        /// filled, so tracked items are unhooked and disposed there as well.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (TopScrollerButton != null)
                    TopScrollerButton.Click -= new RoutedEventHandler(TopScrollerButton_Click);

                if (Items != null)
                {
                    foreach (WizardAreaItem item in Items)
                    {
                        item.MouseLeftButtonUp -= item_MouseLeftButtonUp;
                        item.Dispose();
                    }

                    Items.Clear();
                }

                if (_referenceList != null)
                {
                    foreach (WizardAreaItem item in _referenceList)
                    {
                        item.MouseLeftButtonUp -= item_MouseLeftButtonUp;
                        item.Dispose();
                    }

                    _referenceList.Clear();
                }

                TopScrollerButton = null;
                BottomScrollerButton = null;
                Scroller = null;
            }

            // Runs on both paths, including the finalizer path.
            _referenceList = null;
            WizardClicked = null;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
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
