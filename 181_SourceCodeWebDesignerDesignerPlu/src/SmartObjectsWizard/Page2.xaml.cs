/*
 * Lets the user map the return values of the SmartObject method chosen on Page1 and writes them
 * into the activity's wizard XML. It keeps no details of its own: SetWizardContainer links it to
 * the first wizard page. OnActivated fills the list once from that page's docSmoDetails, restoring
 * saved values from its elActivityXml. ApplyToActivity copies the list's values into the shared
 * Returns block and swaps it into the activity XML. Validation runs in TryFinish, not IsComplete.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Xml.XPath;
using System.ServiceModel;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.SmartObjectsWizard
{
	public partial class Page2 : UserControl, IDisposable, IWizardControl, IEventWizardControl, IDragDrop
	{
		#region members

		private string activityName = string.Empty;
		private bool _isDisposed;
		private bool loaded = false;
		private Panel _dragDropPanel;
		private WizardContainer _wizardContainer;
		/// <summary>
		/// Set in SetWizardContainer; OnActivated and ApplyToActivity read it, so that call must
		/// come first.
		/// </summary>
		private Page1 _page1;

		#endregion

		public Page2()
		{
			InitializeComponent();

			EnhancedList.ActionHeader = Forms.Resources.SOWizardPage2Heading;
			EnhancedList.Height = 305;
			EnhancedList.Scroller.Height = 213;
			EnhancedList.AllowOnlyDataFieldsToBeDropped();
			EnhancedList.HideCheckbox = true;
			EnhancedList.TransverseDropValidation = true;
		}

		public void Dispose()
		{
			if (_isDisposed)
				return;

			_isDisposed = true;

			EnhancedList.Dispose();
			EnhancedList.ClearItems();

			_dragDropPanel = null;
			_wizardContainer = null;
		}

		public void ApplyToActivity(Activity activity)
		{
			XDocument doc = XDocument.Parse(activity.WizardEventXml);
			// Works on Page1's docSmoDetails, so the edits below change the document Page1 holds.
			// With no details loaded, the saved Returns are kept as they are.
			if (_page1.docSmoDetails != null && ((XContainer)_page1.docSmoDetails.Element("Properties")).Element("Returns") != null)
			{
				// Counts only exposed returns, the same numbering OnActivated gives row ids.
				int i = 0;
				foreach (XElement el in ((XContainer)((XContainer)_page1.docSmoDetails.Element("Properties")).Element("Returns")).Elements())
				{
					if (!bool.Parse(el.Element("Exposed").Value))
					{
						continue;
					}

					ValueAndChecked answer = EnhancedList.FindValueByName(i.ToString());
					string val = answer.Value;
					if (answer.Checked)
					{
						if (el.Element("Value") == null)
						{
							el.Add(new XElement(XName.Get("Value")));
						}

						el.Element("Value").Value = val;
						if (el.Element("Value").Attribute("Checked") == null)
						{
							el.Element("Value").Add(new XAttribute("Checked", "true"));
						}
						else
						{
							el.Element("Value").Attribute("Checked").Value = "true";
						}
					}
					else
					{
						if (el.Element("Value") != null)
						{
							el.Element("Value").Value = string.Empty;
							if (el.Element("Value").Attribute("Checked") != null)
							{
								el.Element("Value").Attribute("Checked").Remove();
							}
						}
					}
					i++;
				}
				// The edited Returns block from Page1's details replaces the activity's Returns,
				// hidden entries included.
				doc.XPathSelectElement("Event/EventItemProperties/SmartObject/Returns").ReplaceWith(_page1.docSmoDetails.XPathSelectElement("Properties/Returns"));
			}
			activity.WizardEventXml = doc.Root.ToString();
		}

		public bool BeforeBack()
		{
			return true;
		}

		public bool BeforeNext()
		{
			return true;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) { }

		public string ContextBrowserHeading
		{
			get { return string.Empty; }
		}

		public string ContextBrowserType
		{
			get { return "Wizards"; }
		}

		public bool ContextBrowserUsesSilverlightDragDrop
		{
			get { return true; }
		}

		public bool ForceAllowBackButton()
		{
			return false;
		}

		public bool ForceAllowNextButton()
		{
			return false;
		}

		public int HelpId
		{
			get { return -1; }
		}

		public bool IsComplete(bool showMessages)
		{
			// Always passes here; the list is checked in TryFinish.
			return true;
		}

		public bool IsMinMaxButtonEnabled
		{
			get
			{
				return false;
			}
			set { }
		}


		public System.Windows.Point Location
		{
			get { return new Point(); }
			set { }
		}

		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			onInitializationCompleted.Invoke(this);
		}

		public void OnActivated()
		{
			// If Page1's details have not arrived yet, nothing is added and loaded stays false, so
			// a later activation tries again.
			if (_page1.docSmoDetails != null && _page1.docSmoDetails.Root.Element("Returns") != null)
			{
				// Guards against adding the rows twice when the page is activated more than once.
				if (!loaded)
				{
					int i = 0;
					foreach (XElement el in _page1.docSmoDetails.Root.Element("Returns").Elements())
					{
						if (bool.Parse(el.Element("Exposed").Value))
						{
							EnhancedList.AddItem(CreateXElementForObjectList(i, el), false, true);

							// Saved return values are read from Page1's copy of the activity XML,
							// matched by name, and restored only when marked Checked and not
							// empty.
							var xEl = _page1.elActivityXml.XPathSelectElement("EventItemProperties/SmartObject/Returns/Return[Name='" + el.Element("Name").Value + "']");
							if (xEl != null && xEl.Element("Value") != null && xEl.Element("Value").Attribute("Checked") != null && !string.IsNullOrEmpty(xEl.Element("Value").Value))
							{
								string val = (xEl.Element("Value") != null) ? xEl.Element("Value").Value : string.Empty;
								EnhancedList.SetValueById(i.ToString(), val);
							}
							i++;
						}
					}
					EnhancedList.UpdateTextboxesLayout();
					loaded = true;
				}
			}
		}

		public void OnClose() { }

		public void OnDeactivated() { }

		public void OnPageSizeMaximized(System.Windows.Size newSize) { }

		public void OnPageSizeRestored() { }

		public string PageHeading
		{
			get { return activityName; }
		}

		public string PageTitle
		{
			get { return Forms.Resources.WizardStepHeading; }
		}

		public double RequiredHeight
		{
			get { return this.Height - 2; }
		}

		public double RequiredWidth
		{
			get { return this.Width + 10; }
		}

		public bool RequiresContextBrowser
		{
			get { return true; }
		}

		public bool RequiresIcon
		{
			get { return true; }
		}

		public bool RequiresUsersSearch
		{
			get { return false; }
		}

		public void SetDragPanel(System.Windows.Controls.Panel panel)
		{
			_dragDropPanel = panel;
		}

		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			_wizardContainer = wizardContainer;
			// Expects the first wizard page to be the Page1 that holds the details.
			_page1 = wizardContainer.Pages[0] as Page1;
		}

		public bool ShowDataFieldsInContextBrowser
		{
			get { return true; }
		}

		public bool ShowReferenceFieldsInContextBrowser
		{
			get { return true; }
		}

		public bool TryFinish()
		{
			// Unlike Page1.IsComplete, a failed check here always shows its message and blocks
			// finishing.
			string message = EnhancedList.ValidateFields();
			if (!string.IsNullOrEmpty(message))
			{
				Page.MainPage.ShowMessage(message);
				return false;
			}
			return true;
		}

		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		public void Initialize(Process process, Activity activity)
		{
			activityName = activity.DisplayName;
		}

		private XElement CreateXElementForObjectList(int id, XElement el)
		{
			XElement newEl = new XElement(XName.Get("Item"));
			newEl.Add(new XAttribute(XName.Get("datatype"), el.Element("SOType").Value));
			newEl.Add(new XAttribute(XName.Get("required"), el.Element("Required").Value));
			newEl.Add(new XAttribute(XName.Get("id"), id.ToString()));
			newEl.Add(new XElement(XName.Get("Value"), string.Empty));
			newEl.Add(new XElement(XName.Get("Title"), el.Element("DisplayName").Value));
			newEl.Add(new XElement(XName.Get("Type"), el.Element("SOType").Value));
			return newEl;
		}

		public void SetPages(List<IWizardControl> eventWizardPages)
		{ }

		#region IDragDrop Members

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		public void OnDragLeave(object dragdata, MouseEventArgs e) { }

		public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
		{
			return EnhancedList.OnDragOver(dragData, e);
		}

		public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e) { }

		#endregion

		private void EnhancedList_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter advances the wizard, unless a multiline box has focus.
			if (!EnhancedList.MultilineFocussed && e.Key == Key.Enter)
			{
				_wizardContainer.InvokeNext();
			}
		}
	}
}
