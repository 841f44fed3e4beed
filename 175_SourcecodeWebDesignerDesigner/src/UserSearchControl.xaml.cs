/*
 * Provides a people picker: it searches for users, groups and roles, lists each hit as a draggable
 * entry, and seeds the list with built-in destinations such as the originator, the originator's
 * manager, everyone and, optionally, the runtime user. The constructor subscribes to the drop-down
 * search component's events. SearchClicked empties the list and starts the loader animation,
 * SearchCompleted turns the returned XML into entries, and SearchException stops the animation.
 * The text box starts a search through the drop-down and passes the domain state held in
 * m_UseDomain and DomainDropdown. SetDefaults records which built-in entries are allowed and
 * removes the rest; the clear action rebuilds the defaults and applies those flags again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.MVC;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class UserSearchControl : UserControl, IDisposable
    {
        /// <summary>
        /// Drag panel handed to every listed entry; SetDragPanel replaces it on existing entries
        /// and Dispose sets it to null.
        /// </summary>
        private Panel m_DragPanel;
        /// <summary>
        /// Fixed at construction; when false, AddDefaultUsers omits the runtime-user entry even if
        /// the application enables runtime users.
        /// </summary>
        private bool m_ShowRuntimeParticipants = true;
        /// <summary>
        /// Written only by UpdateDomains and passed to DoSearch, so it decides whether the selected
        /// domain takes part in a search.
        /// </summary>
        private bool m_UseDomain;
        /// <summary>
        /// Empty means results become DestinationTemplates; otherwise they become property-based
        /// ContextRuleTemplates keyed on this property.
        /// </summary>
        private string m_SearchProperty = string.Empty;
        /// <summary>
        /// These four flags are stored by SetDefaults so that textBox_ClearInvoked can filter the
        /// rebuilt defaults the same way. Until SetDefaults is called, a clear applies these
        /// initial values, which removes the Everyone entry because m_AllowEveryone starts false.
        /// </summary>
        private bool m_AllowRuntimeUsers = true;
        private bool m_AllowOriginator = true;
        private bool m_AllowManager = true;
        private bool m_AllowEveryone;
        /// <summary>
        /// The fields are assigned before AddDefaultUsers runs, since it reads
        /// m_ShowRuntimeParticipants. SetSearchOptions has to follow InitializeComponent because it
        /// may fill DomainDropdown and change DomainGrid.
        /// </summary>
        public UserSearchControl(Panel dragPanel, bool showRuntimeParticipants)
        {
            m_DragPanel = dragPanel;
            m_ShowRuntimeParticipants = showRuntimeParticipants;
            InitializeComponent();
            SearchHeading.Text = Designer.Resources.UserSearch_SearchHeading;
            NameHeading.Text = Designer.Resources.UserSearch_NameHeading;
            DomainHeading.Text = Designer.Resources.UserSearch_DomainHeading;
            searchBTN.SetParent(this);
            SetSearchOptions(MainApplication.MainApplicationControl.DestinationSearchOptions);
            DropDown.SetParent(this);
            DropDown.SetIsExpanded(true);
            searchBTN.SetIsExpanded(true);
            // The search lifecycle events are taken from DropDown, even though the handlers carry
            // the searchBTN prefix.
            DropDown.SearchClicked += searchBTN_SearchClicked;
            DropDown.SearchCompleted += searchBTN_SearchCompleted;
            DropDown.SearchException += searchBTN_SearchException;
            DropDown.AddResultsToTopBar = false;

            textBox.SearchInvoked += textBox_SearchInvoked;
            textBox.ClearInvoked += textBox_ClearInvoked;
            // The Everyone entry is added here unconditionally and stays in the list until
            // SetDefaults removes it.
            AddDefaultUsers();
        }

        public UserSearchControl(Panel dragPanel)
            : this(dragPanel, true)
        {
        }

        /// <summary>
        /// Adds the built-in entries with the type codes ORIGINATOR, ORIGINATORMANAGER, RUNTIME and
        /// EVERYONE, which are the codes SetDefaults matches on. The runtime entry appears only
        /// when both the application flag and m_ShowRuntimeParticipants are true.
        /// </summary>
        private void AddDefaultUsers()
        {
            DestinationTemplate originatorDestination = new DestinationTemplate(-1, Designer.Resources.Destination_Originator, Designer.Resources.Destination_Originator, "ORIGINATOR", Designer.Resources.OriginatorDisplayType, "", "", "", string.Empty, null, string.Empty);
            // Each entry is built as a pair: a detached control with no drag panel, then the
            // listed control, which receives the first as its third argument together with the
            // current drag panel.
            UserSearchResultControl userResultDestination1 = new UserSearchResultControl(this, new Designer.PeopleIcons.OriginatorIcon(), null, originatorDestination, null);
            UserSearchResultControl userResult = new UserSearchResultControl(this, new Designer.PeopleIcons.OriginatorIcon(), userResultDestination1, originatorDestination, m_DragPanel);
            SearchResultStack.Children.Add(userResult);
            ToolTipService.SetToolTip(userResult, originatorDestination.Name);

            DestinationTemplate originatorManagerDestination = new DestinationTemplate(-1, Designer.Resources.Destination_OriginatorManager, Designer.Resources.Destination_OriginatorManager, "ORIGINATORMANAGER", Designer.Resources.OriginatorManagerDisplayType, "", "", "", string.Empty, null, string.Empty);
            UserSearchResultControl userResultDestination2 = new UserSearchResultControl(this, new Designer.PeopleIcons.OriginatorManagerIcon(), null, originatorManagerDestination, null);
            UserSearchResultControl userResult2 = new UserSearchResultControl(this, new Designer.PeopleIcons.OriginatorManagerIcon(), userResultDestination2, originatorManagerDestination, m_DragPanel);
            SearchResultStack.Children.Add(userResult2);
            ToolTipService.SetToolTip(userResult2, originatorManagerDestination.Name);

            if (MainApplication.MainApplicationControl.DisplayRuntimeUsers && m_ShowRuntimeParticipants)
            {
                DestinationTemplate runtimeUserDestination = new DestinationTemplate(-1, Designer.Resources.Destination_RuntimeUser, Designer.Resources.Destination_RuntimeUser, "RUNTIME", Designer.Resources.Destination_RuntimeUser, "", "", "", string.Empty, null, string.Empty);
                UserSearchResultControl runtimeUserResultDestination = new UserSearchResultControl(this, new Designer.PeopleIcons.RuntimeUserIcon(), null, runtimeUserDestination, null);
                UserSearchResultControl runtimeUserResult = new UserSearchResultControl(this, new Designer.PeopleIcons.RuntimeUserIcon(), runtimeUserResultDestination, runtimeUserDestination, m_DragPanel);
                SearchResultStack.Children.Add(runtimeUserResult);
                ToolTipService.SetToolTip(runtimeUserResult, runtimeUserDestination.Name);
            }

            DestinationTemplate everyoneDestination = new DestinationTemplate(-1, Designer.Resources.Destination_Everyone, Designer.Resources.Destination_Everyone, "EVERYONE", Designer.Resources.Destination_Everyone, "", "", "", string.Empty, null, string.Empty);
            UserSearchResultControl everyoneResultDestination = new UserSearchResultControl(this, new Designer.PeopleIcons.EveryoneIcon(), null, everyoneDestination, null);
            UserSearchResultControl everyoneResult = new UserSearchResultControl(this, new Designer.PeopleIcons.EveryoneIcon(), everyoneResultDestination, everyoneDestination, m_DragPanel);
            SearchResultStack.Children.Add(everyoneResult);
            ToolTipService.SetToolTip(everyoneResult, everyoneDestination.Name);
        }

        /// <summary>
        /// Clearing the search text disposes the current entries, re-adds the defaults and applies
        /// the stored flags again; without the SetDefaults call, entries that were disallowed would
        /// reappear.
        /// </summary>
        private void textBox_ClearInvoked(object sender, EventArgs e)
        {
            DisposeList();
            AddDefaultUsers();
            SetDefaults(m_AllowRuntimeUsers, m_AllowOriginator, m_AllowManager, m_AllowEveryone);
        }

        /// <summary>
        /// Only the animation is stopped here; the list stays empty because SearchClicked already
        /// cleared it.
        /// </summary>
        private void searchBTN_SearchException(object sender, EventArgs e)
        {
            LoaderAnimation.StopAnimation();
        }

        private void textBox_SearchInvoked(object sender, EventArgs e)
        {
            // The domain text is passed even when m_UseDomain is false, leaving the drop-down to
            // decide whether to use it.
            DropDown.DoSearch(textBox.SearchText.Text, m_UseDomain, DomainDropdown.SelectedItemText);
        }

        /// <summary>
        /// An empty result shows a generic failure message, and a root named error or Error shows
        /// that message with the server's detail. Any other root has each child turned into an
        /// entry. The loader animation is stopped after every one of these branches.
        /// </summary>
        private void searchBTN_SearchCompleted(object sender, SearchCompletedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Result))
            {
                XDocument xDoc = XDocument.Parse(e.Result);

                if (xDoc.Root.Name == "error" || xDoc.Root.Name == "Error")
                {
                    Page.MainPage.ShowMessage(Designer.Resources.Message_UnableToPerformSearch + "\r\r" + Page.GetErrorMessage(xDoc), false);
                }
                else
                {
                    foreach (XNode iterate in xDoc.Root.Nodes())
                    {
                        // The type, displaytype, resolver and label attributes are required:
                        // Single throws if any of them is missing or repeated. The element text
                        // becomes the template value.
                        string content = (iterate as XElement).Attributes().Single(tmp => tmp.Name == "type").Value;
                        string displayType = (iterate as XElement).Attributes().Single(tmp => tmp.Name == "displaytype").Value;
                        string resolver = (iterate as XElement).Attributes().Single(tmp => tmp.Name == "resolver").Value;
                        string label = (iterate as XElement).Attributes().Single(tmp => tmp.Name == "label").Value;
                        string value = (iterate as XElement).Value;
                        // Email and displayname are optional and fall back to an empty string when
                        // the attribute is absent.
                        string email = (iterate as XElement).Attributes().Where(tmp => tmp.Name == "email").Count() > 0 ? (iterate as XElement).Attributes().Single(tmp => tmp.Name == "email").Value : "";
                        string displayname = (iterate as XElement).Attributes().Where(tmp => tmp.Name == "displayname").Count() > 0 ? (iterate as XElement).Attributes().Single(tmp => tmp.Name == "displayname").Value : "";

                        UserControl iconDestination = null;
                        UserControl icon = null;

                        // Get the icon
                        string iconLocationLocation = string.Empty;
                        // The match ignores case because of ToUpper, so "group" gives
                        // UserGroupIcon and group16.png. Only ROLE, GROUP and USER get an image
                        // file name, and only the property-based template uses it. Any type not
                        // listed falls back to the originator icon.
                        switch (content.ToUpper())
                        {
                            case "ROLE":
                                iconDestination = new Designer.PeopleIcons.RoleIcon();
                                icon = new Designer.PeopleIcons.RoleIcon();
                                iconLocationLocation = "Roles16flat.png";
                                break;
                            case "GROUP":
                                iconDestination = new Designer.PeopleIcons.UserGroupIcon();
                                icon = new Designer.PeopleIcons.UserGroupIcon();
                                iconLocationLocation = "group16.png";
                                break;
                            case "USER":
                                iconDestination = new Designer.PeopleIcons.UserIcon();
                                icon = new Designer.PeopleIcons.UserIcon();
                                iconLocationLocation = "People16.png";
                                break;
                            case "ORIGINATORMANAGER":
                                iconDestination = new Designer.PeopleIcons.OriginatorManagerIcon();
                                icon = new Designer.PeopleIcons.OriginatorManagerIcon();
                                break;
                            case "EVERYONE":
                                iconDestination = new Designer.PeopleIcons.EveryoneIcon();
                                icon = new Designer.PeopleIcons.EveryoneIcon();
                                break;
                            default:
                                iconDestination = new Designer.PeopleIcons.OriginatorIcon();
                                icon = new Designer.PeopleIcons.OriginatorIcon();
                                break;
                        }

                        // Create the DestinationTemplate
                        SourceCode.WebDesigner.Designer.ObjectModel.ContextRuleTemplate ruleTemplate;
                        // With no search property, every hit becomes a plain destination. With a
                        // property set, the hit becomes a rule template whose value is the
                        // label-qualified name from BuildFqn.
                        if (string.IsNullOrEmpty(m_SearchProperty))
                        {
                            //standard search - assume a destination template
                            ruleTemplate = new DestinationTemplate(-1, value, displayname, content, displayType, email, label, resolver, string.Empty, null, string.Empty);
                        }
                        else
                        {
                            //search based on property
                            ruleTemplate = new SourceCode.WebDesigner.Designer.ObjectModel.ContextRuleTemplate(m_SearchProperty, displayname, displayType, string.Empty, content, "SmartObjectItem", iconLocationLocation, BuildFqn(label, value), "UMSMOProperty");
                        }

                        // Search hits use the same two-control pairing as the default entries, and
                        // the tooltip shows the template's Name.
                        UserSearchResultControl userResultDestination = new UserSearchResultControl(this, icon, null, ruleTemplate, null);
                        UserSearchResultControl userResult = new UserSearchResultControl(this, iconDestination, userResultDestination, ruleTemplate, m_DragPanel);
                        SearchResultStack.Children.Add(userResult);
                        ToolTipService.SetToolTip(userResult, ruleTemplate.Name);
                    }
                }
            }
            else
            {
                Page.MainPage.ShowMessage(Designer.Resources.Message_UnableToPerformSearch, false);
            }
            LoaderAnimation.StopAnimation();
        }

        /// <summary>
        /// Replaces any prefix before the first colon of name with label. For example, label "AD"
        /// with "X:jsmith" or with "jsmith" gives "AD:jsmith", and "X:a:b" gives "AD:a:b". An empty
        /// or null label returns name unchanged.
        /// </summary>
        private string BuildFqn(string label, string name)
        {
            if (string.IsNullOrEmpty(label))
                return name;

            int pos = name.IndexOf(":");
            string internalName = pos >= 0 ? name.Substring(pos + 1) : name;
            return string.Join(":", new string[] { label, internalName });
        }

        /// <summary>
        /// A new search replaces the built-in entries as well as earlier results; the defaults
        /// return only when the text is cleared.
        /// </summary>
        private void searchBTN_SearchClicked(object sender, EventArgs e)
        {
            DisposeList();
            SearchResultStack.Children.Clear();
            LoaderAnimation.StartAnimation();
        }

        /// <summary>
        /// With the list enabled and a domain sequence supplied, the dropdown is refilled and the
        /// first item selected, and domain searching is turned on. The picker grid is only made
        /// visible for more than one domain, so a single domain is used silently. A null sequence
        /// or a disabled list turns domain searching off and collapses the grid.
        /// </summary>
        private void UpdateDomains(bool showDomainsList, IEnumerable<XElement> domains)
        {
            if (showDomainsList)
            {
                m_UseDomain = true;
                DomainDropdown.ClearItems();
                if (domains != null)
                {
                    foreach (XElement ele in domains)
                    {
                        DomainDropdown.AddItem(ele.Value, ele.Value);
                    }

                    DomainDropdown.SelectFirst();

                    if (domains.Count() > 1)
                    {
                        DomainGrid.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    m_UseDomain = false;
                    DomainGrid.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                m_UseDomain = false;
                DomainGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Applies a new search type to the text box and the drop-down, and then refreshes the
        /// domain state for it.
        /// </summary>
        internal void SetSearchType(string display, string searchType, string label, string extraData, bool showDomainsList, IEnumerable<XElement> domains)
        {
            textBox.SetSearchType(display);
            DropDown.SetSearchType(searchType, label, extraData);
            UpdateDomains(showDomainsList, domains);
        }

        /// <summary>
        /// The new property affects only entries built by later searches; entries already listed
        /// keep their templates.
        /// </summary>
        internal void SetSearchResultProperty(string property)
        {
            m_SearchProperty = property;
        }

        /// <summary>
        /// The panel is pushed to the entries already listed, and later entries pick it up from
        /// m_DragPanel.
        /// </summary>
        internal void SetDragPanel(Panel panel)
        {
            m_DragPanel = panel;
            foreach (UserSearchResultControl control in SearchResultStack.Children)
            {
                control.SetDragPanel(m_DragPanel);
            }
        }
        internal void OnStartDragging(Sourcecode.WebDesigner.Designer.UserSearchResultControl item)
        {
        }

        /// <summary>
        /// The null check covers a call before InitializeComponent has created the stack. Entries
        /// are disposed before they are removed so that no removed control is left undisposed.
        /// </summary>
        private void DisposeList()
        {
            if (SearchResultStack != null)
            {
                foreach (UserSearchResultControl control in SearchResultStack.Children)
                {
                    control.Dispose();
                }
                SearchResultStack.Children.Clear();
            }
        }

        /// <summary>
        /// Drops the drag panel reference first and then disposes every listed entry.
        /// </summary>
        public void Dispose()
        {
            m_DragPanel = null;
            DisposeList();
        }

        /// <summary>
        /// Stores the flags and then removes disallowed entries one per pass, breaking out after
        /// each removal because changing Children invalidates the running foreach. The loop ends
        /// after a pass that removes nothing. For example, with originator and everyone disallowed,
        /// pass one removes the originator entry, pass two removes the everyone entry and pass
        /// three finds nothing. A search hit whose Type equals one of these codes exactly is
        /// filtered as well.
        /// </summary>
        internal void SetDefaults(bool allowRuntimeUsers, bool allowOriginator, bool allowManager, bool allowEveryone = false)
        {
            m_AllowEveryone = allowEveryone;
            m_AllowManager = allowManager;
            m_AllowOriginator = allowOriginator;
            m_AllowRuntimeUsers = allowRuntimeUsers;

            bool removed;
            do
            {
                removed = false;
                foreach (UserSearchResultControl control in SearchResultStack.Children)
                {
                    if (control.DestinationTemplate.Type == "ORIGINATOR")
                    {
                        if (m_AllowOriginator == false)
                        {
                            control.Dispose();
                            SearchResultStack.Children.Remove(control);
                            removed = true;
                            break;
                        }
                    }
                    else if (control.DestinationTemplate.Type == "ORIGINATORMANAGER")
                    {
                        if (m_AllowManager == false)
                        {
                            control.Dispose();
                            SearchResultStack.Children.Remove(control);
                            removed = true;
                            break;
                        }
                    }
                    else if (control.DestinationTemplate.Type == "RUNTIME")
                    {
                        if (m_AllowRuntimeUsers == false)
                        {
                            control.Dispose();
                            SearchResultStack.Children.Remove(control);
                            removed = true;
                            break;
                        }
                    }
                    else if (control.DestinationTemplate.Type == "EVERYONE")
                    {
                        if (m_AllowEveryone == false)
                        {
                            control.Dispose();
                            SearchResultStack.Children.Remove(control);
                            removed = true;
                            break;
                        }
                    }
                }
            } while (removed);
        }

        /// <summary>
        /// First requires a DestType element and Single allows at most one AuthInit element,
        /// otherwise they throw; each UseDomain attribute is read with bool.Parse. When no
        /// UseDomain value is true, UpdateDomains is not called and m_UseDomain keeps its previous
        /// value. When AuthInit is missing, null is passed, which turns domain searching off.
        /// </summary>
        internal void SetSearchOptions(IEnumerable<XElement> searchOptions)
        {
            searchBTN.SetSearchOptions(searchOptions);

            if (searchOptions.First(tmp => tmp.Name.LocalName == "DestType").Attributes("UseDomain").Count(tmp => bool.Parse(tmp.Value)) > 0)
            {
                //Has Domain Search - get the list from the XML
                IEnumerable<XElement> domains = searchOptions.Count(tmp => tmp.Name.LocalName == "AuthInit") > 0 ? searchOptions.Single(tmp => tmp.Name.LocalName == "AuthInit").Elements() : null;
                UpdateDomains(true, domains);
            }
        }

        /// <summary>
        /// Reports the state last set by UpdateDomains; GetSelectedDomain reads the dropdown's
        /// current text whether or not domain searching is on.
        /// </summary>
        internal bool IsDomainSearch()
        {
            return m_UseDomain;
        }

        internal string GetSelectedDomain()
        {
            return DomainDropdown.SelectedItemText;
        }
    }
}
