namespace SourceCode.Workflow.Wizards.IPC
{
    using IPCFieldMapping = SourceCode.Workflow.Design.IPC.IPCFieldMapping;
	using System;
	using SourceCode.Configuration;
	using SourceCode.Framework;
	using System.ComponentModel;

	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Design.IPC;
	using SourceCode.Workflow.WizardFramework;
	using SourceCode.Workflow.Common.IPC;
	using SourceCode.Workflow.Wizards.AdvancedSettings;
	using DisplayNameAttribute = SourceCode.Framework.DisplayNameAttribute;
	using DescriptionAttribute = SourceCode.Framework.DescriptionAttribute;

	/// <summary>
	/// This is the main property wizard item for the IPC.
	/// </summary>
	[ConfigurationName("IPC Server Event Property Wizard")]
	[DisplayName("SourceCode.Workflow.Wizards.IPC.Resources.Resource",
					"IPCEventItemPropertyWizardDisplayName",
					typeof(IPCDefaultPropertyWizard))]
	[Description("SourceCode.Workflow.Wizards.IPC.Resources.Resource",
					"IPCEventItemPropertyWizardDescription",
					typeof(IPCDefaultPropertyWizard))]
	public class IPCDefaultPropertyWizard : PropertyWizard
	{
		#region Fields

		/// <summary>
		/// The IPC event
		/// </summary>
		private IPCEvent _ipcEvent;

		/// <summary>
		/// The advanced setting page
		/// </summary>
		private SourceCode.Workflow.Wizards.AdvancedSettings.AdvancedSettingsPage _advPage;

		/// <summary>
		/// The IPCInternal to display in the advancedSettingsPage propertygrid
		/// </summary>
		private IPCInternal _IPCInternal;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="IPCDefaultPropertyWizard"/> class.
		/// </summary>
		public IPCDefaultPropertyWizard()
		{
			this.Definition = new IPCPropertyWizardDefinition();
			_IPCInternal = new IPCInternal();
		}

		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// Executes the specified host.
		/// </summary>
		/// <param name="host">The host.</param>
		/// <seealso cref="SourceCode.Workflow.Wizards.IPC.IPCPropertyWizard"/>
		public override void Execute(IWizardHostService host)
		{
			base.Execute(host);
		}

		/// <summary>
		/// Initializes the specified Event arguments
		/// </summary>
		/// <param name="e">Event arguments for the wizard to determine how to configure and interact with the Workflow Process Data.</param>
		/// <seealso cref="SourceCode.Workflow.Wizards.IPC.IPCPropertyWizard"/>
		public override void Initialize(WizardInitializeArgs e)
		{
			base.Initialize(e);

			_ipcEvent = (IPCEvent)e.Parent;

			// Input and output directions of the mappings are swapped while the wizard is open.
			// OnFinish swaps them back before the item is saved.
			SwapDirections(_ipcEvent.EventItem.FieldMappings);

			// The pages work on this internal object, which shares the event's own EventItem
			// instance.
			_IPCInternal.Event = _ipcEvent;
			_IPCInternal.EventItem = _ipcEvent.EventItem;

			IPCDefaultWizard.AddPages(this, _IPCInternal, false);

			//Set the startup page
			this.StartupPage = this.Pages[1];

			AddHandlers();
		}

		#endregion Public Methods

		#region Protected Methods

