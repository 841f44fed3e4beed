using System;
using System.Drawing;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SmartObjects;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SmartObjects.Resources;


namespace SourceCode.Workflow.Wizards.SmartObjects
{
	/// <summary>
	/// Wizard used to create SmartObject events.
	/// </summary>
	[ConfigurationName("SmartObject Event Wizard", LicensedComponentType.Server)]
	[DisplayName("SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource", "SmartObjectEventWizardDisplayName", typeof(SmartObjectEventWizard))]
	[Description("SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource", "SmartObjectEventWizardDescription", typeof(SmartObjectEventWizard))]
	[ToolboxBitmap(typeof(SmartObjectEventWizard), "Resources.SmartObjectEvent.ico")]
	public class SmartObjectEventWizard : K2FieldPartWizard
	{
		#region Public Members

		public SmartObjectEventWizard()
		{
			// Hook up our SmartObjectWizardDefinition class.
			Definition = new SmartObjectWizardDefinition();
		}

		/// <summary>
		/// InitializeFieldPart sets this to FieldPart. Otherwise it holds whatever the caller
		/// assigned before initialization.
		/// </summary>
		public SmartObjectWizardMode Mode { get; set; }

		/// <summary>
		/// Called when the wizard is initializing a new execution call.
		/// </summary>
		public override void InitializeForNewExecution(WizardInitializeArgs e)
		{
			base.InitializeForNewExecution(e);
			InitializeWizard(e);
		}

		/// <summary>
		/// Called when the wizard is initializing a new delayed execution call.
		/// </summary>
		public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
		{
			base.InitializeForNewDelayedExecution(e);
			InitializeWizard(e);
		}

		/// <summary>
		/// Called when the wizard is re-entered from a delayed execution.
		/// </summary>
		public override void InitializeForDelayedExecution(WizardInitializeArgs e)
		{
			base.InitializeForDelayedExecution(e);
			InitializeWizard(e);
		}

		/// <summary>
		/// Called when the wizard is re-entered.
		/// </summary>
		public override void InitializeForReExecution(WizardInitializeArgs e)
		{
			base.InitializeForReExecution(e);
			InitializeWizard(e);
		}

		#endregion

		#region Overrides

		/// <summary>
		/// In Event mode only an Activity or Process parent can be configured. In FieldPart mode
		/// any parent is accepted.
		/// </summary>
		protected override bool OnCanConfigureInstance(object parent)
		{
			if (Mode == SmartObjectWizardMode.Event
				&& (parent is Activity || parent is Process))
				return true;
			else if (Mode == SmartObjectWizardMode.FieldPart)
				return true;

			return false;
		}

		protected override bool OnFinish(SourceCode.Framework.IWizardHostService host)
		{
			bool success = base.OnFinish(host);

			// Even if the base finish succeeds, a page that is still in error is brought to the
			// front and finishing is refused.
			WizardPage page = WizardHelper.GetErrorPage(Host, this.Pages);
			if (page != null)
			{
				if (host.CurrentWizard.CurrentPage != page)
				{
					host.CurrentWizard.CurrentPage = page;
				}
				success = false;
			}

			return success;
		}

