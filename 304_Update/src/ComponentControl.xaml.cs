/*
 * Shows one update component as a row with a status icon, a progress percentage and a display
 * name. The constructor picks the starting status and adds to the component's name the reason it
 * will be skipped or blocked. Execute starts a worker thread and pumps the UI until it ends. That
 * thread hands the whole run back to the dispatcher, so the component runs on the UI thread while
 * the static ProgressCounter events, wired only for the duration of the run, count finished
 * targets. The final status combines the boolean result with the warnings and errors logged during
 * the run.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Components;
using Component = SourceCode.Install.Package.Components.Component;

namespace Update
{
    /// <summary>
    /// Interaction logic for ComponentControl.xaml
    /// </summary>
    public partial class ComponentControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Counts the targets finished in the current run; RunComponent resets it, and it is the
        /// numerator of CompletionPersentage.
        /// </summary>
        int _completedCount;
        Status.Flag _status;
        public event PropertyChangedEventHandler PropertyChanged;

        public ComponentControl(Component component)
        {
            Component = component;
            if (component.ComponentAction == ComponentAction.Install)
            {
                Log.Write("Component detected to update: {0}", component.DisplayName);
                ComponentStatus = Status.Flag.NotStarted;
                // Unmet dependencies block the component, and each failing dependency is added to
                // the name on its own indented line, for example "X can't update, these
                // dependencies aren't met: \n\t- A".
                if (!component.DependenciesMet)
                {
                    ComponentStatus = Status.Flag.UnableToInstall;
                    component.DisplayName += " can't update, these dependencies aren't met: ";
                    foreach (var dep in component.Dependencies.Where(c => !c.Met()))
                    {
                        component.DisplayName += string.Format("\n\t- {0}", dep.Name);
                    }
                }
            }
            else
            {
                Log.Write("Skip update for: {0}", component.DisplayName);
                component.DisplayName += " not installed on this machine.";
                ComponentStatus = Status.Flag.Info;
            }

            InitializeComponent();

            // DisplayName is raised after InitializeComponent because the constructor may already
            // have changed the component's name.
            OnPropertyChanged("DisplayName");
        }

        public Component Component { get; set; }

        /// <summary>
        /// Icon is derived from the status, so each status change raises Icon for the binding to
        /// refresh.
        /// </summary>
        public Status.Flag ComponentStatus
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged("Icon");
            }
        }

        public string Icon
        {
            get
            {
                return Status.GetIconForStatus(this.ComponentStatus);
            }
        }

        public double CompletionPersentage
        {
            get
            {
                // An empty target list returns 0 to avoid division by zero; with 3 of 4 targets
                // done the result is 75.
                if (!Component.Targets.Any()) return 0;
                return (((double)_completedCount) / (double)Component.Targets.Count) * 100;
            }
        }

        public string DisplayName
        {
            get
            {
                if (this.Component == null)
                {
                    return "Not initialized";
                }
                return Component.DisplayName;
            }
        }

        public void TargetStarted(object sender, EventArgs e)
        { }

        public void TargetProgress(object sender, EventArgs e)
        { }

        public void TargetCompleted(object sender, EventArgs e)
        {
            // Every Completed event raised while this control is wired is counted, whichever
            // target raised it.
            _completedCount++;
            OnPropertyChanged("CompletionPersentage");
        }

        public void Execute()
        {
            // The caller stays in this loop until the worker thread ends, calling DoEvents so the
            // window keeps repainting.
            var thread = new Thread(RunComponent);
            thread.Start();
            while (thread.IsAlive)
            {
                MainWindow.DoEvents();
            }
        }

        void RunComponent()
        {
            // Invoke runs the whole body on the dispatcher thread, so the worker thread only
            // waits; bindings update through the DoEvents call in OnPropertyChanged.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Component.ComponentAction == ComponentAction.None) return;

                ComponentProgress.Visibility = Visibility.Visible;
                _completedCount = 0;
                // Handlers are attached just before execution and detached after it, so progress
                // from other controls' runs is not counted here.
                Wire();
                // The log counts are snapshotted so that ParseStatus can detect warnings and
                // errors added by this run alone.
                var warningCount = Log.Logger.LoggedWarnings.Count; ;
                var errorCount = Log.Logger.LoggedErrors.Count;
                ComponentStatus = Status.Flag.Busy;

                ComponentStatus = ParseStatus(Component.Execute(true), warningCount, errorCount);

                Unwire();
                ComponentProgress.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// A false result is always Error. A true result becomes Warning if warnings grew and Error
        /// if errors grew, with errors checked last so they win; for example, 2 to 3 warnings and 0
        /// to 1 errors gives Error.
        /// </summary>
        private static Status.Flag ParseStatus(bool result, int warningCount, int errorCount)
        {
            var status = result ? Status.Flag.Success : Status.Flag.Error;

            Log.Write(string.Format("Warnings, before: {0} after: {1}", warningCount, Log.Logger.LoggedWarnings.Count));
            Log.Write(string.Format("Errors, before: {0} after: {1}", errorCount, Log.Logger.LoggedErrors.Count));

            if (status == Status.Flag.Success)
            {
                if (Log.Logger.LoggedWarnings.Count > warningCount)
                    status = Status.Flag.Warning;
                if (Log.Logger.LoggedErrors.Count > errorCount)
                    status = Status.Flag.Error;
            }

            return status;
        }

        private void Unwire()
        {
            ProgressCounter.Started -= new ProgressCounter.StartedEventHandler(TargetStarted);
            ProgressCounter.Progress -= new ProgressCounter.ProgressEventHandler(TargetProgress);
            ProgressCounter.Completed -= new ProgressCounter.CompletedEventHandler(TargetCompleted);
        }

        private void Wire()
        {
            ProgressCounter.Started += new ProgressCounter.StartedEventHandler(TargetStarted);
            ProgressCounter.Progress += new ProgressCounter.ProgressEventHandler(TargetProgress);
            ProgressCounter.Completed += new ProgressCounter.CompletedEventHandler(TargetCompleted);
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            // DoEvents runs after the event is raised so the change is drawn even while the
            // dispatcher thread is busy running the component.
            MainWindow.DoEvents();
        }
    }
}
