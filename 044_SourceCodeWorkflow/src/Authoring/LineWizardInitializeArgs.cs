using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
    ///<summary>
    /// Initialization arguments for configurators that work with <see cref="Line"/>.
    ///</summary>
    public sealed class LineWizardInitializeArgs : WizardInitializeArgs
    {
        /// <summary>
        /// Both activities are stored as given, with no null check. Either may be null if the
        /// caller passes null.
        /// </summary>
        private Activity _startActivity;
        private Activity _finishActivity;

        ///<summary>
        /// Initialize the args.
        ///</summary>
        ///<param name="parent">The object doing the configuration.</param>
        ///<param name="delayedExecution">True of this configuration will be applied later.</param>
        ///<param name="startActivity">The activity where the line will start.</param>
        ///<param name="finishActivity">The activity where the line will end.</param>
        public LineWizardInitializeArgs(IWizardConfigurable parent, bool delayedExecution, Activity startActivity, Activity finishActivity)
            : base(parent, delayedExecution, 0)
        {
            _startActivity = startActivity;
            _finishActivity = finishActivity;
        }

        ///<summary>
        /// The activity where the line will start.
        ///</summary>
        public Activity StartActivity
        {
            get { return _startActivity; }
        }

        ///<summary>
        /// The activity where the line will end.
        ///</summary>
        public Activity FinishActivity
        {
            get { return _finishActivity; }
        }

        /// <summary>
        /// Only drops the references so these args no longer keep the activities reachable. The
        /// activities themselves are not disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _startActivity = null;
            _finishActivity = null;
            base.Dispose(disposing);
        }
    }
}
