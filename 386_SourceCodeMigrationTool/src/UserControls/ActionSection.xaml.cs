/*
 * A WPF user control that exposes five string dependency properties for XAML binding and passes
 * its lowercased Action value to the main window's context when clicked. The new-action handler
 * reads the "serverConnection" app setting. If the setting is present, it tests that connection
 * and then starts the action. Any exception shows an error box and sets the context's
 * ConnectionStatus to "Disconnected". The view handler skips the setting and the connection test
 * entirely.
 */
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SourceCode.MigrationTool.UserControls
{
    public partial class ActionSection : UserControl
    {
        /// <summary>
        /// No default value is given, so Action stays null until it is set, and the Action getter
        /// would then fail on ToString; it must be assigned before either button is clicked.
        /// </summary>
        public static readonly DependencyProperty ActionProperty = DependencyProperty.Register("Action", typeof(string), typeof(ActionSection));
        public static readonly DependencyProperty ActionTextProperty = DependencyProperty.Register("ActionText", typeof(string), typeof(ActionSection));
        public static readonly DependencyProperty ViewActionProperty = DependencyProperty.Register("ViewActionText", typeof(string), typeof(ActionSection));
        /// <summary>
        /// The field is named TagValueText, but the property it registers is TagValue, which the
        /// TagValue wrapper uses.
        /// </summary>
        public static readonly DependencyProperty TagValueText = DependencyProperty.Register("TagValue", typeof(string), typeof(ActionSection));
        public static readonly DependencyProperty ActionHeaderProperty = DependencyProperty.Register("ActionHeader", typeof(string), typeof(ActionSection));

        public ActionSection()
        {
            InitializeComponent();
        }

        public string Action
        {
            // XAML and bindings set the value straight through SetValue and bypass the setter, so
            // the getter lowercases too: a stored "NewScan" is read back as "newscan".
            get { return GetValue(ActionProperty).ToString().ToLower(); }
            set { SetValue(ActionProperty, value.ToLower()); }
        }

        public string ActionText
        {
            get { return (string)GetValue(ActionTextProperty); }
            set { SetValue(ActionTextProperty, value); }
        }

        public string ViewActionText
        {
            get { return (string)GetValue(ViewActionProperty); }
            set { SetValue(ViewActionProperty, value); }
        }

        public string TagValue
        {
            get { return (string)GetValue(TagValueText); }
            set { SetValue(TagValueText, value); }
        }

        public string ActionHeader
        {
            get { return (string)GetValue(ActionHeaderProperty); }
            set { SetValue(ActionHeaderProperty, value); }
        }

        private void NewAction_Click(object sender, RoutedEventArgs e)
        {
            var serverURI = ConfigurationManager.AppSettings["serverConnection"];
            // When the setting is absent, the click does nothing and shows no message.
            if (serverURI != null)
            {
                try
                {
                    var shellWindow = (ShellWindow)Application.Current.MainWindow;
                    // The test runs before the action, so a throwing test means StartAction never
                    // runs.
                    shellWindow.Context.TestConnection(serverURI);
                    shellWindow.Context.StartAction(Action);
                }
                catch (Exception conEx)
                {
                    // This catches failures from both TestConnection and StartAction, so an error
                    // raised inside the action is also reported as a connection failure.
                    _ = MessageBox.Show($"Connection to server failed with error: {conEx.Message}", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Error);

                    var shellWindow = (ShellWindow)Application.Current.MainWindow;
                    shellWindow.Context.ConnectionStatus = "Disconnected";
                }
            }
        }

        /// <summary>
        /// This handler does no configuration lookup or connection test, unlike NewAction_Click.
        /// </summary>
        private void ViewAction_Click(object sender, RoutedEventArgs e)
        {
            ((ShellWindow)Application.Current.MainWindow).Context.ViewAction(Action);
        }
    }
}
