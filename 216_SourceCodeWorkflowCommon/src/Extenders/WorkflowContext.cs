using System;
using System.ComponentModel;
using System.Drawing;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;

namespace SourceCode.Workflow.Common.Extenders
{
    /// <summary>
    /// Workflow Context Designer 
    /// </summary>
    internal class WorkflowContextDesigner : SequentialWorkflowRootDesigner
    {
        /// <summary>
        /// Designer for WorkflowContext. It blocks event, state, transaction and web service
        /// activities, and draws a lock over wizard-generated steps so they cannot be moved or
        /// removed.
        /// </summary>
        WorkflowContext _workflow;
        bool drawLocks;
        Bitmap imageLock;

        string _displayName;
    
        /// <summary>
        /// Initialize designer.
        /// </summary>
        /// <param name="activity">Activity for which the designer is being initialized.</param>
        protected override void Initialize(Activity activity)
        {
            // The cast throws if the designer is attached to any activity other than
            // WorkflowContext.
            _workflow = (WorkflowContext)activity;
            base.Initialize(activity);
            imageLock = Resources.Lock;

            // Locks apply only while this designer owns the active view; OnViewChanged keeps this
            // flag current afterwards.
            if (ActiveView != null && ActiveView.AssociatedDesigner == this)
            {
                drawLocks = true;
            }
            else
            {
                drawLocks = false;
            }

            // Dispose unhooks this handler; without that, the workflow would keep the designer
            // alive.
            _workflow.DisplayNameChanged += new EventHandler(OnDisplayNameChanged);
        }

        void OnDisplayNameChanged(object sender, EventArgs e)
        {
            _displayName = _workflow.DisplayName;
            Header.Text = _displayName;
        }

