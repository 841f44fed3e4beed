/*
 * Wizard page for the meeting's required attendees, optional attendees and resources, kept as XML
 * strings in Page1's property list under "RequiredAttendees", "OptionalAttendees" and "Resources".
 * Initialize parses the stored strings into three expression builders and hooks their drop events.
 * Each drop, and ApplyToActivity, runs the content through FormatEmailAddresses, which makes the
 * address list semicolon-separated. ApplyToActivity then writes the three values back and saves
 * Page1's _xDocEventData as the activity's WizardEventXml string. SetPages must supply Page1
 * first, and errors are caught and shown unless OnClose has run.
 */
using System.Collections.Generic;
using System;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Windows.Input;
using System.Linq;

namespace SourceCode.WebDesigner.Designer.Events.Exchange.SendMeetingRequest
{
	public partial class Page3 : IWizardControl, IEventWizardControl, IDisposable, IDragDrop
	{
		/// <summary>
		/// Set in SetWizardContainer, which also configures user search for this page; it is used
		/// by the Enter key handler.
		/// </summary>
		WizardContainer _wizContainer;

		/// <summary>
		/// Filled from the activity's DisplayName and shown as PageHeading.
		/// </summary>
		private string activityName = string.Empty;

		public Page3()
		{
			InitializeComponent();
		}

		public bool ShowReferenceFieldsInContextBrowser
		{
			get { return true; }
		}

        public bool IsBack = false;

		public bool IsComplete(bool showMessages)
		{
			return true;
		}

        /// <summary>
        /// Normalizes the "Text" elements of an address expression into one entry per address with
        /// ";" separators between them. Malformed XML makes XElement.Parse throw, and callers catch
        /// that.
        /// </summary>
        private XElement FormatEmailAddresses(string inXmlString)
        {
            XElement xElem = XElement.Parse(inXmlString);
            List<XElement> xNodeList = new List<XElement>();
            // Text elements at any depth, so text inside ExpressionField wrappers is found too.
            var xfields = xElem.Descendants("Text");

            if (xfields != null)
            {
                foreach (var node in xfields)
                {
                    // Copied into a list first, because the loop removes and inserts elements,
                    // which would disturb the lazy Descendants query.
                    xNodeList.Add(node);

                }

                // Counts kept entries only, so removed nodes do not cause a separator.
                int i = 0;
                foreach (XElement node in xNodeList)
                {
                    // Drops nodes that are a lone ";" or only whitespace, so separators already in
                    // the input are not doubled.
                    if (node.Value.Equals(";") || node.Value.Trim().Equals(""))
                    {
                        node.Remove();
                        continue;
                    }

                    // Only one leading and one trailing ";" are stripped, so ";;a" becomes ";a".
                    node.Value = node.Value.Trim();

                    if (node.Value.StartsWith(";"))
                        node.Value = node.Value.Remove(0, 1);

                    if (node.Value.EndsWith(";"))
                        node.Value = node.Value.Remove(node.Value.Length - 1, 1);

                    // Each kept entry after the first gets a ";" CDATA Text element before it. For
                    // Text nodes " a@x;", ";" and "b@y" the result is "a@x", then ";", then "b@y".
                    if (i > 0)
                    {
                        // A Text element inside an ExpressionField gets its separator before the
                        // field, so the separator is not placed inside that element.
                        if (node.Parent != null && node.Parent.Name.LocalName.Equals("ExpressionField"))
                        {
                            node.Parent.AddBeforeSelf(new XElement("Text", new XCData(";")));
                        }
                        else
                        {
                            node.AddBeforeSelf(new XElement("Text", new XCData(";")));
                        }
                    }
                    i++;
                }
            }
            return xElem;
        }



		public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
		{
			try
			{
				// Empty builders store an empty string, which Initialize reads as no value; other
				// builders store the formatted XML as a string.
				if (!txtOptionalAttendees.IsEmpty())
					_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "OptionalAttendees").Element("Value").Value = FormatEmailAddresses(txtOptionalAttendees.GetXml()).ToString();
				else
					_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "OptionalAttendees").Element("Value").Value = "";