		/// <summary>
		/// Called when [can configure instance].
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <returns>
		///   <c>true</c> if this instance can configure the parent instance; otherwise, <c>false</c>.
		/// </returns>
		protected override bool OnCanConfigureInstance(object parent)
		{
			// Only activities and processes can host this wizard.
			if (parent is Activity ||
				parent is Process)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Called when [finish].
		/// </summary>
		/// <param name="host">The host.</param>
		/// <returns>
		/// True for success.
		/// </returns>
		protected override bool OnFinish(IWizardHostService host)
		{
			try
			{
				bool res = base.OnFinish(host);

				if (!res)
				{
					return false;
				}

				// Invalid pages are raised as an exception so the catch below shows them to the
				// user and refuses to finish.
				if (!InfoPath.Common.HasValidPages(this.Host))
				{
					throw new Exception(SourceCode.Workflow.Wizards.InfoPath.Resources.Resource.errorWizardPagesContainErrors);
				}

				// This restores the directions swapped in Initialize, and it must run before the
				// item is cloned so the stored copy has the original directions.
				SwapDirections(_ipcEvent.EventItem.FieldMappings);
				_ipcEvent.EventItem = this._IPCInternal.EventItem.Clone<IPCEventItem>() as IPCEventItem;

				// The process file is closed only when it was loaded by this wizard (ProcessIsOpen
				// false) and a process was actually loaded. A file the user already had open is
				// left alone.
				if ((_ipcEvent.WizardDefinition as IPCWizardDefinition).ProcessIsOpen == false
				&& (_ipcEvent.WizardDefinition as IPCWizardDefinition).Process != null)
				{
					//close the file
					(_ipcEvent.WizardDefinition as IPCWizardDefinition).Process.ProjectFile.Content = null;
					(_ipcEvent.WizardDefinition as IPCWizardDefinition).Process.ProjectFile.Close();
					(_ipcEvent.WizardDefinition as IPCWizardDefinition).Process = null;
				}

				return true;
			}
			catch (Exception ex)
			{
				InfoPath.Common.ShowMessage(this.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Called when [cancel].
		/// </summary>
		/// <param name="host">The host.</param>
		/// <returns>
		/// True for success.
		/// </returns>
		protected override bool OnCancel(IWizardHostService host)
		{
			// Restore the directions swapped in Initialize.
			SwapDirections(_ipcEvent.EventItem.FieldMappings);

			// Cancel releases a process file loaded by the wizard in the same way as OnFinish.
			if ((_ipcEvent.WizardDefinition as IPCWizardDefinition).ProcessIsOpen == false
			&& (_ipcEvent.WizardDefinition as IPCWizardDefinition).Process != null)
			{
				//close the file
				IProjectFile prjFile = (_ipcEvent.WizardDefinition as IPCWizardDefinition).Process.ProjectFile;
				prjFile.Content = null;
				prjFile.Close();
				(_ipcEvent.WizardDefinition as IPCWizardDefinition).Process = null;
			}

			return base.OnCancel(host);
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns>New instance of <see cref="IPCDefaultPropertyWizard"/>.</returns>
		/// <typeparam name="T">Any type that inherits from <see cref="IPropertyWizard"/></typeparam>
		/// <seealso cref="SourceCode.Workflow.Wizards.IPC.IPCPropertyWizard"/>
		public override T Clone<T>()
		{
			// The clone gets a fresh definition and internal object; only the event is deep-copied
			// across.
			IPCDefaultPropertyWizard clone = new IPCDefaultPropertyWizard();
			clone._ipcEvent = this._ipcEvent.Clone<IPCEvent>() as IPCEvent;
			return clone as T;
		}

		/// <summary>
		/// Allows the user to override the Dispose(bool) method and dispose any resources they see required. The Dispose is fired when
		/// the Dispose() method is called or when the Windows Workflow Designer Services are existed or by the Garbage collector when 
		/// it detects that its parent container is no longer around.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				{
				_IPCInternal = null;
				_advPage = null;
				_ipcEvent = null;
				this.WizardModeChanged -= new EventHandler(Wizard_WizardModeChanged);
			}
			base.Dispose(disposing);
		}

		#endregion Protected Methods

		#region Private Methods
		/// <summary>
		/// Only the two output directions are exchanged; any other direction is left as it is.
		/// </summary>
		private static void SwapDirections(IPCFieldMappingCollection fieldMappings)
		{
			foreach (IPCFieldMapping fieldMapping in fieldMappings)
			{
				if (fieldMapping.DataDirection == DataDirections.OutputToClient)
				{
					fieldMapping.DataDirection = DataDirections.OutputToServer;
				}
				else if (fieldMapping.DataDirection == DataDirections.OutputToServer)
				{
					fieldMapping.DataDirection = DataDirections.OutputToClient;
				}
			}
		}

		/// <summary>
		/// Handles the WizardModeChanged event of the Wizard control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void Wizard_WizardModeChanged(object sender, EventArgs e)
		{
			// The handler does nothing until an advanced settings page has been assigned.
			if (_advPage == null)
			{
				return;
			}

			if (this.WizardMode == WizardModes.Advanced)
			{
				_advPage.Visible = true;
			}
			else
			{
				_advPage.Visible = false;
			}
		}

		/// <summary>
		/// Hooks up handlers
		/// </summary>
		private void AddHandlers()
		{
			this.WizardModeChanged += new EventHandler(Wizard_WizardModeChanged);
		}

		#endregion Private Methods

	}
}
