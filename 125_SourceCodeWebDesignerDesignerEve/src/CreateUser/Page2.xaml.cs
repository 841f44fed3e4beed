/*
 * Second wizard page for a user to be created, editing its optional contact and address details:
 * description, office, telephone, email, street, city, state, postal code and country. The page
 * keeps no values of its own. SetPages takes the first wizard page, and both Initialize and
 * ApplyToActivity read and write the XML entries in that page's _propertyList, matched by their
 * Name child, so SetPages has to run before either. Initialize fills the expression fields from
 * the stored values and hides the loading overlay, which also turns on drag-over hit testing.
 * BeforeNext checks a typed email before moving on, and ApplyToActivity writes every field back.
 * Once OnClose has run, error and validation messages are no longer shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.DragDrop;
using static Sourcecode.WebDesigner.Designer.Page;
using System.Text;
using System.Diagnostics;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.CreateUser
{
	public partial class Page2 : UserControl, Sourcecode.WebDesigner.Designer.MVC.IWizardControl, Sourcecode.WebDesigner.Designer.MVC.IEventWizardControl
	{
		#region "Members"

		/// <summary>
		/// Host container, kept so the Enter key handler can move to the next page; released again
		/// in Dispose.
		/// </summary>
		private Sourcecode.WebDesigner.Designer.WizardContainer _wizContainer;
		

		public bool IsBack;

		/// <summary>
		/// Display name of the activity, copied in Initialize and returned as PageHeading; empty
		/// until then.
		/// </summary>
		private string activityName = string.Empty;
		/// <summary>
		/// Set by OnClose; each message path checks it, so no dialog is shown for a window that has
		/// been closed.
		/// </summary>
		private bool windowClosed = false;
		/// <summary>
		/// First wizard page, taken from index 0 in SetPages. Its _propertyList holds the stored
		/// values this page edits, and Dispose disposes it.
		/// </summary>
		private Page1 _page1;

		#endregion
		#region "Constructors"

		public Page2()
		{
			InitializeComponent();
		}

		#endregion
		#region "Properties"

		public bool ShowReferenceFieldsInContextBrowser
		{
			get { return true; }
		}

		#endregion
		#region "Public Methods"

		/// <summary>
		/// Every field here is optional, so the page always counts as complete; the email check
		/// happens in BeforeNext instead.
		/// </summary>
		public bool IsComplete(bool showMessages)
		{
			return true;
		}
		/// <summary>
		/// Each field writes its expression XML into the Value element of the property entry with
		/// the matching Name, or an empty string when the field is empty, which Initialize later
		/// reads as nothing stored. Single throws when a name is missing or repeated. The catch
		/// then shows the message, but fields handled before that point keep their new values and
		/// later ones keep their old ones.
		/// </summary>
		public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
		{
			try
			{
				if (!this.txtDescription.IsEmpty())
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Description").Element("Value")).Value = this.txtDescription.GetXml();
				}
				else
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Description").Element("Value")).Value = string.Empty;
				}

				if (!this.txtOffice.IsEmpty())
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Office").Element("Value")).Value = this.txtOffice.GetXml();
				}
				else
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Office").Element("Value")).Value = string.Empty;
				}

				if (!this.txtTelephoneNum.IsEmpty())
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "TelephoneNumber").Element("Value")).Value = this.txtTelephoneNum.GetXml();
				}
				else
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "TelephoneNumber").Element("Value")).Value = string.Empty;
				}
				
				if (!this.txtEmail.IsEmpty())
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Email").Element("Value")).Value = this.txtEmail.GetXml();
				}
				else
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Email").Element("Value")).Value = string.Empty;
				}

				if (!this.txtStreet.IsEmpty())
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Street").Element("Value")).Value = this.txtStreet.GetXml();
				}
				else
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Street").Element("Value")).Value = string.Empty;
				}

				if (!this.txtCity.IsEmpty())
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "City").Element("Value")).Value = this.txtCity.GetXml();
				}
				else
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "City").Element("Value")).Value = string.Empty;
				}

				// The Country/Region field maps to the entry named Country, and State/Province
				// below maps to State; these entry names differ from the control names.
				if (!this.txtCountryRegion.IsEmpty())
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Country").Element("Value")).Value = this.txtCountryRegion.GetXml();
				}
				else
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Country").Element("Value")).Value = string.Empty;
				}

				if (!this.txtPostalCode.IsEmpty())
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "PostalCode").Element("Value")).Value = this.txtPostalCode.GetXml();
				}
				else
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "PostalCode").Element("Value")).Value = string.Empty;
				}

				if (!this.txtStateProvince.IsEmpty())
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "State").Element("Value")).Value = this.txtStateProvince.GetXml();
				}
				else
				{
					(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "State").Element("Value")).Value = string.Empty;
				}

			}
			catch (Exception ex)
			{
				// With the window closed, the error is dropped rather than shown.
				if (!windowClosed)
				{
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }
			}
		}
        
		public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
		{
			_wizContainer = wizardContainer;
		}
		/// <summary>
		/// Focus goes to the first field each time the page becomes active.
		/// </summary>
		public void OnActivated()
		{
			txtDescription.SetFocus();
		}
		public void OnDeactivated()
		{
		}
		public string PageTitle
		{
			get { return ActiveDirectory.Resources.CreateUserPage2WizardHeader; }
		}
		public string PageHeading
		{
			get { return activityName; }
		}
		public double RequiredHeight
		{
			get { return 265; }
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
			get { return false; }
		}
		/// <summary>
		/// Only the email field is validated, and only when it is filled in. Returns true to allow
		/// moving on, or false after showing the collected messages.
		/// </summary>
		public bool BeforeNext()
		{
            var sb = new StringBuilder();
            Validation validation = new Validation();

            try
            {

                if (!txtEmail.IsEmpty())
                {
                    #region Validate Email

                    // GetXml gives the field's expression as XML text, parsed here to see what
                    // kind of content it holds.
                    var f = XDocument.Parse(txtEmail.GetXml());
                    // Validation runs only for plain typed text: the Expression root must have a
                    // Text child and no ExpressionField child. A value built from a data field is
                    // accepted without checking.
                    if (f.Element("Expression").Element("ExpressionField") == null && f.Element("Expression").Element("Text") != null)
                        sb.Append(validation.validateProperties(_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Email"), txtEmail.GetXml(), ActiveDirectory.Resources.InvalidEmail));
                    #endregion

                    // Any text appended by validateProperties is treated as a failure message.
                    if (sb.Length > 0)
                    {
                        if (!windowClosed)
                        {
                            Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(sb.ToString(), false);
                        }
                        return false;
                    }
                }

                return true;
            }
            finally
            {
                sb = null;
                validation = null;
            }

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
		/// <summary>
		/// Location is not tracked: reads give the default point and writes are ignored.
		/// </summary>
		public Point Location
		{
			get { return new Point(); }
			set { }
		}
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

		public void SetDragPanel(Panel panel)
		{
		}
		public bool ShowDataFieldsInContextBrowser
		{
			get { return true; }
		}
		public bool IsMinMaxButtonEnabled
		{
			get
			{
				return false;
			}
			set
			{
				value = false;
			}
		}
		public void OnPageSizeMaximized(Size newSize)
		{
		}
		public void OnPageSizeRestored()
		{
		}
		public int HelpId
		{
			get { return -1; }
		}
		/// <summary>
		/// Assumes the first entry of the list is the Page1 instance; the cast throws
		/// InvalidCastException for anything else.
		/// </summary>
		public void SetPages(List<IWizardControl> eventWizardPages)
		{
			_page1 = (Page1)eventWizardPages[0];
		}
		public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, Activity activity)
		{
			try
			{
				// The display name is read first, so PageHeading is set even if a later step
				// fails.
				activityName = activity.DisplayName;
                
				// Set the expression stuff for these fields.
                txtCity.ExpressionType = "System.String";
                // Together with the ExpressionType set above, this lets the field take string
                // expressions and extended string drag and drop; the same pair repeats for all
                // nine fields.
                txtCity.EnableExtendedStringDragDrop();
            
                txtCountryRegion.ExpressionType = "System.String";
                txtCountryRegion.EnableExtendedStringDragDrop();
            
                txtDescription.ExpressionType = "System.String";
                txtDescription.EnableExtendedStringDragDrop();
            
                txtEmail.ExpressionType = "System.String";
                txtEmail.EnableExtendedStringDragDrop();
            
                txtOffice.ExpressionType = "System.String";
                txtOffice.EnableExtendedStringDragDrop();
            
                txtPostalCode.ExpressionType = "System.String";
                txtPostalCode.EnableExtendedStringDragDrop();
            
                txtStateProvince.ExpressionType = "System.String";
                txtStateProvince.EnableExtendedStringDragDrop();
            
                txtStreet.ExpressionType = "System.String";
                txtStreet.EnableExtendedStringDragDrop();
            
                txtTelephoneNum.ExpressionType = "System.String";
                txtTelephoneNum.EnableExtendedStringDragDrop();

                #region Native Language Support

                // Label text comes from the ActiveDirectory resources rather than from the XAML.
                lblCity.Text = ActiveDirectory.Resources.CreateUserPage2City;
                lblCountryRegion.Text = ActiveDirectory.Resources.CreateUserPage2CountryRegion;
                lblDescription.Text = ActiveDirectory.Resources.CreateUserPage2Description;
                lblEmail.Text = ActiveDirectory.Resources.CreateUserPage2Email;
                lblHeader.Text = ActiveDirectory.Resources.CreateUserPage2Header;
                lblOffice.Text = ActiveDirectory.Resources.CreateUserPage2Office;
                lblPostalCode.Text = ActiveDirectory.Resources.CreateUserPage2PostalCode;
                lblStateProvince.Text = ActiveDirectory.Resources.CreateUserPage2StateProvince;
                lblStreet.Text = ActiveDirectory.Resources.CreateUserPage2Street;
                lblTelephoneNum.Text = ActiveDirectory.Resources.CreateUserPage2TelephoneNumber;

                #endregion

                // Without the first page or its list, the fields stay blank; this is the case when
                // SetPages has not run.
                if (_page1 != null && _page1._propertyList != null)
                {
                    // All nine values are read before any field is set. A missing or duplicated
                    // entry makes Single throw before anything is filled, the catch shows the
                    // message, and the finally still hides the overlay.
                    var description = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Description").Element("Value").Value;
                    var office = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Office").Element("Value").Value;
                    var telephoneNum = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "TelephoneNumber").Element("Value").Value;
                    var email = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Email").Element("Value").Value;
                    var street = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Street").Element("Value").Value;
                    var city = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "City").Element("Value").Value;
                    var country = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Country").Element("Value").Value;
                    var postalCode = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "PostalCode").Element("Value").Value;
                    var state = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "State").Element("Value").Value;

                    // An empty Value means nothing is stored, matching what ApplyToActivity writes
                    // for an empty field. Anything else has to be an XML expression, or
                    // XElement.Parse throws and the remaining fields stay unset.
                    if (!string.IsNullOrEmpty(description))
                    {
                        txtDescription.SetValue(XElement.Parse(description));
                    }
                    if (!string.IsNullOrEmpty(office))
                    {
                        txtOffice.SetValue(XElement.Parse(office));
                    }
                    if (!string.IsNullOrEmpty(telephoneNum))
                    {
                        txtTelephoneNum.SetValue(XElement.Parse(telephoneNum));
                    }
                    if (!string.IsNullOrEmpty(email))
                    {
                        txtEmail.SetValue(XElement.Parse(email));
                    }
                    if (!string.IsNullOrEmpty(street))
                    {
                        txtStreet.SetValue(XElement.Parse(street));
                    }
                    if (!string.IsNullOrEmpty(city))
                    {
                        txtCity.SetValue(XElement.Parse(city));
                    }
                    if (!string.IsNullOrEmpty(country))
                    {
                        txtCountryRegion.SetValue(XElement.Parse(country));
                    }
                    if (!string.IsNullOrEmpty(postalCode))
                    {
                        txtPostalCode.SetValue(XElement.Parse(postalCode));
                    }
                    if (!string.IsNullOrEmpty(state))
                    {
                        txtStateProvince.SetValue(XElement.Parse(state));
                    }

                }
			}
			catch (Exception ex)
			{
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                // Hiding the loader and the disabling rectangle in finally unblocks the page
                // whether or not loading worked; OnDragOver only hit-tests once the rectangle is
                // collapsed.
                loader.Visibility = System.Windows.Visibility.Collapsed;
                disableRectangle.Visibility = System.Windows.Visibility.Collapsed;
            }
		}
		#endregion
		#region "Private methods"
		/// <summary>
		/// Builds a basic HTTP binding with the given security mode, buffer and message limits
		/// raised to int.MaxValue (2147483647 bytes), and long timeouts: 53 minutes to open, 21 to
		/// send, 30 to receive and 59 to close. Setting the local to null in finally does not
		/// affect the binding already returned.
		/// </summary>
		internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
		{
			BasicHttpBinding httpBinding = null;

			try
			{
				httpBinding = new BasicHttpBinding(securityMode);
				httpBinding.MaxBufferSize = int.MaxValue;
				httpBinding.MaxReceivedMessageSize = 2147483647;
				httpBinding.CloseTimeout = new TimeSpan(0, 59, 0);
				httpBinding.OpenTimeout = new TimeSpan(0, 53, 0);
				httpBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
				httpBinding.SendTimeout = new TimeSpan(0, 21, 0);
				httpBinding.Security.Mode = securityMode;
				return httpBinding;
			}
			finally
			{
				httpBinding = null;
			}

		}
		#endregion

		#region IMVC PageSet Members

		/// <summary>
		/// Reports that this page needs no asynchronous completion check, matching the empty
		/// BeginAsynchronousIsComplete below.
		/// </summary>
		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, Sourcecode.WebDesigner.Designer.WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
		{
		}

		public void NotifyHostWhenInitialized(Sourcecode.WebDesigner.Designer.WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			// Nothing loads in the background before Initialize, so the host callback fires at
			// once, on the calling thread.
			onInitializationCompleted(this);
		}
		#endregion
		#region IDisposable Members
		private bool _isDisposed = false;
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}
		/// <summary>
		/// Disposes the first page as well, because this page holds it; the wizard container is
		/// only released, not disposed.
		/// </summary>
		public void Dispose()
		{
			if (_page1 != null)
			{
				_page1.Dispose();
				_page1 = null;
			}

			if (_wizContainer != null)
			{
				_wizContainer = null;
			}
		}
		#endregion

		#region Drag Drop

		public void OnDragLeave(object dragdata, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Finds the field under the pointer and hands the drag to it, returning what that field
		/// reports. Returns null while the overlay is visible or when no field is hit. A point is
		/// inside when 0 &lt; X &lt; ActualWidth and 0 &lt; Y &lt;= ActualHeight, relative to the
		/// field: for a 200 by 24 field, (10, 24) hits, but (0, 10) and (200, 10) miss. Fields are
		/// tried in a fixed order and the first hit wins.
		/// </summary>
		public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		{
			IDragDrop currentControl = null;
			if (disableRectangle.Visibility == System.Windows.Visibility.Collapsed)
			{
				var pCity = e.GetPosition(txtCity);
				var pCountryRegion = e.GetPosition(txtCountryRegion);
				var pDescription = e.GetPosition(txtDescription);
				var pEmail = e.GetPosition(txtEmail);
				var pOffice = e.GetPosition(txtOffice);
				var pPostalCode = e.GetPosition(txtPostalCode);
				var pStateProvince = e.GetPosition(txtStateProvince);
				var pStreet = e.GetPosition(txtStreet);
				var pTelephoneNum = e.GetPosition(txtTelephoneNum);


				if(pCity.X > 0 && pCity.X < txtCity.ActualWidth &&
						pCity.Y > 0 && pCity.Y <= txtCity.ActualHeight)
				{
					currentControl = txtCity.OnDragOver(dragData, e);
				}
				else if(pCountryRegion.X > 0 && pCountryRegion.X < txtCountryRegion.ActualWidth &&
						pCountryRegion.Y > 0 && pCountryRegion.Y <= txtCountryRegion.ActualHeight)
				{
					currentControl = txtCountryRegion.OnDragOver(dragData, e);
				}
				else if(pDescription.X > 0 && pDescription.X < txtDescription.ActualWidth &&
						pDescription.Y > 0 && pDescription.Y <= txtDescription.ActualHeight)
				{
					currentControl = txtDescription.OnDragOver(dragData, e);
				}
				else if(pEmail.X > 0 && pEmail.X < txtEmail.ActualWidth &&
						pEmail.Y > 0 && pEmail.Y <= txtEmail.ActualHeight)
				{
					currentControl = txtEmail.OnDragOver(dragData, e);
				}
				else if(pOffice.X > 0 && pOffice.X < txtOffice.ActualWidth &&
						pOffice.Y > 0 && pOffice.Y <= txtOffice.ActualHeight)
				{
					currentControl = txtOffice.OnDragOver(dragData, e);
				}
				else if(pPostalCode.X > 0 && pPostalCode.X < txtPostalCode.ActualWidth &&
						pPostalCode.Y > 0 && pPostalCode.Y <= txtPostalCode.ActualHeight)
				{
					currentControl = txtPostalCode.OnDragOver(dragData, e);
				}
				else if(pStateProvince.X > 0 && pStateProvince.X < txtStateProvince.ActualWidth &&
						pStateProvince.Y > 0 && pStateProvince.Y <= txtStateProvince.ActualHeight)
				{
					currentControl = txtStateProvince.OnDragOver(dragData, e);
				}
				else if(pStreet.X > 0 && pStreet.X < txtStreet.ActualWidth &&
						pStreet.Y > 0 && pStreet.Y <= txtStreet.ActualHeight)
				{
					currentControl = txtStreet.OnDragOver(dragData, e);
				}
				else if(pTelephoneNum.X > 0 && pTelephoneNum.X < txtTelephoneNum.ActualWidth &&
						pTelephoneNum.Y > 0 && pTelephoneNum.Y <= txtTelephoneNum.ActualHeight)
				{
					currentControl = txtTelephoneNum.OnDragOver(dragData, e);
				}
			}
			return currentControl;
		}

		public void OnDrop(object dragData, MouseEventArgs e)
		{
			
		}

		#endregion

		/// <summary>
		/// Enter triggers the container's next-page action, which relies on SetWizardContainer
		/// having set _wizContainer.
		/// </summary>
		private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				_wizContainer.InvokeNext();
			}
		}
	}

}
