/*
 * Registers a wizard that adds a server event producing code output (ExtenderOutputType.Code) to
 * an activity or process. Each of the four initialize overrides calls its base method and then
 * InitializeWizard. For a new wizard, InitializeWizard builds a ServerEvent and inserts it into
 * the parent's event list. For a delayed or executed wizard, it takes the existing ServerEvent
 * from the parent instead. The _serverEvent field is the state these calls share, while finish,
 * cancel, save, load and complete only defer to the base Wizard.
 */
using System.Windows.Controls;
using System.IO.IsolatedStorage;
using System.Drawing;
using System.Diagnostics;

using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Wizards.DefaultServer.Resources;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.DefaultServer
{
	[SourceCode.Configuration.ConfigurationName("Default Server Event - Code",
		SourceCode.Configuration.LicensedComponentType.Nothing)]
	[DisplayName("SourceCode.Workflow.Wizards.DefaultServer.Resources.Resource", "DefaultServerEventCodeWizardDisplayName", typeof(DefaultCodeServerEventWizard))]
	[Description("SourceCode.Workflow.Wizards.DefaultServer.Resources.Resource", "DefaultServerEventCodeWizardDescription", typeof(DefaultCodeServerEventWizard))]
	[ToolboxBitmap(typeof(DefaultCodeServerEventWizard), "Resources.DefaultServerCodeEvent.ico")]
	public class DefaultCodeServerEventWizard : Wizard
	{
		/// <summary>
		/// The event this wizard configures. Only InitializeWizard sets it, and it stays unset when
		/// a delayed or executed wizard's parent is not a ServerEvent.
		/// </summary>
		private ServerEvent _serverEvent;

		//Constructor
		public DefaultCodeServerEventWizard()
		{
			// Each instance gets its own definition. InitializeWizard attaches that definition to
			// the new ServerEvent, so the event and the wizard share one object.
			base.Definition = new DefaultServerWizardDefinition();
		}

		/// <summary>
		/// Generic Initialize method that gets called each time an Initialize operation occurs
		/// </summary>
		private void InitializeWizard( WizardInitializeArgs e )
		{
			// The switch reads this.Status after the base initialize call has run; any status not
			// listed leaves _serverEvent untouched.
			switch ( this.Status )
			{
				case WizardStatus.New:
				case WizardStatus.NewDelayed:
					// New and NewDelayed both create the event, and here the definition is marked
					// New rather than Executed.
					this.Definition.Status = WizardStatus.New;
					_serverEvent = new ServerEvent();
					_serverEvent.EventItem = new ServerEventItem( ExtenderOutputType.Code );
					_serverEvent.WizardDefinition = base.Definition;
					// The event is inserted at the host-given index of the activity that
					// WizardHelper resolves from the parent, so e.InsertIndex fixes its position
					// among existing events.
					WizardHelper.GetEventActivity( e.Parent ).Events.Insert( e.InsertIndex, _serverEvent );
					break;
				case WizardStatus.Delayed:
				case WizardStatus.Executed:
					// When re-opening an existing event, the parent is the ServerEvent itself. Any
					// other parent leaves _serverEvent as it was.
					if ( e.Parent is ServerEvent )
					{
						_serverEvent = e.Parent as ServerEvent;
					}
					break;
			}
		}
		public override void InitializeForNewExecution( WizardInitializeArgs e )
		{
			base.InitializeForNewExecution(e);
			InitializeWizard(e);
		}
		public override void InitializeForNewDelayedExecution( WizardInitializeArgs e )
		{
			base.InitializeForNewDelayedExecution(e);
			InitializeWizard( e );
		}
		public override void InitializeForDelayedExecution( WizardInitializeArgs e )
		{
			base.InitializeForDelayedExecution(e);
			InitializeWizard( e );
		}
		public override void InitializeForReExecution( WizardInitializeArgs e )
		{
			base.InitializeForReExecution(e);
			InitializeWizard( e );
		}
		public override bool Complete()
		{
			return base.Complete();
		}

		//Button Events
		protected override bool OnFinish(IWizardHostService host)
		{
			bool result = base.OnFinish(host);
			return result;
		}
		protected override bool OnCancel(IWizardHostService host)
		{
			return base.OnCancel(host);
		}

		//Activate wizard whent event is on activity or process
		protected override bool OnCanConfigureInstance(object parent)
		{
			// Only an Activity or a Process parent allows configuration; any other object, or
			// null, gives false.
			if ( parent is SourceCode.Workflow.Authoring.Activity || parent is SourceCode.Workflow.Authoring.Process )
			{
				return true;
			}
			return false;
		}
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
		}
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
		}
	}
}
