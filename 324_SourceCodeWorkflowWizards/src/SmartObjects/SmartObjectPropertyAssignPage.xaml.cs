/*
 * Lets the user bind one SmartObject property, either an Input or a Return, to a value held in the
 * k2txtBoundTo field control. The constructor shapes the control by property kind. Each activation
 * picks the plugin context (Context if set, otherwise the host's service provider) and then
 * LoadData copies the name, type and current binding onto the page. OnValidate checks that the
 * field is filled when required and that every part suits the property's data type, and
 * OnDeactivate writes the field back to the property.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Wizards.SmartObjects;

namespace SourceCode.Workflow.Wizards.SmartObjects
{
	/// <summary>
	/// Interaction logic for SmartObjectPropertyAssignPage.xaml
	/// </summary>
	public partial class SmartObjectPropertyAssignPage : WizardPage
	{
		IWizardHostService _host;
		Object _context;
		public SmartObjectPropertyAssignPage(PersistableContainerObject property, IWizardHostService host)
			: base(property)
		{
			InitializeComponent();
			InitializeResources();
			Host = host;
			InitializeK2TextBoxes();
			PageHelpIndex = "22006";
		}

		private void InitializeK2TextBoxes()
		{
			// Ties the separate browse button to the field control so it opens that control's
			// context browser.
			k2txtBoundTo.ContextBrowserButton = btnContext_k2txtBoundTo;
			// An Input may be typed freely and may join several parts, and it shows the required
			// marker only when the input itself is required.
			if (Property is Input)
			{
				Input input = (Input)Property;
				k2txtBoundTo.IsRequired = input.IsRequired;
				k2txtBoundTo.CollapseRequiredVisualSpace = !input.IsRequired;
				k2txtBoundTo.SingleField = false;
				k2txtBoundTo.AllowUserInput = true;
			}
			// A Return must land in exactly one data or XML field, so typing is off and only those
			// two part types are offered.
			if (Property is Return)
			{
				Return returns = (Return)Property;
				k2txtBoundTo.CollapseRequiredVisualSpace = true;
				k2txtBoundTo.SingleField = true;
				k2txtBoundTo.AllowUserInput = false;
				k2txtBoundTo.FieldPartFilter = new Type[] { typeof(DataFieldPart), typeof(XmlFieldPart) };
			}
		}

		#region Implements
		public PersistableContainerObject Property
		{
			get { return DataObject; }
		}

		public IWizardHostService Host
		{
			get { return _host; }
			set { _host = value; }
		}

		/// <summary>
		/// The context is chosen again on each activation, so a Context set after the page was
		/// shown takes effect the next time the page opens.
		/// </summary>
		protected override bool OnActivate()
		{
			if (_context != null)
			{
				k2txtBoundTo.PluginContext = this._context;
			}
			else
			{
				k2txtBoundTo.PluginContext = Host.ServiceProvider;
			}
			LoadData();
			return true;
		}

		/// <summary>
		/// Returns true without validating, so the control's contents are written back even when
		/// they would fail OnValidate.
		/// </summary>
		protected override bool OnDeactivate()
		{
			SaveData();
			return true;
		}

		protected override bool OnValidate()
		{
			return ValidData();
		}
		#endregion Implements

		protected override void Dispose(bool disposing)
		{
			// Nulling the field lets a second Dispose call skip the control.
			if (disposing && k2txtBoundTo != null)
			{
				k2txtBoundTo.Dispose();
				k2txtBoundTo = null;
			}

			base.Dispose(disposing);
		}

		private void InitializeResources()
		{
			try
			{
				// A failure here is shown as a modal error instead of being thrown, so
				// construction still completes.
				using (Workflow.WizardFramework.Localization.ResManager res = new Workflow.WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource"))
				{
					res.InitializeResources(this);
				}
			}
			catch (Exception ex)
			{
				VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error,
                    Wizards.Resources.MessageBoxTitle_General,
					ex.Message.ToString(),
					ModalWindowButtonTypes.Ok);
			}
		}

		public void LoadData()
		{
			if (Property is Input)
			{
				Input input = (Input)Property;
				lblPropertyName.Content = input.DisplayName;
				lblType.Content = input.Type;
				// An Input keeps its binding in the first entry of Values, and SaveData writes
				// back to that same slot.
				k2txtBoundTo.K2Field = input.Values[0];
			}
			if (Property is Return)
			{
				Return returns = (Return)Property;
				lblPropertyName.Content = returns.DisplayName;
				lblType.Content = returns.Type;
				k2txtBoundTo.K2Field = returns.Value;
			}
		}

		public bool ValidData()
		{
			bool isValid = true;

			// Clears any earlier error first, so a value that now passes shows no stale message.
			HideK2Error(k2txtBoundTo);
			if (k2txtBoundTo.IsEmpty)
			{
				// An empty field fails only when IsRequired is set, and for a Return this page
				// never sets it.
				if (k2txtBoundTo.IsRequired)
				{
					ShowK2Error(k2txtBoundTo, SmartObjects.Resources.Resource.errSmartObjectPropertyAssignPage_BoundToEmpty);
					isValid = false;
				}
			}
			else
			{
				// The property's Type string is parsed as a PropertyType member name; the value
				// stays Unknown when the property is neither an Input nor a Return.
				SourceCode.SmartObjects.Client.PropertyType targetK2Property = SourceCode.SmartObjects.Client.PropertyType.Unknown;
				if (Property is Input)
				{
					Input input = (Input)Property;
					targetK2Property = (SourceCode.SmartObjects.Client.PropertyType)Enum.Parse(typeof(SourceCode.SmartObjects.Client.PropertyType), input.Type);
				}
				if (Property is Return)
				{
					Return returns = (Return)Property;
					targetK2Property = (SourceCode.SmartObjects.Client.PropertyType)Enum.Parse(typeof(SourceCode.SmartObjects.Client.PropertyType), returns.Type);
				}
				// The loop does not stop at the first bad part, so one mismatched part among valid
				// ones still makes the result false.
				foreach (K2FieldPart k2FieldPart in k2txtBoundTo.K2Field.Parts)
				{
					if (!SmartObjectEventHelper.ValidK2FieldPartForProperty(k2FieldPart, targetK2Property))
					{
						isValid = false;
						ShowK2Error(k2txtBoundTo, SmartObjects.Resources.Resource.errSmartObjectPropertyAssignPage_BoundToDataType);
					}
				}
			}

			return isValid;
		}

		public void SaveData()
		{
			//Save the control contents into the CO
			if (Property is Input)
			{
				(Property as Input).Values[0] = k2txtBoundTo.K2Field;
			}
			if (Property is Return)
			{
				(Property as Return).Value = k2txtBoundTo.K2Field;
			}
		}

		/// <summary>
		/// Puts the cursor in the binding field as soon as the page has loaded.
		/// </summary>
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			k2txtBoundTo.Focus();
		}

		/// <summary>
		/// Optional plugin context that OnActivate uses in place of Host.ServiceProvider whenever
		/// it is not null.
		/// </summary>
		public object Context
		{
			get
			{
				return _context;
			}
			set
			{
				_context = value;
			}
		}
	}
}
