using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer;
#if!STANDALONE
using Sourcecode.WebDesigner.Designer.MVC.IREvents;
using Sourcecode.WebDesigner.Designer.Rules;
#endif
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC.ExpressionBuilding;
using static Sourcecode.WebDesigner.Designer.Page;
using System.Windows.Browser;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Expressions
{
    public partial class InlineFunctions : UserControl, IPlugin, IDisposable, IDragDrop, IPopupHeadingManager, IContextMenu
    {

        private string _internalName;
        private string _name;
        private string _imageName;
        private string _type;
        private string _originalType;
        private string _description;
        private string _assembly;
        private string _originalName;
        private string _saveToDataFieldXml = string.Empty;
        private bool _customName = false;
        private bool _skipFirstNameChange = true;
        private string _wrappedFunctionName = string.Empty;
        private string _dataFieldName = string.Empty;
        private string _dataFieldType = string.Empty;
        private string _parentType = string.Empty;
        private double _originalHeight;
        private const double ExpandSize = 42;

        private PopupHeadingDescription _headingDescription;
        private bool _isDisposed = false;
        private WizardContainer _wizardContainer;
        private ContextRuleTemplate _contextRuleTemplate;
        private DestinationTemplate _destinationTemplate;
        private ContextTemplatePlugin _pluginData;
        private bool _isAutoNameUpdate = false;
        private bool _isLoaded = false;
        private bool _allowExpanding = true;
        private bool _isDesignTimeValueOptional = true; //dont enforce a Design time value unless specified
        private WizardContainer.AsynchronousIsCompleteFinished _onValidationFinishedMethod;
        private string _saveFunctionData;
        private bool _isWaitingForSaveFunction = false;
        private bool _isWaitingForSaveToDataField = false;
        private bool _isExpanded = false;
        private int _previousExpandCheckTimeStamp = 0;

        public InlineFunctions()
        {
            InitializeComponent();
            TrueValue.Content = General.Resources.DesignTimeValue_True;
            FalseValue.Content = General.Resources.DesignTimeValue_False;
            Hour.AddItem("---", null);
            for (var i = 1; i < 13; i++)
            {
                if (i.ToString().Length == 1)
                    Hour.AddItem("0" + i.ToString(), "0" + i.ToString());
                else
                    Hour.AddItem(i.ToString(), i.ToString());
            }
            Hour.SelectedItemText = "---";
            Minute.AddItem("---", null);
            for (var i = 0; i < 60; i++)
            {
                if (i.ToString().Length == 1)
                    Minute.AddItem("0" + i.ToString(), "0" + i.ToString());
                else
                    Minute.AddItem(i.ToString(), i.ToString());
            }
            Minute.SelectedItemText = "---";
            AMPM.AddItem("---", null);
            AMPM.AddItem("AM", "AM");
            AMPM.AddItem("PM", "PM");
            AMPM.SelectedItemText = "---";
            DatePicker.CalendarStyle = Application.Current.Resources["BlackPointCalender"] as Style;
            DatePicker.KeyDown += new System.Windows.Input.KeyEventHandler(DatePicker_KeyDown);
            _originalHeight = this.Height;
            this.Layer_1.Height = this.Height;
            if (HtmlPage.BrowserInformation.ProductName == "Safari")
            {
                this.FunctionNameText.AddHandler(KeyUpEvent, new KeyEventHandler(Backspace_KeyUp), true);
                this.TextValue.AddHandler(KeyUpEvent, new KeyEventHandler(Backspace_KeyUp), true);
                this.NumberValue.AddHandler(KeyUpEvent, new KeyEventHandler(Backspace_KeyUp), true);
            }
        }

        private void AddElipses()
        {
            foreach (InlineFunctionsParameter child in ItemsStack.Children)
            {
                bool addElipses = false;
                if (child.ParamName.ActualWidth >= 120)
                {
                    System.Windows.Controls.ToolTipService.SetToolTip(child.ParamName, child.ParamName.Text + "\n" + _description);
                    while (child.ParamName.Text.Length > 0 && child.ParamName.ActualWidth > 108)
                    {
                        child.ParamName.Text = child.ParamName.Text.Substring(0, child.ParamName.Text.Length - 1);
                        addElipses = true;
                        this.UpdateLayout();
                    }
                }
                if (addElipses)
                    child.ParamName.Text += "...";
            }
        }

        /// <summary>
        /// handle the fact the function name is being change i.e. Process Attachement
        /// </summary>
        void workflowContextAttachment_beforeDrop(object sender, EventArgs e)
        {
#if !STANDALONE
            if (String.Equals(_internalName, "GetProcessAttachments", StringComparison.OrdinalIgnoreCase))
            {
                ExpressionBuilder builder = sender as ExpressionBuilder;
                if (builder.dragData is ContextRuleTemplate && (builder.dragData as ContextRuleTemplate).Name == "ProcessAttachments")
                {
                    (builder.dragData as ContextRuleTemplate).Name = "ProcessAttachmentsFunction";
                }
            }
#endif
        }
        private void DatePicker_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        public string ContextBrowserType
        {
            get
            {
                return "InlineFunction";
            }
        }

        public bool RequiresContextBrowser
        {
            get
            {
                return true;
            }
        }

        public void Initialize(string xmlData, string objectData)
        {
            _customName = false;
            bool isCustType = false;
            if (String.IsNullOrEmpty(objectData))
            {
                string[] tmp = xmlData.Split('|');
                _internalName = tmp[0];
                _name = tmp[1];
                _originalName = _internalName;
                _type = tmp[2];
                _originalType = _type;
                _description = tmp[3];
                _assembly = tmp[4];
                _imageName = tmp[tmp.Length - 1]; ;
                for (int i = 5; i < tmp.Length - 1; i++)
                {
                    string[] paramInfo = tmp[i].Split(new string[] { "$%" }, StringSplitOptions.RemoveEmptyEntries);
                    string name = paramInfo[0];
                    string type = paramInfo[1];
                    string description = paramInfo[2];
                    string isRequired = paramInfo[3];
                    InlineFunctionsParameter newParam = new InlineFunctionsParameter(this, name, type, description, bool.Parse(isRequired));
                    ItemsStack.Children.Add(newParam);
                }

            }
            else
            {
                var contextElement = XDocument.Parse(objectData).Root;
                _name = contextElement.Elements().Single(tmp => tmp.Name == "Name").Value;
                _internalName = (contextElement.Element("InternalName") != null ? contextElement.Element("InternalName").Value : _name.Substring(0, _name.IndexOf("(")));
                _imageName = (contextElement.Element("ImageName") != null ? contextElement.Element("ImageName").Value : string.Empty);
                isCustType = (contextElement.Element("CustType") != null ? Boolean.Parse(contextElement.Element("CustType").Value) : false);
                _customName = (contextElement.Element("CustName") != null ? Boolean.Parse(contextElement.Element("CustName").Value) : false);
                _originalName = (contextElement.Element("OrigName") != null ? contextElement.Element("OrigName").Value : string.Empty);
                _type = contextElement.Elements().Single(tmp => tmp.Name == "Type").Value;
                _originalType = (contextElement.Element("OrigType") != null ? contextElement.Element("OrigType").Value : _type);
                _description = contextElement.Elements().Single(tmp => tmp.Name == "Description").Value;
                _assembly = contextElement.Elements().Single(tmp => tmp.Name == "Assembly").Value;

                if (contextElement.Element("Default") != null)
                    PopulateDesignTimeValue(contextElement.Element("Default").Value);

                foreach (var paramInfo in contextElement.Elements().Single(tmp => tmp.Name == "Parameters").Elements())
                {
                    InlineFunctionsParameter newParam = new InlineFunctionsParameter(this, paramInfo);
                    ItemsStack.Children.Add(newParam);
                }
            }
            _isAutoNameUpdate = true;
            FunctionNameText.Text = _name;
            _isAutoNameUpdate = false;
            System.Windows.Controls.ToolTipService.SetToolTip(FunctionNameText, _name);
            ReturnType.Text = Utilities.GetComplexFriendlyTypeName(_type);
            if (isCustType || Utilities.IsObject(_type))
            {
                PopulateReturnTypes(_type);
                FunctionTypeCombo.Visibility = System.Windows.Visibility.Visible;
                ReturnType.Visibility = System.Windows.Visibility.Collapsed;
            }
            System.Windows.Controls.ToolTipService.SetToolTip(InfoIcon, _description);
            System.Windows.Controls.ToolTipService.SetPlacement(InfoIcon, System.Windows.Controls.Primitives.PlacementMode.Left);
            System.Windows.Controls.ToolTipService.SetPlacementTarget(InfoIcon, TooltipPlacementPlaceholder);
            _headingDescription = new PopupHeadingDescription(_imageName, _internalName + " (", ")");
            foreach (var param in ItemsStack.Children)
            {
                InlineFunctionsParameter tmp = param as InlineFunctionsParameter;
                tmp.Value.BeforeDrop += new EventHandler(workflowContextAttachment_beforeDrop);
                _headingDescription.Parameters.Add(tmp.ParamName.Text);
            }
            if (_wizardContainer != null)
                UpdateHeading();

            UpdateName();
            AddElipses();
            CheckParentType();
            SetupDesigntimeValue();
            _isLoaded = true;
        }

        private void SetupDesigntimeValue()
        {
            BooleanValueGrid.Visibility = System.Windows.Visibility.Collapsed;
            TextValueGrid.Visibility = System.Windows.Visibility.Collapsed;
            DateValueGrid.Visibility = System.Windows.Visibility.Collapsed;
            NumberValueGrid.Visibility = System.Windows.Visibility.Collapsed;

            if (Utilities.IsBoolean(_type))
            {
                BooleanValueGrid.Visibility = System.Windows.Visibility.Visible;
                this.Height = this.Height + 2;
            }
            else if (Utilities.IsDateTime(_type))
            {
                this.Height = this.Height + 2;
                DateValueGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else if (Utilities.IsNumeric(_type))
            {
                this.Height = this.Height + 2;
                NumberValueGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.Height = this.Height + 54;
                DesigntimeValueLabel.Margin = new Thickness(DesigntimeValueLabel.Margin.Left, DesigntimeValueLabel.Margin.Top + 2, DesigntimeValueLabel.Margin.Right, DesigntimeValueLabel.Margin.Bottom);
                TextValueGrid.Visibility = System.Windows.Visibility.Visible;
            }
            _originalHeight = this.Height;
            this.Layer_1.Height = this.Height;
        }

        private void PopulateReturnTypes(string selectedType)
        {
            FunctionTypeCombo.AddItem(Utilities.GetComplexFriendlyTypeName("System.Object"), "System.Object");
            FunctionTypeCombo.AddItem(Utilities.GetComplexFriendlyTypeName("System.String"), "System.String");
            FunctionTypeCombo.AddItem(Utilities.GetComplexFriendlyTypeName("System.Decimal"), "System.Decimal");
            FunctionTypeCombo.AddItem(Utilities.GetComplexFriendlyTypeName("System.Int64"), "System.Int64");
            FunctionTypeCombo.AddItem(Utilities.GetComplexFriendlyTypeName("System.DateTime"), "System.DateTime");
            FunctionTypeCombo.AddItem(Utilities.GetComplexFriendlyTypeName("System.Boolean"), "System.Boolean");
            if (!String.IsNullOrEmpty(selectedType))
            {
                FunctionTypeCombo.SelectedItemData = selectedType;
                FunctionTypeCombo.SelectedItemText = Utilities.GetComplexFriendlyTypeName(selectedType);
            }
            else
                FunctionTypeCombo.SelectFirst();
        }

        public event EventHandler<KeyEventArgs> KeyDown;

        private string FixName(string text)
        {
            string invalidCharacters = MVCBaseObject.SimpleInvalidCharacters;
            for (int i = 0; i < invalidCharacters.Length; i++)
            {
                char c = invalidCharacters[i];
                if (text.Contains(c))
                    text = text.Replace(c, '_');
            }
            return text;
        }

        public bool CanFinish(bool showMessage)
        {
            bool isValid = true;
            UpdateName();
            if (!MVCBaseObject.HasValidValue(ValidationTypes.IllegalCharCheck, FunctionNameText.Text))
            {
                if (showMessage)
                    MainPage.ShowMessage(String.Format(General.Resources.InlineFunction_InvalidCharsInName, MVCBaseObject.SimpleInvalidCharacters), false);
                isValid = false;
            }
            if (!_isDesignTimeValueOptional)
                if (!HasValidDesigntimeValue(showMessage))
                    isValid = false;

            if (isValid)
            {
                foreach (InlineFunctionsParameter parameter in ItemsStack.Children)
                {
                    if (!parameter.IsValid())
                    {
                        if (showMessage)
                            MainPage.ShowMessage(General.Resources.InlineFunctions_RequiredFieldMissing, false);
                        isValid = false;
                        break;
                    }
                    string missingParameter = string.Empty;
                    if (!parameter.IsListAllowed(parameter, out missingParameter))
                    {
                        if (showMessage)
                        {
                            string messageParameter = missingParameter.Split('.').Last();
                            string message = string.Format(General.Resources.InlineFunctions_ParameterMismatch, messageParameter);
                            MainPage.ShowMessage(message, false);
                        }
                        isValid = false;
                        break;
                    }
                }
            }
            return isValid;
        }

        private bool HasValidDesigntimeValue(bool showMessage)
        {
            bool isValid = false;
            if (Utilities.IsBoolean(_type))
                isValid = true;
            else if (Utilities.IsDateTime(_type))
            {
                if (DatePicker.SelectedDate.HasValue)
                    isValid = true;
            }
            else if (Utilities.IsNumeric(_type))
            {
                decimal dResult = 0;
                if (Decimal.TryParse(NumberValue.Text, out dResult))
                    isValid = true;
            }
            else if (!String.IsNullOrEmpty(TextValue.Text))
                isValid = true;

            if (showMessage && !isValid)
                MainPage.ShowMessage(General.Resources.InlineFunction_InvalidDesignTimeValue, false);

            return isValid;
        }

        public string GetResultXml()
        {
            if (String.IsNullOrEmpty(FunctionNameText.Text.Trim()))
            {
                _customName = false;
                UpdateName();
            }
            _name = FunctionNameText.Text;
            if (FunctionTypeCombo.Visibility == System.Windows.Visibility.Visible)
                _type = (string)FunctionTypeCombo.SelectedItemData;

            StringBuilder sb = new StringBuilder();
            sb.Append("<InlineFunction>");
            sb.Append("<InternalName>" + _internalName + "</InternalName>");
            sb.Append("<ImageName>" + _imageName + "</ImageName>");
            sb.Append("<Name><![CDATA[" + _name + "]]></Name>");
            sb.Append(new XElement("OrigType", _originalType).ToString(SaveOptions.DisableFormatting));
            sb.Append(new XElement("Type", _type).ToString(SaveOptions.DisableFormatting));
            sb.Append("<CustType><![CDATA[" + (FunctionTypeCombo.Visibility == System.Windows.Visibility.Visible).ToString() + "]]></CustType>");
            sb.Append("<CustName><![CDATA[" + _customName.ToString() + "]]></CustName>");
            sb.Append("<OrigName><![CDATA[" + _originalName + "]]></OrigName>");
            sb.Append("<Description><![CDATA[" + _description + "]]></Description>");
            sb.Append("<Default xml:space=\"preserve\"><![CDATA[" + DesignTimeValue + "]]></Default>");
            sb.Append("<Assembly>" + _assembly + "</Assembly>");
            sb.Append("<Parameters>");
            foreach (InlineFunctionsParameter parameter in ItemsStack.Children)
            {
                sb.Append(parameter.GetXml());
            }
            sb.Append("</Parameters>");
            sb.Append("</InlineFunction>");

            if (!String.IsNullOrEmpty(_saveToDataFieldXml))
                return WrapIntoDataFieldXml(sb.ToString());

            return sb.ToString();
        }

        private string WrapIntoDataFieldXml(string thisXml)
        {
            //load values from the data field xml
            string[] tmp = XDocument.Parse(_saveToDataFieldXml).Root.Element("ExtraData").Value.Split('|');
            string datafieldInternalName = tmp[0];
            string datafieldName = this.FunctionNameText.Text;

            string datafieldOriginalName = tmp[1];
            if (datafieldOriginalName.IndexOf('(') > -1)
                datafieldOriginalName = datafieldOriginalName.Substring(0, datafieldOriginalName.IndexOf('('));

            string datafieldType = _type;

            string datafieldDescription = tmp[3];
            string datafieldAssembly = tmp[4];
            string imageName = tmp[tmp.Length - 1];

            List<InlineFunctionsParameter> parameters = new List<InlineFunctionsParameter>();

            for (int i = 5; i < tmp.Length - 1; i++)
            {
                string[] paramInfo = tmp[i].Split(new string[] { "$%" }, StringSplitOptions.RemoveEmptyEntries);
                string name = paramInfo[0];
                string type = paramInfo[1];
                string description = paramInfo[2];
                string isRequired = paramInfo[3];
                InlineFunctionsParameter newParam = new InlineFunctionsParameter(this, name, type, description, bool.Parse(isRequired));
                parameters.Add(newParam);
            }

            _wrappedFunctionName = datafieldName;

            //create the xml
            StringBuilder sbDataFieldInlineFunctionXml = new StringBuilder();
            sbDataFieldInlineFunctionXml.Append("<InlineFunction>");
            sbDataFieldInlineFunctionXml.Append("<InternalName>" + datafieldInternalName + "</InternalName>");
            sbDataFieldInlineFunctionXml.Append("<ImageName>" + imageName + "</ImageName>");
            sbDataFieldInlineFunctionXml.Append("<Name><![CDATA[" + datafieldName + "]]></Name>");
            sbDataFieldInlineFunctionXml.Append(new XElement("Type", datafieldType).ToString(SaveOptions.DisableFormatting));
            sbDataFieldInlineFunctionXml.Append("<CustType><![CDATA[false]]></CustType>");
            sbDataFieldInlineFunctionXml.Append("<CustName><![CDATA[true]]></CustName>");
            sbDataFieldInlineFunctionXml.Append("<OrigName><![CDATA[" + datafieldOriginalName + "]]></OrigName>");
            sbDataFieldInlineFunctionXml.Append("<Description><![CDATA[" + datafieldDescription + "]]></Description>");
            sbDataFieldInlineFunctionXml.Append("<Assembly>" + datafieldAssembly + "</Assembly>");
            sbDataFieldInlineFunctionXml.Append("<Parameters>");
            //fix the datafield
            parameters[0].EmbedDatafieldParameter(_dataFieldName, _dataFieldType);
            //fix the value
            string newAutoName = FixName(GetAutoName());
            XDocument doc = XDocument.Parse(thisXml);
            doc.Root.Element("CustName").Value = "False";
            doc.Root.Element("Name").Value = newAutoName;
            if (_contextRuleTemplate != null)
                parameters[1].EmbedDroppedObject(true, newAutoName, _internalName, _contextRuleTemplate.GetHtmlDragData(), _imageName, doc.Root.ToString(), _pluginData.InitData);
            else
                parameters[1].EmbedDroppedObject(true, newAutoName, _internalName, _destinationTemplate.Data, _imageName, doc.Root.ToString(), _pluginData.InitData);

            foreach (InlineFunctionsParameter parameter in parameters)
            {
                sbDataFieldInlineFunctionXml.Append(parameter.GetXml());
            }


            sbDataFieldInlineFunctionXml.Append("</Parameters>");
            sbDataFieldInlineFunctionXml.Append("</InlineFunction>");

            //replace the function in the plugin
            if (_contextRuleTemplate != null)
                _contextRuleTemplate.ReplaceXml("InlineFunctions", imageName, _saveToDataFieldXml);
            else
            {
                ContextRuleTemplate template = new ContextRuleTemplate("InlineFunctions", imageName, _saveToDataFieldXml);
                _destinationTemplate = new DestinationTemplate(template);
            }
            //replace the Plugin Expression Builder with an Update Datafield
            string thisPlugin = "UpdateDataField|Update Data Field(Data Field, Value)|System.Object|Update the process data field with the provided value.|" +
                "SourceCode.Workflow.Functions.DataFunctions.Context, SourceCode.Workflow.Functions.DataFunctions, Version=1.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|" +
                "Data Field$%SourceCode.Framework.Data.RuntimeData`1[System.Object]$%The process data field to update.$%False|" +
                "Value$%SourceCode.Framework.Data.RuntimeData`1[System.Object]$%The value to update the data field with.$%False|" +
                "Functions/ContextUpdateDataField.png";

            if (_contextRuleTemplate != null)
                _pluginData.ReplaceXml(_contextRuleTemplate.PluginXml, thisPlugin, _contextRuleTemplate.Xml, _contextRuleTemplate.ImageName);
            else
                _pluginData.ReplaceXml(_destinationTemplate.Plugin.PluginXml, thisPlugin, _destinationTemplate.Xml, _destinationTemplate.ImageName);

            return sbDataFieldInlineFunctionXml.ToString();
        }

        public string GetResultDisplayText()
        {
            if (!SaveDatafield.IsChecked.Value)
                return FunctionNameText.Text;
            else
                return _wrappedFunctionName;
        }

        public int HelpId
        {
            get { return 10161; }
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        public void Dispose()
        {
            _isDisposed = true;
            _wizardContainer = null;
            _onValidationFinishedMethod = null;
            _contextRuleTemplate = null;
            _pluginData = null;
            foreach (InlineFunctionsParameter child in ItemsStack.Children)
            {
                child.Value.BeforeDrop -= new EventHandler(workflowContextAttachment_beforeDrop);
                child.Dispose();
            }
            ItemsStack.Children.Clear();
        }

        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            IDragDrop canHandle = null;
            foreach (InlineFunctionsParameter child in ItemsStack.Children)
            {
                canHandle = child.OnDragOver(dragData, e);
                if (canHandle != null)
                    return canHandle;
            }
            return null;
        }

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {

        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {

        }

        internal void OnPluginClicked(InlineFunctionsParameter inlineFunctionsParameter)
        {
            int parameterIndex = ItemsStack.Children.IndexOf(inlineFunctionsParameter);
            _wizardContainer.HighlighHeadingParameter(parameterIndex);
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
            if (_wizardContainer != null)
            {
                UpdateHeading();
                _contextRuleTemplate = _wizardContainer.PluginTemplate;
                _destinationTemplate = _wizardContainer.DestinationTemplate;
                _pluginData = _wizardContainer.PluginData;
            }
        }

        private void UpdateHeading()
        {
            _wizardContainer.SetHeading(_headingDescription);
        }

        public bool IsMinMaxButtonEnabled { get { return false; } }
        public void OnPageSizeMaximized(System.Windows.Size newSize) { }
        public void OnPageSizeRestored() { }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public void OnContextMenu(ContextMenuEventArgs e) { }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        internal void OnPluginClosed(InlineFunctionsParameter inlineFunctionsParameter)
        {
            _wizardContainer.HideHeadingParameters();
        }

        internal void OnValueChanged(InlineFunctionsParameter inlineFunctionsParameter)
        {
            UpdateName();
        }

        private string GetAutoName()
        {
            string newFunctionName = _originalName + " (";
            foreach (InlineFunctionsParameter child in ItemsStack.Children)
            {
                string value = child.GetText().Trim();
                if (!String.IsNullOrEmpty(value))
                    newFunctionName += value.Trim() + ", ";
                else
                    newFunctionName += child.GetParamName() + ", ";
            }
            if (ItemsStack.Children.Count > 0)
                newFunctionName = newFunctionName.Substring(0, newFunctionName.Length - 2);
            newFunctionName += ")";
            return newFunctionName;
        }

        private void UpdateName()
        {
            if (!_customName)
            {
                string newFunctionName = GetAutoName();
                _isAutoNameUpdate = true;
                _skipFirstNameChange = true;
                FunctionNameText.Text = FixName(newFunctionName);
                _isAutoNameUpdate = false;
            }
        }

        private void FunctionNameText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_skipFirstNameChange)
            {
                _skipFirstNameChange = false;
                return;
            }
            if (_isLoaded && !_isAutoNameUpdate && !String.IsNullOrEmpty(FunctionNameText.Text.Trim()))
                _customName = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void FunctionNameText_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(FunctionNameText.Text.Trim()))
            {
                _customName = false;
                UpdateName();
            }
        }

        public void OnActivate(object wizardContainer, object parent, object[] allPages)
        {

        }

        public bool WaitForAsynchronousIsComplete()
        {
            return true;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
            ShowSaving();
            _isWaitingForSaveFunction = false;
            _isWaitingForSaveToDataField = false;
            _saveToDataFieldXml = string.Empty;
            _onValidationFinishedMethod = (WizardContainer.AsynchronousIsCompleteFinished)onFinishedMethod;
            if (SaveDatafield.IsChecked.Value || SaveFunction.IsChecked.Value)
            {
                if (SaveDatafield.IsChecked.Value)
                    _isWaitingForSaveToDataField = true;
                if (SaveFunction.IsChecked.Value)
                    _isWaitingForSaveFunction = true;

                //setup the save function xml
                string thisXml = GetResultXml();
                //get the current plugin xml
                string currentPluginXml = string.Empty;
                if (_contextRuleTemplate != null)
                    currentPluginXml = _contextRuleTemplate.Xml;
                else
                    currentPluginXml = _destinationTemplate.Xml;

                ContextTemplatePlugin context = new ContextTemplatePlugin(_pluginData.GetXml());
                context.UserData = GetResultXml();
                _saveFunctionData = "<thin>" + currentPluginXml + context.GetXml() + "</thin>";
                XDocument doc = XDocument.Parse(_saveFunctionData);
                doc.Root.Element("Field").Element("Title").Value = doc.Root.Element("ContextTemplatePlugin").Element("UserData").Element("InlineFunction").Element("Name").Value;
                if (doc.Root.Element("Field").Element("SpecialTitle") != null)
                    doc.Root.Element("Field").Element("SpecialTitle").Value = doc.Root.Element("ContextTemplatePlugin").Element("UserData").Element("InlineFunction").Element("Name").Value;
                _saveFunctionData = doc.Root.ToString();
                //check what we are waiting on to continue
                if (_isWaitingForSaveToDataField)
                    WaitForSaveDataField(thisXml);
                else if (_isWaitingForSaveFunction)
                    WaitForSaveFunction(_saveFunctionData);
            }
            else
            {
                _onValidationFinishedMethod(true);
                HideSaving();
            }
        }

        private void HideSaving()
        {
            if (!_isDisposed)
            {
                _wizardContainer.OverrideButtonStates(false, false, true, true);
                SavingGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void ShowSaving()
        {
            _wizardContainer.OverrideButtonStates(false, false, false, false);
            SavingGrid.Visibility = System.Windows.Visibility.Visible;
        }

        private void WaitForSaveFunction(string xml)
        {
            _isWaitingForSaveFunction = true;
            MainApplicationControl.TrySaveObjectFunctionForReuse(SaveObjectsForLaterUseTypes.Function, FunctionNameText.Text, xml, _type, _imageName, OnTrySaveForLaterUseCompleted);
        }

        private void OnTrySaveForLaterUseCompleted(bool successful)
        {
            _isWaitingForSaveFunction = false;
            if (successful)
            {
                if (!_isWaitingForSaveToDataField)
                {
                    _onValidationFinishedMethod(true);
                    HideSaving();
                }
            }
            else
            {
                if (!_isWaitingForSaveToDataField)
                {
                    _onValidationFinishedMethod(false);
                    HideSaving();
                }
            }
        }

        private void WaitForSaveDataField(string xml)
        {
            _isWaitingForSaveToDataField = true;
            _dataFieldName = FunctionNameText.Text;
            _dataFieldType = _type;
            MainApplicationControl.TrySaveObjectResultToDataField(SaveObjectsForLaterUseTypes.Function, ref _dataFieldName, xml, ref _dataFieldType, _imageName, OnTrySaveExpressionToDataFieldCompleted);
        }

        private void OnTrySaveExpressionToDataFieldCompleted(string resultXml)
        {
            _isWaitingForSaveToDataField = false;
            if (!String.IsNullOrEmpty(resultXml))
            {
                _saveToDataFieldXml = resultXml;
                if (!_isWaitingForSaveFunction)
                {
                    _onValidationFinishedMethod(true);
                    HideSaving();
                }
                else
                    WaitForSaveFunction(_saveFunctionData);
            }
            else
            {
                _onValidationFinishedMethod(false);
                HideSaving();
            }
        }

        public string GetResultReturnType()
        {
            return string.Empty;
        }

        private void CheckParentType()
        {
            if (!String.IsNullOrEmpty(_parentType) && _originalType.Equals("System.Object"))
            {
                FunctionTypeCombo.IsEnabled = false;
                FunctionTypeCombo.SelectedItemText = Utilities.GetComplexFriendlyTypeName(_parentType);
                FunctionTypeCombo.SelectedItemData = _parentType;
            }
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
            _parentType = parentType;
            CheckParentType();
        }

        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as OnPluginInitializationCompleted)();
        }

        private void SaveForLater_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void OnExpanded()
        {
            this.Layer_1.Height = this.Layer_1.Height + ExpandSize;
            this.FrameControl.Height += ExpandSize;
            this.BottomStuffGrid.Margin = new Thickness(this.BottomStuffGrid.Margin.Left, this.BottomStuffGrid.Margin.Top + ExpandSize, this.BottomStuffGrid.Margin.Right, this.BottomStuffGrid.Margin.Bottom);
            ReuseGrid.Visibility = System.Windows.Visibility.Visible;
            _wizardContainer.RefreshCurrentPageSize();
        }

        private void SaveForLater_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void OnRetracted()
        {
            _wizardContainer.RefreshCurrentPageSize();
        }

        private void SaveForLater_Click(object sender, RoutedEventArgs e)
        {
            if (_allowExpanding || Environment.TickCount - _previousExpandCheckTimeStamp > 1000)
            {
                this.SaveForLater.IsEnabled = false;
                _previousExpandCheckTimeStamp = Environment.TickCount;
                _allowExpanding = false;
                if (!_isExpanded)
                {
                    _isExpanded = true;
                    this.Height = _originalHeight + ExpandSize;
                    (_wizardContainer.CurrentPage as PluginContainer).RefreshHeight();
                    _wizardContainer.DoResize(_wizardContainer.CurrentPage, OnExpanded);
                }
                else
                {
                    _isExpanded = false;
                    ReuseGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.Height = _originalHeight;
                    (_wizardContainer.CurrentPage as PluginContainer).RefreshHeight();
                    this.Layer_1.Height = this.Layer_1.Height - ExpandSize;
                    this.BottomStuffGrid.Margin = new Thickness(this.BottomStuffGrid.Margin.Left, this.BottomStuffGrid.Margin.Top - ExpandSize, this.BottomStuffGrid.Margin.Right, this.BottomStuffGrid.Margin.Bottom);
                    this.FrameControl.Height -= ExpandSize;
                    _wizardContainer.DoResize(_wizardContainer.CurrentPage, OnRetracted);
                }
                _wizardContainer.ContextBrowserDisplayed += new EventHandler(_wizardContainer_ContextBrowserDisplayed);
            }
        }

        void _wizardContainer_ContextBrowserDisplayed(object sender, EventArgs e)
        {
            _wizardContainer.ContextBrowserDisplayed -= new EventHandler(_wizardContainer_ContextBrowserDisplayed);
            _allowExpanding = true;
            this.SaveForLater.IsEnabled = true;
        }

        public bool IsDesignTimeValueOptional
        {
            get { return _isDesignTimeValueOptional; }
            set { _isDesignTimeValueOptional = value; }
        }

        private string FixComboSelection(object selection, string @default)
        {
            if (selection != null && selection is string)
            {
                var result = (string)selection;
                if (result.Length == 1)
                    return "0" + result;
                else
                    return result;
            }
            return @default;
        }

        public string DesignTimeValue
        {
            get
            {
                string returnValue = string.Empty;

                if (Utilities.IsBoolean(_type))
                    returnValue = TrueValue.IsChecked.Value.ToString();
                else if (Utilities.IsDateTime(_type))
                {
                    if (DatePicker.SelectedDate.HasValue)
                        returnValue = DatePicker.SelectedDate.Value.ToShortDateString() + " " + FixComboSelection(Hour.SelectedItemData, "12") + ":" + FixComboSelection(Minute.SelectedItemData, "00") + ":00 " + FixComboSelection(AMPM.SelectedItemData, "AM");
                }
                else if (Utilities.IsNumeric(_type))
                {
                    decimal amount;
                    if (Decimal.TryParse(NumberValue.Text, out amount))
                        returnValue = NumberValue.Text;
                }
                else if (!String.IsNullOrEmpty(TextValue.Text))
                    returnValue = TextValue.Text;

                return returnValue;
            }
        }

        private void PopulateDesignTimeValue(string value)
        {
            if (Utilities.IsBoolean(_type))
            {
                TrueValue.IsChecked = Boolean.Parse(value);
                FalseValue.IsChecked = !TrueValue.IsChecked.Value;
            }
            else if (Utilities.IsDateTime(_type))
            {
                DateTime dateResult = DateTime.Now;
                if (DateTime.TryParse(value, out dateResult))
                {
                    DatePicker.SelectedDate = dateResult;
                    Minute.SelectedItemText = FixComboSelection(dateResult.Minute.ToString(), "00");
                    Minute.SelectedItemData = FixComboSelection(dateResult.Minute.ToString(), "00");
                    AMPM.SelectedItemText = (dateResult.Hour > 11) ? "PM" : "AM";
                    AMPM.SelectedItemData = (dateResult.Hour > 11) ? "PM" : "AM";
                    if (dateResult.Hour == 0)
                    {
                        Hour.SelectedItemText = 12.ToString();
                        Hour.SelectedItemData = 12.ToString();
                    }
                    else
                    {
                        int hour = dateResult.Hour > 12 ? dateResult.Hour - 12 : dateResult.Hour;
                        Hour.SelectedItemText = FixComboSelection(hour.ToString(), "00");
                        Hour.SelectedItemData = FixComboSelection(hour.ToString(), "00");
                    }
                }
            }
            else if (Utilities.IsNumeric(_type))
                NumberValue.Text = value;
            else
                TextValue.Text = value;
        }

        private void Backspace_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox tbox = (TextBox)sender;

            if (e.Key == Key.Back && tbox.Text.Length > 0)
            {
                var tpos = tbox.SelectionStart;
                if (tbox.SelectionLength == 0 && tbox.SelectionStart != 0)
                {
                    tbox.Text = tbox.Text.Remove(tpos - 1, 1);
                    tbox.SelectionStart = tpos - 1;
                }
                else
                {
                    tbox.Text = tbox.Text.Remove(tpos, tbox.SelectionLength);
                    tbox.SelectionStart = tpos;
                }
            }
        }

    }
}
