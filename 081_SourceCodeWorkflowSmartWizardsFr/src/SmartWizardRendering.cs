/*
 * Loads a wizard layout from XML (a template folder or a string) and uses it to build WPF page
 * content, run page lifecycle actions and keep SmartObject item references in step with the user's
 * input. A load method must succeed before any other member runs, because they all query the
 * layout through `_xpathnavigator`. `getPages` fills `_actionMappings`, which the four page
 * handlers then read. `RenderWizard` builds each page's controls into `_controls`, a store shared
 * across pages that later lookups use by name. `EnsureRuntimeItemReferences` walks the runtime
 * steps and creates, updates or deletes references through an `SOItemReferenceManager`, then
 * writes its XML back to `ItemReferencesXmlField`.
 */
namespace SourceCode.Workflow.SmartWizards.Framework
{
	using SourceCode.Workflow.WizardFramework;
	using SourceCode.HostClientAPI;
	using SourceCode.Hosting.Client.BaseAPI;
	using SourceCode.SmartObjects.Client;
	using SourceCode.Workflow.WizardFramework.Controls;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Threading;
	using System.Xml;
	using System.Xml.Linq;
	using System.Xml.XPath;
	using SourceCode.Configuration;
	using System.Text.RegularExpressions;

	using SourceCode.Workflow.Authoring;
	using SourceCode.SmartObjects.Management;
	using System.Runtime.Remoting.Messaging;
    using SourceCode.Framework;
    using SourceCode.Workflow.ItemReferences.SmartObjectItem;
    using SourceCode.Workflow.ItemReferences.Base;
    using SourceCode.Workflow.Design;

	public sealed partial class SmartWizardRendering : IDisposable
	{
		public event EventHandler ControlsToggled;

		#region Private fields

		private Window _parentWindow = null;
		/// <summary>
		/// Set by `RenderWizard`. The object must expose a public string property called
		/// `WizardPath`, which is read through reflection to build the header text.
		/// </summary>
		private object _context = null;
		private FileStream _filestream;
		private XPathDocument _xpathdocument;
		/// <summary>
		/// Null until a load succeeds. `RenderWizard` checks it, while `getPages` and
		/// `EnsureRuntimeItemReferences` use it without checking, so a wizard must be loaded before
		/// they are called.
		/// </summary>
		private XPathNavigator _xpathnavigator;
		/// <summary>
		/// Holds the inner XML of the loaded document's root navigator; it is refreshed on every
		/// successful load.
		/// </summary>
		public string _wizardXML; 
		private bool _disposed;
		private bool _disposing;

		private bool _authErrorThrown;
		private bool _errorOccured;
		/// <summary>
		/// Taken from the `IsForEach` attribute of the root `SmartWizard` element during a file
		/// load; it stays false when the attribute is missing or does not parse as a boolean.
		/// </summary>
		public bool isForEach;

		private bool _isHandlingBreadcrumb;
		private bool _hasFiredSelectionChangedOnComboBox;

		private FrameworkElement listControl;
		/// <summary>
		/// Read at the end of `RenderWizard`: while false, the current page's busy indicator is
		/// cleared there.
		/// </summary>
		private bool _invokedSmartObject = false;
		/// <summary>
		/// Indicates if change events has to be disabled
		/// </summary>
		private bool _isChangeEventDisabled;

		private XmlField _itemReferencesXmlField;

		#endregion

		private bool _mustCompleteAllPages;

		#region Public methods

		#region Load Wizard functions

		/// <summary>
		/// Returns true once the layout is parsed and the `IsForEach` flag is read. Any failure is
		/// raised again as a plain `Exception`, so callers cannot tell an I/O error from other
		/// errors by exception type.
		/// </summary>
		public bool LoadWizardFromFile(string WizardFilePath)
		{
			//Let's dispose first and recreate the objects
			Dispose();
			// A `redirect.txt` file in the folder sends the load to a sibling folder. For example,
			// "X\DesignTemplates\A" whose `redirect.txt` holds "B" becomes "X\DesignTemplates\B".
			// The file's whole text is used as the folder name.
			if (File.Exists(System.IO.Path.Combine(WizardFilePath, "redirect.txt")))
			{
				string redirectFileName = System.IO.File.ReadAllText(System.IO.Path.Combine(WizardFilePath, "redirect.txt"));
				WizardFilePath = System.IO.Path.Combine(WizardFilePath.Substring(0, WizardFilePath.LastIndexOf('\\')), redirectFileName);
			}
			// The path is moved under the configuration folder before the file name is appended,
			// so the actual file is read from there and not from the folder passed in.
			_wizardpath = createWizardPath(WizardFilePath);
			string fullWizardFilePath = System.IO.Path.Combine(_wizardpath, _wizardfilename);

			// Cleared after the `Dispose` call at the top, so the reloaded instance is no longer
			// marked as disposed.
			_disposed = false;
			// Use try/catch here too.
			try
			{
				// The stream stays open after loading. RenderWizard treats a non-null
				// _xpathnavigator as proof that a wizard is loaded.
				_filestream = new FileStream(fullWizardFilePath,
				  FileMode.Open);

				_xpathdocument = new XPathDocument(_filestream);
				_xpathnavigator = _xpathdocument.CreateNavigator();

				_wizardXML = _xpathnavigator.InnerXml;

                if (_xpathnavigator != null)
                {
                    var wizardNode = _xpathnavigator.SelectSingleNode("SmartWizard");
                    // `Boolean.TryParse` accepts "true" or "false" in any case. On any other text
                    // it writes false, so "yes" leaves `isForEach` false.
                    string attributeValue = wizardNode.GetAttribute("IsForEach", string.Empty);
                    if (!String.IsNullOrEmpty(attributeValue))
                    {
                        Boolean.TryParse(attributeValue, out isForEach);
                    }
                    return true;
                }

				return false;
			}
			catch (XmlException ex)
			{
				// XML parse errors are reported through the `LayoutXmlError` resource format with
				// the parser's message inserted.
				throw new Exception(String.Format(Resource.LayoutXmlError, ex.Message));
			}
			catch (Exception e)
			{
				// Only the message is kept, and the original exception type and stack trace are
				// lost.
				throw new Exception(e.Message);
			}
		}

