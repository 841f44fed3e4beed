/*
 * Wraps a collection of activities and hands out a copy that leaves out start activities.
 */
using System.Linq;
using System.Collections.ObjectModel;

namespace SourceCode.Viewflow.Controls
{
    /// <summary>
    /// Exposes activities for displaying xaml graph.
    /// </summary>
    public class ActivityGraph
    {
        private ObservableCollection<Activity> _activities;

        public ObservableCollection<Activity> Activities
        {
            get
            {
                // Each read builds a new collection from the current contents, so later changes to
                // the source do not appear in it, and adding to the returned collection does not
                // change _activities.
                return new ObservableCollection<Activity>(
                    _activities.Where(a => a.IsStart == false).ToList());
            }
        }

        public ActivityGraph(ObservableCollection<Activity> activities)
        {
            _activities = activities;
        }
    }
}
