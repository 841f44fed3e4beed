/*
 * Welcome dialog for the designer that lets the user start a new process, open an existing one, or
 * reuse a personal or shared one, each through MainApplicationControl. The constructor fills every
 * caption from the resource strings and sets the two check boxes from stored application settings.
 * The check box handlers then write any change straight back to isolated storage. OK applies the
 * stored guide setting, and the launch buttons raise Closed before opening their dialog. Key
 * presses on the control and on its children all go to OnKeyDown, where Enter works as OK and
 * Escape works as Cancel.
 */
using static Sourcecode.WebDesigner.Designer.MainApplication;
namespace Sourcecode.WebDesigner.Designer
{
    using System.Windows.Controls;
    using Sourcecode.WebDesigner.Designer.MVC;
    using System.Windows;
    using System;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Browser;
    using System.IO.IsolatedStorage;

    public partial class WelcomeScreenControl : UserControl, IDisposable, IKeyboardReceiver
    {
        /// <summary>
        /// Raised when the dialog should be dismissed. Each raise site checks for null, so having
        /// no subscribers is allowed.
        /// </summary>
        public event EventHandler Closed;

        public WelcomeScreenControl()
        {
            InitializeComponent();
            Heading.Text = Sourcecode.WebDesigner.Designer.Resources.WelcomeScreenControl_Text1;
            this.NewButton.Content = new TextBlock() { Text = Sourcecode.WebDesigner.Designer.Resources.WelcomeScreenControl_Text4 };
            this.EditButton.Content = new TextBlock() { Text = Sourcecode.WebDesigner.Designer.Resources.WelcomeScreenControl_Text5 };
            this.ReuseMine.Content = new TextBlock() { Text = Sourcecode.WebDesigner.Designer.Resources.WelcomeScreenControl_Text6 };
            this.ReuseShared.Content = new TextBlock() { Text = Sourcecode.WebDesigner.Designer.Resources.WelcomeScreenControl_Text7 };
            this.ShowWelcome.Content = Sourcecode.WebDesigner.Designer.Resources.WelcomeScreenControl_Text8;
            this.ShowProcessGuides.Content = Sourcecode.WebDesigner.Designer.Resources.WelcomeScreenControl_Text11;
            this.MainHeader.Text =Sourcecode.WebDesigner.Designer.Resources.WelcomeScreenControl_Heading;
            this.OKButton.Content = Sourcecode.WebDesigner.Designer.Resources.Button_OK;
            this.CancelButton.Content = Sourcecode.WebDesigner.Designer.Resources.Button_Cancel;  
            // The check boxes start from the persisted values, so the dialog shows what was saved
            // in the last session.
            ShowWelcome.IsChecked = MainApplicationControl.GetBooleanApplicationSetting("ShowWelcomeScreen");
            ShowProcessGuides.IsChecked = MainApplicationControl.GetBooleanApplicationSetting("ShowProcessGuides");       
        }

