/*
 * Edits the page name and internet URL of a forms-generation client event item (ClientItem)
 * through two K2TextBox fields. On activation LoadData fills in defaults: a generated page name,
 * and a URL under /Workspace/ClientEventPages/<project>/ that is based on the default-event
 * wizard's service field when that wizard is set. OnValidate requires a well-formed page name and
 * a non-empty URL. On deactivation SaveData normalises the name, rebuilds the URL from base, path,
 * project and page name, appends a serial-number query part and writes both back to ClientItem.
 * OnSetPluginContext copies existing item values into the boxes and limits the page name to
 * literal parts.
 */
using System;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework.Controls;
using System.Drawing.Imaging;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using KW = SourceCode.Workflow.WizardFramework.Constants.K2WizardConstants;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using SourceCode.Workflow.Wizards.FormsGenerationClientEvent.Resources;
using System.Globalization;

namespace SourceCode.Workflow.Wizards.FormsGeneration
{
	/// <summary>
	/// Interaction logic for SettingsPage.xaml
	/// </summary>
	public partial class SettingsPage : WizardPage
	{
        #region Variable
        /// <summary>
        /// Source of the base URL field (GetService) for LoadData and SaveData; when it is null,
        /// LoadData starts from an empty K2Field and SaveData takes its base from the current URL
        /// text instead.
        /// </summary>
        private FormsGenerationDefaultClientEventWizard _FormsGenerationDefaultClientEventWizard;
        private FormsGenerationClientEventItemPropertyWizard _FormsGenerationDefaultClientEventPropertyWizard;
        FormsGenerationtEventItem _clientItem;
        #endregion

        #region Constructor
        /// <summary>
        /// Create the Settings Dialog we need 
        /// </summary>
        public SettingsPage(FormsGenerationtEventItem event1, FormsGenerationDefaultClientEventWizard _Wizard, FormsGenerationClientEventItemPropertyWizard _PropertyWizard)
        {
            this._FormsGenerationDefaultClientEventWizard = _Wizard;
            this._FormsGenerationDefaultClientEventPropertyWizard = _PropertyWizard;
            this.ClientItem = event1;
            InitializeComponent();
            InitializeResources();
            this.PageHelpIndex = "07002";
        }
        #endregion

        #region Properties
        private FormsGenerationtEventItem ClientItem
        {
            get
            {
                return _clientItem;
            }
            set
            {
                _clientItem = value;
            }
        }
        #endregion

        #region On Activate/DeActivate/Validate
        /// <summary>
        /// Defaults are read from ClientItem again each time the page is shown, so values changed
        /// on the item since the last visit appear here.
        /// </summary>
        protected override bool OnActivate()
        {
           
            LoadData();
            return true;
        }
        /// <summary>
        /// SaveData runs on every deactivation, writing the normalised name and the rebuilt URL
        /// back into ClientItem.
        /// </summary>
        protected override bool OnDeactivate()
        {
            SaveData();
            return true;
        }
        protected override bool OnValidate()
        {
            // Error markers from an earlier attempt are cleared first, so only the check that
            // fails now shows one; the filename format check runs before the required-field
            // checks.
            HideK2Error(txtPageName);
            HideK2Error(txtInternetURL);
            if (!IsValidFilenameFormat())
                return false;
            // An empty page name has already been rejected by IsValidFilenameFormat, so in
            // practice this branch guards only the URL.
            if (this.txtPageName.K2Field.Parts.Count == 0)
            {
                ShowK2Error(this.txtPageName, "Please provide a value for this field");
                return false;
            }
            else if (this.txtInternetURL.K2Field.Parts.Count == 0)
            {
                ShowK2Error(this.txtInternetURL, "Please provide a value for this field");
                return false;
            }
            return true;
        }
        #endregion