		/// <summary>
		/// The incoming path must contain "\DesignTemplates": everything from its last occurrence
		/// onward is kept and the rest is replaced by the configuration folder. For example,
		/// "D:\Src\DesignTemplates\MyWiz" becomes ConfigurationFolder + "\DesignTemplates\MyWiz".
		/// If the marker is absent, `LastIndexOf` returns -1 and `Substring` throws.
		/// </summary>
		public string createWizardPath(string wizardPath)
		{
			var appDataPath = ConfigurationManager.ConfigurationFolder;
			string foldername = wizardPath.Substring(wizardPath.LastIndexOf("\\DesignTemplates"));
			wizardPath = appDataPath + foldername;
			return wizardPath;
		}

		/// <summary>
		/// Same outcome as a file load, but the markup comes from a string and the `IsForEach` flag
		/// is not read. A null or empty string returns false after the previous state has already
		/// been disposed.
		/// </summary>
		public bool LoadWizardFromXml(string wizardXml)
		{
			//Let's dispose first and recreate the objects
			Dispose();
			_disposed = false;
			if (!string.IsNullOrEmpty(wizardXml))
			{
				// The string is parsed directly as text, so an encoding named in its declaration
				// is not applied. This path never sets _filestream; RenderWizard only needs the
				// navigator.
				using (var reader = new StringReader(wizardXml))
				{
					_xpathdocument = new XPathDocument(reader);
					_xpathnavigator = _xpathdocument.CreateNavigator();
					_wizardXML = _xpathnavigator.InnerXml;
					return _xpathnavigator != null;
				}
			}
			else
			{
				return false;
			}
		}

		public List<string> getPages()
		{
			List<string> pg = new List<string>();
			XPathNodeIterator wizardPages;
			// The wildcard matches every child element of `WizardPages` whatever its tag, while
			// `RenderWizard` looks pages up only as `WizardPage` elements.
			string xpath = "/SmartWizard/WizardPages/*";
			wizardPages = _xpathnavigator.Select(xpath);
			while (wizardPages.MoveNext())
			{
				// Page names come back in document order. A page without a `Name` attribute adds
				// an empty string and action keys such as "_load".
				string pageName = wizardPages.Current.GetAttribute("Name", "");
				pg.Add(pageName);

				string initialLoadAction = wizardPages.Current.GetAttribute("Load", "");
				if (!string.IsNullOrEmpty(initialLoadAction))
				{
				    // Keys are the page name plus a fixed suffix ("_load", "_unload", "_activate",
				    // "_deactivate"); the four page handlers rebuild exactly these keys to find
				    // the action to run.
				    _actionMappings.Add(pageName + "_load", initialLoadAction);
				}

				string initialUnloadAction = wizardPages.Current.GetAttribute("Unload", "");
				if (!string.IsNullOrEmpty(initialUnloadAction))
				{
				    _actionMappings.Add(pageName + "_unload", initialUnloadAction);
				}

				string activateAction = wizardPages.Current.GetAttribute("Activate", "");
				if (!string.IsNullOrEmpty(activateAction))
				{
					_actionMappings.Add(pageName + "_activate", activateAction);
				}

				string deactivateAction = wizardPages.Current.GetAttribute("Deactivate", "");
				if (!string.IsNullOrEmpty(deactivateAction))
				{
					_actionMappings.Add(pageName + "_deactivate", deactivateAction);
				}
			}
			return pg;
		}

		#endregion

