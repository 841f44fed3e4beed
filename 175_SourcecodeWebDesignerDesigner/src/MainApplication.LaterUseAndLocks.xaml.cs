/*
 * Saves inline function or expression results to process data fields and saves objects for later
 * use through the framework SOAP service. It also handles the exit and maximize buttons, unlocks
 * processes with an XML HTTP request, reads share context and default category values from the
 * input XML, and locks or unlocks the canvas with an overlay. The data-field path keeps its
 * pending request in _saveObjectForLaterUseStateDF, and the later-use path keeps its pending
 * request in _saveObjectForLaterUseStateOb. Each path stores that state before any dialog or
 * asynchronous call and clears it once its callback has run. Because each state is a single field,
 * a second request started before the first finishes replaces the first one's state. The nested
 * classes hold process load arguments, time highlight removal, and load plugin content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SC = SourceCode.WebDesigner.Designer.ObjectModel;
using DMODEL = SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.FrameworkInterop;
using System.Xml;
using System.Windows.Threading;
using Sourcecode.WebDesigner.Designer.MVC;

namespace Sourcecode.WebDesigner.Designer
{
	public partial class MainApplication : UserControl, IDragDrop, IContent, IContextMenu
	{
        /// <summary>
        /// Used for the Save Result To Datafield function
        /// </summary>
        public string SaveObjectToDataFieldXml
        {
            // Reads the embedded template resource again on every get and decodes the whole stream
            // as UTF-8 text.
            get
            {
                var asm = Application.GetResourceStream(new Uri("SaveObjectResultToDataFieldXml.xml", UriKind.Relative));

                // The buffer is sized to the full stream length, so the single Read call is
                // expected to fill it in one pass.
                byte[] buffer = new byte[asm.Stream.Length];
                asm.Stream.Read(buffer, 0, (int)asm.Stream.Length);
                string test = Encoding.UTF8.GetString(buffer, 0, (int)asm.Stream.Length);

                // When the resource was saved with a byte order mark, UTF-8 decoding keeps it as
                // the character U+FEFF at index 0. Dropping it makes the returned text begin with
                // the first real character of the XML.
                if (test[0] == '\ufeff')
                {
                    return test.Substring(1);
                }
                else
                {
                    return test;
                }
            }
        }

        /// <summary>
        /// Used for the Save Result To Datafield function
        /// </summary>
        /// <param name="functionName"></param>
        /// <param name="xml"></param>
        /// <param name="returnType"></param>
        /// <param name="icon"></param>
        /// <param name="callback"></param>
        public void TrySaveObjectResultToDataField(SaveObjectsForLaterUseTypes type, ref string functionName, string xml, ref string returnType, string icon, OnFinishTrySaveObjectFunctionResultToDataField callback)
        {
            // Check FunctionName is empty or not
            if (string.IsNullOrEmpty(functionName))
            {
                // An empty name fails at once: the user sees a message and the callback gets an
                // empty string, so no data field is looked up or created.
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_SaveObjectResultToDataField_EmptyName, false);
                callback(string.Empty);
                return;
            }

            // Check ReturnType is proper or not
            if (string.IsNullOrEmpty(returnType) || returnType.ToLower() == "object" || returnType.ToLower() == "system.object")
            {
                // A missing or generic object return type cannot be stored. The message wording
                // depends on whether an inline function or an expression is being saved.
                if (type == SaveObjectsForLaterUseTypes.InlineFunction)
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_SaveObjectResultToDataField_InvalidType_InlineFunction, false);
                }
                else
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_SaveObjectResultToDataField_InvalidType_Expression, false);
                }
                // An empty string passed to the callback is the failure signal used on every
                // rejection path of this method.
                callback(string.Empty);
                return;
            }
            else
            {
                // We do not support complex type yet, so
                if (returnType != "System.Boolean" &&
                    returnType != "System.DateTime" &&
                    returnType != "System.Decimal" &&
                    returnType != "System.Double" &&
                    returnType != "System.Int32" &&
                    returnType != "System.Int64" &&
                    returnType != "System.String")
                {
                    // Any type outside the seven supported scalars falls back to text. For
                    // example, System.Single becomes System.String, and the caller sees this
                    // through the ref parameter.
                    returnType = "System.String";
                }
            }

            // Now prepare the function name
            string displayType = string.Empty;
            // After the step above, returnType is always one of the seven cases, so displayType is
            // always assigned a localized label here.
            switch (returnType)
            {
                case "System.Boolean":
                    displayType = Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboBoolean;
                    break;
                case "System.DateTime":
                    displayType = Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboDateTime;
                    break;
                case "System.Decimal":
                    displayType = Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboDecimal;
                    break;
                case "System.Double":
                    displayType = Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboDouble;
                    break;
                case "System.Int32":
                    displayType = Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboInteger;
                    break;
                case "System.Int64":
                    displayType = Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboLong;
                    break;
                case "System.String":
                    displayType = Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboString;
                    break;
            }
            
            // Every occurrence of each invalid character is removed from the name. The cleaned
            // name reaches the caller through the ref parameter.
            string invalidCharacters = SourceCode.WebDesigner.Designer.ObjectModel.MVCBaseObject.ExtensiveInvalidCharacters;
            for (int i = 0; i < invalidCharacters.Length; i ++)
            {
                char actChar = invalidCharacters[i];
                functionName = functionName.Replace(actChar.ToString(), string.Empty);
            }
            // The cleaned name is capped at 128 characters. For example, a 150-character name
            // keeps its first 128 characters.
            if (functionName.Length > 128)
            {
                functionName = functionName.Substring(0, 128);
            }
            
            // Check whether there is datafield with the same name
            DMODEL.DataField existingDF = null;

            // The name is matched against existing data fields ignoring case under the current
            // culture, so "Total" matches "TOTAL". The first match wins.
            foreach (DMODEL.DataField df in _process.DataFields)
            {
                if (string.Compare(functionName, df.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    existingDF = df;
                    break;
                }
            }

            if (existingDF == null)  // No data field found with the same name
            {
                // The new field gets the normalized return type as its Type, so the type check
                // that follows always passes by equality and the callback receives the template
                // XML.
                existingDF = new DMODEL.DataField();
                
                existingDF.DisplayType = displayType;
                existingDF.Name = functionName;
                existingDF.Type = returnType;
                existingDF.UIType = displayType;

                // The field is added to the process before the callback runs, so it already exists
                // when the caller uses the returned template.
                _process.DataFields.Add(existingDF);

                // The pending request is stored in a field because the type check reads its data
                // from there rather than from parameters.
                _saveObjectForLaterUseStateDF = new SaveObjectForLaterUseData(type, functionName, xml, Client, icon, returnType, existingDF, callback);

                CheckSaveResultToDatafieldReturnType();
            }
            else    // Found datafield with the same name
            {
                // State must be stored before the dialog opens, because the answer arrives later
                // through the Yes or No handlers.
                _saveObjectForLaterUseStateDF = new SaveObjectForLaterUseData(type, functionName, xml, Client, icon, returnType, existingDF, callback);
                
                // The yes/no dialog asks whether to reuse the same-named field. Each button gets
                // its own handler.
                MessageBoxControl mc = Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.Message_SaveToDataField_ReuseDataField, existingDF.Name), true);

                mc.YesClicked += DoReuseExistingDataField;
                mc.NoClicked += DoNotReuseExistingDataField;
            }
        }

        /// <summary>
        /// The user declined to reuse the field. Both handlers are detached so this dialog cannot
        /// trigger them again, the caller is told of failure with an empty string, and the pending
        /// state is cleared.
        /// </summary>
        private void DoNotReuseExistingDataField(object sender, EventArgs e)
        {
            (sender as MessageBoxControl).YesClicked -= DoReuseExistingDataField;
            (sender as MessageBoxControl).NoClicked -= DoNotReuseExistingDataField;

            _saveObjectForLaterUseStateDF.CallbackForDataField(string.Empty);
            _saveObjectForLaterUseStateDF = null;
        }

        /// <summary>
        /// The user chose to reuse the existing field. The handlers are detached and the normal
        /// compatibility check runs against that field's type.
        /// </summary>
        private void DoReuseExistingDataField(object sender, EventArgs e)
        {
            (sender as MessageBoxControl).YesClicked -= DoReuseExistingDataField;
            (sender as MessageBoxControl).NoClicked -= DoNotReuseExistingDataField;

            CheckSaveResultToDatafieldReturnType();
        }

        private void CheckSaveResultToDatafieldReturnType()
        {
            // The result may go into the field only if the result or the existing field is an
            // object type, or the types match exactly. The callback then receives the template XML.
            if (SourceCode.WebDesigner.Designer.ObjectModel.Utilities.IsObject(_saveObjectForLaterUseStateDF.ReturnType) ||
                SourceCode.WebDesigner.Designer.ObjectModel.Utilities.IsObject(_saveObjectForLaterUseStateDF.DataField.Type) ||
                _saveObjectForLaterUseStateDF.ReturnType == _saveObjectForLaterUseStateDF.DataField.Type)
            {
                // On success the caller receives the template XML from SaveObjectToDataFieldXml.
                // The state is then cleared so the next request starts fresh.
                _saveObjectForLaterUseStateDF.CallbackForDataField(this.SaveObjectToDataFieldXml);
                _saveObjectForLaterUseStateDF = null;
            }
            else    // Incompatible Types
            {
                // Reached when the types differ and neither counts as an object type, for example
                // an Int32 result going into an existing String field. The message names the field
                // and is worded for an inline function or an expression.
                Page.MainPage.ShowMessage(
                        string.Format(
                        _saveObjectForLaterUseStateDF.SaveType == SaveObjectsForLaterUseTypes.InlineFunction ? 
                        Sourcecode.WebDesigner.Designer.Resources.Message_SaveInlineResultToDataField_IncompatibleTypes : Sourcecode.WebDesigner.Designer.Resources.Message_SaveExpressionResultToDataField_IncompatibleTypes, _saveObjectForLaterUseStateDF.DataField.Name),
                        false);
                _saveObjectForLaterUseStateDF.CallbackForDataField(string.Empty);
                _saveObjectForLaterUseStateDF = null;
            }
        }

        /// <summary>
        /// Used for the GetObjectsForLaterUse function
        /// </summary>
        /// <param name="functionName"></param>
        /// <param name="xml"></param>
        /// <param name="returnType"></param>
        /// <param name="icon"></param>
        /// <param name="callback"></param>
        public void TrySaveObjectFunctionForReuse(SaveObjectsForLaterUseTypes type, string functionName, string xml, string returnType, string icon, OnFinishTrySaveObjectFunctionForLaterUse callback)
		{
            // An empty name is rejected before any service call and reported to the callback as
            // false.
            if (string.IsNullOrEmpty(functionName) )
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_SaveObjectForLaterUse_EmptyName, false);
                callback(false);
            }
            else
            {
                // A new proxy is taken for each request. The completion handler is attached before
                // the async call starts so the result cannot be missed.
                FrameworkInterop.FrameworkInteropSoapClient proxy = Page.GetFrameworkInteropSoapClient();
                proxy.GetObjectsForLaterUseCompleted += new EventHandler<GetObjectsForLaterUseCompletedEventArgs>(c_GetObjectsForLaterUseCompleted);
			    
                // The request is stored in the shared state field. The completion handler and the
                // dialog handlers read it from there.
                _saveObjectForLaterUseStateOb = new SaveObjectForLaterUseData(type, functionName, xml, Client, icon, returnType, callback);

			    // The service call lists the objects already saved for this type and client, so a
			    // name clash can be detected before saving.
			    proxy.GetObjectsForLaterUseAsync( QueryString, _saveObjectForLaterUseStateOb.Type,_saveObjectForLaterUseStateOb.Client, SecurityLabel);
            }
		}

        /// <summary>
        /// A transport failure is wrapped into a synthetic Error document. That way it goes through
        /// the same root-name check as an error returned by the service.
        /// </summary>
        void c_GetObjectsForLaterUseCompleted(object sender, GetObjectsForLaterUseCompletedEventArgs e)
		{
            string result = "";
			if(e.Error != null)
			{
                result = "<Error>" + Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message + "</Error>";
			}
			else
			{
				result = e.Result;
			}
			
			// The result is expected to be well-formed XML. Parsing happens before the error
			// check, so a malformed reply fails here.
			XDocument response = XDocument.Parse(result);


            // The service error root may be spelled "error" or "Error". Both lead to a message, a
            // false callback, and cleared state.
            if (response.Root.Name == "error" || response.Root.Name == "Error")
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToGetListOfObjectsSavedForLaterUse + " - " + Page.GetErrorMessage(response), false);
                _saveObjectForLaterUseStateOb.CallbackForLaterUse(false);
                _saveObjectForLaterUseStateOb = null;
            }
            else
            {
                bool func_found = false;
                // Each child of the root is expected to carry a Name element. Names are compared
                // with the pending function name ignoring case under the current culture.
                foreach (XElement elem in response.Root.Elements())
                {
                    if (string.Compare(elem.Element("Name").Value, _saveObjectForLaterUseStateOb.FunctionName, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        func_found = true;
                        break;
                    }
                }

                // A clash asks the user whether to overwrite. With no clash the object is saved
                // straight away.
                if (func_found)
                {
                    string msg_itemType = _saveObjectForLaterUseStateOb.SaveType == SaveObjectsForLaterUseTypes.InlineFunction ? 
                        Sourcecode.WebDesigner.Designer.Resources.Message_SaveIFForLaterUse_AlreadyExist : Sourcecode.WebDesigner.Designer.Resources.Message_SaveExpForLaterUse_AlreadyExist;
                    MessageBoxControl mc = Page.MainPage.ShowMessage(string.Format(msg_itemType, _saveObjectForLaterUseStateOb.FunctionName), true);

                    mc.YesClicked += OverwriteExistingObjectWithSameName;
                    mc.NoClicked += DoNotOverwriteExistingObjectWithSameName;
                }
                else
                {
                    FinallySaveObjectForLaterUse();
                }
            }
		}

        /// <summary>
        /// The user declined to overwrite. Both handlers are detached, the caller is told false,
        /// and the pending state is cleared.
        /// </summary>
        private void DoNotOverwriteExistingObjectWithSameName(object sender, EventArgs e)
        {
            (sender as MessageBoxControl).NoClicked -= DoNotOverwriteExistingObjectWithSameName;
            (sender as MessageBoxControl).YesClicked -= OverwriteExistingObjectWithSameName;

            _saveObjectForLaterUseStateOb.CallbackForLaterUse(false);
            _saveObjectForLaterUseStateOb = null;
        }

        /// <summary>
        /// The user agreed to overwrite. The handlers are detached and the save goes ahead with the
        /// stored state, which is kept until the save completes.
        /// </summary>
        private void OverwriteExistingObjectWithSameName(object sender, EventArgs e)
        {
            (sender as MessageBoxControl).NoClicked -= DoNotOverwriteExistingObjectWithSameName;
            (sender as MessageBoxControl).YesClicked -= OverwriteExistingObjectWithSameName;

            FinallySaveObjectForLaterUse();
        }

        /// <summary>
        /// Sends the save request built from the pending state. The completion handler is attached
        /// before the call so it receives the result.
        /// </summary>
        private void FinallySaveObjectForLaterUse()
        {
            FrameworkInterop.FrameworkInteropSoapClient proxy = Page.GetFrameworkInteropSoapClient();
            proxy.SaveObjectsForLaterUseCompleted += new EventHandler<SaveObjectsForLaterUseCompletedEventArgs>(OnObjectsSuccessfullySavedForLaterUse);
            proxy.SaveObjectsForLaterUseAsync(_saveObjectForLaterUseStateOb.FunctionName, string.Empty, _saveObjectForLaterUseStateOb.Xml, QueryString, _saveObjectForLaterUseStateOb.Type, _saveObjectForLaterUseStateOb.Client, _saveObjectForLaterUseStateOb.Icon, _saveObjectForLaterUseStateOb.ReturnType, SecurityLabel);
        }

        /// <summary>
        /// Transport errors are wrapped into an Error document, the same way as in the listing
        /// handler, so one check covers both failure sources.
        /// </summary>
        private void OnObjectsSuccessfullySavedForLaterUse(object sender, SaveObjectsForLaterUseCompletedEventArgs e)
        {
            string result = "";
            if (e.Error != null)
            {
                result = "<Error>" + Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message + "</Error>";
            }
            else
            {
                result = e.Result;
            }

            XDocument response = XDocument.Parse(result);


            if (response.Root.Name == "error" || response.Root.Name == "Error")
            {
                // On a reported error the caller is told false. The state is still cleared below.
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_SaveObjectForLaterUse_Error + " - " + Page.GetErrorMessage(response), false);
                _saveObjectForLaterUseStateOb.CallbackForLaterUse(false);
            }
            else
            {
                // On success the context browser cache is cleared and the wizard browsers are
                // refreshed, so the newly saved object appears in them before the caller is told
                // true.
                ContextBrowser.ClearCache();
                Page.MainPage.RefreshWizardContextBrowsers();
                _saveObjectForLaterUseStateOb.CallbackForLaterUse(true);
            }

            // Clearing happens on both branches, so each save request ends with no pending
            // later-use state.
            _saveObjectForLaterUseStateOb = null;
        }

        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Calls a script function on the hosting HTML page. Any exception, such as the
                // function being absent, is caught and shown as a message instead.
                HtmlPage.Window.Invoke("MaximizeMinimize");
            }
            catch
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToMaximizeMinimize, false);
            }
        }


		private void Close_Click(object sender, RoutedEventArgs e)
        {
            // The return URL is read before the dialog opens. The Yes handler uses the stored
            // field value.
            _returnUrl = LoadCloseURLFromInputData();	

            MessageBoxControl mc = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_Exit, true);

            // The handler is assigned to a variable first so the lambda can unsubscribe itself. It
            // navigates only when a non-empty return URL exists, then disposes the dialog.
            EventHandler del = null;
            del = (a, b) =>
                        {
                            if (!string.IsNullOrEmpty(_returnUrl))
                            {
                                MainApplication.MainApplicationControl.ReturnToSource(_returnUrl);
                            }
                            mc.YesClicked -= del;
                            mc.Dispose();
                        };
            

            // Only Yes gets a handler here, so choosing No leaves the designer open.
            mc.YesClicked += del;
        }

        #region HttpXmlException
        /// <summary>
        /// Used for ensuring HttpXmlExceptions are only displayed
        /// once within the designer, and then pass error information to the browser
        /// </summary>
        internal bool HasDisplayedHttpXmlException
        {
            get
            {
                // Backing flag read by callers that show an HttpXmlException only once.
                return _hasDisplayedHttpXmlException;
            }
            set
            {
                _hasDisplayedHttpXmlException = value;
            }
        }
        #endregion

        #region Unlock
        internal void UnlockCurrentProcess()
        {
            // Unlocks the process currently loaded in the designer by passing no id.
            UnlockProcess();
        }

        /// <summary>
        /// With no id the current process ID is sent; otherwise the given id is used. For example,
        /// UnlockProcess(42) sends "42" as processID.
        /// </summary>
        internal void UnlockProcess(int? id = null)
        {
            // The request calls UnlockSharedProcess at ServiceURL with the tempuri namespace and
            // sends the query string along with the process id. No response is handled here.
            XmlHttpRequestWrapper webRequest = new XmlHttpRequestWrapper(this.ServiceURL, "http://tempuri.org/", "UnlockSharedProcess");
            webRequest.AddArgument("processID", id == null ? _process.ID.ToString() : id.ToString());
            webRequest.AddArgument("queryString", QueryString);
            webRequest.Send();
        }

        /// <summary>
        /// ScriptableMember exposes this method to script in the hosting browser page through the
        /// Silverlight HTML bridge.
        /// </summary>
        [ScriptableMemberAttribute]
        public void UnlockBeforeExit()
        {
            UnlockCurrentProcess();
        }
        #endregion

        #region ShareUtilities
        /// <summary>
        /// Gets the client data labelled share context based on IO XML
        /// </summary>
        public string ShareContext
        {
            get
            {
                // The value is parsed lazily from the input XML and cached only when non-empty. An
                // empty value is therefore parsed again on each get.
                if (string.IsNullOrEmpty(_shareContext))
                {
                    XDocument doc1 = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                    // Single requires exactly one root child with a Name child equal to
                    // "ShareContext". Zero or several matches throw.
                    XElement ele = doc1.Root.Elements().Single(tmp => tmp.Elements().Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "ShareContext").Count()>0);
                    // The matched element must also hold exactly one Value child, whose text
                    // becomes the cached value.
                    _shareContext = ele.Elements().Single(tmp => tmp.Name == "Value").Value;
                }
                return _shareContext;
            }
        }
        #endregion

        #region  DefaultCategory

        /// <summary>
        /// Gets the default category based on IO XML
        /// </summary>
        public string DefaultCategory
        {
            get
            {
                // The category is found the same way as ShareContext, but invalid characters are
                // stripped from it before caching. The cached value is always the cleaned one.
                if (string.IsNullOrEmpty(_defaultCategory))
                {
                        XDocument doc1 = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                        XElement ele = doc1.Root.Elements().Single(tmp => tmp.Elements().Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "DefaultCategory").Count() > 0);
                        _defaultCategory = ele.Elements().Single(tmp => tmp.Name == "Value").Value;
                        string invalidCharacters = SourceCode.WebDesigner.Designer.ObjectModel.MVCBaseObject.ExtensiveInvalidCharacters;
                        for (int i = 0; i < invalidCharacters.Length; i++)
                        {
                            char actChar = invalidCharacters[i];
                            // Each listed character is removed wherever it occurs. The Contains
                            // check only skips the Replace call when the character is absent.
                            if (_defaultCategory.Contains(actChar)) _defaultCategory = _defaultCategory.Replace(actChar.ToString(), string.Empty);
                        }
                }

                return _defaultCategory;
            }
        }
        #endregion


        #region LockUnlock
        #region LocjaldaVex
        /// <summary>
        /// Used out in the forms canvas when the process is locked.  Locks the
        /// current canvas and renders the appropriate UI, as well as rendering
        /// the Ribbon to not enabled states
        /// </summary>
        internal void LocjaldaVex()
        {
            // Any earlier overlay is removed first, so repeated lock calls replace the overlay
            // rather than stacking copies.
            if (_lockGrid != null)
            {
                ProcessGuideGrid.Children.Remove(_lockGrid);
            }

            // The overlay has two layers. A white layer at 0.6 opacity covers the whole area, and
            // a white panel is centered horizontally 30 pixels from the top for the lock message.
            _lockGrid = new Grid() { HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch, VerticalAlignment = System.Windows.VerticalAlignment.Stretch };
            Grid grid = new Grid()
            {
                Background = new SolidColorBrush(Colors.White),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                Opacity = 0.6
            };

            _lockGrid.Children.Add(grid);

            Grid innerGrid = new Grid()
            {
                Background = new SolidColorBrush(Colors.White),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Margin = new Thickness(0, 30, 0, 0)
            };

            _lockGrid.Children.Add(innerGrid);

            //Forms already shows a message
            if (this.ContextType != "FormsSP" && this.ContextType != "Forms")
            {
                TextBlock textBlock = new TextBlock()
                {
                    Text = Sourcecode.WebDesigner.Designer.Resources.Watermark_ProcessLocked,
                    FontFamily = (FontFamily)Application.Current.Resources["TextFontName"],
                    FontSize = (double)Application.Current.Resources["TextFontSize"],
                    Foreground = (SolidColorBrush)Application.Current.Resources["TextFontColor"],
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    MaxWidth = 450,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(5, 5, 5, 5)
                };
                innerGrid.Children.Add(textBlock);
            }
            // The flag is set before the overlay is shown. IsLocked reports it to add-ins.
            _isLocked = true;

            ProcessGuideGrid.Children.Add(_lockGrid);

            // Publish, save, delete, and settings are disabled by their menu keys. Unlock restores
            // them from the input data.
            MainApplicationControl.MenuItems["publish"] = MenuItemState.Disable;
            MainApplicationControl.MenuItems["save"] = MenuItemState.Disable;
            MainApplicationControl.MenuItems["delete"] = MenuItemState.Disable;
            MainApplicationControl.MenuItems["settings"] = MenuItemState.Disable;
        }
        #endregion
        #region IsLocked
        /// <summary>
        /// Gets whether this designer has been locked externally
        /// </summary>
        /// <remarks>
        /// Used for add-ins to be notified that the designer has been locked
        /// </remarks>
        internal bool IsLocked
        {
            get
            {
                return _isLocked;
            }
        }
        #endregion
        #region Unlock
        /// <summary>
        /// Unlocks the designer
        /// </summary>
        internal void Unlock()
        {

            //Unlock the Canvas
            if (_lockGrid != null)
            {
                // Unlocking acts only if an overlay was ever created. It restores the menu states
                // from the input data and then clears the locked flag.
                ProcessGuideGrid.Children.Remove(_lockGrid);
                LoadMenuButtonStatesFromInputData();
                _isLocked = false;
            }
        }
        #endregion

        #region LoadErrorLocjaldaVex
        /// <summary>
        /// Loads the UI for an error.
        /// </summary>
        internal void LoadErrorLocjaldaVex()
        {
            //hide the welcome screen if its loaded
            //so that the htmlException/Login Page is shown correctly
            if (_welcomeScrenControl != null)
            {
                // The welcome screen is hidden first, then the whole control is collapsed so the
                // error or login page can show.
                _welcomeScrenControl.Visibility = System.Windows.Visibility.Collapsed;
            }

            this.Visibility = System.Windows.Visibility.Collapsed;
        }
        #endregion
        #endregion

        #region INTERNAL CLASS DEFINITIONS


        /// <summary>
        /// Read-only holder for a process id, an optional process history id, and a share type, all
        /// set once in the constructor.
        /// </summary>
        private class LoadProcessArguments
        {
            private int _processId;
            private int? _processHistoryId;
            private DMODEL.ProcessShareTypes _shareType;

            public LoadProcessArguments(int processId, int? processHistoryId, DMODEL.ProcessShareTypes shareType)
            {
                this._processHistoryId = processHistoryId;
                this._processId = processId;
                this._shareType = shareType;
            }

            public int? ProcessHistoryId
            {
                get
                {
                    return _processHistoryId;
                }
            }

            public int ProcessId
            {
                get
                {
                    return _processId;
                }
            }

            public DMODEL.ProcessShareTypes ShareType
            {
                get
                {
                    return _shareType;
                }
            }

        }

        /// <summary>
        /// Used for timing the highlighted objects in the context tree,
        /// and for binding them to the timer’s callback
        /// </summary>
        private class HighlightedObject
        {
            private DispatcherTimer _timer;
            private OnUnhighlighBegin _callback;
            private object _highlightedObject;

            /// <summary>
            /// The timer starts as soon as the object is built. Its interval is
            /// HighlightRemoveTimeDelay milliseconds.
            /// </summary>
            public HighlightedObject(object highlightedObject, OnUnhighlighBegin callback)
            {
                this._highlightedObject = highlightedObject;
                this._callback = callback;
                this._timer = new DispatcherTimer();
                this._timer.Interval = TimeSpan.FromMilliseconds(MainApplicationControl.HighlightRemoveTimeDelay);
                this._timer.Tick += new EventHandler(HighlighedObjectStartUnhighligh);
                this._timer.Start();
            }
            /// <summary>
            /// Stop runs before the callback, so the timer fires only once. The highlighted object
            /// is also passed to StopHighlightedObject before the callback runs.
            /// </summary>
            private void HighlighedObjectStartUnhighligh(object sender, EventArgs e)
            {
                Stop();

                if (_callback != null)
                {
                    _callback();
                }
            }
            public void Stop()
            {
                _timer.Stop();
                // A new delegate built from the same instance method compares equal to the
                // attached one, so this removes the Tick handler.
                _timer.Tick -= new EventHandler(HighlighedObjectStartUnhighligh);

                // Every stop, whether from the tick or from outside, passes the highlighted object
                // to StopHighlightedObject.
                MainApplicationControl.StopHighlightedObject(_highlightedObject);
            }
            public DispatcherTimer Timer
            {
                get
                {
                    return _timer;
                }
            }
            public OnUnhighlighBegin Callback
            {
                get
                {
                    return _callback;
                }
            }
        }

        private partial class PluginContent
        {
            #region Constructors
            public PluginContent(object template, ContextTemplatePlugin pluginData, string parentType, bool parentExtendedStringDragDrop,
                                    object finishedCallback, OnPluginLoaded loadedCallback,
                                    bool showDesigntimeValuePage, string designTimeType, string designTimeValue, bool isDesignTimeValueOptional)
            {
                // The finished callback arrives untyped. It is stored in the field that matches
                // its delegate type, and a delegate instance has one runtime type, so at most one
                // field is set.
                if (finishedCallback is OnContextRulePluginFinished)
                {
                    _onContextRulePluginFinishedDelegate = (OnContextRulePluginFinished)finishedCallback;
                }

                if (finishedCallback is OnDestinationPluginFinished)
                {
                    _onDestinationPluginFinishedDelegate = (OnDestinationPluginFinished)finishedCallback;
                }

                _isDesignTimeValueOptional = isDesignTimeValueOptional;
                _parentType = parentType;
                _parentExtendedStringDragDrop = parentExtendedStringDragDrop;
                _showDesigntimeValuePage = showDesigntimeValuePage;
                _designTimeType = designTimeType;
                _designTimeValue = designTimeValue;
                _loadedDelegate = loadedCallback;

                _pluginTemplate = template;
                _pluginData = pluginData;

                // With plugin data, the plugin is built from its XML root and the content waits
                // for PluginLoaded while IsLoading is true. Without plugin data, ShowPlugin runs
                // at once with null.
                if (pluginData != null)
                {
                    _isLoading = true;
                    DesignerPlugin dp = new DesignerPlugin(XDocument.Parse(_pluginData.PluginXml).Root);
                    dp.InitializationData = _pluginData.InitData;
                    dp.PluginLoaded += new EventHandler(dp_PluginLoaded);
                }
                else
                {
                    _isLoading = false;
                    ShowPlugin(null);
                }
            }
            #endregion

            #region Events

            #region Loaded
            public event EventHandler Loaded;
            #endregion

            #endregion

            #region Properties

            #region IsLoading
            public bool IsLoading
            {
                get
                {
                    return _isLoading;
                }
            }
            #endregion

            #endregion

            #region Event Handlers
            private void dp_PluginLoaded(object sender, EventArgs e)
            {
                (sender as DesignerPlugin).PluginLoaded -= new EventHandler(dp_PluginLoaded);
                // The handler is detached first. Then a Class-type plugin is created with the
                // stored user data and handed to ShowPlugin.
                ShowPlugin((sender as DesignerPlugin).CreatePlugin(DesignerPluginTypes.Class, _pluginData.UserData));
            }

            #endregion
            
            #region Fields
            private ContextTemplatePlugin _pluginData;
            private object _pluginTemplate;
            /// <summary>
            /// Only one of these two delegates is set by the constructor; the other stays null.
            /// </summary>
            private OnDestinationPluginFinished _onDestinationPluginFinishedDelegate;
            private OnContextRulePluginFinished _onContextRulePluginFinishedDelegate;
            private OnPluginLoaded _loadedDelegate;
            private string _parentType;
            private bool _showDesigntimeValuePage;
            /// <summary>
            /// Set to true in the constructor only when plugin data was supplied.
            /// </summary>
            private bool _isLoading;
            private string _designTimeValue;
            private string _designTimeType;
            private bool _isDesignTimeValueOptional;
            private bool _parentExtendedStringDragDrop;
            #endregion
        }

        #endregion
	}
}