        protected override void OnSetPluginContext()
        {
            try
            {
                // Only non-empty item fields are copied, so a box keeps its current field while
                // the item has no parts yet; any exception here is ignored and base is still
                // called.
                if (ClientItem.ASPNETPageGenerationProperties.PageName.Parts.Count > 0)
                {
                    txtPageName.K2Field = ClientItem.ASPNETPageGenerationProperties.PageName;
                }
                if (ClientItem.InternetUrl.Parts.Count > 0)
                {
                    txtInternetURL.K2Field = ClientItem.InternetUrl;
                }
                // The page name box accepts only literal ValueTypePart parts and no dropped
                // fields, which keeps it a plain filename.
                Type[] types = { typeof(ValueTypePart) };
                txtPageName.AllowDrop = false;
                txtPageName.FieldPartFilter =  types;
            }
            catch 
            {
            }
            base.OnSetPluginContext();
        }

        #region Resources
        /// <summary>
        /// Dispose of the controls in this wizard page.
        /// </summary>
        /// <param name="disposing">True if managed objects should be disposed, otherwise false.</param>
        protected override void Dispose(bool disposing)
        {
            // Both text boxes are disposed and their references nulled before the base page is
            // disposed; a box that is already null is simply skipped.
            if (disposing)
            {
                if (this.txtPageName != null)
                {
                    this.txtPageName.Dispose();
                }
                this.txtPageName = null;
                if (this.txtInternetURL != null)
                {
                    this.txtInternetURL.Dispose();
                }
                this.txtInternetURL = null;
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Initialize the resource strings in this collection with any resources
        /// that need to be localized.
        /// </summary>
        /// <remarks>This method uses reflection to recursively iterate 
        /// through any controls that are the children of this page.
        /// This procedure assumes that any labels using localized resources
        /// have a Tag value that exactly matches the resource string key.</remarks>
        private void InitializeResources()
        {
            try
            {
                // Labels are localised from the resource set named by
                // FormsGenerationDefaultClientEventWizard.resString; a failure is shown in a modal
                // error box and does not stop construction.
                SourceCode.Workflow.WizardFramework.Localization.ResManager res = new SourceCode.Workflow.WizardFramework.Localization.ResManager(FormsGenerationDefaultClientEventWizard.resString);
                res.InitializeResources(this);
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error,
                    Resources.MessageBoxTitle_General,
                    ex.Message.ToString(),
                    SourceCode.Framework.ModalWindowButtonTypes.Ok);
            }
        }
        #endregion

        #region LoadData/SaveData
        /// <summary>
        /// Load data procedure
        /// </summary>
        void LoadData()
        {
            txtPageName.ParentWindowHandle = Wizard.Host.WindowHandle;
            txtInternetURL.ParentWindowHandle = Wizard.Host.WindowHandle;
            
            txtPageName.IsRequired = true;
            txtInternetURL.IsRequired = true;


            // Both boxes are required, and the URL box takes no typing or drops, so it changes
            // only through this page's code.
            txtInternetURL.AllowUserInput = false;
            txtInternetURL.AllowDrop = false;
            // An empty page name is replaced by a single literal part from GetPageName; for
            // example, process "Order Flow" gives "Order_Flow_Page_" followed by the first eight
            // hex digits of a new GUID.
            if (ClientItem.ASPNETPageGenerationProperties.PageName.DesignTimeValue == string.Empty)
            {
                ClientItem.ASPNETPageGenerationProperties.PageName.Parts.Clear();
                ClientItem.ASPNETPageGenerationProperties.PageName.Parts.Add(new ValueTypePart(GetPageName(_clientItem.Event)));
            }

            txtPageName.K2Field =  ClientItem.ASPNETPageGenerationProperties.PageName;
            txtInternetURL.K2Field = ClientItem.InternetUrl;
            
            // An empty URL gets a default: a clone of the wizard's service field (or an empty
            // field when there is no wizard), followed by
            // "/Workspace/ClientEventPages/<project>/", e.g.
            // "/Workspace/ClientEventPages/Sales_Project/" for project "Sales Project".
            if (txtInternetURL.DesignTimeValue == string.Empty)
            {
                K2Field k2fluri = new K2Field();
                if (_FormsGenerationDefaultClientEventWizard != null)
                {
                    k2fluri = _FormsGenerationDefaultClientEventWizard.GetService.Clone<K2Field>();

                }
                k2fluri.Parts.Add(new ValueTypePart("/Workspace/ClientEventPages/" + GetProjectName(_clientItem.Event.Activity.Process) + "/"));
                txtInternetURL.K2Field = k2fluri;
            }
            RefreshFormsTechnologies();
        }
        private string GetProjectName(Process CurrentProcess)
        {
            try
            {
                string Name = "";
                // Spaces and backslashes become underscores before ASPNETHelper.ReplaceIt runs, so
                // "Sales Project" is passed on as "Sales_Project".
                Name = CurrentProcess.Project.Name.Replace(" ","_").Replace("\\","_");

                Name = Name.Replace(" ", "_").Replace("\\", "_");
                return ASPNETHelper.ReplaceIt(Name);
            }
            catch (Exception Exc)
            {
                // Any exception yields the fixed folder name "ClientEvent".
                return "ClientEvent";
            } 
        }
        private string GetPageName(Event _clientItem)
        {
            try
            {
                // Only the first hyphen-separated group of the GUID is kept, giving an
                // eight-hex-digit suffix.
                string tempguid = System.Guid.NewGuid().ToString();
                if (tempguid.Contains("-"))
                {
                    tempguid = tempguid.Split('-')[0];
                }
                string iname = _clientItem.Name;
                string pname = _clientItem.Activity.Process.Name;
                iname = iname.Replace(" ", "_");
                iname = iname.Replace("-", "_");
                pname = pname.Replace(" ", "_");
                pname = pname.Replace("-", "_");
                try
                {
                    // A process name whose first character StandardValidation.IsNumber accepts
                    // gets the fixed prefix shown; the inner try turns an empty name, where
                    // Substring throws, into no prefix.
                    if (StandardValidation.IsNumber(pname.Substring(0, 1)))
                    {
                        pname = "K2" + pname;
                    }
                }
                catch
                {
                }
                // The result is built only from the process name and the GUID suffix; the event
                // name is not part of it.
                string k = pname + "_Page_" + tempguid;
                return  k;
            }
            catch (Exception Exc)
            {
                // If anything fails, the event's own unmodified name is returned.
                return _clientItem.Name;
            } 
        }

        /// <summary>
        /// The page name is normalised and then collapsed into one literal part. The URL is rebuilt
        /// from scratch, so edits made only to the URL are lost.
        /// </summary>
        private void SaveData()
        {
            K2Field k2fURI = new K2Field();
            ClientItem.ASPNETPageGenerationProperties.PageName = txtPageName.K2Field;
            string PageName = ClientItem.ASPNETPageGenerationProperties.PageName.DesignTimeValue;
            // Spaces, hyphens and ampersands become underscores, so "Order Form-A&B" becomes
            // "Order_Form_A_B".
            PageName = PageName.Replace(" ", "_");
            PageName = PageName.Replace("-", "_");
            PageName = PageName.Replace("&", "_");
            // A name whose first character StandardValidation.IsInteger accepts gets a leading
            // underscore, so "2Orders" becomes "_2Orders"; the length test keeps Substring from
            // running on an empty name.
            if (PageName.Length > 0 && StandardValidation.IsInteger(PageName.Substring(0, 1)))
            {
                PageName = "_" + PageName;
            }
            ClientItem.ASPNETPageGenerationProperties.PageName.Parts.Clear();
            ClientItem.ASPNETPageGenerationProperties.PageName.Parts.Add(new ValueTypePart(PageName));


            k2fURI = new K2Field();
            // The URL base is a clone of the wizard's service field when the wizard is set;
            // otherwise it comes from the current URL's first part.
            if (_FormsGenerationDefaultClientEventWizard != null)
            {
                k2fURI = _FormsGenerationDefaultClientEventWizard.GetService.Clone<K2Field>();

            }
            else if (txtInternetURL.K2Field.Parts.Count > 0)
            {
                // A first part that already holds the workspace path (the whole URL, as the page
                // name handler writes it) gives only the text before that path as the base.
                int pathIndex = txtInternetURL.K2Field.Parts[0].DesignTimeValue.IndexOf("/Workspace/ClientEventPages/");
                // With no workspace path, the whole first part becomes the base; with the path at
                // position 0, the base stays empty.
                if (pathIndex < 0)
                    k2fURI.Parts.Add(txtInternetURL.K2Field.Parts[0]);
                else if (pathIndex > 0)
                    k2fURI.Parts.Add(new ValueTypePart(txtInternetURL.K2Field.Parts[0].DesignTimeValue.Substring(0, pathIndex)));
            }
            // The path, the project folder and every page name part follow the base, e.g.
            // "<base>/Workspace/ClientEventPages/Sales_Project/Order_Form".
            k2fURI.Parts.Add("/Workspace/ClientEventPages/");
            k2fURI.Parts.Add(GetProjectName(_clientItem.Event.Activity.Process) + "/");
            foreach (K2FieldPart vtp in txtPageName.K2Field.Parts)
            {
                k2fURI.Parts.Add(vtp);
            }
            // ".aspx" is added only when that text appears nowhere in the lower-cased URL, so
            // "Order.ASPX" keeps its own extension.
            if (!k2fURI.DesignTimeValue.ToLower().Contains(".aspx"))
            {
                k2fURI.Parts.Add(".aspx");
            }
            txtInternetURL.K2Field = k2fURI;
            // The item is set to deliver only to the internet platform "ASP", and the other four
            // send flags are cleared.
            ClientItem.InternetPlatform = "ASP";
            ClientItem.SendToInternet = true;
            ClientItem.SendToExchange = false;
            ClientItem.SendToMobile = false; 
            ClientItem.SendToSmartForm = false;
            // The serial-number query part is added after the rebuild, and then the item gets a
            // clone of the box's field, e.g. ending in "Order_Form.aspx?" followed by the
            // serial-number part.
            CheckURLforSerialNo( this.txtInternetURL);
            ClientItem.InternetUrl = txtInternetURL.K2Field.Clone<K2Field>();

        }

        private void RefreshFormsTechnologies()
        {
            // The list is cleared before it is refilled, so repeated activations still show the
            // two entries once each, with the first one selected.
            cboFormsTechnology.Items.Clear();
            cboFormsTechnology.Items.Add(Resource.labelASPNETFormsType);
            cboFormsTechnology.Items.Add(Resource.labelIPFormsType);
            cboFormsTechnology.SelectedIndex= 0;
        }
        #endregion

        #region txtPageName_TextChanged
        private void txtPageName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Rewrites the URL box as one literal part made of the item's service value, the
                // workspace path, the page name and ".Aspx", with no project folder; failures are
                // ignored, and one that occurs while building the new part leaves the URL with no
                // parts.
                txtInternetURL.K2Field.Parts.Clear();
                txtInternetURL.K2Field.Parts.Add(
                    new ValueTypePart(
                        ((K2FieldPart)ClientItem.ASPNETPageGenerationProperties.Service).DesignTimeValue +
                            "/Workspace/ClientEventPages/" +
                                txtPageName.DesignTimeValue + ".Aspx"
                        )
                        );
            }
            catch
            {
            }
        }
        #endregion