		/// <summary>
		/// Shows one page: it sets the header and footer text, reports whether the info bar should
		/// show, and places the page's grid in the `cntBody` control. It returns true whenever it
		/// returns. The template must contain controls named `lblWizardHeader`,
		/// `txbWelcomePageFooterDescription` and `cntBody`, and the page must have `Header` and
		/// `Footer` nodes.
		/// </summary>
		public bool RenderWizard(System.Windows.Controls.ContentControl mainwindow, Window parentWindow, object context, string pageName, SourceCode.Framework.PersistableObjectDictionary<K2Field> previouslySavedValues, out bool displayInfoBar)
		{
			_parentWindow = parentWindow;
			_context = context;
			// The page name goes inside a single-quoted XPath literal, so a name containing an
			// apostrophe makes the expression fail to parse.
			string page = "/SmartWizard/WizardPages/WizardPage[@Name='" + pageName + "']";
			string wizardHeader = page + "/Header";
			string wizardFooter = page + "/Footer";
			string wizardBody = page + "/Body/*";
			Label lblWizardHeader;
			TextBlock txbWelcomePageFooterDescription;
			ContentControl cntBody;
			lblWizardHeader = ((Label)(mainwindow.FindName("lblWizardHeader")));
			txbWelcomePageFooterDescription = ((TextBlock)(mainwindow.FindName("txbWelcomePageFooterDescription")));
			cntBody = ((ContentControl)(mainwindow.FindName("cntBody")));
			if (_xpathnavigator == null)
				throw new Exception("Wizard File Not Loaded..");
			//wizardHeader
			XPathNavigator headerNavigator = _xpathnavigator.SelectSingleNode(wizardHeader);
			String txtTitle = headerNavigator.GetAttribute("Text", String.Empty);
			string PNGFileName = headerNavigator.GetAttribute("PNGFileName", String.Empty);
			// Only the last path segment of `WizardPath` is kept. For example,
			// "C:\T\DesignTemplates\Approve" gives "Approve", and the header reads "Approve - "
			// plus the header's `Text` attribute.
			String wizardName = (String)this._context.GetType().GetProperty("WizardPath").GetValue(this._context, null);
			while (wizardName.Contains("\\"))
				wizardName = wizardName.Substring(wizardName.LastIndexOf('\\') + 1);
			lblWizardHeader.Content = wizardName + " - " + txtTitle;
			//wizardFooter
			string txtFooter = _xpathnavigator.SelectSingleNode(wizardFooter).GetAttribute("Text", String.Empty);
			txbWelcomePageFooterDescription.Text = txtFooter;

            // Display or hide the info bar
            XPathNavigator pageNav = _xpathnavigator.SelectSingleNode(page);
            string strDisplayInfoBar = pageNav.GetAttribute("DisplayInfoBar", String.Empty);
            // Defaults to showing the bar when the attribute is absent. A present value that does
            // not parse, such as "on", makes `TryParse` write false and hides the bar.
            bool bDisplayInfoBar = true;
            if (!String.IsNullOrEmpty(strDisplayInfoBar))
            {
                Boolean.TryParse(strDisplayInfoBar, out bDisplayInfoBar);
            }
            displayInfoBar = bDisplayInfoBar;

            // A grid stored in `gridPages` under this page name is reused as it is, so no controls
            // are created again and toggles are not processed again.
            if (gridPages.ContainsKey(pageName))
            {
                cntBody.Content = gridPages[pageName];
            }
            else
            {
                Grid grid = new Grid();
                grid.Name = pageName;

                Dictionary<K2Toggle, XPathNavigator> dctCtrlNav = new Dictionary<K2Toggle, XPathNavigator>();

                // Each direct child of the page's `Body` element becomes one control. Children for
                // which the factory returns null are skipped.
                XPathNodeIterator xpathNodeResults = _xpathnavigator.Select(wizardBody);
                while (xpathNodeResults.MoveNext())
                {
                    FrameworkElement fw = this.CreateControlFromXPathNavigator(xpathNodeResults.Current);

                    if (fw != null)
                    {
                        // The navigator is cloned because the iterator's `Current` moves on the
                        // next `MoveNext`, and the toggle is wired only after all controls of the
                        // page exist.
                        if (fw is K2Toggle)
                            dctCtrlNav.Add(fw as K2Toggle, (XPathNavigator)xpathNodeResults.Current.Clone());

                        //Adding a new control
                        if (!_controls.ContainsKey(fw.Name))
                        {
                            _controls.Add(fw.Name, fw);
                        }
                        else
                        {
                            // A control whose name is already registered, for example from an
                            // earlier page, is replaced by the registered instance, so the same
                            // element and its state are what gets added to this grid.
                            fw = _controls[fw.Name];
                        }

                        Grid validationLineGrid = null;
                        bool validationLineRequired = false;
                        // A red marker for required fields is drawn only for control types outside
                        // the listed ones, and only when `Required` parses as true.
                        string strRequired = GetControlAttribute(fw, "Required");
                        if (
                            fw.GetType() != typeof(ListBox) &&
                            fw.GetType() != typeof(SourceCode.Workflow.WizardFramework.Controls.K2Grid) &&
                            fw.GetType() != typeof(K2ReferenceList) &&
                            fw.GetType() != typeof(SourceCode.Workflow.WizardFramework.Controls.K2TextBoxEx) &&
                            fw.GetType() != typeof(SourceCode.Workflow.WizardFramework.Controls.K2TextBox) &&
                            fw.GetType() != typeof(SourceCode.Workflow.WizardFramework.Controls.K2ComboBox) &&
                            fw.GetType() != typeof(SourceCode.Workflow.WizardFramework.Controls.BreadCrumb) &&
                            fw.GetType() != typeof(SourceCode.Workflow.WizardFramework.Controls.K2ReferencesComboBox) &&
                            fw.GetType() != typeof(SourceCode.Workflow.WizardFramework.Controls.JalteTecObjectPicker) &&
                            fw.GetType() != typeof(SourceCode.Workflow.WizardFramework.Controls.ModalDialog) &&
                            strRequired.Length > 0 &&
                            Boolean.TryParse(strRequired, out validationLineRequired))
                        {
                            if (validationLineRequired)
                            {
                                // A 5×24 bar in the colour ARGB(255,181,46,52). It sits 6 units to
                                // the left of the control and 1 unit lower on a `Canvas`, or at
                                // the control's left margin minus 6 inside a grid.
                                validationLineGrid = new Grid()
                                {
                                    Background = new SolidColorBrush(Color.FromArgb(255, 181, 46, 52)),
                                    Width = 5,
                                    Height = 24,
                                    Margin = new Thickness(fw.Margin.Left - System.Convert.ToDouble(6), fw.Margin.Top, 0, 0),
                                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                                };

                                Canvas.SetLeft(validationLineGrid, Canvas.GetLeft(fw) - 6);
                                Canvas.SetTop(validationLineGrid, Canvas.GetTop(fw) + 1);
                            }
                        }
                        // The marker is added after the control, so it follows the control in the
                        // grid's child order.
                        grid.Children.Add(fw);
                        if (validationLineGrid != null)
                        {
                            grid.Children.Add(validationLineGrid);
                        }
                    }
                }

                // Adding labels that contains IR information when not defined on the layout.
                foreach (string previouslySavedValue in previouslySavedValues.Keys)
                {
                    // Saved item-reference names and display names with no control on the layout
                    // get a Label that is registered but never added to the grid. Later lookups by
                    // name in `_controls` can then still read the saved text.
                    if (!_controls.ContainsKey(previouslySavedValue))
                    {
                        if (previouslySavedValue.EndsWith("_ItemRefSystemName") || previouslySavedValue.EndsWith("_ItemRefDisplayName"))
                        {
                            // Each saved value under these two suffixes must be a `K2FieldPart`,
                            // or the cast throws.
                            _controls.Add(previouslySavedValue, new Label() { Content = ((K2FieldPart)previouslySavedValues[previouslySavedValue]).Text, Name = previouslySavedValue });
                        }
                    }
                }

                //We now process the toggles
                foreach (KeyValuePair<K2Toggle, XPathNavigator> k2ToggleXPathNavigatorPair in dctCtrlNav)
                {
                    // Initial controls are processed before toggle controls. A control named in
                    // both lists ends up collapsed, because the second call sets visibility last.
                    ProcessToggleButtonInitialControls(k2ToggleXPathNavigatorPair.Key, k2ToggleXPathNavigatorPair.Value);
                    ProcessToggleButtonToggleControls(k2ToggleXPathNavigatorPair.Key, k2ToggleXPathNavigatorPair.Value);
                }

                dctCtrlNav.Clear();
                cntBody.Content = grid;
            }

			// `_wizardpages` is indexed by `_currentPageName` and not by `pageName`, so that field
			// must already name a registered page.
			if (!this._invokedSmartObject)
				((ISmartWizardPage)_wizardpages[_currentPageName]).onBusyChanged(false, "");
            
			return true;

		}

