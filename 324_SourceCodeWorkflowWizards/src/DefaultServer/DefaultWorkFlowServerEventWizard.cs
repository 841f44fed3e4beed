/*
 * Registers a wizard that adds a server event producing Windows Workflow output
 * (ExtenderOutputType.WindowsWorkflow) to an activity or process. Each initialize override runs
 * its base method and then InitializeWizard. For a new wizard, InitializeWizard builds a
 * ServerEvent, marks the definition Executed and inserts the event into the parent's event list.
 * For a delayed or executed wizard, it picks up the existing ServerEvent from the parent. The
 * _serverEvent field ties these calls together, and the remaining overrides defer to the base
 * Wizard.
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
	[SourceCode.Configuration.ConfigurationName("Default Server Event - Workflow",
		SourceCode.Configuration.LicensedComponentType.Nothing)]
	[DisplayName("SourceCode.Workflow.Wizards.DefaultServer.Resources.Resource", "DefaultServerEventWorkflowWizardDisplayName", typeof(DefaultWorkFlowServerEventWizard))]
	[Description("SourceCode.Workflow.Wizards.DefaultServer.Resources.Resource", "DefaultServerEventWorkflowWizardDescription", typeof(DefaultWorkFlowServerEventWizard))]
	[ToolboxBitmap(typeof(DefaultWorkFlowServerEventWizard), "Resources.DefaultServerWorkflowEvent.ico")]
	public class DefaultWorkFlowServerEventWizard : Wizard
	{
		/// <summary>
		/// The event this wizard configures. It is assigned only in InitializeWizard, and stays
		/// unset when the parent of an already executed wizard is not a ServerEvent.
		/// </summary>
		private ServerEvent _serverEvent;

		//Constructor
		public DefaultWorkFlowServerEventWizard()
		{
			// A fresh definition per instance, later attached to the created ServerEvent so both
			// refer to the same object.
			base.Definition = new DefaultServerWizardDefinition();
		}

		/// <summary>
		/// Generic Initialize method that gets called each time an Initialize operation occurs
		/// </summary>
		private void InitializeWizard( WizardInitializeArgs e )
		{
			switch ( this.Status )
			{
				case WizardStatus.New:
				case WizardStatus.NewDelayed:
					// Unlike the code variant, a newly created event's definition is marked
					// Executed at once, for both New and NewDelayed.
					this.Definition.Status = WizardStatus.Executed;
					_serverEvent = new ServerEvent();
					_serverEvent.EventItem = new ServerEventItem( ExtenderOutputType.WindowsWorkflow );
					_serverEvent.WizardDefinition = base.Definition;
					// Placement follows e.InsertIndex in the event list of the activity that
					// WizardHelper derives from the parent.
					WizardHelper.GetEventActivity( e.Parent ).Events.Insert( e.InsertIndex, _serverEvent );
					break;
				case WizardStatus.Delayed:
				case WizardStatus.Executed:
					// An existing event is re-opened with the ServerEvent itself as parent.
					// Otherwise the field keeps its prior value.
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
			base.InitializeForNewDelayedExecution( e );
			InitializeWizard( e );
		}
		public override void InitializeForDelayedExecution( WizardInitializeArgs e )
		{
			base.InitializeForDelayedExecution( e );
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
			// Configuration is offered only under an Activity or a Process; for null or any other
			// parent the result is false.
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
