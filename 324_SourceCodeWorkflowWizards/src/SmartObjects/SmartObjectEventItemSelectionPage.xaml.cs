/*
 * Lets the user name a SmartObject event and choose the SmartObject method it calls, storing both
 * on the event behind the page. The constructor and every activation load the event name and the
 * data object's SmartFormat properties into two K2 text boxes. Leaving the page writes the name
 * back. Validation flags empty or invalid entries and records the failure so the errors reappear
 * when the page is shown again. Properties and EventObject both resolve their target from
 * DataObject, which may be an event or the item beneath it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SmartObjects;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Wizards.SmartObjects.Resources;
using SourceCode.Workflow.Wizards.Validation;
using System.IO;

namespace SourceCode.Workflow.Wizards.SmartObjects
{
    using WizardPage = SourceCode.Workflow.WizardFramework.WizardPage;
	/// <summary>
	/// Interaction logic for SmartObjectEventItemSelectionPage.xaml
	/// </summary>

	public partial class SmartObjectEventItemSelectionPage : WizardPage
	{
		/// <summary>
		/// Set by ValidData whenever validation fails and cleared when it passes;
		/// OnAfterPageDisplayed reads it to decide whether to show the errors again.
		/// </summary>
		bool pageInErrorState = false;

		public SmartObjectEventItemSelectionPage(SmartObjectEvent soEvent): base(soEvent)
		{
			InitializeComponent();
			InitializeResources();
			InitializeK2TextBoxes();
			// LoadData reads Properties, so constructing the page throws if neither the data
			// object nor its event item implements ISmartFormat.
			LoadData();
			base.PageHelpIndex = "22002";
		}

		protected override bool OnActivate()
		{
			k2txtEventName.ParentWindowHandle = base.Wizard.Host.WindowHandle;
			k2txtDataObject.ParentWindowHandle = base.Wizard.Host.WindowHandle;

			k2txtDataObject.PluginContext = this.DataObject;

			LoadData();
			return true;
		}

		protected override bool OnDeactivate()
		{
			// Save the changes.
			SaveData();

			return true;
		}

		protected override bool OnValidate()
		{
			return ValidData();
		}

		protected override void OnAfterPageDisplayed()
		{
			base.OnAfterPageDisplayed();

			// If the page is in an error state, then validate it again when the
			// page is displayed. This will cause the errors (if any) to be displayed.
			if (pageInErrorState)
				OnValidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (k2txtEventName != null)
				{
					k2txtEventName.Dispose();
					k2txtEventName = null;
				}

				if (k2txtDataObject != null)
				{
					// Detaches both handlers before disposing so the text box no longer calls back
					// into this page.
					k2txtDataObject.AddingFieldPart -= new AddingPartHandler(k2txtDataObject_AddingFieldPart);
					k2txtDataObject.PreviewDragOver -= new System.Windows.DragEventHandler(k2txtDataObject_PreviewDragOver);
					k2txtDataObject.Dispose();
					k2txtDataObject = null;
				}
			}

			base.Dispose(disposing);
		}

		private void InitializeResources()
		{
			try
			{
				using (ResManager rm = new ResManager("SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource"))
					rm.InitializeResources(this);
			}
			catch (Exception ex)
			{
				ModalWindow.ShowMessage(base.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
			}
		}

		SmartFormatProperties Properties
		{
			// Throws when neither the data object nor its event item implements ISmartFormat, or
			// when the resolved Properties is null; the setter silently does nothing in the same
			// cases.
			get
			{
				SmartFormatProperties properties = null;

				if (this.DataObject is ISmartFormat)
				{
					properties = (this.DataObject as ISmartFormat).Properties;
				}
				else if (this.DataObject is Event && (this.DataObject as Event).EventItem is ISmartFormat)
				{
					properties = ((this.DataObject as Event).EventItem as ISmartFormat).Properties;
				}

				if (properties == null)
					throw new Exception("ISmartFormat interface not implemented on DataObject.");

				return properties;
			}
			set
			{
				if (this.DataObject is ISmartFormat)
				{
					(this.DataObject as ISmartFormat).Properties = value;
				}
				else if (this.DataObject is Event && (this.DataObject as Event).EventItem is ISmartFormat)
				{
					((this.DataObject as Event).EventItem as ISmartFormat).Properties = value;
				}
			}
		}

		/// <summary>
		/// Once set, this overrides the lookup; while null, an Event data object returns itself, an
		/// EventItem returns its parent Event, and anything else gives null.
		/// </summary>
		Event _event = null;
		public Event EventObject
		{
			get
			{
				if (_event != null)
					return _event;

				if (DataObject is Event)
					return (Event)DataObject;
				else if (DataObject is EventItem)
					return (DataObject as EventItem).Event;

				return null;
			}
			set { _event = value; }
		}

		private void InitializeK2TextBoxes()
		{
			// The name box accepts only plain value parts and the data object box only SmartObject
			// parts.
			k2txtEventName.FieldPartFilter = new[] { typeof(ValueTypePart) };

			k2txtDataObject.DisableSmartWindow = true;
			k2txtDataObject.ContextBrowserButton = btnContext_k2txtDataObject;
			k2txtDataObject.FieldPartFilter = new[] { typeof(SmartObjectFieldPart) };

			// Let the textbox control know to override the info message.
			k2txtEventName.OverrideInfoMessage = true;

			// Set your own info message...
			k2txtEventName.InfoMessage = SourceCode.Workflow.Wizards.Resources.k2textbox_TypeText;
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			k2txtDataObject.Focus();
		}

		private bool k2txtDataObject_AddingFieldPart(object sender, K2FieldPart part)
		{
			bool accept = false;

			try
			{
				// Only parts that carry a method, not a bare SmartObject, are accepted. Every
				// return on the dropped part is deselected before its properties are cloned into
				// the data object. A second clone backs the displayed part, so the text box and
				// the data object do not share one instance.
				if (part is SmartObjectFieldPart && !(part as SmartObjectFieldPart).IsSmartObjectOnly)
				{
					foreach (PersistableObjectDictionaryEntry ent in (part as SmartObjectFieldPart).Properties.Returns)
					{
						Return r = (Return)ent.Value;
						r.IsSelected = false;
					}

					this.Properties = (part as SmartObjectFieldPart).Properties.Clone<SmartFormatProperties>();
					k2txtDataObject.K2Field = new K2Field(new SmartObjectFieldPart(Properties.Clone<SmartFormatProperties>()));

					accept = true;
				}

				if (accept)
					HideK2Error(k2txtDataObject);
				else
					ShowK2Error(k2txtDataObject, Resource.errSmartObjectEventItemSelectionPage_SmartObject);
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return accept;
		}

		void k2txtDataObject_PreviewDragOver(object sender, System.Windows.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(ClipBoardFormats.CF_PersistableObjectFormat))
			{
				// The dragged part is deserialized only to inspect it. A SmartObject-only part
				// gets no drop effect, which matches the rejection in
				// k2txtDataObject_AddingFieldPart.
				MemoryStream memStream = (MemoryStream)e.Data.GetData(ClipBoardFormats.CF_PersistableObjectFormat);
				SerializationInfoProvider provider = new SerializationInfoProvider();
				K2FieldPart part = (K2FieldPart)provider.Load(memStream);

				// If the data is not a valid data object for this textbox then set the
				// visual cues to indicate this.
				if (part is SmartObjectFieldPart && (part as SmartObjectFieldPart).IsSmartObjectOnly)
				{
					e.Effects = System.Windows.DragDropEffects.None;
					e.Handled = true;
				}
			}
		}

		private bool ValidData()
		{
			// Both boxes are always checked, even when the first fails, so every error is shown at
			// once; the name check is made against EventObject and shows the message it returns.
			bool isValid = true;
			// Validate the textboxes.
			// Validate the data object.
			if (k2txtDataObject.IsEmpty)
			{
				ShowK2Error(k2txtDataObject, Resource.errSmartObjectEventItemSelectionPage_SmartObject);

				isValid = false;
			}
			else
			{
				HideK2Error(k2txtDataObject);
			}

			// Now validate the event name.
			if (k2txtEventName.IsEmpty)
			{
				ShowK2Error(k2txtEventName, Resource.errSmartObjectEventItemSelectionPage_EventName);

				isValid = false;
			}
			else
			{
				// Make sure the item name is valid...
				string invalidNameMessage = string.Empty;
				if (!StandardValidation.IsValidK2ObjectName(EventObject, ((K2FieldPart)k2txtEventName.K2Field).DesignTimeValue, out invalidNameMessage))
				{
					ShowK2Error(k2txtEventName, invalidNameMessage);

					isValid = false;
				}
				else
					HideK2Error(k2txtEventName);
			}

			pageInErrorState = !isValid;

			return isValid;
		}

		private void SaveData()
		{
			try
			{
				// The name is written only when its design-time value is non-empty; the cast
				// assumes the field is a K2FieldPart.
				if (k2txtEventName.K2Field != null && !string.IsNullOrEmpty(((K2FieldPart)k2txtEventName.K2Field).DesignTimeValue))
					EventObject.Name = ((K2FieldPart)k2txtEventName.K2Field).DesignTimeValue;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private void LoadData()
		{
			k2txtEventName.K2Field = new K2Field(new ValueTypePart(EventObject.Name));

			// With zero locals nothing is selected yet, so an empty field is shown and ValidData
			// then reports the SmartObject error. Otherwise a clone is displayed so edits in the
			// box stay separate from the data object.
			if (Properties.Locals.Count > 0)
				k2txtDataObject.K2Field = new K2Field(new SmartObjectFieldPart(Properties.Clone<SmartFormatProperties>()));
			else
				k2txtDataObject.K2Field = new K2Field();
		}
	}
}
