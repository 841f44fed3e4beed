/*
 * View model for the list comparison details pane. Assigning SelectedTarget drives the whole pane.
 * PopulateData fills the differences, source list, heading and both site strings from the target's
 * mapping and model, and each setter raises its change notification. The two column widths are
 * clamped to a minimum when set.
 */
#region using
using System.Collections.Generic;
using SourceCode.ComponentModel;
#endregion

namespace SourceCode.Management.Controls
{
    public class ListCompareMoreInfoControlViewModel : NotifyPropertyChangedBase
    {
        #region Private fields
        private List<ServiceObjectDifference> _differences;
        private SelectSharePointListTreeItem _selectedTarget;
        private SharePointListInfo _source;
        private string _heading;
        private string _sourceSite;
        private string _targetSite;
        /// <summary>
        /// Width 250 and minimum 100. Setting a smaller width stores the minimum instead.
        /// </summary>
        private ColumnWith _itemColumnWidth = new ColumnWith { Width = 250, MinWidth = 100 };
        private ColumnWith _reasonColumnWidth = new ColumnWith { Width = 350, MinWidth = 100 };
        #endregion

        #region Public Properties
        public List<ServiceObjectDifference> Differences
        {
            get { return _differences; }
            private set
            {
                _differences = value;
                NotifyPropertyChanged();
            }
        }

        public SelectSharePointListTreeItem SelectedTarget
        {
            get { return _selectedTarget; }
            set
            {
                _selectedTarget = value;
                // Dependent properties are filled and announced before SelectedTarget's own
                // notification. The target must be non-null, or PopulateData throws.
                PopulateData();
                NotifyPropertyChanged();
            }
        }

        public SharePointListInfo Source
        {
            get { return _source; }
            private set
            {
                _source = value;
                NotifyPropertyChanged();
            }
        }

        public double ItemColumnWidth
        {
            get
            {
                return _itemColumnWidth.Width;
            }
            set
            {
                // Values below the minimum are raised to it. For example, setting 50 stores 100,
                // while 300 is stored as is.
                _itemColumnWidth.Width = value < _itemColumnWidth.MinWidth ? _itemColumnWidth.MinWidth : value;
                NotifyPropertyChanged();
            }
        }

        public double ReasonColumnWidth
        {
            get
            {
                return _reasonColumnWidth.Width;
            }
            set
            {
                // Same clamp, with minimum 100.
                _reasonColumnWidth.Width = value < _reasonColumnWidth.MinWidth ? _reasonColumnWidth.MinWidth : value;
                NotifyPropertyChanged();
            }
        }

        public string Heading
        {
            get { return _heading; }
            private set
            {
                _heading = value;
                NotifyPropertyChanged();
            }
        }

        public string SourceSite
        {
            get { return _sourceSite; }
            private set
            {
                _sourceSite = value;
                NotifyPropertyChanged();
            }
        }
        public string TargetSite
        {
            get { return _targetSite; }
            private set
            {
                _targetSite = value;
                NotifyPropertyChanged();
            }
        }
        #endregion

        #region Constructor
        public ListCompareMoreInfoControlViewModel()
        {

        }
        #endregion

        private void PopulateData()
        {
            // The differences list is taken from the target's mapping as is, so later changes to
            // that list are seen here.
            Differences = SelectedTarget.Mapping.Differences;
            Source = SelectedTarget.Model.SharePointTreeItem.InfoItem as SharePointListInfo;
            // The heading is formatted with the source item's display name first and the target's
            // display name second.
            Heading = string.Format(Resources.ListCompareMoreInfoHeading, SelectedTarget.Model.SharePointTreeItem.InfoItem.DisplayName, SelectedTarget.InfoItem.DisplayName);
            // The source info must be a SharePointListInfo, or Source is null and this line
            // throws. The site text joins the server and site display names with no separator.
            SourceSite = Source.Site.Server.DisplayName + Source.Site.DisplayName;
            var targetList = (SharePointListInfo)SelectedTarget.InfoItem;
            TargetSite = targetList.Site.Server.DisplayName + targetList.Site.DisplayName; ;
        }
    }
}
