using System.Windows;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.DataFields
{
	/// <summary>
	/// Property wizard for data fields that can be configured on a process.
	/// </summary>
	class ActivityDataFieldPropertyWizard : Wizard
	{
        #region Wizard InitializeWizard
        /// <summary>
        /// InitializeWizard is the method used by all wizards, 
        /// This method is responsible for populating pages in the Wizard depending on the Statuses.
        /// 1. New Wizards Creating a New Wizard,
        /// 2. New Delayed Wizards Creating a New Wizards in Delayed Mode,
        /// 3. DelayedExecution Loading the Wizard from Persited Delayed Mode, 
        /// 4. ReExecution Performing a ReEdit of the Wizard
        /// </summary>
        /// <param name="e">The WizardInitializeArgs supplied when a Wizard is Initialized</param>
        private void InitializeWizard(WizardInitializeArgs e)
        {
            // Every status currently gets the same single page. The switch exists as a place for
            // behaviour that depends on status.
            switch (Status)
            {
                case WizardStatus.New:
                    break;
                case WizardStatus.NewDelayed:
                    break;
                case WizardStatus.Delayed:
                    break;
                case WizardStatus.Executed:
                    break;
            }

            // This is the only page added, for every status.
            Pages.Add(new DataFieldsPropertyPage());
        }
        #endregion

        /// <summary>
        /// Each entry point runs the base initialization first, then adds the pages.
        /// </summary>
        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);
            InitializeWizard(e);
        }

        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewDelayedExecution(e);
            InitializeWizard(e);
        }

        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);
            InitializeWizard(e);
        }

        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);
            InitializeWizard(e);
        }

        #region Wizard Complete

        /// <summary>
        /// Complete Methods, used so that the Mode Designer can evaluate wheather or not a wizard has been run
        /// This is an override and we always want it to simply return base
        /// </summary>
        /// <returns></returns>
        public override bool Complete()
        {
            return base.Complete();
        }

        #endregion

        #region Wizard Commit, Save, Load Methods
        /// <summary>
        /// Onfinish Method, completes the wizard through the base implementation
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        protected override bool OnFinish(IWizardHostService host)
        {
            // Finishing, cancelling, saving and loading all defer to the base wizard. No extra
            // data is persisted.
            bool state = base.OnFinish(host);

            return state;
        }

        /// <summary>
        /// OnCancel, used to perform any cancellation issues (like editing the object passed to it).
        /// </summary>
        /// <returns></returns>
        protected override bool OnCancel(IWizardHostService host)
        {
            return base.OnCancel(host);
        }

        /// <summary>
        /// OnCanConfigureInstance, used to check the context of the Parent of this wizard wether it is a Smartobject, Starpoint, Activitiond etc...
        /// </summary>
        /// <returns></returns>
        protected override bool OnCanConfigureInstance(object parent)
        {
            // This wizard can be configured only when its parent is a Process. Any other parent,
            // including null, is refused.
            if (parent is Process)
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// OnSave Method is used to Save Wizard Information for use in later editing for the ReExecution Status usually this means that the user right clicks
		/// on the object and edits the object... the data that was saved into the ISerializationInfoObject is reloaded from the info object above
		/// </summary>
		/// <param name="content"></param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave (content);
		}

		/// <summary>
		/// OnLoad Method is used to load saved data, used in ReExecution mode, see above for information on this mode
		/// </summary>
		/// <param name="content"></param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad (content);
		}

		#endregion
	}
}
