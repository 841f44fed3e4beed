using SourceCode.Framework;

namespace SourceCode.Workflow.WizardFramework
{
	/// <summary>
	/// A wizard that creates or edits an object and keeps its state in its wizard definition. The
	/// definition's status picks the kind of initialization: a new wizard runs now or is delayed,
	/// a delayed one runs later, an executed one runs again; finishing marks it executed.
	/// </summary>
	public abstract class Wizard : PropertyWizard, IWizard
	{
		public new WizardDefinition Definition
		{
			get { return (WizardDefinition)base.Definition; }
			set { base.Definition = value; }
		}

		public WizardStatus Status
		{
			get { return Definition.Status; }
		}

		/// <summary>
		/// The object the wizard was started on: the process, activity or event it configures.
		/// </summary>
		public object ContainerObject { get; private set; }

		public override void Initialize(WizardInitializeArgs args)
		{
			base.Initialize(args);
			ContainerObject = args.Parent;

			switch (Status)
			{
				case WizardStatus.New:
					if (args.DelayedExecution)
						InitializeForNewDelayedExecution(args);
					else
						InitializeForNewExecution(args);
					break;
				case WizardStatus.NewDelayed:
				case WizardStatus.Delayed:
					InitializeForDelayedExecution(args);
					break;
				default:
					InitializeForReExecution(args);
					break;
			}
		}

		/// <summary>
		/// The wizard runs for the first time.
		/// </summary>
		public virtual void InitializeForNewExecution(WizardInitializeArgs e)
		{
		}

		/// <summary>
		/// The wizard is dropped now and configured later.
		/// </summary>
		public virtual void InitializeForNewDelayedExecution(WizardInitializeArgs e)
		{
			Definition.Status = WizardStatus.NewDelayed;
		}

		/// <summary>
		/// A wizard dropped earlier is configured now.
		/// </summary>
		public virtual void InitializeForDelayedExecution(WizardInitializeArgs e)
		{
			Definition.Status = WizardStatus.Delayed;
		}

		/// <summary>
		/// A wizard that ran before runs again on what it made.
		/// </summary>
		public virtual void InitializeForReExecution(WizardInitializeArgs e)
		{
		}

		/// <summary>
		/// Marks the wizard executed once its configuration is complete.
		/// </summary>
		public override bool Complete()
		{
			Definition.Status = WizardStatus.Executed;
			return true;
		}

		protected override bool OnFinish(IWizardHostService host)
		{
			return base.OnFinish(host) && Complete();
		}
	}
}
