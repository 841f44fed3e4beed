/*
 * Builds the action menu for one activity control, with Notes, Settings, Escalations, Delete and
 * Credentials buttons, and raises Closed after Notes, Settings, Delete or Escape so the host can
 * dismiss it. The activity's WizardEventXml decides which server-only options are shown. Notes,
 * Escalations and Credentials each open their own popup with a one-shot close handler that applies
 * the results, disposes the content and drops its references. Escalations chooses between plugin
 * pages and a server wizard based on the EscalationMail data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Sourcecode.WebDesigner.Designer.MVC;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.ActivityPopupIcons;
using SourceCode.WebDesigner.DesignerPlugin;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class ActivityPopupControl : UserControl, IKeyboardReceiver, IDisposable
    {
        public event EventHandler Closed;

        private SourceCode.WebDesigner.Designer.ObjectModel.Activity _activity;
        private ActivityControl _parent;

        public ActivityPopupControl(ActivityControl parent, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            _parent = parent;
            _activity = activity;

            InitializeComponent();

            NotesButton.Content = new IconTextContentControl(new NotesIcon(), Sourcecode.WebDesigner.Designer.Resources.ActivityPopup_Notes);
            SettingsButton.Content = new IconTextContentControl(new SettingsIcon(), Sourcecode.WebDesigner.Designer.Resources.ActivityPopup_Settings);
            EscalationsButton.Content = new IconTextContentControl(new EscalationsIcon(), Sourcecode.WebDesigner.Designer.Resources.ActivityPopup_Escalations);
            DeleteButton.Content = new IconTextContentControl(new DeleteIcon(), Sourcecode.WebDesigner.Designer.Resources.ActivityPopup_Delete);
            Credentialsbutton.Content = new IconTextContentControl(new CredentialsIcon(), Sourcecode.WebDesigner.Designer.Resources.ActivityPopup_Credentials);

            ShowOrHideServerOnlyOptions(activity);
        }

        public void ShowOrHideServerOnlyOptions(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            // A null or empty WizardEventXml shows Escalations and collapses Credentials.
            if (string.IsNullOrEmpty(activity.WizardEventXml))
            {
                EscalationsButton.Visibility = Visibility.Visible;
                Credentialsbutton.Visibility = Visibility.Collapsed;

                return;
            }

            // Security
            XDocument doc = XDocument.Parse(activity.WizardEventXml);

            // The XML must have EventWizard/Name under its root, or the chained Element calls
            // throw. A name of "Call Sub Process" sets show to false whatever the credentials
            // setting says.
            bool show = doc.Root.Element("EventWizard").Element("Name").Value != "Call Sub Process";

            // When ConfigureCredentials is present, bool.Parse decides the result. It accepts only
            // "true" or "false", in any case, and throws on anything else. When the element is
            // absent, show stays true.
            if (show && doc.Root.Element("EventPageDetails").Element("ConfigureCredentials") != null)
            {
                show = bool.Parse(doc.Root.Element("EventPageDetails").Element("ConfigureCredentials").Value);
            }

            if (!show)
            {
                // Credentials stays visible but is disabled and dimmed to 40% opacity.
                Credentialsbutton.IsEnabled = false;
                Credentialsbutton.Opacity = 0.4;
            }

            // Escalations is collapsed for every activity that has WizardEventXml.
            EscalationsButton.Visibility = Visibility.Collapsed;
        }

        private void NotesButton_Click(object sender, RoutedEventArgs e)
        {
            ActivityNotesControl con = new ActivityNotesControl(_activity);
            // The notes editor gets its own popup at the parent's menu location. Closed is raised
            // just below, so this menu can close while the editor stays open.
            Popup popup = Page.MainPage.ShowPopup(con, _parent.PopupMenuLocation, false, PopupAnimations.Normal, new Point(0, 0), false);

            EventHandler del = null;
            // When the editor closes, this handler disposes it, which detaches it from the
            // activity, then hides its popup and unsubscribes itself.
            del = new EventHandler(delegate(object a, EventArgs b)
            {
                con.Dispose();
                popup.IsOpen = false;

                con.Closed -= del;
                popup = null;
                con = null;
                del = null;
            });
            con.Closed += del;

            if (Closed != null) Closed(this, EventArgs.Empty);
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            MainApplication.MainApplicationControl.ShowWizard(_activity, false, false, false);
            if (Closed != null) Closed(this, EventArgs.Empty);
        }

        private void EscalationsButton_Click(object sender, RoutedEventArgs e)
        {
            WizardContainer popContainer = new WizardContainer();
            popContainer.SetContextBrowserUrl("DynamicEvent\\EscContextBrowser.aspx");

            ServerWizardContainer swc = null;
            List<UserControl> emailPlugins = null;

            // nonServer is true when EscalationMail is empty or when its root element is
            // SilverlightEmail. Parse errors are swallowed and leave nonServer false, so non-XML
            // mail data goes down the server wizard path.
            bool nonServer = string.IsNullOrEmpty(_activity.EscalationMail);
            if (!nonServer)
            {
                try
                {
                    XDocument xml = XDocument.Parse(_activity.EscalationMail);
                    if (xml.Root.Name == "SilverlightEmail")
                    {
                        nonServer = true;
                    }
                }
                catch { }
            }

            if (nonServer)
            {
                try
                {
                    // The MULTIESCALATIONS plugin is built from the activity's escalations XML.
                    // Each control it returns is wrapped in a PluginContainer page, and each is
                    // assumed to implement IPlugin and IWizardControl. On failure, a message with
                    // the exception text is shown and the popup still opens with whatever pages
                    // were added.
                    emailPlugins = MainApplication.MainApplicationControl.Plugins["MULTIESCALATIONS"].
                        CreatePlugin(DesignerPluginTypes.Class, _activity.GetEscalationsXml());

                    foreach (UserControl con in emailPlugins)
                    {
                        PluginContainer pc = new PluginContainer(string.Empty, con as IPlugin);

                        pc.PageHeading = (con as IWizardControl).PageHeading;
                        pc.PageTitle = (con as IWizardControl).PageTitle;
                        pc.RequiresIcon = true;
                        popContainer.AddPage(pc);
                    }
                }
                catch (Exception ex)
                {
                    Page.MainPage.ShowMessage(string.Format(
                    Sourcecode.WebDesigner.Designer.Resources.Message_PluginCreateError,
                    MainApplication.MainApplicationControl.Plugins["ESCALATIONEMAIL"].GetClass()) + "\r" + ex.Message, false);
                }
            }
            else
            {
                // On the server path, an EscalationWizardContainer page is followed by a server
                // wizard that loads Escalation/MailEvent.aspx under RootURL with the current
                // EscalationMail.
                EscalationWizardContainer content = new EscalationWizardContainer(_activity);
                popContainer.AddPage(content);

                swc = new ServerWizardContainer(new Sourcecode.WebDesigner.Designer.MVC.ServerWizardManager(
                    _activity.DisplayName,
                    MainApplication.MainApplicationControl.RootURL + "Escalation/MailEvent.aspx",
                    _activity.EscalationMail,
                    "MailData",
                    "ExecuteMailFunction",
                    "finish()",
                    string.Empty));

                popContainer.AddPage(swc);
            }

            Popup popup = Page.MainPage.ShowPopup(popContainer, null, true);
            Panel panel = Page.MainPage.GetPopupDragPanel(popup);

            popContainer.SetDragPanel(panel);

            EventHandler closed = null;
            closed = new EventHandler(delegate(object a, EventArgs b)
                {
                    // Results are applied only when the container reports Finished. The server
                    // path replaces EscalationMail with the wizard's FinishData. The plugin path
                    // lets each control write to the activity. Either way, the designer is
                    // refreshed.
                    if (popContainer.Finished)
                    {
                        if (swc != null)
                        {
                            _activity.EscalationMail = swc.FinishData;

                            swc.Dispose();
                            swc = null;
                        }
                        else if (emailPlugins != null)
                        {
                            foreach (UserControl con in emailPlugins)
                            {
                                (con as IWizardControl).ApplyToActivity(_activity);
                            }
                        }

                        MainApplication.MainApplicationControl.Designer.Refresh();
                    }

                    // The container is disposed and the popup closed and emptied whether or not
                    // the wizard finished, so cancelling discards the edits.
                    popContainer.Dispose();

                    popup.IsOpen = false;
                    popup.Child = null;

                    // Unsubscribing and clearing the captured variables lets the closure release
                    // the container, the popup and itself.
                    popContainer.Closed -= closed;
                    closed = null;
                    popContainer = null;
                    popup = null;
                });

            popContainer.Closed += closed;
        }

        public void OnKeyDown(Key key)
        {
            // Escape raises Closed without performing any action.
            if (key == Key.Escape)
            {
                //Do not ask hot keys, it should just close
                if (Closed != null) Closed(this, EventArgs.Empty);
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            _parent.AskToDelete();
            // Closed is raised as soon as AskToDelete returns.
            if (Closed != null) Closed(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            // Dispose only clears the two references; it does not unhook any events.
            _parent = null;
            _activity = null;
        }

        private void Credentialsbutton_Click(object sender, RoutedEventArgs e)
        {
            WizardContainer popContainer = new WizardContainer();
            popContainer.SetIcon(new Sourcecode.WebDesigner.Designer.WizardIcons.ClientWizardIcon());

            CredentialsControl cc = new CredentialsControl();
            // The credentials wizard has a single page, filled from the activity's CredentialsXml.
            cc.Initialize(_activity.CredentialsXml);
            popContainer.AddPage(cc);

            Popup popup = Page.MainPage.ShowPopup(popContainer, null, true);
            Panel panel = Page.MainPage.GetPopupDragPanel(popup);

            popContainer.SetDragPanel(panel);

            EventHandler closed = null;
            closed = new EventHandler(delegate(object a, EventArgs b)
                {
                    // The credentials are written to the activity only on Finished; the cleanup
                    // after this follows the same pattern as the escalations popup.
                    if (popContainer.Finished)
                    {
                        cc.ApplyToActivity(_activity);
                    }

                    popContainer.Dispose();

                    popup.IsOpen = false;
                    popup.Child = null;

                    popContainer.Closed -= closed;
                    closed = null;
                    popContainer = null;
                    popup = null;
                });

            popContainer.Closed += closed;
        }
    }
}
