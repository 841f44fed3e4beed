/*
 * Wraps either an Activity or a Destination. The constructor used decides which one is set, and
 * the other property always returns null, so callers can test which kind they hold.
 */
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer.MVC
{
    public class FavoritesWrapper
    {
        private Activity _activity;
        private Destination _destination;

        public FavoritesWrapper(Activity activity)
        {
            _activity = activity;
            _destination = null;
        }

        public FavoritesWrapper(Destination destination)
        {
            _activity = null;
            _destination = destination;
        }

        public Destination Destination
        {
            get
            {
                return _destination;
            }
        }

        public Activity Activity
        {
            get
            {
                return _activity;
            }
        }
    }
}