		protected override bool OnCancel(SourceCode.Framework.IWizardHostService host)
		{
			Cancelled = true;
			return base.OnCancel(host);
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Shared by all four initialize entry points after their base setup. An
		/// ItemReferenceFieldPart gets no pages from here.
		/// </summary>
		private void InitializeWizard(WizardInitializeArgs e)
		{
			// The entire programmatic auto-mapping is the only part of the SmartObject wizard that cannot be converted to a .xaml file 
			// because this all depends on outside design-time components. ex. the SmartObjectFieldPart class, SmartTypeField class or other classes
			if (!(this.FieldPart is ItemReferenceFieldPart))
			{
				if (Mode == SmartObjectWizardMode.Event)
				{
					((PropertyWizardElement)this.Definition.RegisteredItem).Text = Resource.SmartObjectEventWizardDisplayName;

					SmartObjectEvent soEvent = null;

					// New statuses create an event and insert it at the drop position in the
					// parent's event activity. Existing statuses reuse the parent as the event.
					// Any other status leaves soEvent null for the pages.
					switch (base.Status)
					{
						case WizardStatus.New:
						case WizardStatus.NewDelayed:
							// Create the object.
							soEvent = new SmartObjectEvent();

							// This marks the object as something we want to show the properties for...
							soEvent.WizardDefinition = base.Definition;

							// Insert the event where it was dropped...
							WizardHelper.GetEventActivity(e.Parent).Events.Insert(e.InsertIndex, soEvent);
							break;
						case WizardStatus.Executed:
						case WizardStatus.Delayed:
							soEvent = e.Parent as SmartObjectEvent;
							break;
					}

					// Add our child wizards...
					Pages.Add(new WelcomePage(soEvent));
					Pages.Add(new SmartObjectEventItemSelectionPage(soEvent));
					Pages.Add(new SmartObjectEventItemPropertyMappingPage(soEvent, SmartObjectEventItemPropertyMappingPage.PropertyToDisplay.InputProperty));
					Pages.Add(new SmartObjectEventItemPropertyMappingPage(soEvent, SmartObjectEventItemPropertyMappingPage.PropertyToDisplay.ReturnProperty));
					Pages.Add(new FinishedPage());
				}
				else
				{
					// change the title of the wizard
					((PropertyWizardElement)this.Definition.RegisteredItem).Text = Resource.SmartObjectFilterWizardTitle;

					// Get parent ref
					this.Context = e.Parent;

					if (SmartObjectFieldPart.IsListMethod)
					{
						// list methods have optional params at the top...
						if (!(SmartObjectFieldPart is ComplexTypeReferenceFieldPart))
						{
							// This loop only checks whether any input exists. The first key adds a
							// single input mapping page and the loop stops, so no inputs means no
							// page.
							foreach (string key in this.SmartObjectFieldPart.Properties.Inputs.Keys)
							{
								Input input = this.SmartObjectFieldPart.Properties.Inputs[key];
								Pages.Add(new SmartObjectEventItemPropertyMappingPage(null, SmartObjectEventItemPropertyMappingPage.PropertyToDisplay.InputProperty));
								break;
							}
						}
						// page to select method, properties, and filters
						Pages.Add(new SmartObjectFilterMethodPage());
						// The return mapping page is added only for a SmartObjectFieldPart that
						// has returns. It is skipped when a File or Image property has its ".XML"
						// return selected. Example: for an Image property "Photo" with "Photo.XML"
						// selected, no return page is added.
						if (this.FieldPart is SmartObjectFieldPart)
						{
							// figure out if the include XML returns is selected
							bool isPreselected = false;
							foreach (Property property in this.SmartObjectFieldPart.Properties.Properties.Values)
							{
								if (property.Type == "File" || property.Type == "Image")
								{
									string propertyName = property.Name;
									if (this.SmartObjectFieldPart.Properties.Returns.ContainsKey(propertyName + ".XML")
										&& this.SmartObjectFieldPart.Properties.Returns[propertyName + ".XML"].IsSelected)
									{
										isPreselected = true;
										break;
									}
								}
							}
							if (!isPreselected && this.SmartObjectFieldPart.Properties.Returns != null && this.SmartObjectFieldPart.Properties.Returns.Count > 0)
								Pages.Add(new SmartObjectEventItemPropertyMappingPage(null, SmartObjectEventItemPropertyMappingPage.PropertyToDisplay.ReturnProperty));
						}
						// options for list
						Pages.Add(new SmartObjectListOptionsPage());
					}
					else
					{
						// Add our child wizards...
						if (!(SmartObjectFieldPart is ComplexTypeReferenceFieldPart))
						{
							Pages.Add(new SmartObjectEventItemPropertyMappingPage(null, SmartObjectEventItemPropertyMappingPage.PropertyToDisplay.InputProperty));
						}
						if (this.FieldPart is SmartObjectFieldPart)
						{
							// figure out if the include XML returns is selected
							bool isPreselected = false;
							foreach (Property property in this.SmartObjectFieldPart.Properties.Properties.Values)
							{
								if (property.Type == "File" || property.Type == "Image")
								{
									string propertyName = property.Name;
									if (this.SmartObjectFieldPart.Properties.Returns.ContainsKey(propertyName + ".XML")
										&& this.SmartObjectFieldPart.Properties.Returns[propertyName + ".XML"].IsSelected)
									{
										isPreselected = true;
										break;
									}
								}
							}
							if (!isPreselected && this.SmartObjectFieldPart.Properties.Returns != null && this.SmartObjectFieldPart.Properties.Returns.Count > 0)
								Pages.Add(new SmartObjectEventItemPropertyMappingPage(null, SmartObjectEventItemPropertyMappingPage.PropertyToDisplay.ReturnProperty));
						}
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Null when FieldPart is some other part type.
		/// </summary>
		internal SmartObjectFieldPart SmartObjectFieldPart
		{
			get
			{
				return this.FieldPart as SmartObjectFieldPart;
			}
		}

		#region K2FieldPartWizard Members

		/// <summary>
		/// Assigns the specified K2FieldPart to the FieldPart property
		/// </summary>
		/// <param name="part">The K2FieldPart to assign to the FieldPart property</param>
		public override void InitializeFieldPart(K2FieldPart part)
		{
			base.InitializeFieldPart(part);
			// Switching to FieldPart mode makes OnCanConfigureInstance accept any parent and makes
			// InitializeWizard build the filter pages.
			Mode = SmartObjectWizardMode.FieldPart;
		}

		#endregion

		#region IDispose Members

		/// <summary>
		/// Unmanaged resource disposer
		/// </summary>
		/// <param name="disposing">boolean value to dispose only managed resources</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#endregion


		/// <summary>
		/// Set to e.Parent only in FieldPart mode.
		/// </summary>
		internal object Context { get; set; }
	}
}
