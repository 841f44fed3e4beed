/*
 * Edits an activity's notes in a text box and either commits or restores them when the control
 * closes. The constructor saves the current notes and subscribes to the activity's
 * PropertyChanged, so every Notes change, including the ones made here, is copied into the box. OK
 * removes the characters reported as invalid and writes the text to the activity. Cancel and
 * Escape write the saved notes back. Both paths raise Closed. The PropertyChanged subscription
 * lasts until Dispose.
 */
using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class ActivityNotesControl : UserControl, IDisposable, IKeyboardReceiver
    {
        public event EventHandler Closed;

        private Activity _activity;
        private string _oldNotes;

        public ActivityNotesControl(Activity activity)
        {
            _activity = activity;
            // This is the value Cancel restores, even if the activity's notes change while the
            // control is open.
            _oldNotes = activity.Notes;

            _activity.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(_activity_PropertyChanged);

            InitializeComponent();

            Text1.Text = Sourcecode.WebDesigner.Designer.Resources.ActivityNotesControl_Text1;
            OKButton.Content = Sourcecode.WebDesigner.Designer.Resources.Button_OK;
            CancelButton.Content = Sourcecode.WebDesigner.Designer.Resources.Button_Cancel;

            NotesText.Text = activity.Notes;

            NotesText.TextWrapping = TextWrapping.Wrap;

            if (HtmlPage.BrowserInformation.ProductName == "Safari")
                NotesText.AddHandler(KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
        }

        private void _activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Notes":
                    // Only Notes changes reach the box; every other property name falls through to
                    // the default case.
                    NotesText.Text = (string)e.NewValue;
                    break;

                default:
                    break;
            };
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Undoes any change made to the activity's Notes while the control was open, including
            // changes made from outside this control.
            _activity.Notes = _oldNotes;

            if (Closed != null) Closed(this, EventArgs.Empty);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // GetInvalidChars returns the offending characters for SimpleInput. When it returns
            // any, the message shows both those characters and the full invalid set, and the save
            // still happens. Every character of SimpleInvalidCharacters is stripped first. For
            // example, if x is in that set, "axb" is saved as "ab".
            string invalids = MVCBaseObject.GetInvalidChars(ValidationTypes.SimpleInput, NotesText.Text);
            if (!string.IsNullOrEmpty(invalids))
            {
                Page.MainPage.ShowMessage(
                    string.Format(
                        Sourcecode.WebDesigner.Designer.Resources.ActivityNotes_InvalidChars,
                        invalids,
                        MVCBaseObject.SimpleInvalidCharacters),
                    false);

                string chars = MVCBaseObject.SimpleInvalidCharacters;
                for (int i = 0; i < chars.Length; i++)
                {
                    NotesText.Text = NotesText.Text.Replace(chars[i].ToString(), "");
                }
            }

            // Writing Notes raises the activity's PropertyChanged for Notes, which this control
            // receives and copies back into NotesText.
            _activity.Notes = NotesText.Text;

            if (Closed != null) Closed(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            // A new delegate for the same method and target compares equal, so this removes the
            // handler added in the constructor.
            _activity.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(_activity_PropertyChanged);
        }

        private void NotesText_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is set on load so typing goes straight into the notes.
            NotesText.Focus();
        }

        /// <summary>
        /// Escape behaves like Cancel. The null sender and arguments are safe to pass because
        /// CancelButton_Click does not read them.
        /// </summary>
        public void OnKeyDown(Key key)
        {
            if (key == Key.Escape)
            {
                CancelButton_Click(null, null);
            }
        }
        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help entry for the activity notes screen.
            MainApplication.MainApplicationControl.OpenHelp(MainApplication.MainApplicationControl.GetHelpId(HelpIdScreens.ActivityNotes));
        }
    }
}