        /// <summary>
        /// Releases the resources when the workflow context is disposed.
        /// </summary>
        /// <param name="disposing">Whether the workflow context is being disposed.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                //Always unhook from the workflow!
                if (_workflow != null) _workflow.DisplayNameChanged -= OnDisplayNameChanged;
                // Release the bitmaps and icons
                if (imageLock != null) imageLock.Dispose();
            }
            // Fields are cleared even when disposing is false, so later paints or name changes
            // must not run after Dispose.
            _workflow = null;
            imageLock = null;
            base.Dispose(disposing);
        }

        #region Restrict The Activities

        /// <summary>
        /// Overriden to determine whether the specified activity can be added to the workflow being designed.
        /// </summary>
        /// <param name="activityType"></param>
        /// <returns></returns>
        protected override bool IsSupportedActivityType(Type activityType)
        {
            // Every type listed here, or derived from one, is refused. Anything else goes to the
            // base rule.
            if (typeof(IEventActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(CancellationHandlerActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(EventDrivenActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(EventHandlersActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(EventHandlingScopeActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(HandleExternalEventActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(InvokeWebServiceActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(ListenActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(SetStateActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(StateActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(StateInitializationActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(StateFinalizationActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(SuspendActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(TerminateActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(TransactionScopeActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(CompensatableTransactionScopeActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(WebServiceInputActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(WebServiceOutputActivity).IsAssignableFrom(activityType))
            {
                return false;
            }
            if (typeof(WebServiceFaultActivity).IsAssignableFrom(activityType))
            {
                return false;
            }

            return base.IsSupportedActivityType(activityType);
        }

        /// <summary>
        /// Determines whether the specified activities can be moved.
        /// </summary>
        /// <param name="moveLocation">The move location.</param>
        /// <param name="activitiesToMove">The activities to move.</param>
        /// <returns>
        /// 	<c>true</c> if [can move activities] [the specified move location]; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanMoveActivities(HitTestInfo moveLocation, System.Collections.ObjectModel.ReadOnlyCollection<Activity> activitiesToMove)
        {
            // A single wizard-generated activity in the selection blocks moving the whole
            // selection.
            foreach (Activity activity in activitiesToMove)
            {
                if (IsActivityGeneratedByWizard(activity))
                    return false;
            }
            return base.CanMoveActivities(moveLocation, activitiesToMove);
        }

        /// <summary>
        /// Determines whether the specified activities can be removed.
        /// </summary>
        /// <param name="activitiesToRemove">The activities to remove.</param>
        /// <returns>
        /// 	<c>true</c> if [can remove activities] [the specified activities to remove]; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanRemoveActivities(System.Collections.ObjectModel.ReadOnlyCollection<Activity> activitiesToRemove)
        {
            // A single wizard-generated activity in the selection blocks removing the whole
            // selection.
            foreach (Activity activity in activitiesToRemove)
            {
                if (IsActivityGeneratedByWizard(activity))
                    return false;
            }
            return base.CanRemoveActivities(activitiesToRemove);
        }

        #endregion

        #region Rendering
        /// <summary>
        /// Called when the active designer changes
        /// </summary>
        /// <param name="view">A DesignerView that represents the new active View in the designer area.</param>
        protected override void OnViewChanged(DesignerView view)
        {
            base.OnViewChanged(view);
            if (view != null && view.AssociatedDesigner == this)
            {
                drawLocks = true;
            }
            else
            {
                drawLocks = false;
            }
            // Repaint so the lock icons appear or vanish to match the new drawLocks value.
            this.Invalidate();
        }

        /// <summary>
        /// the Designer handles this method to show custom UI for an activity
        /// </summary>
        /// <param name="e">An ActivityDesignerPaintEventArgs that provides information about the location for custom UI.</param>
        protected override void OnPaint(ActivityDesignerPaintEventArgs e)
        {
            base.OnPaint(e);
            DrawWizardActivities(e, _workflow);
        }

        /// <summary>
        /// Walks the activity tree recursively and draws a lock icon centred on the top-left corner
        /// of each visible generated activity. For example, a 16x16 icon is offset by -8,-8.
        /// </summary>
        void DrawWizardActivities(ActivityDesignerPaintEventArgs e, CompositeActivity parentActivity)
        {
            System.ComponentModel.Design.IDesignerHost designerHost = GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as System.ComponentModel.Design.IDesignerHost;
            foreach (Activity activity in parentActivity.Activities)
            {
                ActivityDesigner activityDesigner = designerHost.GetDesigner(activity) as ActivityDesigner;
                if ((activityDesigner != null) && activityDesigner.IsVisible)
                {
                    // Activities the designer already shows as locked are skipped, so they do not
                    // get a second icon.
                    if (IsActivityGeneratedByWizard(activity) && !activityDesigner.IsLocked)
                    {
                        Point point = activityDesigner.Location;
                        point.Offset(-(imageLock.Width / 2), -(imageLock.Height / 2));
                        e.Graphics.DrawImage(imageLock, point);
                    }

                    if (activity is CompositeActivity)
                    {
                        DrawWizardActivities(e, activity as CompositeActivity);
                    }

                }
            }
        }

        /// <summary>
        /// Matching ignores case. While drawLocks is false this always returns false, so the move
        /// and remove limits are lifted outside the active view.
        /// </summary>
        bool IsActivityGeneratedByWizard(Activity activity)
        {
            foreach (string wizard in _workflow.LockedActivities)
            {
                if (drawLocks && String.Compare(wizard, activity.Name, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }

    /// <summary>
    /// WorkflowContext
    /// </summary>
    [System.ComponentModel.Designer(typeof(SourceCode.Workflow.Common.Extenders.WorkflowContextDesigner), typeof(System.ComponentModel.Design.IDesigner))]
    [System.ComponentModel.Designer(typeof(SourceCode.Workflow.Common.Extenders.WorkflowContextDesigner), typeof(System.ComponentModel.Design.IRootDesigner))]
    public class WorkflowContext : SequentialWorkflowActivity
    {
        /// <summary>
        /// Starts as an empty array, so the designer can loop over it before anything is set. The
        /// setter accepts null, which would make that loop throw.
        /// </summary>
        string[] _lockedActivities;

        internal string DisplayName;

        internal event EventHandler DisplayNameChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowContext"/> class.
        /// </summary>
        public WorkflowContext()
        {
            _lockedActivities = new string[0];
        }

        /// <summary>
        /// Sets the name of the display.
        /// </summary>
        public void SetDisplayName(string name)
        {
            // The event fires only on a real change. Setting the same name again does not update
            // the designer header.
            if (DisplayName != name)
            {
                DisplayName = name;
                if (DisplayNameChanged != null)
                    DisplayNameChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the locked activities.
        /// </summary>
        /// <value>The locked activities.</value>
        public string[] LockedActivities
        {
            get
            {
                return _lockedActivities;
            }
            set
            {
                _lockedActivities = value;
            }
        }
    }

}
