/*
 * Hosts a stack of ViewContainers, one per process level, and drives navigation between them. The
 * page creates a root container on load. A sub-process click, from a container or through the
 * ISubProcessCaller entry point SetSubProcess, closes the current view and pushes a new container
 * whose breadcrumbs name every container beneath it. Choosing a breadcrumb reopens the container
 * at that index, starts the close-and-delete animation of the one being left and shows a busy
 * indicator. When that animation completes, every container above the chosen index is removed.
 * masterlist and LayoutRoot.Children are kept in step, and the current container is resized to the
 * page on each layout change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.DataVisualization.Charting;
using System.Linq;
using SourceCode.Viewflow.Controls;

namespace SourceCode.Viewflow.SLViewer
{
    public partial class MainPage : UserControl, ISubProcessCaller
    {
        public bool firstLoad = true;
        /// <summary>
        /// Containers in stack order with the root at index 0; the same objects are children of
        /// LayoutRoot.
        /// </summary>
        private List<ViewContainer> masterlist = new List<ViewContainer>();
        public ViewContainer currentContainer;
        public ViewContainer previousContainer;
        /// <summary>
        /// IPC from which AddSubProcessContainer builds the next container.
        /// </summary>
        public IPC subClick;

        /// <summary>
        /// Index into masterlist of the container being shown.
        /// </summary>
        public int _currentViewIndex = 0;
        #region constructor
        public MainPage()
        {
            InitializeComponent();
            // Registers this page as the shared sub-process caller so that SetSubProcess can be
            // reached from elsewhere.
            SubProcessCaller.Instance = this;
        }
        #endregion

        #region behaviors
        private void CloseAndDeleteAnim_Completed(object sender, EventArgs e)
        {
            //StoryBoard completed and removed from visual tree.  Delete all elements after this one from master
            this.LayoutRoot.Width = this.ActualWidth;
            this.LayoutRoot.Height = this.ActualHeight;
            this.currentContainer.Width = this.ActualWidth;
            this.currentContainer.Height = this.ActualHeight;
            // Clears the busy indicator raised by SetCurrentView.
            BIProcess.IsBusy = false;
            // With five containers and _currentViewIndex 1, the loop removes indexes 4, 3 and 2 in
            // that order; working from the end keeps the lower indexes valid while items are
            // removed.
            if (masterlist.Count() > _currentViewIndex + 1)
            {
                for (int i = masterlist.Count() - 1; i > _currentViewIndex; i--)
                {
                    LayoutRoot.Children.Remove(masterlist[i]);
                    masterlist.Remove(masterlist[i]);
                }
            }
        }

        private void closeAnim_Completed(object sender, EventArgs e)
        {
            //StoryBoard completed and removed from visual tree.
        }

        public void SetSubProcess(IPC ipc)
        {
            // subClick has to be set before AddSubProcessContainer, which reads it.
            subClick = ipc;
            previousContainer = currentContainer;
            previousContainer.CloseView();
            AddSubProcessContainer();
        }

        /// <summary>
        /// Stacks a new container for the IPC in subClick, sized to this page.
        /// </summary>
        private void AddSubProcessContainer()
        {
            currentContainer = new ViewContainer(subClick, true);
            currentContainer.SubProcessClicked += new EventHandler(this.SubProcess_Click);
            currentContainer.CloseAnimCompleted += new EventHandler(this.closeAnim_Completed);
            currentContainer.CloseAndDeleteCompleted += new EventHandler(this.CloseAndDeleteAnim_Completed);
            this.LayoutRoot.Width = this.ActualWidth;
            this.LayoutRoot.Height = this.ActualHeight;
            this.currentContainer.Width = this.ActualWidth;
            this.currentContainer.Height = this.ActualHeight;
            // Breadcrumb keys are masterlist indexes, so a third container gets entries 0 and 1
            // holding the process names of the two beneath it.
            for (int i = 0; i < masterlist.Count; i++)
            {
                currentContainer.Breadcrumbs.Add(i, masterlist[i].ProcessName.Text);
            }
            LayoutRoot.Children.Add(currentContainer);
            masterlist.Add(currentContainer);
        }

        public void SetCurrentView(FrameworkElement view, int index)
        {
            // index must be within masterlist; view is the container being left, which is closed
            // now and pruned when its animation completes.
            previousContainer = view as ViewContainer;
            _currentViewIndex = index;
            currentContainer = masterlist[index];
            double height = this.ActualHeight;
            double width = this.ActualWidth;
            
            this.LayoutRoot.Width =  width;
            this.LayoutRoot.Height = height;
            this.currentContainer.Width = width;
            this.currentContainer.Height = height;
            currentContainer.OpenView();
            previousContainer.CloseAndDelete();
            BIProcess.IsBusy = true;
            //paint the busy indicator on top
            BIProcess.Width = width;
            BIProcess.Height = height;
            // A ZIndex of 99 keeps the indicator above the stacked containers until the
            // close-and-delete animation finishes.
            BIProcess.SetValue(Canvas.ZIndexProperty, 99);
        }

        private void SubProcess_Click(object sender, EventArgs e)
        {
            ViewContainer header = sender as ViewContainer;
            previousContainer = header;
            previousContainer.CloseView();
            // The new container is built from whatever IPC subClick currently holds, because this
            // handler does not set it.
            AddSubProcessContainer();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The root container uses the parameterless constructor and gets the same three
            // handlers as sub-process containers.
            currentContainer = new ViewContainer();
            this.currentContainer.SubProcessClicked += new EventHandler(this.SubProcess_Click);
            currentContainer.CloseAnimCompleted += new EventHandler(this.closeAnim_Completed);
            this.currentContainer.CloseAndDeleteCompleted += new EventHandler(this.CloseAndDeleteAnim_Completed);
            this.LayoutRoot.Children.Add(currentContainer);
            masterlist.Add(currentContainer);

        }
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.LayoutRoot.Width = this.ActualWidth;
            this.LayoutRoot.Height = this.ActualHeight;
            // currentContainer is null until UserControl_Loaded has run.
            if(currentContainer != null)
            {
                this.currentContainer.Width = this.ActualWidth;
                this.currentContainer.Height = this.ActualHeight;
            }
        }

        #endregion
    }
}
