/*
 * Lets the wizard user edit the reference event's name: activation loads the current name into the
 * text box as one value part, validation rejects an empty box with an error, and deactivation
 * writes a non-empty value back to the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.ReferenceEvent.Properties;


namespace SourceCode.Workflow.ReferenceEvent.Pages
{
	/// <summary>
	/// Interaction logic for EventNamePage.xaml
	/// </summary>
	public partial class EventNamePage : WizardPage
	{
		ReferenceEvent _event = null;
		bool _hasActivated = false;

		public EventNamePage(ReferenceEvent theEvent) : base(theEvent)
		{
			InitializeComponent();
			_event = theEvent;
		}

		protected override bool OnActivate()
		{
			_hasActivated = true;

			nameTextBox.K2Field = new K2Field(new K2FieldPart[] { new ValueTypePart(_event.Name) });

			return base.OnActivate();
		}

		protected override bool OnValidate()
		{
			// Validation may run before the page was shown, so the box is filled first rather than
			// checked unfilled.
			if( !_hasActivated )
				OnActivate();

			if (nameTextBox.IsEmpty)
			{
				ShowK2Error(nameTextBox, Properties.Resources.EventNameRequiredError);
				return false;
			}

			HideK2Error(nameTextBox);

			return base.OnValidate();
		}

		protected override bool OnDeactivate()
		{
			// An empty value leaves the event's existing name unchanged.
			if (!String.IsNullOrEmpty(nameTextBox.DesignTimeValue))
				_event.Name = nameTextBox.DesignTimeValue;

			return base.OnDeactivate();
		}
	}
}