				if (!txtRequiredAttendees.IsEmpty())
					_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "RequiredAttendees").Element("Value").Value = FormatEmailAddresses(txtRequiredAttendees.GetXml()).ToString();
				else
					_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "RequiredAttendees").Element("Value").Value = "";

				if (!txtResources.IsEmpty())
					_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Resources").Element("Value").Value = FormatEmailAddresses(txtResources.GetXml()).ToString();
				else
					_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Resources").Element("Value").Value = "";

                // Page3 saves Page1's _xDocEventData, serialized to a string, as the activity's
                // wizard XML.
                activity.WizardEventXml = _page1._xDocEventData.ToString();
			}
			catch (Exception ex)
			{
				if (!windowClosed)
				{
					Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
				}
			}
		}

		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			_wizContainer = wizardContainer;
			// Page3 requests user search (RequiresUsersSearch is true), so its defaults and the
			// deploy-destination search options are set as soon as the container arrives.
			_wizContainer.SetUserSearchDefaults(false, false, false, false);
			_wizContainer.SetUserSearchOptions(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.DeployDestinationSearchOptions);
		}

		public void OnActivated()
		{
		}
		public void OnDeactivated()
		{
		}
		public string PageTitle
		{
			get { return Resource.SendMeetingReqPage3Header; }
		}
		public string PageHeading
		{
			get { return activityName; }
		}
		public double RequiredHeight
		{
			get { return 240; }
		}
		public double RequiredWidth
		{
			get { return 566; }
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
			get { return true; }
		}
		public bool BeforeNext()
		{
			return true;
		}
		public bool BeforeBack()
		{
			return true;
		}

		public bool ForceAllowNextButton()
		{
			return false;
		}

		public bool ForceAllowBackButton()
		{
			return false;
		}

		public bool TryFinish()
		{
			return true;
		}

		public System.Windows.Point Location
		{
			get
			{
				return new System.Windows.Point();
			}
			set
			{
			}
		}

		bool windowClosed = false;
		public void OnClose()
		{
			windowClosed = true;
		}

		public bool ContextBrowserUsesSilverlightDragDrop
		{
			get { return true; }
		}

		public string ContextBrowserType
		{
			get { return "Wizards"; }
		}

		public string ContextBrowserHeading
		{
			get { return ""; }
		}

		public void SetDragPanel(System.Windows.Controls.Panel panel)
		{
		}

		public bool ShowDataFieldsInContextBrowser
		{
			get { return true; }
		}


		public bool IsMinMaxButtonEnabled
		{
			get { return false; }
			set { value = false; }
		}

		public void OnPageSizeMaximized(System.Windows.Size newSize)
		{
		}

		public void OnPageSizeRestored()
		{
		}

		public int HelpId
		{
			get { return -1; }
		}

		private Page1 _page1;
		public void SetPages(List<IWizardControl> eventWizardPages)
		{
			// Assumes index 0 holds Page1; any other type makes the cast throw.
			_page1 = (Page1)eventWizardPages[0];
		}

		public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
		{
			try
			{
				activityName = activity.DisplayName;

				// Builders accept dropped emails; the same flag is set again below after
				// EnableExtendedStringDragDrop.
				txtOptionalAttendees.DropEmail = true;
				txtRequiredAttendees.DropEmail = true;
				txtResources.DropEmail = true;

                // After each drop, address_dragdropped reformats that builder's content at once.
                txtOptionalAttendees.DragDropped += new EventHandler(address_dragdropped);
                txtRequiredAttendees.DragDropped += new EventHandler(address_dragdropped);
                txtResources.DragDropped += new EventHandler(address_dragdropped);

				// The three builders treat their content as string expressions.
				txtOptionalAttendees.ExpressionType = "System.String";
				txtOptionalAttendees.EnableExtendedStringDragDrop();
				txtOptionalAttendees.DropEmail = true;

				txtRequiredAttendees.ExpressionType = "System.String";
				txtRequiredAttendees.EnableExtendedStringDragDrop();
				txtRequiredAttendees.DropEmail = true;

				txtResources.ExpressionType = "System.String";
				txtResources.EnableExtendedStringDragDrop();
				txtResources.DropEmail = true;

				lblHeader.Text = Resource.SendMeetingReqPage3HelperText;
				lblRequiredAttendees.Text = Resource.SendMeetingReqPage3ReqAttendees;
				lbloptional.Text = Resource.SendMeetingReqPage3OptionalAttendees;
				lblResources.Text = Resource.SendMeetingReqPage3Resources;

				// Each name must occur exactly once in Page1's property list, or Single throws and
				// setup stops at that point; the catch reports it.
				string sRequiredAttendees = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "RequiredAttendees").Element("Value").Value;
				string sOptionalAttendees = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "OptionalAttendees").Element("Value").Value;
				string sResources = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Resources").Element("Value").Value;

				// Stored values are XML produced by ApplyToActivity; an empty string leaves the
				// builder blank, and invalid XML throws into the catch.
				if (!string.IsNullOrEmpty(sRequiredAttendees))
					txtRequiredAttendees.SetValue(XElement.Parse(sRequiredAttendees));

				if (!string.IsNullOrEmpty(sOptionalAttendees))
					txtOptionalAttendees.SetValue(XElement.Parse(sOptionalAttendees));

				if (!string.IsNullOrEmpty(sResources))
					txtResources.SetValue(XElement.Parse(sResources));
			}
			catch (Exception ex)
			{
				if (!windowClosed)
				{
					Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
				}
			}	

		}

        /// <summary>
        /// Runs after a drop on any of the three builders; it ignores senders of another type and
        /// empty builders, and otherwise writes the reformatted XML back in place.
        /// </summary>
        private void address_dragdropped(object sender, EventArgs e)
        {
            var senderAddress = sender as DesignerPlugin.General.Expressions.WatermarkExpressionBuilder;

            if (senderAddress == null)
                return;

            if (senderAddress.IsEmpty())
                return;

            senderAddress.SetValue(FormatEmailAddresses(senderAddress.GetXml()));
        }

		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
		{
		}

		public void NotifyHostWhenInitialized(Sourcecode.WebDesigner.Designer.WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			onInitializationCompleted(this);
		}

		bool _isDisposed = false;
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		public void Dispose()
		{
            // A new delegate for the same method and instance is equal to the one added, so this
            // removes one subscription from each builder.
            txtOptionalAttendees.DragDropped -= new EventHandler(address_dragdropped);
            txtRequiredAttendees.DragDropped -= new EventHandler(address_dragdropped);
            txtResources.DragDropped -= new EventHandler(address_dragdropped);

			// Disposes the shared Page1 and clears both references; IsDisposed is not changed
			// here.
			if(_page1 != null)
			{
				_page1.Dispose();
				_page1 = null;
			}
			if(_wizContainer != null)
			{
				_wizContainer = null;
			}
		}
		
		public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
		{
		}

		public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
		{
			IDragDrop dragObject = null;

			// Positions relative to the optional attendees, required attendees and resources
			// builders, in that order.
			System.Windows.Point pCommand = e.GetPosition(txtOptionalAttendees);
			System.Windows.Point pSubject = e.GetPosition(txtRequiredAttendees);
			System.Windows.Point pImportance = e.GetPosition(txtResources);

			// Same hit test for each box: X strictly inside, Y above 0 and up to the height. The
			// first box that matches gets the drag; outside all three the method returns null.
			if (pCommand.X > 0 && pCommand.X < txtOptionalAttendees.ActualWidth
				&& pCommand.Y > 0 && pCommand.Y <= txtOptionalAttendees.ActualHeight)
			{
				dragObject = txtOptionalAttendees.OnDragOver(dragData, e);
			}
			else if (pSubject.X > 0 && pSubject.X < txtRequiredAttendees.ActualWidth
				&& pSubject.Y > 0 && pSubject.Y <= txtRequiredAttendees.ActualHeight)
			{
				dragObject = txtRequiredAttendees.OnDragOver(dragData, e);
			}
			else if (pImportance.X > 0 && pImportance.X < txtResources.ActualWidth
				&& pImportance.Y > 0 && pImportance.Y <= txtResources.ActualHeight)
			{
				dragObject = txtResources.OnDragOver(dragData, e);
			}
			return dragObject;
		}

		public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
		{
		}

        public bool loaded = false;
		private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
		}

		private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter moves to the next page and needs SetWizardContainer to have run.
			if (e.Key == Key.Enter)
				_wizContainer.InvokeNext();
		}

	}
}
