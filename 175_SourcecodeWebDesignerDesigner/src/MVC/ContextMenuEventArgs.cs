/*
 * Carries the point where a context menu was requested and a Handled flag. The flag starts false
 * and any code holding the object can set it. The location is fixed at construction because it has
 * no setter.
 */
using System.Windows;

namespace Sourcecode.WebDesigner.Designer.MVC
{
    public class ContextMenuEventArgs
    {
        private Point _location;
        private bool _handled;

        public ContextMenuEventArgs(Point location)
        {
            _location = location;
            _handled = false;
        }

        public bool Handled
        {
            get
            {
                return _handled;
            }
            set
            {
                _handled = value;
            }
        }

        public Point Location
        {
            get
            {
                return _location;
            }
        }
    }
}
