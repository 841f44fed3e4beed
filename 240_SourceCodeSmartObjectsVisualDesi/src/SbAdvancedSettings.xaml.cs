/*
 * Provides a wizard page for a SmartObject property's advanced settings: key, unique, sort,
 * constant size and encrypted flags, plus a maximum size, decimal places and time precision.
 * SetProperty must be called first. It stores the property and the parent window, loads the passed
 * values, and uses the property's type to choose which grid rows are shown, which check boxes are
 * enabled and which default goes into an empty box. The caller then runs IsValidValues, which
 * checks only the numeric box that applies to the type, and reads the results through the internal
 * getters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Authoring;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Framework;
using ModalWindow = SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow;

namespace SourceCode.SmartObjects.VisualDesigners
{
    /// <summary>
    /// Interaction logic for SbAdvancedSettings.xaml
    /// </summary>
    public partial class SbAdvancedSettings : WizardPage
    {
        /// <summary>
        /// The property being edited. It is null until SetProperty runs, and its Type drives both
        /// the layout chosen in SetProperty and the checks made in IsValidValues.
        /// </summary>
        private SmartObjectGridViewProperty _soProp;
        /// <summary>
        /// Its WindowHandle owns every error message that IsValidValues shows.
        /// </summary>
        private IModalWindow    _parentWindow;

        /// <summary>
        /// Constructor
        /// </summary>
        public SbAdvancedSettings()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent because the named text blocks exist only once the
            // XAML has been loaded.
            InitializeResources();
        }
        /// <summary>
        /// Fills the title bar and every column heading from the resource strings.
        /// </summary>
        private void InitializeResources()
        {
            TitleBarContent = Properties.SmartObjectResources.PropSBSettings;
            this.SBSettings.Text = Properties.SmartObjectResources.PropSBSettings;
            this.KeyHeading.Text = Properties.SmartObjectResources.PropKeyText;
            this.uniqueHeading.Text = Properties.SmartObjectResources.Unique;
            this.sortHeading.Text = Properties.SmartObjectResources.Sort;
            this.maxHeading.Text = Properties.SmartObjectResources.MaxSize;
            this.decHeading.Text = Properties.SmartObjectResources.DecPlaces;
            this.timeHeading.Text = Properties.SmartObjectResources.TimePrec;
            this.constnatHeading.Text = Properties.SmartObjectResources.ConstantSizedHead;
            this.encryptedHeading.Text = Properties.SmartObjectResources.EncryptedHead;

        }
        /// <summary>
        /// IsChecked is a nullable bool, so comparing with true makes an unset or indeterminate box
        /// read as false. The other flag getters work the same way.
        /// </summary>
        internal bool KeyCheck
        {
            get { return _keyCheck.IsChecked == true; }
        }
        internal bool UniqueCheck
        {
            get { return _uniqueCheck.IsChecked == true; }
        }
        internal bool SortCheck
        {
            get { return _sortCheck.IsChecked == true; }
        }
        internal bool ConstantSizeCheck
        {
            get { return _constantSizeCheck.IsChecked == true; }
        }
        /// <summary>
        /// The three integer getters use Int32.Parse, which throws on empty or non-numeric text.
        /// Read them only after IsValidValues has passed, and only the one that applies to the
        /// property type, because the other boxes may still be empty.
        /// </summary>
        internal int MaxSizeCheck
        {
            get { return System.Int32.Parse(_maxSizeCheck.Text); }
        }
        internal int DecimalPlaces
        {
            get { return System.Int32.Parse(_decimalPlacesCheck.Text); }
        }
        internal int TimePrecision
        {
            get { return System.Int32.Parse(_timePrecisionText.Text); }
        }

        /// <summary>
        /// Checks only the box that applies to the property's type and stops at the first failure.
        /// It shows a modal error owned by the parent window and returns false. Types with no
        /// numeric box, such as YesNo, return true at once.
        /// </summary>
        internal bool IsValidValues()
        {

            if (_soProp.Type == PropertyDefinitionType.Time)
            {
                int time;
                // A parse failure gets a message that includes the text the user typed; an
                // out-of-range number gets a separate size message.
                if (!System.Int32.TryParse(_timePrecisionText.Text, out time))
                {
                    ModalWindow.ShowMessage(_parentWindow.WindowHandle, ModalWindowIconTypes.Error, Properties.SmartObjectResources.ErrorHead, string.Format(Properties.SmartObjectResources.InvalidTimeValueMessage, _timePrecisionText.Text), ModalWindowButtonTypes.OK);
                    return false;
                }
                // The accepted range is 0 to 7 inclusive. For example, "8" fails here, while "x"
                // already failed at the parse step.
                if(time<0 || time>7)
                {
                    ModalWindow.ShowMessage(_parentWindow.WindowHandle, ModalWindowIconTypes.Error, Properties.SmartObjectResources.ErrorHead, Properties.SmartObjectResources.InvalidTimeValueSizeMessage, ModalWindowButtonTypes.OK);
                    return false;
                }

            }

            if (_soProp.Type == PropertyDefinitionType.Decimal)
            {
                int dec;
                if (!System.Int32.TryParse(_decimalPlacesCheck.Text, out dec))
                {
                    ModalWindow.ShowMessage(_parentWindow.WindowHandle, ModalWindowIconTypes.Error, Properties.SmartObjectResources.ErrorHead, string.Format(Properties.SmartObjectResources.InvalidDecValueMessage, _decimalPlacesCheck.Text), ModalWindowButtonTypes.OK);
                    return false;
                }
                // The accepted range is 0 to 38 inclusive, so "2" passes and "39" fails.
                if(dec<0 || dec>38)
                {
                    ModalWindow.ShowMessage(_parentWindow.WindowHandle, ModalWindowIconTypes.Error, Properties.SmartObjectResources.ErrorHead, Properties.SmartObjectResources.InvalidDecValueSizeMessage, ModalWindowButtonTypes.OK);
                    return false;
                }
            }
            // Text and Memo share the parse step but have separate ranges.
            if (_soProp.Type == PropertyDefinitionType.Text || _soProp.Type == PropertyDefinitionType.Memo)
            {
                int max;
                if (!System.Int32.TryParse(_maxSizeCheck.Text, out max))
                {
                    ModalWindow.ShowMessage(_parentWindow.WindowHandle, ModalWindowIconTypes.Error, Properties.SmartObjectResources.ErrorHead, string.Format(Properties.SmartObjectResources.InvalidMaxValueMessage,_maxSizeCheck.Text), ModalWindowButtonTypes.OK);
                    return false;
                }
                if(_soProp.Type == PropertyDefinitionType.Memo)
                {
                    // Memo accepts 100 to 4000 and Text accepts 1 to 450. For example, 50 passes
                    // for Text but fails for Memo, and 1000 passes for Memo but fails for Text.
                    if(max<100 || max>4000)
                    {
                        ModalWindow.ShowMessage(_parentWindow.WindowHandle, ModalWindowIconTypes.Error, Properties.SmartObjectResources.ErrorHead, Properties.SmartObjectResources.InvalidMaxValueMemoMessage, ModalWindowButtonTypes.OK);
                        return false;
                    }
                }
                if(_soProp.Type == PropertyDefinitionType.Text)
                {
                    if(max <1 || max >450)
                    {
                        ModalWindow.ShowMessage(_parentWindow.WindowHandle, ModalWindowIconTypes.Error, Properties.SmartObjectResources.ErrorHead, Properties.SmartObjectResources.InvalidMaxValueTextMessage, ModalWindowButtonTypes.OK);
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Dispose Method
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Drops both references before the base class disposes, so the page no longer holds
            // the property or its window.
            _soProp = null;
            _parentWindow = null;
            base.Dispose(disposing);
        }


        /// <summary>
        /// Must run before IsValidValues, which reads _soProp and _parentWindow. A value of -1 for
        /// maxsize, decPlaces or timePrec means "no value". That box is left empty, so the matching
        /// Show method can fill in its default. The key box comes from the property's IsUnique, not
        /// from the unique argument.
        /// </summary>
        internal void SetProperty(SmartObjectGridViewProperty soProp,IModalWindow parentWindow, bool unique, bool sort, bool constant, int maxsize, int decPlaces, int timePrec, bool encrypted)
        {
            _parentWindow = parentWindow;
            _soProp = soProp;
            _keyCheck.IsChecked = _soProp.IsUnique;
            _uniqueCheck.IsChecked = unique;
            _sortCheck.IsChecked = sort;
            _constantSizeCheck.IsChecked = constant;
            // Clears the boxes first so that text from an earlier call on the same page cannot
            // survive, because the Show methods fill a default only into an empty box.
            _maxSizeCheck.Text = "";
            _decimalPlacesCheck.Text = "";
            _timePrecisionText.Text = "";
            encryptedCheck.IsChecked = encrypted;
            if (maxsize != -1)
                _maxSizeCheck.Text = maxsize.ToString();
            if (decPlaces != -1)
                _decimalPlacesCheck.Text = decPlaces.ToString();
            if (timePrec != -1)
                _timePrecisionText.Text = timePrec.ToString();

            // Matches the lower-cased enum name. A type not listed here leaves the row heights and
            // enabled states as they were.
            switch (_soProp.Type.ToString().ToLowerInvariant())
            {
                case "text":
                    ShowText(100);
                    break;
                case "decimal":
                    ShowDecimal(2);
                    break;
                case "autonumber":
                    ShowDefualt();
                    // AutoNumber forces both unique and key on and locks them. AutoGuid forces
                    // unique on and locks it, but leaves key editable with the checked state it
                    // was given.
                    _uniqueCheck.IsChecked = true;
                    _uniqueCheck.IsEnabled = false;
                    _keyCheck.IsChecked = true;
                    _keyCheck.IsEnabled = false;
                    break;
                case "autoguid":
                    ShowDefualt();
                    _uniqueCheck.IsChecked = true;
                    _uniqueCheck.IsEnabled = false;
                    _keyCheck.IsEnabled = true;
                    break;
                case "memo":
                    // Memo defaults to 4000 and Text to 100. For example, passing maxsize -1 for a
                    // Memo shows "4000", which sits at the top of the range IsValidValues accepts.
                    ShowText(4000);                
                    break;
                case "number":
                    ShowNumber();
                    break;
                case "yesno":
                    ShowDefualt();
                    break;
                case "datetime":
                    ShowDefualt();
                    break;
                case "date":
                    ShowDefualt();
                    break;
                case "guid":
                    ShowDefualt();
                    break;
                case "multivalue":
                    ShowNone();
                    break;
                case "hyperlink":
                    ShowDefualt();
                    break;
                case "file":
                    ShowNone();
                    break;
                case "image":
                    ShowNone();
                    break;                    
                case "time":
                    // A time value defaults to a precision of 0.
                    ShowTime(0);
                    break;
            }
        }
        /// <summary>
        /// Rows 1 to 3 are shown at 30 units and rows 4 to 8 are collapsed to height 0. The key,
        /// unique and sort boxes are disabled, while the constant size and encrypted boxes keep
        /// whatever state SetProperty gave them.
        /// </summary>
        private void ShowNone()
        {
            _keyCheck.IsEnabled = false;
            _uniqueCheck.IsEnabled = false;
            _sortCheck.IsEnabled = false;
            grid.RowDefinitions[1].Height = new GridLength(30);
            grid.RowDefinitions[2].Height = new GridLength(30);
            grid.RowDefinitions[3].Height = new GridLength(30);

            grid.RowDefinitions[4].Height = new GridLength(0);
            grid.RowDefinitions[5].Height = new GridLength(0);
            grid.RowDefinitions[6].Height = new GridLength(0);
            grid.RowDefinitions[7].Height = new GridLength(0);
            grid.RowDefinitions[8].Height = new GridLength(0);
        }
        /// <summary>
        /// Uses the same layout as ShowNone but re-enables the three check boxes, so a lock set by
        /// an earlier call on the same page does not carry over.
        /// </summary>
        private void ShowDefualt()
        {
            _keyCheck.IsEnabled = true;
            _uniqueCheck.IsEnabled = true;
            _sortCheck.IsEnabled = true;
            grid.RowDefinitions[1].Height = new GridLength(30);
            grid.RowDefinitions[2].Height = new GridLength(30);
            grid.RowDefinitions[3].Height = new GridLength(30);

            grid.RowDefinitions[4].Height = new GridLength(0);
            grid.RowDefinitions[5].Height = new GridLength(0);
            grid.RowDefinitions[6].Height = new GridLength(0);
            grid.RowDefinitions[7].Height = new GridLength(0);
            grid.RowDefinitions[8].Height = new GridLength(0);
        }
        /// <summary>
        /// Shows rows 5 and 7 along with the first three. The default goes in only when the box is
        /// empty, so a value passed to SetProperty wins. For example, decPlaces 4 stays "4", while
        /// -1 becomes "2".
        /// </summary>
        private void ShowDecimal(int defaultDecimal)
        {
            _keyCheck.IsEnabled = true;
            _uniqueCheck.IsEnabled = true;
            _sortCheck.IsEnabled = true;
            grid.RowDefinitions[1].Height = new GridLength(30);
            grid.RowDefinitions[2].Height = new GridLength(30);
            grid.RowDefinitions[3].Height = new GridLength(30);

            grid.RowDefinitions[4].Height = new GridLength(0);
            grid.RowDefinitions[5].Height = new GridLength(30);
            grid.RowDefinitions[6].Height = new GridLength(0);
            grid.RowDefinitions[7].Height = new GridLength(30);
            grid.RowDefinitions[8].Height = new GridLength(0);
            if (String.IsNullOrEmpty(_decimalPlacesCheck.Text))
                _decimalPlacesCheck.Text = defaultDecimal.ToString();
            
        }
        /// <summary>
        /// Of rows 4 to 8, only row 8 is shown. An empty precision box becomes the given default.
        /// </summary>
        private void ShowTime(int defaultPrecision)
        {
            _keyCheck.IsEnabled = true;
            _uniqueCheck.IsEnabled = true;
            _sortCheck.IsEnabled = true;
            grid.RowDefinitions[1].Height = new GridLength(30);
            grid.RowDefinitions[2].Height = new GridLength(30);
            grid.RowDefinitions[3].Height = new GridLength(30);

            grid.RowDefinitions[4].Height = new GridLength(0);
            grid.RowDefinitions[5].Height = new GridLength(0);
            grid.RowDefinitions[6].Height = new GridLength(0);
            grid.RowDefinitions[7].Height = new GridLength(0);
            grid.RowDefinitions[8].Height = new GridLength(30);
            if (String.IsNullOrEmpty(_timePrecisionText.Text))
                _timePrecisionText.Text = defaultPrecision.ToString();

        }
        /// <summary>
        /// Shows rows 4 to 6 and hides rows 7 and 8. An empty size box gets defaultMax, either 100
        /// or 4000 depending on which case calls it.
        /// </summary>
        private void ShowText(int defaultMax)
        {
            _keyCheck.IsEnabled = true;
            _uniqueCheck.IsEnabled = true;
            _sortCheck.IsEnabled = true;
            grid.RowDefinitions[1].Height = new GridLength(30);
            grid.RowDefinitions[2].Height = new GridLength(30);
            grid.RowDefinitions[3].Height = new GridLength(30);

            grid.RowDefinitions[4].Height = new GridLength(30);
            grid.RowDefinitions[5].Height = new GridLength(30);
            grid.RowDefinitions[6].Height = new GridLength(30);
            grid.RowDefinitions[7].Height = new GridLength(0);
            grid.RowDefinitions[8].Height = new GridLength(0);
            if (String.IsNullOrEmpty(_maxSizeCheck.Text))
                _maxSizeCheck.Text = defaultMax.ToString();
        }
        /// <summary>
        /// Shows row 5 but, unlike the other Show methods, fills in no default value.
        /// </summary>
        private void ShowNumber()
        {
            _keyCheck.IsEnabled = true;
            _uniqueCheck.IsEnabled = true;
            _sortCheck.IsEnabled = true;
            grid.RowDefinitions[1].Height = new GridLength(30);
            grid.RowDefinitions[2].Height = new GridLength(30);
            grid.RowDefinitions[3].Height = new GridLength(30);

            grid.RowDefinitions[4].Height = new GridLength(0);
            grid.RowDefinitions[5].Height = new GridLength(30);
            grid.RowDefinitions[6].Height = new GridLength(0);
            grid.RowDefinitions[7].Height = new GridLength(0);
            grid.RowDefinitions[8].Height = new GridLength(0);
        }

    }
}