        #region Validations

        /// <summary>
        /// Validate the filename to make sure the name doesnt start with a number or special characters
        /// </summary>
        /// <returns>true if the filename is valid</returns>
        /// <SCWIWIZARD> false, Check if the filename does not start with a number/Special Characters</SCWIWIZARD>
        private bool IsValidFilenameFormat()
        {
            //Check if its a valid filename
            if (txtPageName.K2Field.Parts.Count == 0)
            {
                // An empty page name fails with the format error, which also keeps the later
                // Substring and Parts[0] calls from running on zero parts.
                ShowK2Error(txtPageName, Resource.errorIncorrectNameFormat);
                return false;
            }



            //Or has Spaces in it
            //Or has a a extention larger then 4 chars exluding the dot eg .aspx
            if (txtPageName.DesignTimeValue.Contains(" "))
            {
                ShowK2Error(txtPageName, Resource.errorIncorrectNameFormat);
                return false;
            }

            // A name whose first character parses as a number in the current culture fails, e.g.
            // "1Order".
            string TempStart = txtPageName.DesignTimeValue.Substring(0, 1);
            if (isNumeric(TempStart, NumberStyles.Any))
            {
                ShowK2Error(txtPageName, Resource.errorIncorrectNameFormat);
                return false;
            }

            // The owning process name must not start with a number either, reported with
            // errorIncorrectNameFormat2; it is checked only when item, event, activity and process
            // are all present.
            if (ClientItem != null && ClientItem.Event != null && ClientItem.Event.Activity != null && ClientItem.Event.Activity.Process != null)
            {
                string ProcessName = ClientItem.Event.Activity.Process.Name;
                TempStart = ProcessName.Substring(0, 1);
                if (isNumeric(TempStart, NumberStyles.Any))
                {
                    ShowK2Error(txtPageName, Resource.errorIncorrectNameFormat2);
                    return false;
                }
            }

            // The expression and extension checks apply only when the first part is a literal
            // ValueTypePart; names led by any other part type pass here.
            if (txtPageName.K2Field.Parts[0].GetType().Equals(typeof(ValueTypePart)))
            {
                //Check if field part value has any expressions in it
                if (K2Regex.CheckForExpression(txtPageName.DesignTimeValue))
                {
                    ShowK2Error(txtPageName, Resource.errorIncorrectNameFormat);
                    return false;
                }

                //ensure the filename does not include any extra . eg .fred, this is invalid testform.fred.aspx
                string[] splitHtmlFileName = txtPageName.DesignTimeValue.Split('.');
                // A name with exactly one dot needs text before the dot and an extension of 1–4
                // characters: "Order.aspx" passes, while ".aspx" and "Order.config5" fail.
                if (splitHtmlFileName.Length.Equals(2))
                {
                    if (splitHtmlFileName[0].Length.Equals(0))
                    {
                        ShowK2Error(txtPageName, Resource.errorIncorrectNameFormat);
                        return false;
                    }
                    if (splitHtmlFileName[1].Length > 4 || splitHtmlFileName[1].Length.Equals(0))
                    {
                        ShowK2Error(txtPageName, Resource.errorIncorrectNameFormat);
                        return false;
                    }
                    HideK2Error(txtPageName);
                    return true;
                }
                return true;
            }
            HideK2Error(txtPageName);
            return true;
        }
        #endregion
        private void CheckURLforSerialNo(K2TextBox oTextBox)
        {
            CheckURLforSerialNo(oTextBox, "SN");
        }
        private void CheckURLforSerialNo(K2TextBox oTextBox, string variablename)
        {
            K2Field k2fURI = new K2Field();
            // Nothing is appended to an empty URL or to one that already holds a
            // SerialNoFieldPart, so calling this twice adds only one serial-number part.
            if (oTextBox.K2Field.Parts.Count > 0)
            {

                bool boolFoundSerialNoFieldPart = false;
                foreach (K2FieldPart FieldPart in oTextBox.K2Field.Parts)
                {
                    if (FieldPart is SerialNoFieldPart)
                    {
                        boolFoundSerialNoFieldPart = true;
                    }
                }
                if (boolFoundSerialNoFieldPart == false)
                {

                    // The separator depends on whether the URL already has a query: "Order.aspx"
                    // gets "?", while "Order.aspx?id=1" gets "&", and the serial-number part
                    // follows it.
                    if (oTextBox.K2Field.DesignTimeValue.ToUpper().IndexOf('?') == -1)
                    {
                        k2fURI = new K2Field();
                        k2fURI = oTextBox.K2Field;
                        k2fURI.Parts.Add(new ValueTypePart("?"));
                        oTextBox.K2Field = k2fURI;
                    }
                    else
                    {
                        k2fURI = new K2Field();
                        k2fURI = oTextBox.K2Field;
                        k2fURI.Parts.Add(new ValueTypePart("&"));
                        oTextBox.K2Field = k2fURI;
                    }

                    //Add in serial number paracy
                    k2fURI = new K2Field();
                    k2fURI = oTextBox.K2Field;
                    k2fURI.Parts.Add(new SerialNoFieldPart());
                    oTextBox.K2Field = k2fURI;
                }

            }
        }

       
        /// <summary>
        /// True when the whole string parses as a Double under the given styles and the current
        /// culture; callers pass one character, so a digit such as "7" gives true and a letter
        /// gives false.
        /// </summary>
        public bool isNumeric(string val, System.Globalization.NumberStyles NumberStyle)
        {
            Double result;
            return Double.TryParse(val, NumberStyle,
                System.Globalization.CultureInfo.CurrentCulture, out result);
        }
    }
}