		/// <summary>
		/// Reads names written as "{Name}" from InitialControls, makes those controls visible and
		/// adds them to the toggle's initial set. Each "{Name}" is matched on its own.
		/// </summary>
		private void ProcessToggleButtonInitialControls(K2Toggle k2Toggle, XPathNavigator xPathNavigator)
		{
			string controlNameRegEx = @"{(\w*)}";
			string toggleControlsContent = xPathNavigator.GetAttribute("InitialControls", "");
			// For example, InitialControls="{txtA}{txtB}" yields the names txtA and txtB. Text
			// outside braces is ignored, and names must consist of word characters only.
			foreach (Match match in Regex.Matches(toggleControlsContent, controlNameRegEx))
			{
                FrameworkElement fw = _controls[match.Groups[1].Value];
                if (fw != null)
                {
                    k2Toggle.InitialControls.Add(fw);
                    fw.Visibility = Visibility.Visible;
                }
			}
		}

		/// <summary>
		/// Reads names written as "{Name}" from `ToggleControls`, adds each control to the toggle's
		/// toggle set and collapses it until the toggle shows it.
		/// </summary>
		private void ProcessToggleButtonToggleControls(K2Toggle k2Toggle, XPathNavigator xPathNavigator)
		{
			string controlNameRegEx = @"{(\w*)}";
			string toggleControlsContent = xPathNavigator.GetAttribute("ToggleControls", "");
			foreach (Match match in Regex.Matches(toggleControlsContent, controlNameRegEx))
			{
                FrameworkElement fw = _controls[match.Groups[1].Value];
                if (fw != null)
                {
                    k2Toggle.ToggleControls.Add(fw);
                    fw.Visibility = Visibility.Collapsed;
                    // Collapsed toggle controls are recorded in both ignore collections, once as
                    // the element and once by name.
                    _untoggledControlsToIgnore.Add(fw);
                    _untoggledControlsToIgnoreNames.Add(fw.Name);
                }
			}
		}

		/// <summary>
		/// The page handlers run the action `getPages` recorded for the page and event, through
		/// `HandleWizardEvent` with an empty argument. Nothing happens when no action was mapped.
		/// </summary>
		public void PageActivate(string pageName, Dispatcher dispatcher)
		{
			string pageActivateAction = pageName + "_activate";
			if (_actionMappings.ContainsKey(pageActivateAction))
				HandleWizardEvent(pageActivateAction, string.Empty);
		}

		public void PageDeactivate(string pageName, Dispatcher dispatcher)
		{
			string pageDeactivateAction = pageName + "_deactivate";    
			if (_actionMappings.ContainsKey(pageDeactivateAction))
                HandleWizardEvent(pageDeactivateAction, string.Empty);                
		}

		public void PageLoadHandler(string pageName, Dispatcher dispatcher)
		{
			string pageLoadAction = pageName + "_load";
			if (_actionMappings.ContainsKey(pageLoadAction))
                HandleWizardEvent(pageLoadAction, string.Empty);                
		}

		public void PageUnloadHandler(string pageName, Dispatcher dispatcher)
		{
			string pageUnloadAction = pageName + "_unload";
			if (_actionMappings.ContainsKey(pageUnloadAction))
                HandleWizardEvent(pageUnloadAction, string.Empty);                
		}
        
