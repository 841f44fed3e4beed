/*
 * Builds and validates a wizard page where the user gives the name, description, quick-launch
 * setting, list template type and optional external content type of a SharePoint list or library
 * that the wizard creates or edits. The constructor wires the UI handlers. Each OnActivate
 * rebuilds the page through InitPage, which runs layout, controls and population from EventItem;
 * in Edit mode it also looks up the existing list on the site to record its base template.
 * OnValidate checks the boxes and resolves the template type, either from the browser dialog's
 * selection or by name on the site, and sets per-field flags that IsValidPage combines.
 * OnDeactivate writes the boxes' fields back onto EventItem. Site resolution goes through the
 * lazily built SharePointValidation, and a successful site check can replace DesignTimeSiteURL on
 * the wizard definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using E = SourceCode.Workflow.WizardFramework.Extensions;
using ZenlaNix = SourceCode.Workflow.Design;
using RM = SourceCode.Workflow.WizardFramework.Localization.ResourceMarshal;
using R = SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources;
using SPC = SourceCode.Workflow.SharePoint.Common;
using ZenlaNixSPLA = SourceCode.Workflow.Design.SharePoint.ListsAndLibraries;
using K2CommonSPLA = SourceCode.Workflow.Common.SharePoint.ListsAndLibraries;
using K2Wizard = SourceCode.Workflow.WizardFramework;
using K2WizardValidation = SourceCode.Workflow.Wizards.Validation;
using K2WizardSP = SourceCode.Workflow.Wizards.SharePoint.Common;
using K2WizardSPBrowser = SourceCode.Workflow.Wizards.SharePoint.Browser;
using K2WizardVisual = SourceCode.Workflow.VisualDesigners.WizardHost;
using K2 = SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries
{
  /// <summary>
  /// Interaction logic for StdDetailsPage.xaml
  /// </summary>
  public partial class StdDetailsPage : K2Wizard.WizardPage
	{
    #region Fields

    /// <summary>
    /// Fallback used by the PropertyWizard getter when base.Wizard is null; it is only filled
    /// through the setter or by caching base.Wizard.
    /// </summary>
    private K2Wizard.PropertyWizard _propertyWizard;
    /// <summary>
    /// These text boxes and their browser buttons are created in code rather than XAML, and
    /// InitPageLayout places them in grdMain. InitPageControls links each box to its button.
    /// </summary>
    private K2Wizard.Controls.K2TextBox _k2TxtSPListName = new K2Wizard.Controls.K2TextBox();
    private K2Wizard.Controls.K2TextBox _k2TxtSPListDesc = new K2Wizard.Controls.K2TextBox();
    private K2Wizard.Controls.K2TextBox _k2TxtOnQLUseThis = new K2Wizard.Controls.K2TextBox();
    private K2Wizard.Controls.K2TextBox _k2TxtSPListType = new K2Wizard.Controls.K2TextBox();
    private Button _btnSPListName = new Button();
    private Button _btnSPListDesc = new Button();
    private Button _btnOnQLUseThis = new Button();
    private Button _btnSPListType = new Button();
    /// <summary>
    /// Created on first read of ResMngr; Dispose disposes it and sets it to null.
    /// </summary>
    private K2Wizard.Localization.ResManager _resMngr = null;

    /// <summary>
    /// Each flag is reset to true and recomputed by OnValidate, and IsValidSite can also clear
    /// _validTemplateType. Starting at true means the page counts as valid before its first
    /// validation.
    /// </summary>
    private bool _validListName = true;
    private bool _validQLUseThis = true;
    private bool _validTemplateType = true;
    private bool _validExternalContentType = true;

    /// <summary>
    /// Scratch field that InitPageControls rebuilds around EventItem. Callers replace its parts and
    /// then assign a Clone to a text box, so each box gets its own field instead of sharing this
    /// one.
    /// </summary>
    private K2.K2Field _tmpK2Field;
    private K2WizardSP.WizardData _wizardData;
    private K2WizardSP.SharePointValidation _sharePointValidation = null;
    /// <summary>
    /// While true, every read of SharePointValidation builds a new validator, so one made before a
    /// host existed is replaced once the host is present.
    /// </summary>
    private bool _isSPValidationHostNull = true;
    private ZenlaNix.SharePoint.ListsAndLibraries.ListAndLibraryWizardDefinition _listAndLibraryWizardDefintion;
    /// <summary>
    /// Kept in a field so OnValidate can read SelectedListTemplate after the browse button was
    /// used.
    /// </summary>
    private K2WizardSPBrowser.DialogWindow _browserDialog;
    /// <summary>
    /// Text of the list type box just after browsing. OnValidate compares it with the current text
    /// to tell whether the user changed the value after picking it.
    /// </summary>
    private string _browsedListType;
    /// <summary>
    /// Shared wizard helper; OnValidate asks it to prepare the later pages once the template type
    /// is valid.
    /// </summary>
    private ListsAndLibrariesCommon _listsAndLibrariesCommon;

    /// <summary>
    /// External content type box and its button. _k2TxtSPListType_TextChanged enables them only
    /// when the list type text is "external list".
    /// </summary>
    private K2Wizard.Controls.K2TextBox _k2TxtExternalCT = new K2Wizard.Controls.K2TextBox();
    private Button _btnExternalCT = new Button();

    #endregion

    #region Constructors

    /// <summary>
    /// Resolves the wizard definition from the event, stores the shared wizard data and helper, and
    /// subscribes the UI handlers. Dispose removes most of these subscriptions.
    /// </summary>
    public StdDetailsPage(SourceCode.Framework.PersistableContainerObject obj, 
                          K2WizardSP.WizardData wizardData, 
                          ListsAndLibrariesCommon wizardCommon)
      : base(obj)
		{
			this.InitializeComponent();

      // Uses an 'as' cast, so the field is null when the event carries another kind of definition.
      // OnActivate, OnValidate and most helpers dereference it.
      _listAndLibraryWizardDefintion = ((K2.Event) this.Event).WizardDefinition as 
        ZenlaNix.SharePoint.ListsAndLibraries.ListAndLibraryWizardDefinition;
      _wizardData = wizardData;
      _listsAndLibrariesCommon = wizardCommon;

      lblSetupDesignTimeValues.MouseDown += new System.Windows.Input.MouseButtonEventHandler(lblSetupDesignTimeValues_MouseDown);
      radYes.Checked += new RoutedEventHandler(radYes_Checked);
      radNo.Checked += new RoutedEventHandler(radNo_Checked);
      radUseThis.Checked += new RoutedEventHandler(radUseThis_Checked);
      radUseThis.Unchecked += new RoutedEventHandler(radUseThis_Unchecked);
      this.btnBrowse.Click += new RoutedEventHandler(btnBrowse_Click);
      this.btnVerifyEctSource.Click += new RoutedEventHandler(btnVerifyEctSource_Click);
      // The Loaded handler sets initial focus and the tab order of the controls created in code.
      this.Loaded += new RoutedEventHandler(StdDetailsPage_Loaded);
    }

    #endregion

    #region Properties

    /// <summary>
    /// The getter prefers base.Wizard and caches it. When base.Wizard is null it falls back to the
    /// value set earlier, and it throws when neither is available.
    /// </summary>
    public K2Wizard.PropertyWizard PropertyWizard
    {
      get
      {
        if (_propertyWizard == null && base.Wizard == null)
          throw new NullReferenceException("PropertyWizard cannot be null.");

        if (base.Wizard != null)
          _propertyWizard = base.Wizard;

        return _propertyWizard;
      }
      set
      {
        _propertyWizard = value;
      }
    }

    /// <summary>
    /// The 'as' cast makes this null when DataObject is not a ListAndLibraryEvent.
    /// </summary>
    public ZenlaNixSPLA.ListAndLibraryEvent Event
    {
      get { return base.DataObject as ZenlaNixSPLA.ListAndLibraryEvent; }
    }

    /// <summary>
    /// Unlike Event, this uses a direct cast, so it throws InvalidCastException when DataObject is
    /// another type.
    /// </summary>
    public ZenlaNixSPLA.ListAndLibraryEventItem EventItem
    {
      get { return ((ZenlaNixSPLA.ListAndLibraryEvent) base.DataObject).EventItem; }
    }

    /// <summary>
    /// Built once on first use from the Resource bundle of this assembly's namespace.
    /// </summary>
    public K2Wizard.Localization.ResManager ResMngr
    {
      get
      {
        if (_resMngr == null)
          _resMngr = new K2Wizard.Localization.ResManager
            ("SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources.Resource");
        return _resMngr;
      }
    }

    public System.Globalization.CultureInfo CI
    {
      get { return System.Globalization.CultureInfo.CurrentUICulture; }
    }

    public K2WizardSP.WizardData WizardData
    {
      get { return _wizardData; }
      set { _wizardData = value; }
    }

    /// <summary>
    /// Rebuilt on access until one is built while the host is non-null, and cached after that. For
    /// example, if the host is null on the first read, the flag stays true; on the next read with a
    /// host present the validator is rebuilt and the flag becomes false.
    /// </summary>
    public K2WizardSP.SharePointValidation SharePointValidation
    {
      get
      {
        if (_sharePointValidation == null || _isSPValidationHostNull)
        {
          _isSPValidationHostNull = (PropertyWizard.Host == null);
          _sharePointValidation = new K2WizardSP.SharePointValidation
            (
              PropertyWizard.Host, base.DataObject, _wizardData.GlobalCredentialCache
            );
        }
        return _sharePointValidation;
      }
      set { _sharePointValidation = value; }
    }
 
    #endregion

    #region Event handlers

    /// <summary>
    /// Loads localized resources and registers a context service with the property wizard for each
    /// of the five text boxes, so their browser buttons can show wizard context.
    /// </summary>
    protected override void OnSetPluginContext()
    {
      base.OnSetPluginContext();

      this.InitializeResources();

      if (PropertyWizard != null)
      {
        K2WizardSP.Shared.AddContextService(_k2TxtSPListName, this.PropertyWizard);
        K2WizardSP.Shared.AddContextService(_k2TxtSPListDesc, this.PropertyWizard);
        K2WizardSP.Shared.AddContextService(_k2TxtOnQLUseThis, this.PropertyWizard);
        K2WizardSP.Shared.AddContextService(_k2TxtSPListType, this.PropertyWizard);
        K2WizardSP.Shared.AddContextService(_k2TxtExternalCT, this.PropertyWizard);
      }
    }

    /// <summary>
    /// Rebuilds the page on every activation and clears the "use this" box unless that option is
    /// selected. In Edit mode it also fills in the existing list's name and template before
    /// refreshing the design-time link.
    /// </summary>
    protected override bool OnActivate()
    {
      this.InitPage();

      if (!radUseThis.IsChecked.Value)
        _k2TxtOnQLUseThis.Clear();

      if (_listAndLibraryWizardDefintion.SelectedAction.Equals(K2CommonSPLA.ActionTypes.Edit))
      {
        // The stored SPList value is used only when the name box is empty, so a name the user
        // already typed survives re-activation.
        if (String.IsNullOrEmpty(_k2TxtSPListName.DesignTimeValue))
        {
          _tmpK2Field.Parts.Clear();
          _tmpK2Field.Parts.Add(new ZenlaNix.ValueTypePart(EventItem.SPList.DesignTimeValue));
          _k2TxtSPListName.K2Field = _tmpK2Field.Clone<K2.K2Field>();
        }

        // In Edit mode the list type box, which InitPageControls disables, shows the name of the
        // list chosen earlier in the wizard.
        _tmpK2Field.Parts.Clear();
        _tmpK2Field.Parts.Add(new ZenlaNix.ValueTypePart(_listAndLibraryWizardDefintion.SelectedListName));
        _k2TxtSPListType.K2Field = _tmpK2Field.Clone<K2.K2Field>();

        // On failure IsValidSite shows its error on the list type box and marks the template type
        // invalid, and the lookup below is skipped.
        if (IsValidSite(true))
        {
          // The Lists helper targets the resolved design-time site URL and is disposed when the
          // block ends.
          using (SourceCode.Workflow.SharePoint.Common.Lists k2ListsCommon = new SourceCode.Workflow.SharePoint.Common.Lists
            (this.SharePointValidation.GetSharePointSite(EventItem.SPSiteURL, 
            _listAndLibraryWizardDefintion.DesignTimeSiteURL).DesignTimeValue))
          {
            // The list is fetched by its resolved design-time name, using the wizard's shared
            // credential cache.
            SourceCode.SharePoint.WebServices.K2SPList tmpList = k2ListsCommon.GetList(
              SharePointValidation.GetSharePointList(EventItem.SPList, 
              _listAndLibraryWizardDefintion.DesignTimeListName).DesignTimeValue,
              false, false, false, WizardData.GlobalCredentialCache);

            // If the list is not found, SPListTemplateType keeps its previous value.
            if (tmpList != null)
            {
              EventItem.SPListTemplateType.Parts.Clear();
              EventItem.SPListTemplateType.Parts.Add(new ZenlaNix.ValueTypePart(tmpList.BaseTemplate.ToString()));
            }
          }
        }
      }

      // A successful IsValidSite can change DesignTimeSiteURL, so the design-time link is
      // refreshed last.
      SetDesignTimeEditValue();

      return true;
    }

    /// <summary>
    /// Hands the boxes' fields to EventItem. When "use this" is not selected, OnQuickLaunch is
    /// replaced by a literal from radYes, so radNo checked stores "False".
    /// </summary>
    protected override bool OnDeactivate()
    {
      EventItem.SPListName = _k2TxtSPListName.K2Field;
      EventItem.SPListDesc = _k2TxtSPListDesc.K2Field;
      EventItem.OnQuickLaunch = _k2TxtOnQLUseThis.K2Field;

      if (!radUseThis.IsChecked.Value)
      {
        EventItem.OnQuickLaunch.Parts.Clear();
        EventItem.OnQuickLaunch.Parts.Add(new ZenlaNix.ValueTypePart(radYes.IsChecked.Value.ToString()));
      }

      EventItem.SPListType = _k2TxtSPListType.K2Field;
      EventItem.ExternalContentType = _k2TxtExternalCT.K2Field;

      return true;
    }

    /// <summary>
    /// Hides the earlier errors first so that only the failures of this pass are shown. The
    /// template type and external content type checks run only when the list type box is required,
    /// which InitPageControls sets outside Edit mode.
    /// </summary>
    protected override bool OnValidate()
    {
      /* NOTE: In order to view error tooltip/bubble upon load, all validations need to AFTER loading the page */
      _validListName = true;
      base.HideK2Error(_k2TxtSPListName);

      _validQLUseThis = true;
      base.HideK2Error(_k2TxtOnQLUseThis);

      _validTemplateType = true;
      base.HideK2Error(_k2TxtSPListType);

      // Builds the message by putting the label, with its colon removed, into {0}. A label "List
      // Name:" becomes "List Name".
      if (K2WizardValidation.StandardValidation.IsEmpty(_k2TxtSPListName))
      {
        base.ShowK2Error(_k2TxtSPListName, SPSharedResources.errorEmptyField.Replace("{0}", 
                         R.Resource.lblSPListName.Replace(":", "")));
        _validListName = false;
      }

      if (radUseThis.IsChecked.Value)
      {
        if (K2WizardValidation.StandardValidation.IsEmpty(_k2TxtOnQLUseThis))
        {
          base.ShowK2Error(_k2TxtOnQLUseThis, SPSharedResources.errorEmptyField.Replace("{0}", 
                           R.Resource.radUseThis.Replace(":", "")));
          _validQLUseThis = false;
        }
      }

      if (_k2TxtSPListType.IsRequired)
      {
        if (K2WizardValidation.StandardValidation.IsEmpty(_k2TxtSPListType))
        {
          base.ShowK2Error(_k2TxtSPListType, SPSharedResources.errorEmptyField.Replace("{0}", 
                           R.Resource.lblSPListType.Replace(":", "")));
          _validTemplateType = false;
        }
        else if (!_k2TxtSPListType.DesignTimeValue.Equals(""))
        {
          EventItem.SPListType = _k2TxtSPListType.K2Field;

          // No need to do validation on list template types if user picks from the SP browser 
          // since they are always valid.
          if (_browserDialog != null && _browserDialog.SelectedListTemplate != null &&
              _k2TxtSPListType.DesignTimeValue.Equals(_browsedListType))
          {
            EventItem.SPListTemplateType.Parts.Clear();
            EventItem.SPListTemplateType.Parts.Add(new ZenlaNix.ValueTypePart(_browserDialog.SelectedListTemplate.Type.ToString()));
            EventItem.SPListTemplateInternalName.Parts.Clear();
            EventItem.SPListTemplateInternalName.Parts.Add(new ZenlaNix.ValueTypePart(_browserDialog.SelectedListTemplate.InternalName));
            // IsCustomTemplate is set only on this browser path; the name lookup below leaves it
            // unchanged.
            EventItem.IsCustomTemplate = _browserDialog.SelectedListTemplate.IsCustomTemplate;
          }
          else
          {
            // Without a valid site no lookup happens. IsValidSite has already flagged the template
            // type as invalid.
            if (IsValidSite(true))
            {
              using (SourceCode.Workflow.SharePoint.Common.Lists k2ListsCommon = new SourceCode.Workflow.SharePoint.Common.Lists
                (this.SharePointValidation.GetSharePointSite(EventItem.SPSiteURL, 
                _listAndLibraryWizardDefintion.DesignTimeSiteURL).DesignTimeValue))
              {
                SourceCode.SharePoint.WebServices.K2SPListTemplate spListTemplate = null;
                
                spListTemplate = k2ListsCommon.GetListTemplateFromName
                  (_k2TxtSPListType.DesignTimeValue, false, WizardData.GlobalCredentialCache);

                // A null result means the site has no template with that name, and this is
                // reported as invalid content.
                if (spListTemplate != null)
                {
                  EventItem.SPListTemplateType.Parts.Clear();
                  EventItem.SPListTemplateType.Parts.Add(new ZenlaNix.ValueTypePart(spListTemplate.Type.ToString()));
                  EventItem.SPListTemplateInternalName.Parts.Clear();
                  EventItem.SPListTemplateInternalName.Parts.Add(new ZenlaNix.ValueTypePart(spListTemplate.InternalName));
                }
                else
                {
                  base.ShowK2Error(_k2TxtSPListType, SPSharedResources.errorInvalidContent);
                  _validTemplateType = false;
                }
              }
            }
          }
        }
        else
          EventItem.SPListTemplateType = new K2.K2Field();

        // Reset here rather than with the other flags, so in Edit mode _validExternalContentType
        // keeps whatever an earlier pass left.
        this._validExternalContentType = true;
        this.HideK2Error(this._k2TxtExternalCT);
        if (_k2TxtExternalCT.IsRequired)
        {
          if (K2WizardValidation.StandardValidation.IsEmpty(_k2TxtExternalCT))
          {
            base.ShowK2Error(_k2TxtExternalCT, SPSharedResources.errorEmptyField.Replace("{0}",
                             R.Resource.lblSPListType.Replace(":", "")));
            _validExternalContentType = false;
          }
          else
          {
            // The value is checked against the resolved site through IsExternalContentTypeValid.
            if (this.IsExternalContentTypeValid() == false)
            {
              this.ShowK2Error(_k2TxtExternalCT, "The external content type entered was not found. Please use the format: <entity name>;<entity namespace>.");
              _validExternalContentType = false;
            }
          }
        }
      }
      
      // Later pages depend on the template type, so they are prepared only once it is valid.
      if (_validTemplateType)
      {
        _listsAndLibrariesCommon.InitializePagesForDisplay();
      }

      return IsValidPage();
    }

    /// <summary>
    /// When disposing, removes the UI subscriptions and disposes the code-created boxes, the
    /// scratch field, the browser dialog, the resource manager and the validator. _resMngr and
    /// _sharePointValidation are nulled on both paths, so their getters would build new instances.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (lblSetupDesignTimeValues != null)
          lblSetupDesignTimeValues.MouseDown -= new System.Windows.Input.MouseButtonEventHandler(lblSetupDesignTimeValues_MouseDown);
 
        if (radYes != null)
          radYes.Checked -= new RoutedEventHandler(radYes_Checked);

        if (radNo != null)
          radNo.Checked -= new RoutedEventHandler(radNo_Checked);

        if (radUseThis != null)
        {
          radUseThis.Checked -= new RoutedEventHandler(radUseThis_Checked);
          radUseThis.Unchecked -= new RoutedEventHandler(radUseThis_Unchecked);
        }

        if (btnBrowse != null)
          btnBrowse.Click -= new RoutedEventHandler(btnBrowse_Click);

        this.Loaded -= new RoutedEventHandler(StdDetailsPage_Loaded);

        if (_k2TxtOnQLUseThis != null)
        {
          _k2TxtOnQLUseThis.Dispose();
          _k2TxtOnQLUseThis = null;
        }

        if (_k2TxtSPListDesc != null)
        {
          _k2TxtSPListDesc.Dispose();
          _k2TxtSPListDesc = null;
        }

        if (_k2TxtSPListName != null)
        {
          _k2TxtSPListName.Dispose();
          _k2TxtSPListName = null;
        }

        if (_k2TxtSPListType != null)
        {
          // Removes the TextChanged handler that InitPageLayout attached before the box is
          // disposed.
          _k2TxtSPListType.TextChanged -= new TextChangedEventHandler(_k2TxtSPListType_TextChanged);
          _k2TxtSPListType.Dispose();
          _k2TxtSPListType = null;
        }

        if (_tmpK2Field != null)
        {
          _tmpK2Field.Dispose();
          _tmpK2Field = null;
        }

        if (_browserDialog != null)
        {
          _browserDialog.Dispose();
          _browserDialog = null;
        }

        if (this._resMngr != null)
        {
          this._resMngr.Dispose();
        }

        if (this._sharePointValidation != null)
        {
          this._sharePointValidation.Dispose();
        }
      }

      _resMngr = null;
      this._sharePointValidation = null;

      base.Dispose(disposing);
    }
		
    #endregion

    #region Private event handlers

    /// <summary>
    /// Puts focus on the list name with its text selected, and gives the controls created in code a
    /// tab order that follows their rows.
    /// </summary>
    private void StdDetailsPage_Loaded(object sender, RoutedEventArgs e)
    {
      _k2TxtSPListName.Focus();
      _k2TxtSPListName.SelectAll();
      
      _k2TxtSPListName.TabIndex = 1;
      _k2TxtSPListDesc.TabIndex = 2;
      radYes.TabIndex = 3;
      radNo.TabIndex = 4;
      radUseThis.TabIndex = 5;
      _k2TxtOnQLUseThis.TabIndex = 6;
      _k2TxtSPListType.TabIndex = 7;
      btnBrowse.TabIndex = 8;
    }

    /// <summary>
    /// Needs a valid design-time site first. The dialog writes the chosen template into
    /// _k2TxtSPListType through ResultField, and any exception is shown on that box.
    /// </summary>
    private void btnBrowse_Click(object sender, RoutedEventArgs e)
    {
      if (IsValidSite(true))
      {
        try
        {
          _browserDialog = new K2WizardSPBrowser.DialogWindow(PropertyWizard.Host);
          _browserDialog.Type = K2WizardSPBrowser.BrowserType.ListTemplates;
          _browserDialog.SiteURL = SharePointValidation.GetSharePointSite(EventItem.SPSiteURL, 
                                                                          _listAndLibraryWizardDefintion.DesignTimeSiteURL);
          _browserDialog.CredentialCache = WizardData.GlobalCredentialCache;
          _browserDialog.ResultField = _k2TxtSPListType;
          _browserDialog.ViewHidden = false;
          _browserDialog.ReturnSelectedObject = true;
          _browserDialog.ShowDialog();
          // Read after the modal dialog closes, so it holds the text the dialog left in the box.
          _browsedListType = _k2TxtSPListType.DesignTimeValue;
        }
        catch (Exception ex)
        {
          this.ShowK2Error(_k2TxtSPListType, ex.Message);
        }
        finally
        {
          // The link is refreshed because IsValidSite may have replaced DesignTimeSiteURL.
          _browserDialog.Dispose();
          SetDesignTimeEditValue();
        }
      }
    }

    /// <summary>
    /// Choosing Yes or No clears the parts of the "use this" field and its error. Disabling the box
    /// is left to radUseThis_Unchecked.
    /// </summary>
    private void radYes_Checked(object sender, RoutedEventArgs e)
    {
      _k2TxtOnQLUseThis.K2Field.Parts.Clear();
      base.HideK2Error(_k2TxtOnQLUseThis);
    }

    private void radNo_Checked(object sender, RoutedEventArgs e)
    {
      _k2TxtOnQLUseThis.K2Field.Parts.Clear();
      base.HideK2Error(_k2TxtOnQLUseThis);
    }

    /// <summary>
    /// Selecting "use this" makes the quick-launch box editable through its browser button and
    /// mandatory for OnValidate.
    /// </summary>
    private void radUseThis_Checked(object sender, RoutedEventArgs e)
    {
      this._k2TxtOnQLUseThis.IsEnabled = true;
      _k2TxtOnQLUseThis.IsRequired = true;
      this._btnOnQLUseThis.IsEnabled = true;
    }

    /// <summary>
    /// Clears and disables the box so that a leftover value is neither shown nor required.
    /// </summary>
    private void radUseThis_Unchecked(object sender, RoutedEventArgs e)
    {
      _k2TxtOnQLUseThis.Clear();
      this._k2TxtOnQLUseThis.IsEnabled = false;
      _k2TxtOnQLUseThis.IsRequired = false;
      this._btnOnQLUseThis.IsEnabled = false;
    }

    /// <summary>
    /// Setup design time values
    /// </summary>
    private void lblSetupDesignTimeValues_MouseDown(object sender, 
      System.Windows.Input.MouseButtonEventArgs e)
    {
      // Passes the design-time site URL by ref so EditSharePointSite can replace it, then stores a
      // clone back on the definition. This overwrites the scratch field, which InitPageControls
      // rebuilds on the next activation.
      _tmpK2Field = _listAndLibraryWizardDefintion.DesignTimeSiteURL;
      this.SharePointValidation.EditSharePointSite(EventItem.SPSiteURL, ref _tmpK2Field);
      _listAndLibraryWizardDefintion.DesignTimeSiteURL = _tmpK2Field.Clone<K2.K2Field>();
    }

		#endregion

    #region Private methods

    /// <summary>
    /// Removes each code-created control before adding it again, so running this on every
    /// activation does not add duplicates. Boxes go in column 1 and buttons in column 4: name in
    /// row 0, description in row 2, quick launch in row 10, list type in row 12 and external
    /// content type in row 14.
    /// </summary>
    private void InitPageLayout()
    {
      if (grdMain.Children.Contains(_k2TxtSPListName))
        grdMain.Children.Remove(_k2TxtSPListName);

      if (grdMain.Children.Contains(_btnSPListName))
        grdMain.Children.Remove(_btnSPListName);

      if (grdMain.Children.Contains(_k2TxtSPListDesc))
        grdMain.Children.Remove(_k2TxtSPListDesc);

      if (grdMain.Children.Contains(_btnSPListDesc))
        grdMain.Children.Remove(_btnSPListDesc);

      if (grdMain.Children.Contains(_k2TxtOnQLUseThis))
        grdMain.Children.Remove(_k2TxtOnQLUseThis);

      if (grdMain.Children.Contains(_btnOnQLUseThis))
        grdMain.Children.Remove(_btnOnQLUseThis);

      if (grdMain.Children.Contains(_k2TxtSPListType))
        grdMain.Children.Remove(_k2TxtSPListType);

      if (grdMain.Children.Contains(_btnSPListType))
        grdMain.Children.Remove(_btnSPListType);

      Grid.SetColumn(_k2TxtSPListName, 1);
      Grid.SetColumnSpan(_k2TxtSPListName, 2);
      grdMain.Children.Add(_k2TxtSPListName);

      Grid.SetColumn(_btnSPListName, 4);
      grdMain.Children.Add(_btnSPListName);
      _btnSPListName.Style = this.FindResource("K2ContextBrowserButtonStyle") as Style;

      Grid.SetColumn(_k2TxtSPListDesc, 1);
      Grid.SetColumnSpan(_k2TxtSPListDesc, 2);
      Grid.SetRow(_k2TxtSPListDesc, 2);
      grdMain.Children.Add(_k2TxtSPListDesc);

      Grid.SetColumn(_btnSPListDesc, 4);
      Grid.SetRow(_btnSPListDesc, 2);
      grdMain.Children.Add(_btnSPListDesc);
      _btnSPListDesc.Style = this.FindResource("K2ContextBrowserButtonStyle") as Style;
      // The description box grows with its content, so its button stays at the top of the row.
      _btnSPListDesc.VerticalAlignment = System.Windows.VerticalAlignment.Top;

      Grid.SetColumn(_k2TxtOnQLUseThis, 2);
      Grid.SetRow(_k2TxtOnQLUseThis, 10);
      grdMain.Children.Add(_k2TxtOnQLUseThis);

      Grid.SetColumn(_btnOnQLUseThis, 4);
      Grid.SetRow(_btnOnQLUseThis, 10);
      grdMain.Children.Add(_btnOnQLUseThis);
      _btnOnQLUseThis.Style = this.FindResource("K2ContextBrowserButtonStyle") as Style;

      Grid.SetColumn(_k2TxtSPListType, 1);
      Grid.SetColumnSpan(_k2TxtSPListType, 2);
      Grid.SetRow(_k2TxtSPListType, 12);
      grdMain.Children.Add(_k2TxtSPListType);

      Grid.SetColumn(_btnSPListType, 4);
      Grid.SetRow(_btnSPListType, 12);
      grdMain.Children.Add(_btnSPListType);
      _btnSPListType.Style = this.FindResource("K2ContextBrowserButtonStyle") as Style;

      // External content type
      if (grdMain.Children.Contains(this._k2TxtExternalCT))
        grdMain.Children.Remove(this._k2TxtExternalCT);

      Grid.SetColumn(this._k2TxtExternalCT, 1);
      Grid.SetColumnSpan(this._k2TxtExternalCT, 2);
      Grid.SetRow(this._k2TxtExternalCT, 14);
      grdMain.Children.Add(this._k2TxtExternalCT);
      // Starts disabled; _k2TxtSPListType_TextChanged turns it on for "external list".
      this._k2TxtExternalCT.IsEnabled = false;

      // This subscription drives the enabling of the external content type controls.
      this._k2TxtSPListType.TextChanged += new TextChangedEventHandler(_k2TxtSPListType_TextChanged);

      // check button...
      if (grdMain.Children.Contains(this._btnExternalCT))
        grdMain.Children.Remove(this._btnExternalCT);

      Grid.SetColumn(this._btnExternalCT, 4);
      Grid.SetRow(this._btnExternalCT, 14);
      grdMain.Children.Add(this._btnExternalCT);
      this._btnExternalCT.Style = this.FindResource("K2ContextBrowserButtonStyle") as Style;
      this._btnExternalCT.IsEnabled = false;
    }

    /// <summary>
    /// Builds a fresh scratch field bound to EventItem and sets the properties of each box. The
    /// list type box and browse button are enabled and required only outside Edit mode.
    /// </summary>
    private void InitPageControls()
    {
      _tmpK2Field = new K2.K2Field(EventItem);
      K2WizardSP.Shared.SetK2TextboxProperties(_k2TxtSPListName, true);
      K2WizardSP.Shared.SetK2TextboxProperties(_k2TxtOnQLUseThis, true);
      K2WizardSP.Shared.SetK2TextboxProperties(_k2TxtSPListType, true);
      _k2TxtSPListName.ContextBrowserButton = _btnSPListName;
      _k2TxtSPListDesc.ContextBrowserButton = _btnSPListDesc;
      _k2TxtSPListDesc.EnableFormatting = false;
      _k2TxtSPListDesc.AcceptsReturn = true;
      _k2TxtSPListDesc.Height = Double.NaN;
      _k2TxtOnQLUseThis.ContextBrowserButton = _btnOnQLUseThis;
      _k2TxtOnQLUseThis.AllowUserInput = false;
      _k2TxtOnQLUseThis.IsEnabled = false;
      _k2TxtOnQLUseThis.IsRequired = false;
      _k2TxtSPListType.ContextBrowserButton = _btnSPListType;
      _btnOnQLUseThis.IsEnabled = false;

      lblSetupDesignTimeValues.Cursor = System.Windows.Input.Cursors.Hand;

      if (_listAndLibraryWizardDefintion.SelectedAction.Equals(K2CommonSPLA.ActionTypes.Edit))
      {
        // Can't support editing SPLists with template that are being used by K2 workflow as it would break runtime
        // if the admin makes a change
        _k2TxtSPListType.IsEnabled = false;  
        _k2TxtSPListType.IsRequired = false;
        _btnSPListType.IsEnabled = false;
        btnBrowse.IsEnabled = false;
      }
      else
      {
        _k2TxtSPListType.IsEnabled = true;
        _k2TxtSPListType.IsRequired = true;
        _btnSPListType.IsEnabled = true;
        btnBrowse.IsEnabled = true;
      }

      // Sets title, info text and help index by action. In the Create case the later assignment
      // wins, so Create ends with help index "14004". Other actions leave these unchanged.
      switch (_listAndLibraryWizardDefintion.SelectedAction)
      {
        case K2CommonSPLA.ActionTypes.Create:
          this.PageHelpIndex = "06061";
          base.TitleBarContent = R.Resource.labelStdDetailsPageTitle_Create;
          base.InfoBarContent = R.Resource.infoStdDetailsPage_Create;
          this.PageHelpIndex = "14004";
          break;
        case K2CommonSPLA.ActionTypes.Edit:
          base.TitleBarContent = R.Resource.labelStdDetailsPageTitle_Update;
          base.InfoBarContent = R.Resource.infoStdDetailsPage_Update;
          this.PageHelpIndex = "14007";
          break;
        default:
          break;
      }

      // External content type
      K2WizardSP.Shared.SetK2TextboxProperties(_k2TxtExternalCT, false);
      _k2TxtExternalCT.ContextBrowserButton = _btnExternalCT;
      _k2TxtExternalCT.AllowUserInput = true;
      _btnExternalCT.IsEnabled = false;
      btnVerifyEctSource.IsEnabled = false;
    }

    /// <summary>
    /// Binds EventItem's fields to the boxes and picks the quick-launch option. No parts selects
    /// Yes. A first part that is a value part is parsed as a Boolean, so "False" selects No. Any
    /// other first part selects "use this".
    /// </summary>
    private void PopulatePage()
    {
      _k2TxtSPListName.K2Field = EventItem.SPListName;
      _k2TxtSPListDesc.K2Field = EventItem.SPListDesc;
      _k2TxtOnQLUseThis.K2Field = EventItem.OnQuickLaunch;
      _k2TxtExternalCT.K2Field = EventItem.ExternalContentType;

      if (!EventItem.OnQuickLaunch.Parts.Count.Equals(0))
      {
        if (SourceCode.Workflow.Wizards.SharePoint.Common.
          K2FieldAssist.IsValueTypePart(EventItem.OnQuickLaunch.Parts[0]))
        {
          // Boolean.Parse accepts only "true" or "false", ignoring case; any other stored text
          // throws FormatException.
          if (Boolean.Parse(EventItem.OnQuickLaunch.DesignTimeValue))
            radYes.IsChecked = true;
          else
            radNo.IsChecked = true;
          
          _k2TxtOnQLUseThis.Clear();
        }
        else
        {
          radUseThis.IsChecked = true;
          _k2TxtOnQLUseThis.IsEnabled = true;
          _k2TxtOnQLUseThis.IsRequired = true;
          _btnOnQLUseThis.IsEnabled = true;
        }
      }
      else
        radYes.IsChecked = true;

      // The list type is bound after the radios are set.
      _k2TxtSPListType.K2Field = EventItem.SPListType;
    }

    /// <summary>
    /// Hides the "set up design-time values" link unless the definition has a design-time site URL
    /// or list name, and shows it underlined when it does.
    /// </summary>
    private void SetDesignTimeEditValue()
    {
      this.lblSetupDesignTimeValues.Text = "";
      lblSetupDesignTimeValues.IsEnabled = false;

      if (!_listAndLibraryWizardDefintion.DesignTimeSiteURL.DesignTimeValue.Equals("")
        || !_listAndLibraryWizardDefintion.DesignTimeListName.DesignTimeValue.Equals(""))
      {
        lblSetupDesignTimeValues.IsEnabled = true;
        lblSetupDesignTimeValues.TextDecorations = System.Windows.TextDecorations.Underline;
        this.lblSetupDesignTimeValues.Text = SPSharedResources.labelSetupDesignTimeValues;
      }
    }

    /// <summary>
    /// Checks the design-time site and stores the possibly replaced URL back on the definition as a
    /// clone. This local _tmpK2Field hides the field of the same name, so the scratch field is
    /// untouched. Errors always go on the list type box.
    /// </summary>
    private bool IsValidSite(bool isRequired)
    {
      // Validate url passed if found a valid site return true other wise return false.
      K2.K2Field _tmpK2Field = _listAndLibraryWizardDefintion.DesignTimeSiteURL;
      if (this.SharePointValidation.EvaluateDesignTimeSharePointSite(EventItem.SPSiteURL, ref _tmpK2Field, isRequired) !=
        SourceCode.Framework.ModalWindowButtonTypes.Ok)
      {
        this.ShowK2Error(_k2TxtSPListType, SharePointValidation.ErrorMessage);
        _validTemplateType = false;
        return false;
      }
      _listAndLibraryWizardDefintion.DesignTimeSiteURL = _tmpK2Field.Clone<K2.K2Field>();
      return true;
    }

    /// <summary>
    /// The page is valid only when all four flags from the last validation are true.
    /// </summary>
    private bool IsValidPage()
    {
      return _validListName && _validQLUseThis && _validTemplateType && this._validExternalContentType;
    }
		
    #endregion

    #region Public methods

    /// <summary>
    /// Order matters: layout places the controls, InitPageControls sets their default enabled
    /// state, and PopulatePage then overrides the quick-launch state from the stored value.
    /// </summary>
    public void InitPage()
    {
      this.InitializeResources();
      this.InitPageLayout();
      this.InitPageControls();
      this.PopulatePage();
    }

    /// <summary>
    /// Empties the name, description, quick-launch and list type boxes; the external content type
    /// box is left as is.
    /// </summary>
    public void ClearData()
    {
      _k2TxtSPListName.Clear();
      _k2TxtSPListDesc.Clear();
      _k2TxtOnQLUseThis.Clear();
      _k2TxtSPListType.Clear();
    }
		
    #endregion

		#region methods

    /// <summary>
    /// Applies localized strings from ResMngr to this page.
    /// </summary>
    private void InitializeResources()
    {
      ResMngr.InitializeResources(this);
    }

    #endregion

    /// <summary>
    /// Reads the Text of the box's K2Field cast to K2FieldPart and compares it case-insensitively
    /// with "external list". "External List" enables the external content type box, its buttons and
    /// the verify button, and makes the box required; any other text disables them and drops the
    /// requirement.
    /// </summary>
    private void _k2TxtSPListType_TextChanged(object sender, TextChangedEventArgs e)
    {   
      if (((K2.K2FieldPart)(e.Source as K2Wizard.Controls.K2TextBoxBase).K2Field).Text.ToLower() == "external list")
      {
        _k2TxtExternalCT.IsRequired = true;
        _k2TxtExternalCT.IsEnabled = true;
        _btnExternalCT.IsEnabled = true;
        this.btnVerifyEctSource.IsEnabled = true;
      }
      else
      {
        _k2TxtExternalCT.IsRequired = false;
        _k2TxtExternalCT.IsEnabled = false;
        _btnExternalCT.IsEnabled = false;
        this.btnVerifyEctSource.IsEnabled = false;
      }
    }

    /// <summary>
    /// Runs only while the external content type is required. It shows an inline error for an empty
    /// or unknown value, or else a modal success message.
    /// </summary>
    private void btnVerifyEctSource_Click(object sender, RoutedEventArgs e)
    {
      // Quick verification if external content type exists
      if (this._k2TxtExternalCT.IsRequired == true)
      {
        if (K2WizardValidation.StandardValidation.IsEmpty(_k2TxtExternalCT))
        {
          // The empty-field message reuses the list type label.
          base.ShowK2Error(_k2TxtExternalCT, SPSharedResources.errorEmptyField.Replace("{0}",
                          R.Resource.lblSPListType.Replace(":", "")));
          return;
        }
        else
        {
          // Do a quick search
          if (this.IsExternalContentTypeValid() == false)
          {
            this.ShowK2Error(_k2TxtExternalCT, "The external content type entered was not found. Please use the format: <entity name>;<entity namespace>.");
            return;
          }
          else
          {
            K2WizardVisual.ModalWindow.ShowMessage(base.Wizard.Host.WindowHandle,
              SourceCode.Framework.ModalWindowIconTypes.Info, "Success", "The entered External Content Type exists.",
              new SourceCode.Framework.ModalWindowButtonTypes[] { SourceCode.Framework.ModalWindowButtonTypes.Ok });
          }
        }

      }

    }

    /// <summary>
    /// Builds a Lists helper for the resolved design-time site and asks whether the box's
    /// design-time value names an existing external content type. The error text elsewhere gives
    /// the expected format as "&lt;entity name&gt;;&lt;entity namespace&gt;".
    /// </summary>
    private bool IsExternalContentTypeValid()
    {
      // Quick verification if external content type exists
      SourceCode.Workflow.SharePoint.Common.Lists spCommon = new SourceCode.Workflow.SharePoint.Common.Lists(this.SharePointValidation.GetSharePointSite(EventItem.SPSiteURL, _listAndLibraryWizardDefintion.DesignTimeSiteURL).DesignTimeValue);

      var ectExists = false;

      if (spCommon.ExternalContentTypeExists(this._k2TxtExternalCT.K2Field.DesignTimeValue, WizardData.GlobalCredentialCache) == true)
      {
        ectExists = true;
      }
      else
      {
        ectExists = false;
      }

      return ectExists;
    }

	}
}
