/*
 * Provides a wizard page where each field of a form is mapped to an expression for a workflow
 * event activity. Initialize reads the activity's event XML and the host's input data, asks a web
 * service asynchronously for the form's fields, and loads saved mappings into _savedValues keyed
 * by field load name. When the service answers, BuildTreeView fills SiteTree from the returned
 * Field elements, links children to parents through ParentXPath and ExtraData, and restores saved
 * values. Tree edits reach saveExpressionValue, which keeps _savedValues and the
 * EventItemProperties element in step, and ApplyToActivity writes that element back into the
 * activity. Initialize has to run first, because the callbacks and ApplyToActivity use the state
 * it sets up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.ServiceModel;
using System.Windows.Automation.Peers;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.Designer.Events.IPDataEvent;
using System.ServiceModel.Description;

namespace SourceCode.WebDesigner.Designer.Events.IPDataEvent
{
    public partial class IPDataEvent : UserControl, IWizardControl, IEventWizardControl, IDisposable, IContextMenu, IDragDrop
    {
        #region Member Variables

        /// <summary>
        /// Host wizard given by SetWizardContainer; both Enter key handlers call InvokeNext on it,
        /// so it must be set before a key press reaches them.
        /// </summary>
        private WizardContainer _wizardContainer;
        /// <summary>
        /// Set by OnClose; once true, the catch blocks in Initialize and BuildTreeView stop showing
        /// error messages.
        /// </summary>
        bool windowClosed = false;
        /// <summary>
        /// Read from the host's "SmartObjectServer" property only while empty, then reused and
        /// attached to each service client through CustomHeaderBehavior.
        /// </summary>
        string smoConnectionString = string.Empty;

        /// <summary>
        /// Absolute service address; a relative WebServiceURL gets RootURL put in front of it in
        /// Initialize.
        /// </summary>
        string webSerUrl = string.Empty;
        /// <summary>
        /// Assigned only while empty, so the site URL from the first Initialize call stays for this
        /// instance.
        /// </summary>
        string selectedSite = string.Empty;
        string currentSiteListId = string.Empty;
        string selectedLibrary = string.Empty;
        /// <summary>
        /// True from the start of Initialize until BuildTreeView runs; while true,
        /// UserControl_Loaded leaves the loader running.
        /// </summary>
        private bool _isLoadingLeft = false;
        private string activityName = string.Empty;
        private string activityDisplayName = string.Empty;
        /// <summary>
        /// The EventItemProperties element of the activity XML, with one Property per mapping;
        /// saveExpressionValue edits it in place and ApplyToActivity writes it back.
        /// </summary>
        private System.Xml.Linq.XElement elMappingCollection;
        /// <summary>
        /// Template Property parsed from resources; saveExpressionValue clones it for each new
        /// mapping and never changes it.
        /// </summary>
        private System.Xml.Linq.XElement elMappingCollectionItem;
        /// <summary>
        /// Field load name mapped to the saved expression as an XML string; it mirrors the
        /// Destination LoadName and Source Value pairs in elMappingCollection.
        /// </summary>
        private Dictionary<string, string> _savedValues;
        /// <summary>
        /// Field list returned by the service. It holds a value only during BuildTreeView, whose
        /// finally clears it, so PopulateTree can only run from there.
        /// </summary>
        private System.Xml.Linq.XDocument docSitesXML;
        bool _isDisposed = false;
        /// <summary>
        /// Tree item the last context menu opened on; the Edit and Clear handlers act on it.
        /// </summary>
        private DetailTreeViewItemControl rightClickedItem;
        #endregion

        #region Constructor

        public IPDataEvent()
        {
            InitializeComponent();
            // The loader stays hidden until Initialize starts its animation.
            Loader.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region IEventWizard Members

        /// <summary>
        /// Returns false, and BeginAsynchronousIsComplete does nothing, so this page adds no
        /// asynchronous completion check of its own.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
            // Do nothing
        }
        /// <summary>
        /// No mapping is required, so the page always reports itself complete.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        public int HelpId
        {
            get { return -1; }
        }

        #endregion

        #region IWizard Members

        /// <summary>
        /// Replaces the EventItemProperties element in the activity's event XML with the mappings
        /// collected on this page. SiteTree.saveAndClearEditValues is called before the XML is
        /// rebuilt. If a step throws, the message is shown and WizardEventXml keeps its old value,
        /// because it is assigned last.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
            System.Xml.Linq.XDocument eventXML = null;
            System.Xml.Linq.XElement elExisting = null;
            try
            {
                SiteTree.saveAndClearEditValues();
                eventXML = System.Xml.Linq.XDocument.Parse(activity.WizardEventXml);
                // A missing EventItemProperties element makes Remove throw NullReferenceException,
                // which the catch below shows as a message.
                elExisting = MainApplication.SelectSingleNode(eventXML.Root, "/Event/EventItemProperties");
                elExisting.Remove();
                // elMappingCollection still has a parent in the document parsed in Initialize, so
                // LINQ to XML adds a copy of it here and the field keeps pointing at the original.
                eventXML.Root.Add(elMappingCollection);
                activity.WizardEventXml = eventXML.ToString();
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                // These null assignments only drop local references; the same pattern ends the
                // other finally blocks.
                if (eventXML != null)
                {
                    eventXML = null;
                }
                if (elExisting != null)
                {
                    elExisting = null;
                }
            }
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            this._wizardContainer = wizardContainer;
        }

        public void OnActivated()
        {
        }

        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get { return Events.Resources.WizardStepHeading; }
        }

        /// <summary>
        /// Empty until Initialize copies the activity's display name.
        /// </summary>
        public string PageHeading
        {
            get { return activityName; }
        }

        /// <summary>
        /// The page asks for a fixed 558 by 299 size, whatever its content.
        /// </summary>
        public double RequiredHeight
        {
            get { return 299; }
        }

        public double RequiredWidth
        {
            get { return 558; }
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
        /// Both navigation checks always allow moving on, with nothing saved or validated here.
        /// </summary>
        public bool BeforeNext()
        {
            return true;
        }
        public bool BeforeBack()
        {
            return true;
        }
        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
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
        /// Loads everything the page needs for one activity. It starts the loader, resolves the
        /// service address and site, starts one of two asynchronous field requests, and then reads
        /// the saved mappings. Any failure, including a lookup that finds nothing, ends in the
        /// catch, which shows the message unless the window was closed.
        /// </summary>
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, Activity activity)
        {
            // Set before the request so that a Loaded event arriving while the service is still
            // busy does not stop the loader.
            _isLoadingLeft = true;
            System.Xml.Linq.XDocument docXSN = null;
            System.Xml.Linq.XDocument docMGMT = null;
            System.ServiceModel.BasicHttpBinding serviceBasicHttpBinding = null;
            System.ServiceModel.EndpointAddress serviceRemoteAddress = null;
            try
            {

                Loader.StartAnimation();
                String strUrl = string.Empty;
                String strSiteUrl = string.Empty;
                txtFields.Text = Events.Resources.InfoPathDataEventFields;
                txtIPDataMappingHeader.Text = Events.Resources.InfoPathDataEventHeader;

                // Host input data holds Property elements, each with Name and Value children. Each
                // lookup finds the Name with the given text and reads its sibling Value. Single
                // throws when there is no match or more than one.
                docMGMT = System.Xml.Linq.XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                docXSN = System.Xml.Linq.XDocument.Parse(activity.WizardEventXml);
                strUrl = MainApplication.SelectSingleNode(docXSN.Root, "Event/EventPageDetails/WebServiceURL").Value;
                this.activityName = activity.DisplayName;
                strSiteUrl = docMGMT.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SiteUrl").Parent.Element("Value").Value;
                currentSiteListId = docMGMT.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListId").Parent.Element("Value").Value;
                // The check ignores case and "https" also starts with "http". A relative value
                // such as "svc.asmx" becomes RootURL followed by "svc.asmx", with no slash added
                // between them.
                if (!strUrl.ToLower().StartsWith("http"))
                {
                    this.webSerUrl = MainApplication.MainApplicationControl.RootURL + strUrl;
                }
                else
                {
                    this.webSerUrl = strUrl;
                }
                if (selectedSite.Length == 0)
                    this.selectedSite = strSiteUrl;

                serviceRemoteAddress = new System.ServiceModel.EndpointAddress(webSerUrl);
                serviceBasicHttpBinding = IPDataEvent.GetWebServiceBinding(serviceRemoteAddress.Uri.AbsoluteUri.ToLower().StartsWith("https") ? System.ServiceModel.BasicHttpSecurityMode.Transport : System.ServiceModel.BasicHttpSecurityMode.None);
                SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.SilverlightServiceSoapClient piWebService = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.SilverlightServiceSoapClient(serviceBasicHttpBinding, serviceRemoteAddress);
                //get the SmO connection string 
                if (String.IsNullOrEmpty(smoConnectionString))
                {
                    XDocument docMGMT1 = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                    smoConnectionString = docMGMT1.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                }
                // The header behavior carries the connection string and is added to this client's
                // endpoint before any call is made.
                piWebService.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
                // Fields are fetched by template location when the context browser has an
                // InfoPathFormTemplate parameter, and otherwise by the list's form content type.
                if (MainApplication.MainApplicationControl.Process.ContextBrowserParameters.ContainsKey("InfoPathFormTemplate"))
                {
                    // The parameter is pipe-separated, and its parts 1 and 2 are joined with "/":
                    // "a|b|c" gives "b/c". With fewer than three parts, the indexing throws and
                    // the catch below handles it.
                    string itemLocation = MainApplication.MainApplicationControl.Process.ContextBrowserParameters["InfoPathFormTemplate"].Split('|')[1] + "/" + MainApplication.MainApplicationControl.Process.ContextBrowserParameters["InfoPathFormTemplate"].Split('|')[2];
                    // Both completion handlers pass the error and the result to BuildTreeView, so
                    // the tree is built the same way whichever request ran.
                    piWebService.getInfoPathMappingFieldsByLocationCompleted += new EventHandler<SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathMappingFieldsByLocationCompletedEventArgs>(getInfoPathFieldsByLocation);
                    piWebService.getInfoPathMappingFieldsByLocationAsync(strSiteUrl, itemLocation);
                }
                else
                {
                    string formContentTypeName = docMGMT.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "FormContentTypeName").Parent.Element("Value").Value;
                    piWebService.getInfoPathMappingFieldsCompleted += new EventHandler<SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathMappingFieldsCompletedEventArgs>(getInfoPathFieldsByContentType);
                    piWebService.getInfoPathMappingFieldsAsync(strSiteUrl, currentSiteListId, formContentTypeName);
                }

                elMappingCollectionItem = System.Xml.Linq.XElement.Parse(Events.Resources.dataFieldCollectionItem);

                // The field keeps this element reachable after docXSN is dropped in the finally
                // block.
                elMappingCollection = MainApplication.SelectSingleNode(docXSN.Root, "/Event/EventItemProperties");
                this._savedValues = new Dictionary<string, string>();

                // Each Property adds its Destination LoadName mapped to its Source Value when both
                // are non-empty. For example, LoadName "b" with Source "<x/>" gives the entry b →
                // "<x/>". A duplicate Destination makes Add throw ArgumentException, which this
                // inner catch does not handle, so the outer catch ends the loop.
                foreach (System.Xml.Linq.XElement el in elMappingCollection.Elements("Property"))
                {
                    try
                    {
                        string Destination = MainApplication.SelectSingleNode(el, "/Property[Name='Destination']").Parent.Element("LoadName").Value;
                        string Source = MainApplication.SelectSingleNode(el, "/Property[Name='Source']").Parent.Element("Value").Value;
                        if (Destination.Length > 0 && Source.Length > 0)
                        {
                            this._savedValues.Add(Destination, Source);
                        }
                    }
                    catch (NullReferenceException)
                    {
                        // Ignore any errors in the saved data - and don't load it as a proper item
                    }
                }

            }
            catch (Exception ex)
            {
                // If we are no longer here, then there is no point in trying to show the error
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);

            }
            finally
            {
                if (docMGMT != null)
                {
                    docMGMT = null;
                }
                if (docXSN != null)
                {
                    docXSN = null;
                }
                if (serviceBasicHttpBinding != null)
                {
                    serviceBasicHttpBinding = null;
                }
                if (serviceRemoteAddress != null)
                {
                    serviceRemoteAddress = null;
                }
            }
        }

        void getInfoPathFieldsByLocation(Object sender, SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathMappingFieldsByLocationCompletedEventArgs  e)
        {
            BuildTreeView(e.Error, e.Result);
        }

        void getInfoPathFieldsByContentType(Object sender, SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getInfoPathMappingFieldsCompletedEventArgs e)
        {
            BuildTreeView(e.Error, e.Result);
        }

        /// <summary>
        /// Runs when either service call completes. On an error, it shows the message. On success,
        /// it builds the root item from the first Field element, hooks the tree's save and load
        /// events, restores saved values and adds children through PopulateTree.
        /// </summary>
        protected void BuildTreeView(Exception exception, string result)
        {
            // Cleared first, so the loader may stop on Loaded from now on, even if building fails.
            _isLoadingLeft = false;
            DetailTreeViewItemControl root = null;
            System.Xml.Linq.XElement err = null;
            try
            {
                // The exception is checked first, so result is not read when the call failed. The
                // service can also report failure as an <Error> element, whose text becomes the
                // message.
                if ((exception != null) || (result.StartsWith("<Error>")))
                {
                    string err_message = string.Empty;
                    if (exception != null)
                    {
                        err_message = exception.Message;
                    }
                    else
                    {                        
                        err = System.Xml.Linq.XElement.Parse(result);
                        err_message = err.Value;
                    }
                    MainPage.ShowMessage(err_message, false);
                }
                else
                {
                    if (SiteTree != null)
                    {
                        // Stored in the field so that PopulateTree can walk it; the finally below
                        // clears it once the tree is built.
                        docSitesXML = System.Xml.Linq.XDocument.Parse(result);
                        SiteTree.AllowDragDrop = false;
                        root = SiteTree.AddItem(docSitesXML.Root.Element("Field").Element("Name").Value, docSitesXML.Root.Element("Field"), "InfoPathContext16.png");
                        root.txtValue.HideBorder();
                        // These handlers are added each time BuildTreeView runs. Tree saves go to
                        // saveExpressionValue and load requests go to loadExpressionValue.
                        SiteTree.Expression_Save += new EventHandler(saveExpressionValue);
                        SiteTree.DetaiExpression += new EventHandler(loadExpressionValue);
                        // The Id is the second pipe-separated part of ExtraData, the same key used
                        // for LoadName and _savedValues: "a|b" gives "b".
                        root.Id = docSitesXML.Root.Element("Field").Element("ExtraData").Value.Split('|')[1];
                        if (this._savedValues.Keys.Contains(root.Id))
                        {
                            // Saved values are stored as XML strings; one that does not parse
                            // throws and stops the build through the catch.
                            root.txtValue.SetValue(System.Xml.Linq.XElement.Parse(this._savedValues[root.Id]));
                        }
                        PopulateTree(root);
                        if (root != null)
                        {
                            root.ExpandItem();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If we are no longer here, then there is no point in trying to show the error
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                // Stopping the loader here ensures that it stops after success and after failure
                // alike.
                Loader.StopAnimation();
                if (docSitesXML != null)
                {
                    docSitesXML = null;
                }
                if (root != null)
                {
                    root = null;
                }
                if (err != null)
                {
                    err = null;
                }
            }
        }

        /// <summary>
        /// The sender is the tree item asking for its value; it is refilled from _savedValues by
        /// its Id, and nothing happens when no value is saved.
        /// </summary>
        void loadExpressionValue(object sender, EventArgs e)
        {
            string itemLoadName = ((DetailTreeViewItemControl)sender).Id;
            if (_savedValues.Keys.Contains(itemLoadName))
            {
                ((DetailTreeViewItemControl)sender).txtValue.SetValue(System.Xml.Linq.XElement.Parse(this._savedValues[itemLoadName]));
            }
        }

        /// <summary>
        /// The sender is a dictionary whose first key is the field's XML and whose first value is
        /// the new expression; only that first entry is read. It updates or removes an existing
        /// Property, or adds a new one, and keeps _savedValues in step.
        /// </summary>
        void saveExpressionValue(object sender, EventArgs e)
        {
            // The load name is ExtraData's part after the first pipe, the same key as the tree
            // item Ids.
            string strLoadName = MainApplication.SelectSingleNode(System.Xml.Linq.XElement.Parse(((Dictionary<string, string>)sender).Keys.First()), "/Field/ExtraData").Value.Split('|')[1];
            // Builds the Destination value from Type, "InfoPathContext", Name, Title and ExtraData
            // joined by "~". Type "T", Name "N", Title "Ti" and ExtraData "a|b" give
            // "T~InfoPathContext~N~Ti~a|b".
            System.Text.StringBuilder stbTorsk = new StringBuilder();
            stbTorsk.Append(MainApplication.SelectSingleNode(System.Xml.Linq.XElement.Parse(((Dictionary<string, string>)sender).Keys.First()), "/Field/Type").Value);
            stbTorsk.Append("~");
            stbTorsk.Append("InfoPathContext");
            stbTorsk.Append("~");
            stbTorsk.Append(MainApplication.SelectSingleNode(System.Xml.Linq.XElement.Parse(((Dictionary<string, string>)sender).Keys.First()), "/Field/Name").Value);
            stbTorsk.Append("~");
            stbTorsk.Append(MainApplication.SelectSingleNode(System.Xml.Linq.XElement.Parse(((Dictionary<string, string>)sender).Keys.First()), "/Field/Title").Value);
            stbTorsk.Append("~");
            stbTorsk.Append(MainApplication.SelectSingleNode(System.Xml.Linq.XElement.Parse(((Dictionary<string, string>)sender).Keys.First()), "/Field/ExtraData").Value);

            string strExpression = ((Dictionary<string, string>)sender).Values.First();
            bool blnExists = false;
            System.Xml.Linq.XElement elExpDetail = null;
            string destinationLoadName = string.Empty;

            // Takes the first Property whose Destination LoadName matches or is empty, so an entry
            // with an empty LoadName is reused for whichever field is saved next.
            foreach (System.Xml.Linq.XElement el in elMappingCollection.Elements("Property"))
            {
                try
                {
                    destinationLoadName = MainApplication.SelectSingleNode(el, "/Property[Name='Destination']").Parent.Element("LoadName").Value;
                    if (destinationLoadName == strLoadName || destinationLoadName == string.Empty)
                    {
                        blnExists = true;
                        elExpDetail = el;
                        break;
                    }
                }
                catch (NullReferenceException)
                {
                    // Ignore any errors in the saved data - and don't load it as a proper item
                }
            }

            if (blnExists)
            {
                // An empty expression removes the mapping: the dictionary entry under the matched
                // LoadName and the element itself. The assignments below then write only to the
                // detached element.
                if (strExpression.Length == 0)
                {
                    _savedValues.Remove(destinationLoadName);
                    elExpDetail.Remove();
                }
                else
                {
                    // Uses the indexer, so the entry is added or replaced under the new load name.
                    _savedValues[strLoadName] = strExpression;
                }

                MainApplication.SelectSingleNode(elExpDetail, "/Property[Name='Source']").Parent.Element("Value").Value = strExpression;
                MainApplication.SelectSingleNode(elExpDetail, "/Property[Name='Destination']").Parent.Element("LoadName").Value = strLoadName;
                MainApplication.SelectSingleNode(elExpDetail, "/Property[Name='Destination']").Parent.Element("Value").Value = stbTorsk.ToString();
                return;
            }

            // With no match, only a non-empty expression creates a mapping; an empty one leaves
            // everything as it is.
            if (strExpression.Length > 0)
            {
                // The template goes through a string round trip, so each mapping gets its own
                // element and the template stays unchanged.
                System.Xml.Linq.XElement elNewDetail = System.Xml.Linq.XElement.Parse(elMappingCollectionItem.ToString());
                MainApplication.SelectSingleNode(elNewDetail, "/Property[Name='Destination']").Parent.Element("Value").Value = stbTorsk.ToString();
                MainApplication.SelectSingleNode(elNewDetail, "/Property[Name='Source']").Parent.Element("Value").Value = strExpression;
                MainApplication.SelectSingleNode(elNewDetail, "/Property[Name='Destination']").Parent.Element("LoadName").Value = strLoadName;
                elMappingCollection.Add(elNewDetail);
                this._savedValues.Add(strLoadName, strExpression);
            }
        }

        /// <summary>
        /// Adds, depth-first, every Field whose ParentXPath equals the second pipe part of the
        /// parent's ExtraData. For example, a parent with ExtraData "a|b" gets each field whose
        /// ParentXPath is "b". Each call scans the whole field list in docSitesXML.
        /// </summary>
        private void PopulateTree(DetailTreeViewItemControl root)
        {
            DetailTreeViewItemControl trot = null;
            try
            {
                foreach (System.Xml.Linq.XElement el in docSitesXML.Root.Elements())
                {
                    if (el.Element("ParentXPath").Value == (root.Data as System.Xml.Linq.XElement).Element("ExtraData").Value.Split('|')[1])
                    {
                        trot = root.AddItem(el.Element("Name").Value, el, "InfoPathContext16.png");
                        trot.txtValue.HideBorder();

                        // An upper bound above zero means ExtraData has at least two parts. Items
                        // without a second part get no Id, no saved value and no children.
                        if (el.Element("ExtraData").Value.Split('|').GetUpperBound(0) > 0)
                        {
                            string strLoadName = el.Element("ExtraData").Value.Split('|')[1];
                            trot.Id = strLoadName;

                            if (_savedValues.Keys.Contains(strLoadName))
                            {
                                trot.txtValue.SetValue(System.Xml.Linq.XElement.Parse(_savedValues[strLoadName]));
                                // Items with a saved value have their parents expanded, so the
                                // mapping is visible without opening the tree by hand.
                                trot.ExpandAllParentItems();
                            }

                            PopulateTree(trot);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors pass up to BuildTreeView's catch, which shows them.
                throw ex;
            }
            finally
            {
                if (trot != null)
                {
                    trot = null;
                }
            }
        }

        /// <summary>
        /// The loader is stopped here only when no field request is outstanding; otherwise
        /// BuildTreeView stops it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoadingLeft)
            {
                Loader.StopAnimation();
            }
        }

        #endregion

        #region IDisposable Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Marks the page disposed, disposes SiteTree and drops the XML and saved values. Later
        /// calls that use these fields would meet nulls.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            if (SiteTree != null)
            {
                SiteTree.Dispose();
            }
            if (SiteTree != null)
            {
                SiteTree= null;
            }
            if (docSitesXML != null)
            {
                docSitesXML = null;
            }
            if (elMappingCollection != null)
            {
                elMappingCollection = null;
            }
            if (elMappingCollectionItem != null)
            {
                elMappingCollectionItem = null;
            }
            if (_savedValues != null)
            {
                _savedValues = null;
            }
        }
        #endregion

        #region IContextMenu Members

        /// <summary>
        /// Shows the Edit and Clear menu for the tree item under the pointer. The event is marked
        /// handled even when no menu ends up shown.
        /// </summary>
        public void OnContextMenu(Sourcecode.WebDesigner.Designer.MVC.ContextMenuEventArgs e)
        {
            e.Handled = true;
            // Elements are returned topmost first. The first hit must be a TextBlock, meaning the
            // click was on an item's text; otherwise no menu is shown. The first tree item found
            // after it is the one the menu acts on.
            // WPF has no FindElementsInHostCoordinates: the element under the point and its
            // ancestors up to SiteTree give the same topmost-first list.
            List<UIElement> uiElements = new List<UIElement>();
            // Without a presentation source the list stays empty, and the method returns without
            // showing a menu.
            PresentationSource host = PresentationSource.FromVisual(SiteTree);
            if (host != null)
                for (DependencyObject hit = SiteTree.InputHitTest(host.RootVisual.TransformToDescendant(SiteTree).Transform(e.Location)) as DependencyObject; hit != null && hit != SiteTree; hit = VisualTreeHelper.GetParent(hit))
                    if (hit is UIElement) uiElements.Add((UIElement)hit);
            bool notFirst = true;
            Boolean textBlockFound = false;
            DetailTreeViewItemControl treeItem = null;
            foreach (UIElement ui in uiElements)
            {
                if (notFirst)
                {
                    if (ui is System.Windows.Controls.TextBlock)
                    {
                        textBlockFound = true;
                        notFirst = false;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    if (ui is DetailTreeViewItemControl)
                    {
                        treeItem = (DetailTreeViewItemControl)ui;
                        break;
                    }
                }
            }

            if ((!textBlockFound) || (treeItem == null))
            {
                return;
            }
            else
            {
                rightClickedItem = treeItem;
            }

            Boolean blnValueSet = false;
            // Clear is offered only when the item has a saved value.
            if (this._savedValues.Keys.Contains(rightClickedItem.Id))
            {
                blnValueSet = true;
            }

            rightClickedItem = treeItem;
            IPMenuControl popmenu = new IPMenuControl();
            Popup popControl = MainPage.ShowPopup(popmenu, null, false, e.Location);
            popmenu.Clearable(blnValueSet);
            popmenu.Edit_Clicked += new EventHandler(menuEdit_Clicked);
            popmenu.Clear_Clicked += new EventHandler(menuClear_Clicked);
            EventHandler eh = null;
            // On close, the handler closes the popup, disposes the menu and removes itself, so the
            // subscription does not keep the menu alive.
            eh = (closedSender, closedArgs) =>
            {
                popControl.IsOpen = false;
                popmenu.Dispose();
                popmenu.Closed -= eh;
                popmenu = null;
                popControl = null;
                eh = null;
            };
            popmenu.Closed += eh;
        }

        void menuEdit_Clicked(object sender, EventArgs e)
        {
            // Depends on rightClickedItem set by OnContextMenu.
            rightClickedItem.generateTempControl(true);
        }

        /// <summary>
        /// Empties the item's value and hides its selection; _savedValues and the mapping XML are
        /// not touched here.
        /// </summary>
        void menuClear_Clicked(object sender, EventArgs e)
        {
            rightClickedItem.txtValue.SetValue(string.Empty);
            rightClickedItem.SelectionRectangle.Visibility = Visibility.Collapsed;
        }

        #endregion
        #region Web Service Binding

        /// <summary>
        /// Builds a binding for the field service. 2147483647 is int.MaxValue, so buffer and
        /// message size limits are as high as the type allows. The timeouts are 59, 53, 30 and 21
        /// minutes. The finally runs after the return value is taken, so callers still get the
        /// binding.
        /// </summary>
        internal static System.ServiceModel.BasicHttpBinding GetWebServiceBinding(System.ServiceModel.BasicHttpSecurityMode securityMode)
        {
            System.ServiceModel.BasicHttpBinding serviceBasicHttpBinding = new System.ServiceModel.BasicHttpBinding(securityMode);
            try
            {
                serviceBasicHttpBinding.MaxBufferSize = 2147483647;
                serviceBasicHttpBinding.MaxReceivedMessageSize = 2147483647L;
                serviceBasicHttpBinding.CloseTimeout = new System.TimeSpan(0, 59, 0);
                serviceBasicHttpBinding.OpenTimeout = new System.TimeSpan(0, 53, 0);
                serviceBasicHttpBinding.ReceiveTimeout = new System.TimeSpan(0, 30, 0);
                serviceBasicHttpBinding.SendTimeout = new System.TimeSpan(0, 21, 0);
                serviceBasicHttpBinding.Security.Mode = securityMode;
                return serviceBasicHttpBinding;
            }
            finally
            {
                if (serviceBasicHttpBinding != null)
                {
                    serviceBasicHttpBinding = null;
                }
            }
        }

        #endregion

        #region Tree Event Handlers

        /// <summary>
        /// Enter in the tree advances the wizard, which needs SetWizardContainer to have run.
        /// </summary>
        private void SiteTree_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }
        #endregion

        #region IDragDrop Members

        /// <summary>
        /// Drag over is passed to SiteTree; leave and drop do nothing on this page.
        /// </summary>
        public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            return SiteTree.OnDragOver(dragData, e);
        }

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {
            
        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {
        }

        
        #endregion
        #region IEventWizardControl Members

        /// <summary>
        /// The host is called back at once, while the field request may still be outstanding.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // call the host at this point
            onInitializationCompleted(this);
        }

        public void SetPages(List<IWizardControl> eventWizardPages)
        {        }

        #endregion

        #region IWizardControl Members

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public string ContextBrowserType
        {
            get { return "Wizards";  }
        }

        public void SetDragPanel(Panel panel)
        {
            
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
            set { }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        /// <summary>
        /// Always returns the origin, and the setter ignores its value.
        /// </summary>
        public Point Location
        {
            get { return new Point(); }
            set { }
        }

        /// <summary>
        /// Only sets the flag that silences later error messages.
        /// </summary>
        public void OnClose()
        {
            windowClosed = true;
        }

        #endregion
    }
}