		/// <summary>
		/// For each runtime step, follows Step.Event → an Event of type `SmartObjectMapping` → its
		/// Target SmartObjectMapping → each Method child, and decides per method whether to save,
		/// make static or delete the item reference named by its `SaveReference` attribute. Any
		/// exception is shown on the current page, and then rethrown.
		/// </summary>
		public void EnsureRuntimeItemReferences(Dispatcher dispatcher)
		{
			// Connect to the service broker.
			SmartObjectClientServer so_server = new SmartObjectClientServer();
			try
			{
				// RUNTIME ITEM REFERENCES (Do this in peace once the form is populated, and after selection changed (for breadcrumb)
				XPathNodeIterator runtimeSmartObjectSteps = _xpathnavigator.Select("/SmartWizard/Runtime/RuntimeSteps/*");
				while (runtimeSmartObjectSteps.MoveNext())
				{
					if (runtimeSmartObjectSteps.Current != null)
					{
                        // GET THE TARGET FOR THIS STEP
                        XPathNavigator navEvent = _xpathnavigator.SelectSingleNode("/SmartWizard/Events/Event[@Type='SmartObjectMapping' and @Name='" + runtimeSmartObjectSteps.Current.GetAttribute("Event", string.Empty) + "']");
                        // A step whose event name matches no `SmartObjectMapping` event is
                        // skipped, as is an event whose target mapping does not exist.
                        if (navEvent != null)
                        {
                            XPathNavigator navSmartObjectEvent = _xpathnavigator.SelectSingleNode("/SmartWizard/SmartObjectMappings/SmartObjectMapping[@Name='" + navEvent.GetAttribute("Target", string.Empty) + "']");

                            // GET THE ACTIONS FROM THE SmartObject
                            if (navSmartObjectEvent != null)
                            {
                                XPathNodeIterator nodeActions = navSmartObjectEvent.Select("Method");
                                while (nodeActions.MoveNext())
                                {
                                    // Execute the action and save the output
                                    XPathNavigator navActionEvent = nodeActions.Current;
                                    // `Execute` holds a comma-separated list of condition names,
                                    // with empty entries dropped. An empty list leaves
                                    // `mustExecute` true, so the method runs.
                                    List<string> executeNames = new List<string>(navActionEvent.GetAttribute("Execute", string.Empty).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
                                    bool mustExecute = true;
                                    foreach (string executeName in executeNames)
                                    {
                                        // The previous result is passed in and the loop stops at
                                        // the first false, so every listed condition has to pass.
                                        mustExecute = CheckIfMethodMustExecute(executeName, mustExecute, dispatcher);
                                        if (!mustExecute)
                                        {
                                            break;
                                        }
                                    }

                                    
                                    if (mustExecute)
                                    {
                                        // Process the LoadReference attribute
                                        string loadReferenceName = string.Empty;
                                        string loadReferenceValue = navActionEvent.GetAttribute("LoadReference", string.Empty);
                                        // Called with true, the resolver's result is treated as a
                                        // value. Elsewhere in this method the result of a false
                                        // call is tested as a key of `_controls`, that is, as a
                                        // control name.
                                        loadReferenceValue = ResolveTokenizedControlName(loadReferenceValue, true, dispatcher);
                            
                                        string itemReferencesType = string.Empty;
                                        // The current item-references XML is parsed once per
                                        // method. It is passed to the SmartObject resolution below
                                        // so that conditions can be judged against what was
                                        // already saved.
                                        XElement itemReferencesXmlElement = XElement.Parse(this.ItemReferencesXmlField.Value);
                                        if (!string.IsNullOrEmpty(loadReferenceValue))
                                        {
                                            // Maps the resolved load reference to its system name;
                                            // this name is passed into the SmartObject path
                                            // resolution below.
                                            loadReferenceName = ResolveReferenceSystemName(loadReferenceValue, dispatcher);
                                        }
                                        
                                        string soPath = navSmartObjectEvent.GetAttribute("SmartObject", string.Empty);

                                        // implement condition for the current smartobject based on what was saved on the references
                                        List<string> conditions = new List<string>();
                                        // `SmartObject` may list comma-separated candidates, and
                                        // the first one that resolves to a non-empty path wins.
                                        // For example, "A,B" where A resolves to "" and B to
                                        // "Orders" gives "Orders". The split list is built before
                                        // the loop, so reassigning `soPath` does not change the
                                        // iteration.
                                        foreach (string conditionPairs in soPath.Split(new char[] {','}).ToList())
                                        {
                                            try
                                            {
                                                soPath = ResolveTokenizedControlName(conditionPairs, true, dispatcher, loadReferenceName, itemReferencesXmlElement, true);
                                                if (!String.IsNullOrEmpty(soPath))
                                                {
                                                    break;
                                                }
                                            }
                                            catch
                                            {
                                                // A candidate that throws while resolving counts as
                                                // empty, and the next candidate is tried.
                                                soPath = string.Empty;
                                            }
                                        }

                                        string saveReferenceName;

                                        // PROCESS THE SmartObject
                                        // Process the SaveReference attribute
                                        saveReferenceName = navActionEvent.GetAttribute("SaveReference", string.Empty);
                                        // Methods without a `SaveReference` produce no reference
                                        // and are skipped.
                                        if (!String.IsNullOrEmpty(saveReferenceName))
                                        {
                                            // ENSURE THE REFERENCE HAS BEEN SELECTED
                                            XPathNavigator navReferenceControl = _xpathnavigator.SelectSingleNode("/SmartWizard/References/Reference[@Name='" + saveReferenceName + "']");
                                            // `StaticReference` is compared to "true" without
                                            // regard to case. A static reference, or an empty
                                            // SmartObject path, takes the default-load branch
                                            // further down.
                                            bool staticReference = string.Compare(navReferenceControl.GetAttribute("StaticReference", string.Empty), "true", true) == 0;
                                            // ALLOW FOR DATA SELECTION FROM STATIC REFERENCE
                                            if (!String.IsNullOrEmpty(soPath) && !staticReference)
                                            {
                                                // Process the ApplyRegularExpression attribute
                                                string applyRegExValue = navActionEvent.GetAttribute("ApplyRegularExpression", string.Empty);
                                                applyRegExValue = ResolveTokenizedControlName(applyRegExValue, false, dispatcher);
                                                if (!String.IsNullOrEmpty(applyRegExValue))
                                                {
                                                    // Every match of the resolved pattern is removed
                                                    // from the path. For example, the pattern "\s" turns
                                                    // "My SO" into "MySO".
                                                    soPath = Regex.Replace(soPath, applyRegExValue, "");
                                                }

                                                saveReferenceName = navActionEvent.GetAttribute("SaveReference", string.Empty);

                                                string saveReferenceDisplayName_Key = navActionEvent.GetAttribute("Name", string.Empty);
                                                saveReferenceDisplayName_Key = ResolveTokenizedControlName(saveReferenceDisplayName_Key, true, dispatcher);

                                                string saveReferenceTypeName_Key = navActionEvent.GetAttribute("Type", string.Empty);
                                                saveReferenceTypeName_Key = ResolveTokenizedControlName(saveReferenceTypeName_Key, true, dispatcher);

                                                // Process the SaveReference attribute
                                                navReferenceControl = _xpathnavigator.SelectSingleNode("/SmartWizard/References/Reference[@Name='" + saveReferenceName + "']");
                                                // The reference's `SystemName` attribute is a token.
                                                // Resolved as a name it must be a registered
                                                // control, and resolved as a value it must be
                                                // non-empty before any connection is opened.
                                                string saveReferenceSystemName_Key = navReferenceControl != null ? navReferenceControl.GetAttribute("SystemName", string.Empty) : string.Empty;
                                                string saveReferenceSystemName_ControlName = ResolveTokenizedControlName(saveReferenceSystemName_Key , false, dispatcher);
                                                if (!string.IsNullOrEmpty(saveReferenceSystemName_ControlName) && _controls.ContainsKey(saveReferenceSystemName_ControlName))
                                                {
                                                    string saveReferenceSystemName = ResolveTokenizedControlName(saveReferenceSystemName_Key, true, dispatcher);
                                                    if (!string.IsNullOrEmpty(saveReferenceSystemName))
                                                    {
                                                        // A fresh connection is opened for each qualifying
                                                        // method. The `using` block disposes it when the
                                                        // block ends, including on exceptions.
                                                        string connectionString = CreateSOConnection();

                                                        so_server.CreateConnection();
                                                        so_server.Connection.Open(connectionString);
                                                        using (so_server.Connection)
                                                        {
                                                            if (!String.IsNullOrEmpty(soPath))
                                                            {
                                                                // The SmartObject is loaded by the resolved path and
                                                                // passed to `savereference` for the save.
                                                                using (SmartObject so_articles = so_server.GetSmartObject(soPath))
                                                                {
                                                                    bool mustCreateItemReference = true;
                                                                    string textControlName = string.Empty;

                                                                    bool mustDeleteItemReference = false;

                                                                    string referenceControlName = ResolveTokenizedControlName(saveReferenceSystemName_Key, false, dispatcher);
                                                                    if (navReferenceControl != null)
                                                                    {
                                                                        textControlName = navReferenceControl.GetAttribute("SystemName", string.Empty);
                                                                        
                                                                        // The control's state is read only when it is on the
                                                                        // current page; otherwise `mustCreateItemReference`
                                                                        // becomes false and the reference is left untouched.
                                                                        if (!string.IsNullOrEmpty(textControlName) && controlOnCurrentPage(textControlName, dispatcher))
                                                                        {
                                                                            // The flags are read on the dispatcher's thread.
                                                                            // `Invoke` is synchronous, so they are set before
                                                                            // the checks below read them.
                                                                            dispatcher.Invoke(new Action(() =>
                                                                            {
                                                                                if (_controls.ContainsKey(ResolveTokenizedControlName(textControlName, false, dispatcher)))
                                                                                {
                                                                                    FrameworkElement fw = _controls[ResolveTokenizedControlName(textControlName, false, dispatcher)];

                                                                                    mustCreateItemReference = fw.IsEnabled;
                                                                                    mustDeleteItemReference = fw.Visibility == System.Windows.Visibility.Collapsed;
                                                                                }
                                                                            }));
                                                                        }
                                                                        else
                                                                        {
                                                                            mustCreateItemReference = false;
                                                                        }
                                                                    }

                                                                    // Deletion wins over creation: a collapsed control
                                                                    // removes the reference, blanks the control and
                                                                    // blanks any saved value under that name. An
                                                                    // enabled, visible control saves the reference.
                                                                    if (mustDeleteItemReference)
                                                                    {
                                                                        string ctrlName = ResolveTokenizedControlName(textControlName, false, dispatcher);

                                                                        deleteItemReference(saveReferenceName, dispatcher);
                                                                        setControlValue(ctrlName, "", string.Empty, dispatcher);
                                                                        if (savedValues.ContainsKey(ctrlName))
                                                                        {
                                                                            savedValues[ctrlName] = String.Empty;
                                                                        }
                                                                    }
                                                                    else if (mustCreateItemReference && !string.IsNullOrEmpty(saveReferenceSystemName))
                                                                    {
                                                                        savereference(saveReferenceName, dispatcher, soPath, connectionString, saveReferenceDisplayName_Key, so_articles, navReferenceControl, saveReferenceTypeName_Key);
                                                                    }
                                                                    
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {

                                                // STATIC REFERENCING (DEFAULT LOAD)
                                                if (!String.IsNullOrEmpty(navActionEvent.GetAttribute("SaveReference", string.Empty)))
                                                {
                                                    // Default-load branch: the reference's `DefaultLoad`
                                                    // element supplies the display name and type, and
                                                    // overrides the `Name` and `Type` taken from the
                                                    // method.
                                                    XPathNavigator defaultLoadNavigator = _xpathnavigator.SelectSingleNode("/SmartWizard/References/Reference[@Name='" + saveReferenceName + "']/DefaultLoad");

                                                    // processed defererence name
                                                    string saveReferenceSystemName_Key = navReferenceControl != null ? navReferenceControl.GetAttribute("SystemName", string.Empty) : string.Empty;
                                                    string saveReferenceSystemName_ControlName = ResolveTokenizedControlName(saveReferenceSystemName_Key, false, dispatcher);
                                                    if (!string.IsNullOrEmpty(saveReferenceSystemName_ControlName)
                                                        && _controls.ContainsKey(saveReferenceSystemName_ControlName)
                                                        && !string.IsNullOrEmpty(ResolveTokenizedControlName(saveReferenceSystemName_Key, true, dispatcher)))
                                                    {
                                                        string saveReferenceDisplayName = navActionEvent.GetAttribute("Name", string.Empty);
                                                        string saveReferenceTypeName = navActionEvent.GetAttribute("Type", string.Empty);

                                                        bool mustCreateItemReference = true;
                                                        bool mustDeleteItemReference = false;
                                                        string textControlName = string.Empty;

                                                        string referenceDisplayControlName = ResolveTokenizedControlName(saveReferenceSystemName_Key, false, dispatcher);
                                                        if (navReferenceControl != null)
                                                        {
                                                            textControlName = navReferenceControl.GetAttribute("SystemName", string.Empty);

                                                            saveReferenceDisplayName = defaultLoadNavigator.GetAttribute("Name", string.Empty);
                                                            saveReferenceDisplayName = ResolveTokenizedControlName(saveReferenceDisplayName, true, dispatcher);

                                                            saveReferenceTypeName = defaultLoadNavigator.GetAttribute("Type", string.Empty);
                                                            saveReferenceTypeName = ResolveTokenizedControlName(saveReferenceTypeName, true, dispatcher);

                                                            if (!string.IsNullOrEmpty(textControlName))
                                                            {
                                                                // Unlike the dynamic branch, this visibility check
                                                                // does not require the control to be on the current
                                                                // page.
                                                                dispatcher.Invoke(new Action(() =>
                                                                {
                                                                    if (_controls.ContainsKey(ResolveTokenizedControlName(textControlName, false, dispatcher)))
                                                                    {
                                                                        FrameworkElement fw = _controls[ResolveTokenizedControlName(textControlName, false, dispatcher)];

                                                                        mustCreateItemReference = fw.IsEnabled;
                                                                        mustDeleteItemReference = fw.Visibility == System.Windows.Visibility.Collapsed;
                                                                    }
                                                                }));
                                                            }
                                                        }

                                                        if (mustDeleteItemReference)
                                                        {
                                                            string ctrlName = ResolveTokenizedControlName(textControlName, false, dispatcher);
                                                            
                                                            deleteItemReference(saveReferenceName, dispatcher);
                                                            setControlValue(ctrlName, "", string.Empty, dispatcher);
                                                            if (savedValues.ContainsKey(ctrlName))
                                                            {
                                                                savedValues[ctrlName] = String.Empty;
                                                            }                                                            
                                                        }
                                                        else if (mustCreateItemReference)
                                                        {
                                                            // Static references store fixed settings through
                                                            // `saveStaticeference`. Other references are saved
                                                            // without a connection string or a loaded
                                                            // SmartObject.
                                                            if (staticReference)
                                                            {
                                                                saveStaticeference(saveReferenceName, dispatcher, navReferenceControl);
                                                            }
                                                            else
                                                            {
                                                                savereference(saveReferenceName, dispatcher, soPath, string.Empty, saveReferenceDisplayName, null, navReferenceControl, saveReferenceTypeName);
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The error is reported and the busy indicator cleared on the UI thread only when
				// a current page is set; the bare `throw` then rethrows with the original stack
				// trace.
				if (!string.IsNullOrEmpty(this._currentPageName))
				{
					dispatcher.Invoke(
					new Action(() =>
					{
						(_wizardpages[_currentPageName] as ISmartWizardPage).ThrowError(ex.Message);
						(_wizardpages[_currentPageName] as ISmartWizardPage).onBusyChanged(false, "");
					})
					);
				}
				throw;
			}
		}

		/// <summary>
		/// Deletes a specific item reference.
		/// </summary>
		/// <param name="saveReferenceName"></param>
		/// <param name="dispatcher"></param>
		private void deleteItemReference(string saveReferenceName, Dispatcher dispatcher)
		{
            // The manager works on a copy of the field's XML, and its changes take effect only
            // when `ItemReferencesXml` is written back at the end.
            SOItemReferenceManager refManager = new SOItemReferenceManager(this.ItemReferencesXmlField.Value);
            string saveReferenceSystemName = string.Empty;

            saveReferenceSystemName = ResolveReferenceSystemName(saveReferenceName, dispatcher);
            if (!string.IsNullOrEmpty(saveReferenceSystemName) && refManager.ItemReferenceExists(saveReferenceSystemName))
            {
                refManager.DeleteItemReference(saveReferenceSystemName);
            }

            // The field is rewritten even when no reference was deleted.
            this.ItemReferencesXmlField.Value = refManager.ItemReferencesXml;
		}

        private void saveStaticeference(string saveReferenceName, Dispatcher dispatcher, XPathNavigator refNav)
        {
            // Creates or updates the reference under its resolved system name, with the display
            // name falling back to the system name. It then stores one static property setting
            // taken from the reference's `DefaultLoad`.
            SOItemReferenceManager refManager = new SOItemReferenceManager(this.ItemReferencesXmlField.Value);
            string saveReferenceSystemName = string.Empty;
            string saveReferenceDisplayName = string.Empty;

            saveReferenceSystemName = ResolveReferenceSystemName(saveReferenceName, dispatcher);
            saveReferenceDisplayName = ResolveReferenceDisplayName(saveReferenceName, dispatcher);
            if (string.IsNullOrEmpty(saveReferenceDisplayName))
            {
                saveReferenceDisplayName = saveReferenceSystemName;
            }

            SOSettings defSettings = new SOSettings();
            // FOR SMARTOBJECT ITEM REFERENCES
            ItemReference currentItemReference = null;
            // With an empty system name nothing is created and `currentItemReference` stays null.
            if (!String.IsNullOrEmpty(saveReferenceSystemName))
            {
                if (!refManager.ItemReferenceExists(saveReferenceSystemName))
                {
                    refManager.CreateItemReference(saveReferenceSystemName, saveReferenceDisplayName);
                    currentItemReference = refManager.GetSmartObjectItemReference(saveReferenceSystemName);
                }
                else
                {
                    refManager.UpdateItemReference(saveReferenceSystemName, saveReferenceDisplayName);
                    currentItemReference = refManager.GetSmartObjectItemReference(saveReferenceSystemName);
                }
            }

            // `refNav` points at the `Reference` element, so the relative path below finds its
            // `DefaultLoad` properties. Only the first `Property` element is used.
            XElement defLoad = XElement.Parse(refNav.OuterXml);
            Dictionary<string, string> processedPropertyNames = new Dictionary<string, string>();

            XElement defLoadInputs = defLoad.XPathSelectElement("DefaultLoad/Properties/Property");

            if (defLoadInputs != null)
            {
                // The property's `Name` attribute is a token that resolves to a control name. A
                // name that is not registered gives a null control and takes the early-return
                // path.
                string propertyTextBoxId = ResolveTokenizedControlName(defLoadInputs.Attribute("Name").Value, false, dispatcher);
                FrameworkElement control = _controls.ContainsKey(propertyTextBoxId) ? _controls[propertyTextBoxId] : null;

                if (control is K2TextBoxEx)
                {
                    K2TextBoxEx propertyTextBox = control as K2TextBoxEx;

                    getPropertyNameForStaticReference(propertyTextBox, out _staticReferencePropertyName, out _staticReferencePropertyType);

                    // Builds `<settings><property><name/><type/><value/></property></settings>`.
                    // The value is the unresolved `Name` token, while the name and type come from
                    // the text box's field parts.
                    XElement settings = new XElement("settings");
                    XElement property = new XElement("property");
                    XElement name = new XElement("name", _staticReferencePropertyName);
                    XElement type = new XElement("type", _staticReferencePropertyType);
                    XElement value = new XElement("value", defLoadInputs.Attribute("Name").Value);

                    property.Add(name);
                    property.Add(type);
                    property.Add(value);

                    settings.Add(property);

                    defSettings = new SOSettings(settings.ToString());

                    // Marks the reference as "StaticItem" before its settings are replaced.
                    currentItemReference.Type = "StaticItem";
                    refManager.UpdateSmartObjectItemReference(currentItemReference);
                    refManager.UpdateSettings(saveReferenceSystemName, defSettings);
                }
                else
                {
                    // Returns before the write-back, so the create or update done above is not
                    // stored in `ItemReferencesXmlField`.
                    return;
                }
            } 

            // Reached when the first property was handled or when `DefaultLoad` has no `Property`
            // element. In the latter case only the create or update is stored.
            this.ItemReferencesXmlField.Value = refManager.ItemReferencesXml;
        }

        /// <summary>
        /// Starts from `Resource.StaticReferencePropertyName` with type "Text", and is overridden
        /// by the field's parts.
        /// </summary>
        private void getPropertyNameForStaticReference(K2TextBoxEx propertyTextbox, out string _staticReferencePropertyName, out string _staticReferencePropertyType)
        {
            _staticReferencePropertyName = Resource.StaticReferencePropertyName;
            _staticReferencePropertyType = "Text";

            // Each part that is not a `ValueTypePart` overwrites the name, so the last such part
            // wins and the type stays "Text".
            foreach (K2FieldPart part in ((K2TextBox)propertyTextbox).K2Field.Parts)
            {
                if (part.GetType() != typeof(ValueTypePart))
                {
                    // Keeps the text after the last dot. For example, "Customer.Details.Email"
                    // gives "Email", and text without a dot is kept whole.
                    _staticReferencePropertyName = part.Text.Split(".".ToCharArray()).Last();
                    _staticReferencePropertyType = "Text";
                }
            }
        }
		#endregion
	}
}
