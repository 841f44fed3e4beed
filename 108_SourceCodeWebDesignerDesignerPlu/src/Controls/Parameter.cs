/*
 * Shows one editable name/value row with a selection checkbox. A text change in either watermark
 * box raises ValueChanged, with this control as sender and null arguments. IsSelected reports the
 * checkbox state. During drag and drop, the value box becomes the drop target only while the
 * pointer is over it.
 */
using System;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.Designer.Common;
using C1.Silverlight.RichTextBox;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class Parameter : UserControl, IDragDrop, IDisposable
    {
        #region Public Delegates & Events

        public event RoutedEventHandler ValueChanged;

        #endregion
        public Parameter()
        {
            InitializeComponent();
          
            // Both boxes share one handler, so editing either the name or the value raises
            // ValueChanged.
            txtParamName.TextChanged += new EventHandler<C1TextChangedEventArgs>(txtParamValue_TextChanged);
            txtParamValue.TextChanged += new EventHandler<C1TextChangedEventArgs>(txtParamValue_TextChanged);
            // Only the name box gets this watermark text.
            txtParamName.Watermark = "Type Here";
        }

        private void txtParamValue_TextChanged(object sender, C1TextChangedEventArgs e)
        {
            if (ValueChanged != null)
            {
                // The arguments are null, so ValueChanged handlers must not read them.
                ValueChanged(this, null);

            }
        }

        #region Public GET Properties!

        /// <summary>
        /// Reading Value on an unset nullable throws, so this getter fails if the checkbox is
        /// indeterminate.
        /// </summary>
        public bool IsSelected { get { return Selected.IsChecked.Value; } }

        #endregion
     
        #region IDragDrop public Methods

        /// <summary>
        /// OnDragLeave
        /// </summary>
        /// <param name="dragdata"></param>
        /// <param name="e"></param>
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// OnDragOver
        /// </summary>
        /// <param name="dragData"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop dropTarget = null;
                       
            Point ptTxtParamValue = e.GetPosition(txtParamValue);
            // The bounds use the value box's own size. A 200 by 30 box accepts (10, 30) but
            // rejects (0, 10) and (200, 10).
            if ((ptTxtParamValue.X > 0 && ptTxtParamValue.X < txtParamValue.ActualWidth) && (ptTxtParamValue.Y > 0 && ptTxtParamValue.Y <= txtParamValue.ActualHeight))
                dropTarget =  txtParamValue.OnDragOver(dragData, e);

            // Null means the pointer is outside the value box, so this row offers no drop target.
            return dropTarget;
        }

        /// <summary>
        /// OnDrop
        /// </summary>
        /// <param name="dragData"></param>
        /// <param name="e"></param>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
        }

        public bool IsDisposed
        {
            get { return false; }
        }
    }
}
