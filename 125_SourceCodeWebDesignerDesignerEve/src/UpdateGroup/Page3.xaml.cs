namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.UpdateGroup
{
      using System;
      using System.Collections.Generic;
      using System.Linq;
      using System.Windows;
      using System.Windows.Controls;
      using System.Windows.Documents;
      using System.Windows.Ink;
      using System.Windows.Input;
      using System.Windows.Media.Animation;
      using System.Xml.Linq;
      using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
      using Sourcecode.WebDesigner.Designer.DragDrop;
      using System.ServiceModel;
      using SourceCode.WebDesigner.Designer.Events.Controls;
      using SourceCode.WebDesigner.Designer.ObjectModel;

      public partial class Page3 : UserControl, Sourcecode.WebDesigner.Designer.MVC.IWizardControl, Sourcecode.WebDesigner.Designer.MVC.IEventWizardControl, IDragDrop
      {
            private Sourcecode.WebDesigner.Designer.WizardContainer _wizContainer = null;
            public bool IsBack = false;
            private bool windowClosed = false;
            private Page1 _page1 = null;
            private string activityName = string.Empty;

            /// <summary>
            /// Initializes a new instance of the <see cref="Page3"/> class.
            /// </summary>
            public Page3()
            {
                  InitializeComponent();
            }

            #region Methods

            /// <summary>
            /// Gets a value indicating whether [show reference fields in context browser].
            /// </summary>
            /// <value>
            /// 	<c>true</c> if [show reference fields in context browser]; otherwise, <c>false</c>.
            /// </value>
            public bool ShowReferenceFieldsInContextBrowser
            {
                  get
                  {
                        return true;
                  }
            }

            /// <summary>
            /// Determines whether this instance is complete.
            /// </summary>
            /// <param name="showMessages">if set to <c>true</c> [show messages].</param>
            /// <returns>
            /// 	<c>true</c> if this instance is complete; otherwise, <c>false</c>.
            /// </returns>
            public bool IsComplete(bool showMessages)
            {
                  // This page has no required fields, so it always counts as complete; an empty
                  // manager is saved as an empty value.
                  bool complete = true;

                  return complete;
            }

            /// <summary>
            /// Applies to activity.
            /// </summary>
            /// <param name="activity">The activity.</param>
            public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
            {
                  if (!txtManageBy.IsEmpty())
                  {
                        // Stored as the expression's XML text so that Initialize can read it back
                        // with XElement.Parse; Single throws unless exactly one property is named
                        // ManagedBy.
                        _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "ManagedBy").Element("Value").Value = txtManageBy.GetXml();
                  }
                  else
                  {
                        // An empty value marks "no manager", and Initialize skips parsing when it
                        // reads an empty string back, so the box stays blank.
                        _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "ManagedBy").Element("Value").Value = string.Empty;
                  }

                  // Saved as lower-case "true" or "false"; Initialize compares case-insensitively,
                  // so either casing loads. IsChecked.Value throws if the check box is ever left
                  // in its null (third) state.
                  _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "ManagerCanUpdateMembershipList").Element("Value").Value = chkManagerCanUpdate.IsChecked.Value.ToString().ToLower();

                  // The property elements are edited in place inside _xDocEventData, so
                  // serialising the whole document picks up both changes made above.
                  activity.WizardEventXml = _page1._xDocEventData.ToString();
            }

            /// <summary>
            /// Sets the wizard container.
            /// </summary>
            /// <param name="wizardContainer">The wizard container.</param>
            public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
            {
                  this._wizContainer = wizardContainer;
            }

            /// <summary>
            /// Call when page is activated.
            /// </summary>
            public void OnActivated()
            {
                  this.txtManageBy.SetFocus();
            }

            /// <summary>
            /// Call when a page is deactivated.
            /// </summary>
            public void OnDeactivated()
            {
            }

            /// <summary>
            /// Gets the title for the page.
            /// </summary>
            /// <value>The page title.</value>
            public string PageTitle
            {
                  get
                  {
                        return global::SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.CreateGroupPage2Header;
                  }
            }

            /// <summary>
            /// Gets the heading for the page.
            /// </summary>
            /// <value>The page heading.</value>
            public string PageHeading
            {
                  get
                  {
                        return this.activityName;
                  }
            }
            /// <summary>
            /// Gets the height the page requires.
            /// </summary>
            /// <value>The height required.</value>
            public double RequiredHeight
            {
                  get
                  {
                        return 165;
                  }
            }

            /// <summary>
            /// Gets the width the page requires.
            /// </summary>
            /// <value>The width required.</value>
            public double RequiredWidth
            {
                  get
                  {
                        return 566;
                  }
            }

            /// <summary>
            /// Gets a value indicating whether the wizard container should show the context browser.
            /// </summary>
            /// <value>
            /// <c>true</c> if requires context browser; otherwise, <c>false</c>.
            /// </value>
            public bool RequiresContextBrowser
            {
                  get { return true; }
            }

            /// <summary>
            /// Gets a value indicating whether the wizard container should show the icon.
            /// </summary>
            /// <value><c>true</c> if requires an icon; otherwise, <c>false</c>.</value>
            public bool RequiresIcon
            {
                  get { return true; }
            }

            /// <summary>
            /// Gets a value indicating whether the page requires the containing wizard to show the users search functionality.
            /// </summary>
            /// <value>
            /// <c>true</c> if the page requires the containing wizard to show the users search functionality, otherwise <c>false</c>.
            /// </value>
            public bool RequiresUsersSearch
            {
                  get { return false; }
            }

            /// <summary>
            /// Called before trying to navigate to the next page.
            /// </summary>
            /// <returns>
            /// True if the page should allow the next page to be loaded; false if the next page should not be loaded.
            /// </returns>
            public bool BeforeNext()
            {
                  bool shouldAutoNavigate = true;

                  return shouldAutoNavigate;
            }

            /// <summary>
            /// Called before trying to navigate back to the previous page.
            /// </summary>
            /// <returns>
            /// True if the page should allow the previous page to be loaded; false if the previous page should not be loaded.
            /// </returns>
            public bool BeforeBack()
            {
                  bool shouldAutoGoBack = true;

                  return shouldAutoGoBack;
            }

            /// <summary>
            /// Should the user be able to use the next button despite not filling in adequate information?
            /// </summary>
            /// <returns>
            /// True if the next button should be enabled allowing the user to navigate on to the next page; otherwise false.
            /// </returns>
            public bool ForceAllowNextButton()
            {
                  return false;
            }

            /// <summary>
            /// Should the user be able to use the back button despite not filling in adequate information?
            /// </summary>
            /// <returns>
            /// True if the back button should be enabled allowing the user to navigate back to the previous page; otherwise false.
            /// </returns>
            public bool ForceAllowBackButton()
            {
                  return false;
            }

            /// <summary>
            /// Performs any additional checks after the wizard container has performed it's own checks when finishing is attempted.
            /// </summary>
            /// <returns>
            /// True if the wizard container should go ahead and close as normal; false if the wizard container should not close.
            /// </returns>
            public bool TryFinish()
            {
                  return true;
            }

            /// <summary>
            /// Gets or sets the location of the wizard.
            /// </summary>
            /// <value>The location of the wizard.</value>
            public System.Windows.Point Location
            {
                  get
                  {
                        return default(System.Windows.Point);
                  }
                  set
                  {

                  }
            }

            /// <summary>
            /// Called when the wizard container is closed
            /// </summary>
            public void OnClose()
            {
                  this.windowClosed = true;
            }

            /// <summary>
            /// Does the context browser use Silver light DragDrop?
            /// </summary>
            /// <value><c>true</c> if [context browser uses silver light drag drop]; otherwise, <c>false</c>.</value>
            public bool ContextBrowserUsesSilverlightDragDrop
            {
                  get { return true; }
            }


            /// <summary>
            /// Gets the context browser type.
            /// </summary>
            /// <value>The type of the context browser.</value>
            public string ContextBrowserType
            {
                  get
                  {
                        return "Wizards";
                  }
            }

            /// <summary>
            /// Gets the context browser heading.
            /// </summary>
            /// <value>The context browser heading.</value>
            public string ContextBrowserHeading
            {
                  get
                  {
                        return "";
                  }
            }

            /// <summary>
            /// Sets the drag panel.
            /// </summary>
            /// <param name="panel">The panel.</param>
            public void SetDragPanel(Panel panel)
            {

            }

            /// <summary>
            /// Gets a value indicating whether [show data fields in context browser].
            /// </summary>
            /// <value>
            /// 	<c>true</c> if [show data fields in context browser]; otherwise, <c>false</c>.
            /// </value>
            public bool ShowDataFieldsInContextBrowser
            {
                  get
                  {
                        return true;
                  }
            }

            /// <summary>
            /// Gets or sets a value indicating whether [is min max button enabled].
            /// </summary>
            /// <value>
            /// 	<c>true</c> if [is min max button enabled]; otherwise, <c>false</c>.
            /// </value>
            public bool IsMinMaxButtonEnabled
            {
                  get
                  {
                        return false;
                  }
                  set
                  {
                        // Assigning to value has no effect, so the button state always reads
                        // false.
                        value = false;
                  }
            }

            /// <summary>
            /// Called when [page size maximized].
            /// </summary>
            /// <param name="newSize">The new size.</param>
            public void OnPageSizeMaximized(Size newSize)
            {

            }

            /// <summary>
            /// Called when [page size restored].
            /// </summary>
            public void OnPageSizeRestored()
            {

            }

            public int HelpId
            {
                  get { return -1; }
            }

            public void SetPages(List<Sourcecode.WebDesigner.Designer.MVC.IWizardControl> eventWizardPages)
            {
                  // Assumes the first wizard page is always a Page1; any other type makes the cast
                  // throw.
                  this._page1 = (Page1)eventWizardPages[0];
            }

            /// <summary>
            /// Initializes the page from the specified activity.
            /// </summary>
            /// <param name="process">The process.</param>
            /// <param name="activity">The activity.</param>
            public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
            {
                  txtManageBy.EnableSimpleExpressions();
                  this.lblHeader.Text = global::SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Resources.CreateGroupPage2HelperText;
                  
                  // Setup the dragging.
                  try
                  {
                        // Both calls sit inside the try so that a failure in setting up the
                        // expression box is reported the same way as a load failure.
                        txtManageBy.ExpressionType = "System.String";
                        txtManageBy.EnableExtendedStringDragDrop();

                        this.activityName = activity.DisplayName;

                        // Initialize must run after SetPages, because it writes into _page1's
                        // shared document; a null _page1 throws here and is caught below.
                        _page1._xDocEventData = XDocument.Parse(activity.WizardEventXml);

                        // The query is lazy and reads from _xDocEventData, so every later Single
                        // call sees the current elements of this document, including edits made
                        // through ApplyToActivity.
                        _page1._propertyList = _page1._xDocEventData.Root.Element("EventItemProperties").Elements().Select(_prop => _prop);

                        // Single throws when ManagedBy is missing or duplicated; the catch below
                        // then reports the error, and the check box and expression box keep their
                        // defaults.
                        var managedBy = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "ManagedBy").Element("Value").Value;
                        var managerCanEdit = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "ManagerCanUpdateMembershipList").Element("Value").Value;

                        // An empty or missing flag leaves the check box in its current state
                        // instead of forcing it to false.
                        if (!string.IsNullOrEmpty(managerCanEdit))
                        {
                              // Any value other than "true", in any casing, unchecks the box. For
                              // example, "True" checks it and "yes" unchecks it.
                              if (managerCanEdit.ToLower() == "true")
                              {
                                    chkManagerCanUpdate.IsChecked = true;
                              }
                              else
                              {
                                    chkManagerCanUpdate.IsChecked = false;
                              }
                        }

                        if (!string.IsNullOrEmpty(managedBy))
                        {
                              // The stored text has to be well-formed XML, since it was written by
                              // GetXml; plain text here makes Parse throw into the catch below.
                              this.txtManageBy.SetValue(XElement.Parse(managedBy));
                        }
                  }
                  catch (Exception ce)
                  {
                        // Suppresses the error message once the wizard has closed (OnClose sets
                        // windowClosed), so a page that is no longer shown raises no pop-up.
                        if (!this.windowClosed)
                              Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ce.Message, false);
                  }
            }

            /// <summary>
            /// Determines whether this instance is using asynchrounous IsComplete checks.
            /// </summary>
            /// <returns>
            /// 	<c>true</c> if this instance is using asynchrounous is complete check; otherwise, <c>false</c>.
            /// </returns>
            public bool WaitForAsynchronousIsComplete()
            {
                  return false;
            }

            /// <summary>
            /// Begins the asynchronous is complete.
            /// </summary>
            /// <param name="showMessages">if set to <c>true</c> [show messages].</param>
            /// <param name="onFinishedMethod">The on finished method.</param>
            public void BeginAsynchronousIsComplete(bool showMessages, Sourcecode.WebDesigner.Designer.WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
            {
            }

            /// <summary>
            /// Notifies the host container when the page is initialised.
            /// </summary>
            /// <param name="onInitializationCompleted">The on initialization completed.</param>
            /// <remarks>
            /// This allows the Wizard container to wait for the page to be fully initialised before checking IsComplete or before navigating to the next page.
            /// </remarks>
            public void NotifyHostWhenInitialized(Sourcecode.WebDesigner.Designer.WizardContainer.PageInitializationCompleted onInitializationCompleted)
            {
                  onInitializationCompleted(this);
            }

            #endregion

            #region IDisposable Members

            private bool _isDisposed = false;
            /// <summary>
            /// Gets a value indicating whether this control has been disposed.
            /// </summary>
            public bool IsDisposed { get { return this._isDisposed; } }

            /// <summary>
            /// Disposes this instance.
            /// </summary>
            public void Dispose()
            {
                  if(_wizContainer != null)
                        this._wizContainer = null;
                  if(this._page1 != null)
                  {
                        this._page1.Dispose();
                        this._page1 = null;
                  }
                  this.txtManageBy.Dispose();
                  this.grdFields.Children.Clear();
            }
            #endregion

            #region IDragDrop Members

            public void OnDragLeave(object dragdata, MouseEventArgs e)
            {

            }

            public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
            {
                  IDragDrop tmp = null;

                  // Check if the mouse is over the expression box
                  Point location = e.GetPosition(this.txtManageBy);


                  // The edge at X = 0, at Y = 0 and at the full width counts as outside, but Y
                  // equal to the height counts as inside. Outside the box the method returns null,
                  // so nothing here takes the drop.
                  if (location.X <= 0 || location.X >= this.txtManageBy.ActualWidth || location.Y <= 0 || location.Y > this.txtManageBy.ActualHeight)
                  {
                  }
                  else
                  {
                        // Hands the drag to the expression box, which decides whether it accepts
                        // the dragged item.
                        tmp = this.txtManageBy.OnDragOver(dragData, e);
                  }



                  return tmp;
            }

            public void OnDrop(object dragData, MouseEventArgs e)
            {

            }

            #endregion

            private void txtManageBy_KeyDown(object sender, KeyEventArgs e)
            {
                  if (e.Key == Key.Enter)
                  {
                        // Pressing Enter in the manager box moves to the next page; this throws if
                        // SetWizardContainer was not called first.
                        this._wizContainer.InvokeNext();
                  }
            }
      }
}