        /// <summary>
        /// Reads the stored setting rather than the check box itself; the Checked and Unchecked
        /// handlers keep the two in step.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (MainApplicationControl.GetBooleanApplicationSetting("ShowProcessGuides"))
            {
                MainApplicationControl.ShowGuides();
            }
            else
            {
                MainApplicationControl.HideGuides(false);                
            }

            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shift+Cancel only closes the dialog. A plain Cancel asks the hosting page to close the
        /// whole designer and does not raise Closed.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                if (Closed != null)
                    Closed(this, EventArgs.Empty);
            }
            else
            {
                // Any failure of the browser call is swallowed, so in that case Cancel leaves the
                // dialog open.
                try
                {
                    HtmlPage.Window.Invoke("CloseDesigner");
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Writes to isolated storage, so the choice survives into the next session.
        /// </summary>
        private void ShowWelcome_Checked(object sender, RoutedEventArgs e)
        {
            IsolatedStorageSettings.ApplicationSettings["ShowWelcomeScreen"] = true;
        }

        private void ShowWelcome_Unchecked(object sender, RoutedEventArgs e)
        {
            IsolatedStorageSettings.ApplicationSettings["ShowWelcomeScreen"] = false;
        }

        /// <summary>
        /// Closed is raised before the process is cleared, so the dialog is gone before the
        /// settings view opens.
        /// </summary>
        internal void NewButton_Click(object sender, RoutedEventArgs e)
        {
            if (Closed != null)
                Closed(this, EventArgs.Empty);

            MainApplicationControl.ClearProcess(true, false, true);
            MainApplicationControl.ShowProcessSettings(false, true);
        }

        internal void EditButton_Click(object sender, RoutedEventArgs e)
        {
            if (Closed != null)
                Closed(this, EventArgs.Empty);

            // Lists processes of every type, with no share type applied.
            MainApplicationControl.ShowOpenProcessDialog(true, ProcessesListControl.ProcessesTypes.All, true, ProcessesListControl.AllowedShareTypes.NotApplicable);
        }

        internal void ReuseShared_Click(object sender, RoutedEventArgs e)
        {
            if (Closed != null)
                Closed(this, EventArgs.Empty);

            // Limits the list to reusable processes, with Copy as the share type for shared items.
            MainApplicationControl.ShowOpenProcessDialog(false, ProcessesListControl.ProcessesTypes.Reusable, true, ProcessesListControl.AllowedShareTypes.Copy);
        }

        /// <summary>
        /// Same dialog as ReuseShared_Click but limited to personal processes.
        /// </summary>
        internal void ReuseMine_Click(object sender, RoutedEventArgs e)
        {
            if (Closed != null)
                Closed(this, EventArgs.Empty);

            MainApplicationControl.ShowOpenProcessDialog(false, ProcessesListControl.ProcessesTypes.Personal, true, ProcessesListControl.AllowedShareTypes.NotApplicable);
      
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Takes keys from the control's own KeyDown handlers. It passes null sender and args,
        /// which the OK and Cancel handlers never read.
        /// </summary>
        public void OnKeyDown(Key key)
        {
            if (key == Key.Escape)
            {
                // Escape still checks the live Shift state, so Shift+Escape closes the dialog
                // while a plain Escape tries to close the designer.
                this.CancelButton_Click(null, null);
            }
            else if (key == Key.Enter)
            {
                this.OKButton_Click(null, null);
            }
        }


        /// <summary>
        /// Opens the help topic that belongs to the welcome screen.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            MainApplicationControl.OpenHelp(MainApplicationControl.GetHelpId(HelpIdScreens.WelcomeScreen));
        }

        private void ShowProcessGuides_Checked(object sender, RoutedEventArgs e)
        {
            IsolatedStorageSettings.ApplicationSettings["ShowProcessGuides"] = true;
        }

        private void ShowProcessGuides_Unchecked(object sender, RoutedEventArgs e)
        {
            IsolatedStorageSettings.ApplicationSettings["ShowProcessGuides"] = false;
        }

        /// <summary>
        /// Waits for Loaded so the drag panel exists before window dragging is wired to it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Sourcecode.WebDesigner.Designer.Page.MainPage.EnableWindowDrag(this.WindowDragPanel, this);
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyDown(e.Key);
        }

        /// <summary>
        /// Each child's KeyDown forwards here, so Enter and Escape behave the same whichever
        /// control has focus.
        /// </summary>
        private void NewButton_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyDown(e.Key);
        }

        private void EditButton_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyDown(e.Key);
        }

        private void ReuseMine_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyDown(e.Key);
        }

        private void ReuseShared_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyDown(e.Key);
        }

        private void ShowWelcome_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyDown(e.Key);
        }

        private void ShowProcessGuides_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyDown(e.Key);
        }

        private void CancelButton_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyDown(e.Key);
        }

        private void OKButton_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyDown(e.Key);
        }

        private void Button_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyDown(e.Key);
        }

    }
}
