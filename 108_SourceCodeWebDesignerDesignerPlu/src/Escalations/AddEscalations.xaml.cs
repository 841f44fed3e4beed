/*
 * Hosts a wizard page that lists an activity's escalations as EscalationLine rows in the
 * EscalationsStack panel. Initialize fills the rows from XML, and the Add, Edit, Remove and Remove
 * All buttons change the rows. Add and Edit open a popup wizard with an EscalateTime page, which
 * edits the Escalation of a single row. ApplyToActivity copies the rows back into the activity's
 * MultiEscalations list. Most of the plugin and wizard interface members return fixed values or do
 * nothing, so the row list is the only state the page carries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;

using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.Page;
using System.Windows.Controls.Primitives;
using Sourcecode.WebDesigner.Designer.MVC;
using CommonButtonIcons = Sourcecode.WebDesigner.Designer.CommonButtonIcons;


namespace SourceCode.WebDesigner.DesignerPlugin.General.Escalations
{
    public partial class AddEscalations : UserControl, IPlugin, IDisposable, IWizardControl
    {
        /// <summary>
        /// The button fields are null until InitializeComponent assigns them from the loaded XAML,
        /// so it must run before their Content is replaced with an icon and localized caption.
        /// </summary>
        public AddEscalations()
        {
            InitializeComponent();
            AddButton.Content = new IconTextContentControlSmall(new CommonButtonIcons.AddIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Button_Add);
            EditButton.Content = new IconTextContentControlSmall(new CommonButtonIcons.EditIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Button_Edit);
            RemoveButton.Content = new IconTextContentControlSmall(new CommonButtonIcons.DeleteIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Button_Remove);
            RemoveAllButton.Content = new IconTextContentControlSmall(new CommonButtonIcons.DeleteAllIcon14(), global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Button_RemoveAll);
        }

        /// <summary>
        /// Returns as soon as the popup opens, and the Closed handler does the rest. On Finish, the
        /// row takes the wizard's escalation only if the page reports it is complete. On cancel
        /// with deleteOnCancel set, the row is removed, so a row that Add inserted does not survive
        /// an abandoned wizard.
        /// </summary>
        private void ShowEditEscalationWizard(bool deleteOnCancel, EscalationLine line)
        {
            EscalateTime page = new EscalateTime(deleteOnCancel, line.Escalation);
            WizardContainer wiz_container = new WizardContainer();
            wiz_container.AddPage(page);
            Popup popup = MainPage.ShowPopup(wiz_container, null, true, false);
            var dragPanel = MainPage.GetPopupDragPanel(popup);
            wiz_container.SetDragPanel(dragPanel);

            // The handler is first declared as null so the anonymous method can refer to itself
            // when it unsubscribes from Closed.
            EventHandler closedDel = null;
            closedDel = delegate(object a, EventArgs c)
            {
                if (wiz_container.Finished )
                {
                    // Passing true lets the page show its messages; if it returns false, the row
                    // keeps its earlier escalation.
                    if (page.IsComplete(true))
                    {
                        line.Escalation = page.GetResultEscalation();
                        page.Dispose();
                        page = null;
                    }
                }
                else
                {
                    // Edit passes false here, so cancelling an edit leaves the existing row
                    // untouched.
                    if (deleteOnCancel)
                    {
                        EscalationsStack.Children.Remove(line);
                    }
                }
                // Tears the popup down by disposing the container, closing the popup, detaching
                // its child and unhooking this handler, so none of them stays referenced after
                // closing.
                wiz_container.Dispose();
                popup.IsOpen = false;
                popup.Child = null;
                wiz_container.Closed -= closedDel;
                closedDel = null;
                wiz_container = null;
                popup = null;

                // Gives focus back to the edited row after a 200 ms delay; the row is the single
                // parameter that DoFocus reads.
                MainApplicationControl.CallMethodWithDelay(200, new CallMethodWithDelayCallback(DoFocus), line);

            };
            wiz_container.Closed += closedDel;
        }

        /// <summary>
        /// Expects parameters[0] to be an EscalationLine, as passed from the wizard close handler.
        /// </summary>
        private void DoFocus(params object[] parameters)
        {
            (parameters[0] as EscalationLine).Focus();
        }

        /// <summary>
        /// Each time a name matches, the scan restarts from the first row, so earlier rows are
        /// checked against the new candidate. For example, with rows named "New Escalation" and
        /// "New Escalation2", the second pass rejects "New Escalation2", count reaches 3, and the
        /// row is named "New Escalation3". The comparison ignores case.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // create default new name
            string defaultName = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Escalations_NewEscalation;
            int count = 1;
            bool nameTaken = true;
            while (nameTaken)
            {
                nameTaken = false;
                foreach (EscalationLine item in EscalationsStack.Children)
                {
                    if (string.Compare(defaultName, item.EscalationName.Text, StringComparison.OrdinalIgnoreCase ) == 0)
                    {
                        count++;
                        defaultName = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Escalations_NewEscalation + count.ToString();
                        nameTaken = true;
                        break;
                    }
                }
            }

            // A new escalation starts as an email escalation with EscalateAfter set.
            EscalationLine newLine = new EscalationLine(new Escalation()
            {
                EscalationName = defaultName,
                EscalationType = "email",
                EscalateAfter = true
            });

            // The row is added before the wizard opens, so the wizard edits a visible row and
            // removes it again if cancelled.
            EscalationsStack.Children.Add(newLine);
            ShowEditEscalationWizard(true, newLine);
        }

        /// <summary>
        /// Only the first selected row is edited; if no row is selected, nothing happens.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            // find selected line to edit
            foreach (EscalationLine item in EscalationsStack.Children)
            {
                if (item.IsSelected)
                {
                    ShowEditEscalationWizard(false, item);
                    return;
                }
            }
        }

        /// <summary>
        /// ToArray takes a snapshot, so removing rows does not change the collection that is being
        /// enumerated.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // loop through all of them, removing the ones that are selected
            foreach (EscalationLine item in EscalationsStack.Children.ToArray())
            {
                if (item.IsSelected)
                {
                    EscalationsStack.Children.Remove(item);
                }
            }
        }

        private void RemoveAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Removes every row at once without asking.
            EscalationsStack.Children.Clear();
        }

        #region IPlugin Members

        /// <summary>
        /// Parses objectData as XML and turns each child element of the root into one row, in
        /// document order. A root with no children gives an empty list, and malformed XML throws
        /// from XDocument.Parse.
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            foreach (XElement item in XDocument.Parse(objectData).Root.Elements())
            {
                Escalation esc = new Escalation();
                esc.Load( item );
                EscalationLine line = new EscalationLine(esc);
                EscalationsStack.Children.Add(line);
            }
        }

        #region INotifyHostWhenInitialized Members

        /// <summary>
        /// Calls the completion callback at once, since Initialize has already built every row.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as OnPluginInitializationCompleted)();
        }

    #endregion
        #region IKeyDown Members

        public event EventHandler<KeyEventArgs> KeyDown;
        #endregion IKeyDown Members

        public bool CanFinish(bool showMessage)
        {
            return true;
        }

        /// <summary>
        /// No XML result is produced; the rows reach the activity through ApplyToActivity.
        /// </summary>
        public string GetResultXml()
        {
            return "";
        }

        public string GetResultDisplayText()
        {
            return String.Empty;
        }

        public string GetResultReturnType()
        {
            return String.Empty;
        }

        public int HelpId
        {
            get { return 10213; }
        }

        public string ContextBrowserType
        {
            get
            {
                return "Escalation";
            }
        }

        public bool RequiresContextBrowser
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The setter discards its value, so the getter stays false.
        /// </summary>
        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
               
            }
        }

        public void OnPageSizeMaximized(Size newSize)
        {

        }

        public void OnPageSizeRestored()
        {

        }

        public bool ShowDataFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        public bool RequiresUsersSearch
        {
            get
            {
                return false;
            }
        }

        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {
        }

        #endregion IPlugin Members

        #region IWizardControl Members

        /// <summary>
        /// No asynchronous completion check is used, which is why both BeginAsynchronousIsComplete
        /// overloads are empty.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
        }

        public void Dispose()
        {
        }

        #endregion IWizardControl Members


        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {

        }

        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        /// <summary>
        /// Clears first and then adds each row's escalation in display order, so the activity's
        /// list exactly mirrors the panel. An empty panel leaves the list empty.
        /// </summary>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            activity.MultiEscalations.Clear();
            foreach (EscalationLine line in EscalationsStack.Children)
            {
                activity.MultiEscalations.Add(line.Escalation);
            }
        }

        /// <summary>
        /// Only sets the wizard icon; the container itself is not kept.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            wizardContainer.SetIcon(new AddEscalationIcon());
        }

        #region IWizardControl Members

        public void OnActivated()
        {

        }

        public void OnDeactivated()
        {

        }

        public string PageTitle
        {
            get { return global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Escalation_PageTitle; }
        }

        public string PageHeading
        {
            get { return global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Escalation_PageHeading; }
        }

        /// <summary>
        /// Reports the control's own Height, which stays NaN unless the XAML sets it.
        /// </summary>
        public double RequiredHeight
        {
            get { return this.Height; }
        }

        public double RequiredWidth
        {
            get { return this.Width; }
        }

        public bool RequiresIcon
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

        /// <summary>
        /// Always reports the origin, and the setter ignores assignments.
        /// </summary>
        public Point Location
        {
            get
            {
                return new Point(0, 0);
            }
            set
            {
            }
        }

        public void OnClose()
        {
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public string ContextBrowserHeading
        {
            get { return String.Empty; }
        }

        public void SetDragPanel(Panel panel)
        {
        }

        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
        }

        #endregion
    }
}
