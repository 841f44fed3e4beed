/*
 * Defines the property wizard for a client event's item settings. The constructor sets a
 * DefaultClientPropertyWizardDefinition as the wizard's definition. Initialize takes the parent as
 * a ClientEvent and adds two pages in order: the item property page, then an event notification
 * page that uses the wizard heading. The wizard can be used only on Activity parents. All other
 * overrides hand straight back to PropertyWizard.
 */
using System.Diagnostics.CodeAnalysis;

using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.DefaultClient.Resources;

using Client = SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Wizards.DefaultClient
{
	/// <summary>
	/// Registers the wizard under a configuration name as a property wizard component. Its display
	/// name and description are read from the DefaultClient resource file.
	/// </summary>
	[ConfigurationName("Client Event Item Property Wizard", LicensedComponentType.PropertyWizard)]
	[DisplayName("SourceCode.Workflow.Wizards.DefaultClient.Resources.Resource", "DefaultClientItemPropertyWizardDisplayName", typeof(ClientEventItemPropertyWizard))]
	[Description("SourceCode.Workflow.Wizards.DefaultClient.Resources.Resource", "DefaultClientItemPropertyWizardDescription", typeof(ClientEventItemPropertyWizard))]
	public class ClientEventItemPropertyWizard : PropertyWizard
	{
		#region Private Fields
		private ClientEvent _clientEvent;
		#endregion

		#region Public Constructors
		public ClientEventItemPropertyWizard()
		{
			base.Definition = new SourceCode.Workflow.Design.DefaultClientPropertyWizardDefinition();
		}
		#endregion

		#region Public Methods
		public override void Initialize(WizardInitializeArgs e)
		{
			base.Initialize(e);

			// A parent that is not a ClientEvent gives null here. Both pages then receive null,
			// and the item page's LoadData and SaveData skip their work when the event is null.
			_clientEvent = e.Parent as ClientEvent;

			this.Pages.Add(new ClientEventItemPropertyPage(_clientEvent));
			this.Pages.Add(new Notification.EventNotificationPage463((Event) _clientEvent, Resource.lblWizard_Heading));
		}

		/// <summary>
		/// Allow users to navigate to any page until they are sure they want to save the Wizard.
		/// </summary>
		/// <returns></returns>
		public override bool Complete()
		{
			return base.Complete();
		}

		/// <summary>
		/// Handles Finish button event.
		/// </summary>
		/// <param name="host"></param>
		/// <returns></returns>
		[SuppressMessage("Microsoft.Usage",
						 "CA1801:ReviewUnusedParameters",
						 MessageId = "host")]
		protected override bool OnFinish(IWizardHostService host)
		{
			bool Retval = false;

			Retval = base.OnFinish(host);

			return Retval;
		}

		[SuppressMessage("Microsoft.Usage",
						 "CA1801:ReviewUnusedParameters",
						 MessageId = "host")]
		protected override bool OnCancel(IWizardHostService host)
		{
			return base.OnCancel(host);
		}

		/// <summary>
		/// Only allow this wizard on instances of Activity.
		/// </summary>
		/// <param name="parent"></param>
		/// <returns></returns>
		protected override bool OnCanConfigureInstance(object parent)
		{
			// Accepts any Activity as the parent, while Initialize works with the parent as a
			// ClientEvent.
			return (parent is Activity);
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
		}

		protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
		{
			return base.OnNavigateToPage(destinationPage, direction);
		}

		protected override bool OnBack(IWizardHostService host)
		{
			return base.OnBack(host);
		}

		protected override bool OnNext(IWizardHostService host)
		{
			return base.OnNext(host);
		}
		#endregion
	}
}
