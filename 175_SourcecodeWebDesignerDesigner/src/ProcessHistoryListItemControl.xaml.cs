/*
 * One row of the version history list, showing version number, save date and user. It passes
 * clicks to its ProcessHistoryControl parent, which owns the selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class ProcessHistoryListItemControl : UserControl
    {
        private int _historyId;
        private ProcessHistoryControl _parent;
        private int _previousMouseDownTimeStamp = 0;
        private bool _isSelected = false;
        private bool _isCurrent = false;

        public ProcessHistoryListItemControl(ProcessHistoryControl parent, int historyId, string date, string user)
        {
            _parent = parent;
            _historyId = historyId;
            InitializeComponent();
            Version.Text = historyId.ToString();
            Date.Text = date;
            User.Text = user;
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Every click selects the row first, so a double click loads the row it has just
            // selected.
            _parent.SelectProcessVersion(this);
            
            // Two clicks less than 300 ms apart count as a double click: at 1000 and 1250 ticks
            // the gap is 250, so the load starts. The unchecked uint cast keeps the gap correct
            // when TickCount wraps past int.MaxValue.
            if (unchecked((uint)(Environment.TickCount - _previousMouseDownTimeStamp)) < 300)
                _parent.InvokeLoad(this);
            
            _previousMouseDownTimeStamp = Environment.TickCount;
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                if (_isSelected)
                    SelectionRectangle.Visibility = Visibility.Visible;
                else
                    SelectionRectangle.Visibility = Visibility.Collapsed;
            }
        }

        public int HistoryId
        {
            get { return _historyId; }
        }

        internal void FlagAsCurrent()
        {
            _isCurrent = true;
            // Appends the current-version suffix to the shown number, and calling it twice appends
            // the suffix twice.
            Version.Text += " (" + Sourcecode.WebDesigner.Designer.Resources.ProcessHistory_CurrentVersion + ")";
        }

        internal bool IsCurrent
        {
            get
            {
                return _isCurrent;
            }
        }
    }
}
