/*
 * A wizard page where the user drops a SmartObject definition to associate with the current one,
 * names the association with an alias, and picks One or Many for each side. A drop on soName goes
 * through soName_AddingFieldPart to AddAssociatedObject. That method proposes an alias, stores the
 * object's names and key on the AssociationItem, sets the wizard's AssocDef, reveals the choice
 * grid through HideManyMany and redraws the sentences with CreateChoice. OnActivate rebuilds the
 * controls from the AssociationItem and OnValidate blocks leaving on bad input. OnDeactivate
 * writes the radio choices back to the AssociationItem and decides which later wizard pages are
 * visible.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using System.Windows.Input;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.SmartObjects.Wizards.Associations.Resources;

namespace SourceCode.SmartObjects.Wizards.Pages
{
  /// <summary>
  /// Interaction logic for ChoiceManyManyPage.xaml
  /// </summary>
  public partial class ChoiceManyManyPage : WizardPage
  {
    /// <summary>
    /// Association state that this page reads in OnActivate and writes in OnDeactivate; an
    /// EditPosition of -1 marks a new association, and any higher value marks an edit.
    /// </summary>
    private AssociationItem _assocItem;
    /// <summary>
    /// The current SmartObject definition; it supplies the title text, the environment for the
    /// management connection, and the ManuallyAssociated service element read in edit mode.
    /// </summary>
    private SmartObjectDefinition _soDef;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="theEvent"></param>
    /// <param name="soDef"></param>
    public ChoiceManyManyPage(AssociationItem theEvent, SmartObjectDefinition soDef)
    {
      // Must run first, because every following line touches controls declared in the XAML.
      this.InitializeComponent();

      this.PageHelpIndex = "24002";
      
      //Set the page's texts
      this.TitleBarContent = Resource.ChooseManyTitleBarContent;

      // Inserts the current object's display name into the prompt text.
      SelectSO.Text = string.Format(Resource.SelectSO, soDef.Metadata.DisplayName);

      this.InfoBarContent = Resource.ChoiceManyManyInfoBarContent;

      SODetails.Text = Resource.SODetails;

      aliasNameText.Text = Resource.aliasNameText;
      
      // soName takes exactly one dropped part and no typing, so the associated object can only be
      // set through a drop and soName_AddingFieldPart.
      soName.AllowDrop = true;
      soName.AllowUserInput = false;
      soName.SingleField = true;
      // When the user deletes the dropped object, the KeyUp handler hides the choice grid and
      // clears the alias.
      soName.KeyUp += new KeyEventHandler(soName_KeyUp);
      soName.AddingFieldPart += new AddingPartHandler(soName_AddingFieldPart);
      soName.OverrideInfoMessage = true;
      aliasName.OverrideInfoMessage = true;
      aliasName.InfoMessage = Resource.aliasNameText;

      // Only SmartDefinitionFieldPart parts may be added; soName_AddingFieldPart checks the type
      // again before using the part.
      soName.FieldPartFilter = new Type[] { typeof(SmartDefinitionFieldPart) };

      this.soName.ContextBrowserButton = this.contextdots;

      // Kept for every later step; the page writes its results into this same object.
      this._assocItem = theEvent;

      relationship.Text = Resource.relationship;

      _soDef = soDef;
    }

    private void soName_KeyUp(object sender, KeyEventArgs e)
    {
      // An emptied field means no associated object, so the One/Many choice is hidden and the
      // alias is dropped with it.
      if (soName.IsEmpty)
      {
        HideManyMany(true);
        aliasName.Clear();
      }
    }
    /// <summary>
    /// OnActivate
    /// </summary>
    /// <returns></returns>
    protected override bool OnActivate()
    {
      // The page relies on its host wizard being an AssociationDefaultWizard, for SoDef here and
      // for AssocDef and GetUniqueAliasName later.
      AssociationDefaultWizard assocWiz = this.Wizard as AssociationDefaultWizard;

      aliasName.InfoMessage = "";

      // New association: the object browser gets the current definition as context and the browse
      // button is shown. Edit: the alias and object fields are locked and the browse button is
      // hidden, so the associated object cannot be swapped.
      if (_assocItem.EditPosition == -1)
      {
        ((assocWiz.SoDef.Site.GetService(typeof(IObjectBrowserService))) as IObjectBrowserService).Context = ((AssociationDefaultWizard)(this.Wizard)).SoDef;
        soName.PluginContext = assocWiz.SoDef;
        aliasName.IsEnabled = true;
        
        contextdots.Visibility = Visibility.Visible;
      }
      else
      {
        aliasName.IsEnabled = false;
        InfoBarContent = Resource.ChooseManyInfoBarContent;

        contextdots.Visibility = Visibility.Hidden;
        soName.IsEnabled = false;
      }

      // Refills the alias when an associated object is already known. For a manual association
      // with both radios on Many, it prefers CompositeSmartObjectName, then AssocAliasDisplayName.
      // In every other case it prefers AssocAliasDisplayName, then
      // AssociatedSmartObjectDisplayName. The radios read here still hold the state left from an
      // earlier visit, because CreateChoice restores them only further down.
      if (!String.IsNullOrEmpty(_assocItem.AssociatedSmartObjectDisplayName))
      {
        Workflow.Authoring.K2Field field = aliasName.K2Field;
        field.Parts.Clear();
        if (_assocItem.IsManualAssociation)
        {
          if ((bool)Radio1Many.IsChecked)
          {
            if ((bool)Radio2Many.IsChecked)
            {
              if (!String.IsNullOrEmpty(_assocItem.CompositeSmartObjectName))
              {
                field.Parts.Add(_assocItem.CompositeSmartObjectName);
                aliasName.K2Field = field;
              }
              else
              {
                field.Parts.Add(_assocItem.AssocAliasDisplayName);
                aliasName.K2Field = field;
              }
            }
            else
            {
              if (!String.IsNullOrEmpty(_assocItem.AssocAliasDisplayName))
              {
                field.Parts.Add(_assocItem.AssocAliasDisplayName);
                aliasName.K2Field = field;
              }
              else
              {
                field.Parts.Add(_assocItem.AssociatedSmartObjectDisplayName);
                aliasName.K2Field = field;
              }
            }
          }
          else
          {
            if (!String.IsNullOrEmpty(_assocItem.AssocAliasDisplayName))
            {
              field.Parts.Add(_assocItem.AssocAliasDisplayName);
              aliasName.K2Field = field;
            }
            else
            {
              field.Parts.Add(_assocItem.AssociatedSmartObjectDisplayName);
              aliasName.K2Field = field;
            }
          }
        }
        else
        {
          if (!String.IsNullOrEmpty(_assocItem.AssocAliasDisplayName))
          {
            field.Parts.Add(_assocItem.AssocAliasDisplayName);
            aliasName.K2Field = field;
          }
          else
          {
            field.Parts.Add(_assocItem.AssociatedSmartObjectDisplayName);
            aliasName.K2Field = field;
          }
        }

        soName.AllowUserInput = false;
        // If soName was emptied, it is filled again with the display name of the wizard's
        // AssocDef, so the field matches the stored associated object.
        if (soName.K2Field.Parts.Count == 0)
        {
          Workflow.Authoring.K2Field newObjName = soName.K2Field;
          newObjName.Parts.Add(((AssociationDefaultWizard)(this.Wizard)).AssocDef.Metadata.DisplayName);
          soName.K2Field = newObjName;
        }
        soName.InfoMessage = Resource.DropSOText;
      }
      else
        soName.InfoMessage = Resource.DropSOText;
      
      // The One/Many grid is shown only once an associated object is known.
      if (String.IsNullOrEmpty(_assocItem.AssociatedSmartObjectDisplayName))
        HideManyMany(true);
      else
        HideManyMany(false);
      
      // Runs after HideManyMany, so the sentence texts and radio states are set every time the
      // page is shown.
      CreateChoice();
      
      if (_assocItem.EditPosition > -1)// Edit Association, set the use of composite SO to true if it's already set
      {
        // Boolean.Parse accepts only the text true or false (any case, surrounding spaces ignored)
        // and throws on any other value of ManuallyAssociated.
        if (_soDef.Metadata.ServiceElements.ContainsName("ManuallyAssociated"))
        {
          RADUseExistingCompositeSMO.IsChecked = Boolean.Parse(_soDef.Metadata.ServiceElements["ManuallyAssociated"].Value);
        }
        RADUseExistingCompositeSMO.IsEnabled = false;
      }
      return true;
    }

    /// <summary>
    /// OnDeactivate
    /// </summary>
    /// <returns></returns>
    protected override bool OnDeactivate()
    {
      // The old cardinalities are kept so that an edit can tell whether either side changed.
      bool? tempAObject = _assocItem.IsAssociatedObjectManyAssociation;
      bool? tempCObject = _assocItem.IsCurrentObjectManyAssociation;

      // Radio1 maps to the associated object and Radio2 to the current one. Anything other than a
      // checked One counts as Many, so Radio1One checked gives false and an unchecked Radio1One
      // gives true.
      this._assocItem.IsAssociatedObjectManyAssociation = !(Radio1One.IsChecked == true);
      this._assocItem.IsCurrentObjectManyAssociation = !(Radio2One.IsChecked == true);

      // When editing, a change to either cardinality wipes mappings and composite data built for
      // the old choice.
      if (_assocItem.EditPosition > -1)
        if (tempAObject != _assocItem.IsAssociatedObjectManyAssociation || tempCObject != _assocItem.IsCurrentObjectManyAssociation)
          ClearSavedValues();

      // Make sure other pages should be visible
      base.Wizard.Pages["ChoiceManualAuto"].Visible = true;
      // Every optional page is made visible first and then hidden per branch, so a page hidden on
      // an earlier pass never stays hidden by mistake.
      base.Wizard.Pages["ManualMapping"].Visible = true;
      base.Wizard.Pages["MapMethods"].Visible = true;
      base.Wizard.Pages["ExtraProperties"].Visible = true;
      base.Wizard.Pages["AdvancedFinish"].Visible = true;
      base.Wizard.Pages["AutoSettings"].Visible = true;
      base.Wizard.Pages["ManualFinish"].Visible = true;

      // Both flags were just assigned non-null values, so the casts cannot meet null. Many-to-many
      // keeps ExtraProperties and AdvancedFinish; every other combination keeps the manual/auto
      // pages instead.
      if ((bool)_assocItem.IsCurrentObjectManyAssociation && (bool)_assocItem.IsAssociatedObjectManyAssociation)
      {
        // hide the Manual Association Choice Page.
        Wizard.Pages["ChoiceManualAuto"].Visible = false;
        Wizard.Pages["ManualMapping"].Visible = false;
        Wizard.Pages["MapMethods"].Visible = false;
        Wizard.Pages["AutoSettings"].Visible = false;
        Wizard.Pages["ManualFinish"].Visible = false;
      }
      else
      {
        Wizard.Pages["ExtraProperties"].Visible = false;
        Wizard.Pages["AdvancedFinish"].Visible = false;
      }

      // The alias is stored as its concatenated field parts, which replaces the plain display name
      // set by AddAssociatedObject.
      if (aliasName.K2Field.Parts.Count > 0)
        _assocItem.AssocAliasDisplayName = Common.ConcatFieldParts(aliasName.K2Field);
      else
        _assocItem.AssocAliasDisplayName = "";

      // An empty object field clears every associated name, so later pages see no association
      // target.
      if (soName.K2Field.Parts.Count == 0)
      {
        _assocItem.AssociatedSmartObjectDisplayName = "";
        _assocItem.AssociatedSmartObjectName = "";
        _assocItem.CompositeObjectDisplayName = "";
      }

      if ((bool)Radio1Many.IsChecked)// If One to Many selected
      {
        if ((bool)Radio2Many.IsChecked)// If Many to Many selected
        {
          // IsManualAssociation is taken from the checkbox only for many-to-many; other
          // combinations leave the stored value untouched.
          _assocItem.IsManualAssociation = (bool)RADUseExistingCompositeSMO.IsChecked;//If the checkbox is checked, set the IsManualAssociation to true.
        }
      }
      return true;
    }

    /// <summary>
    /// OnValidate
    /// </summary>
    /// <returns></returns>
    protected override bool OnValidate()
    {
      // Checks run in order, and the first failure shows its error and stops validation.
      if (soName.IsEmpty)
      {
        ShowK2Error(soName, Resource.ReqError);
        return false;
      }

      if (aliasName.IsEmpty)
      {
        ShowK2Error(aliasName, Resource.ReqError);
        return false;
      }

      if (((bool)Radio1One.IsChecked == false) && ((bool)Radio1Many.IsChecked == false))
      {
        ShowK2Error(Radio1One, Resource.ErrorChooseAssocType);
        return false;
      }

      if (((bool)Radio2One.IsChecked == false) && ((bool)Radio2Many.IsChecked == false))
      {
        ShowK2Error(Radio2One, Resource.ErrorChooseAssocType);
        return false;
      }

      if ((bool)Radio1Many.IsChecked && (bool)Radio2Many.IsChecked)
      {
        // Many-to-many needs a unique key on both objects. The message names the associated object
        // if it lacks a key, otherwise the current one.
        if (String.IsNullOrEmpty(_assocItem.AssociatedObjectKey) || String.IsNullOrEmpty(_assocItem.CurrentObjectKey))
        {
          string soNameDisplay = "";

          if (String.IsNullOrEmpty(_assocItem.AssociatedObjectKey))
            soNameDisplay = _assocItem.AssociatedSmartObjectDisplayName;
          else
            soNameDisplay = _assocItem.CurrentSmartObjectDisplayName;

          ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Warning, Resource.ErrorHead, string.Format(Resource.NoKeyPropertiesManyMany, soNameDisplay), ModalWindowButtonTypes.Ok);
          return false;
        }
      }

      // The names are compared case-insensitively, so a many-to-many association of an object with
      // itself is refused even when the case differs.
      if ((bool)Radio1Many.IsChecked && (bool)Radio2Many.IsChecked && string.Compare(_assocItem.AssociatedSmartObjectName, _assocItem.CurrentSmartObjectName, true) == 0)
      {
        ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Warning, Resource.ErrorHead, string.Format(Resource.NoSameSoManyMany, _assocItem.CurrentSmartObjectDisplayName), ModalWindowButtonTypes.Ok);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Dispose(bool disposing)
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      // The field controls are disposed and removed from the grid only when disposing and when
      // both still exist. The references are cleared in every case, so a second call skips the
      // block.
      if (disposing && null != this.soName && null != this.aliasName)
      {
        this.soName.Dispose();
        this.aliasName.Dispose();
        this.mainGrid.Children.Remove(this.soName);
        this.mainGrid.Children.Remove(this.aliasName);
      }

      this.soName = null;
      this.aliasName = null;
      this._assocItem = null;
      this._soDef = null;
      base.Dispose(disposing);
    }

    private void AddAssociatedObject(SmartObjectDefinition obj)
    {
      // A management server connection is opened on the environment taken from the current
      // definition and is used only to find an alias that does not already exist.
      SmartObjectManagementServer mgmtServer = new SmartObjectManagementServer();

      SourceCode.EnvironmentSettings.Client.EnvironmentField env = Common.InitializeEnvironment(_soDef);

      mgmtServer.CreateConnection();
      mgmtServer.Connection.Open(env.Value);

      Workflow.Authoring.K2Field field = aliasName.K2Field;
      field.Parts.Clear();
      // The counter starts at 1 and is passed by reference to GetUniqueAliasName. The proposed
      // base name is the associated name, a space, then the current name: dropping "Order" onto
      // "Customer" proposes "Order Customer".
      int counter = 1;
      field.Parts.Clear();
      field.Parts.Add((Wizard as AssociationDefaultWizard).GetUniqueAliasName(obj.Metadata.DisplayName + " " + (Wizard as AssociationDefaultWizard).SoDef.Metadata.DisplayName, mgmtServer, ref counter));
      aliasName.K2Field = field;

      mgmtServer.Connection.Close();

      SmartObjectDefinition assocSO = obj;

      _assocItem.AssociatedSmartObjectName = obj.Name;
      _assocItem.AssociatedSmartObjectDisplayName = obj.Metadata.DisplayName;

      (Wizard as AssociationDefaultWizard).AssocDef = obj;

      // This plain display name is only a placeholder; OnDeactivate overwrites it with the text of
      // the alias field.
      _assocItem.AssocAliasDisplayName = obj.Metadata.DisplayName;

      // The key is the first unique property, or null if there is none. A null key makes
      // OnValidate refuse many-to-many.
      _assocItem.AssociatedObjectKey = null;
      for (int i = 0; i < assocSO.Properties.Count; i++)
      {
        if (assocSO.Properties[i].IsUnique)
        {
          _assocItem.AssociatedObjectKey = assocSO.Properties[i].Name;
          break;
        }
      }
      // With an object now chosen, the grid is shown and its sentences are rewritten with the new
      // name.
      HideManyMany(false);

      CreateChoice();
    }

    #region Private Methods
    private void CreateChoice()
    {
      string currObj = this._assocItem.CurrentSmartObjectDisplayName;
      string assocObj = this._assocItem.AssociatedSmartObjectDisplayName;

      if (this._assocItem.IsAssociatedObjectManyAssociation == null || this._assocItem.IsCurrentObjectManyAssociation == null)
      {
        // The ChoiceGrid row at index 8 gets height 20 only when both stored flags are true. A
        // null flag or any One collapses it to zero, the same rule the radio handlers apply.
        this.ChoiceGrid.RowDefinitions[8].Height = new GridLength(0);
      }
      else
      {
        if ((bool)this._assocItem.IsAssociatedObjectManyAssociation && (bool)this._assocItem.IsCurrentObjectManyAssociation)
        {
          this.ChoiceGrid.RowDefinitions[8].Height = new GridLength(20);
        }
        else
        {
          this.ChoiceGrid.RowDefinitions[8].Height = new GridLength(0);
        }
      }
      // 1-to-Many Choice:
      this.t11.Text = Resource.AssocChoiceOnePart1;
      this.t12.Text = Resource.AssocChoiceOnePart2;
      this.t13.Text = Resource.AssocChoiceOnePart3;

      // In the first sentence pair the current object comes first; in the second pair below, obj21
      // and obj23 take the associated object, so the sides are reversed.
      this.obj11.Text = currObj;
      this.obj12.Text = assocObj;

      this.t14.Text = Resource.AssocChoiceManyPart1;
      this.t15.Text = Resource.AssocChoiceManyPart2;
      this.t16.Text = Resource.AssocChoiceManyPart3;

      this.obj13.Text = currObj;
      this.obj14.Text = assocObj;

      // Many-to-1 Choice:
      this.t21.Text = Resource.AssocChoiceOnePart1;
      this.t22.Text = Resource.AssocChoiceOnePart2;
      this.t23.Text = Resource.AssocChoiceOnePart3;

      this.obj22.Text = currObj;
      this.obj21.Text = assocObj;

      this.t24.Text = Resource.AssocChoiceManyPart1;
      this.t25.Text = Resource.AssocChoiceManyPart2;
      this.t26.Text = Resource.AssocChoiceManyPart3;

      this.obj24.Text = currObj;
      this.obj23.Text = assocObj;
      UseExistingCompositeSMOText.Text = Resource.UseExistingCompositeSMODescription;

      // Only one flag is tested for null before both are cast, which relies on the two being set
      // together, as OnDeactivate does.
      if (this._assocItem.IsAssociatedObjectManyAssociation != null)
      {
        // set to any previous selection.
        if ((bool)this._assocItem.IsAssociatedObjectManyAssociation == true)
        {
          this.Radio1Many.IsChecked = true;
        }
        else
        {
          this.Radio1One.IsChecked = true;
        }

        if ((bool)this._assocItem.IsCurrentObjectManyAssociation == true)
        {
          this.Radio2Many.IsChecked = true;
        }
        else
        {
          this.Radio2One.IsChecked = true;
        }
      }
    }

    /// <summary>
    /// Hiding also blanks the info bar, so no cardinality instructions show while no object is
    /// chosen.
    /// </summary>
    private void HideManyMany(bool hide)
    {
      if (hide)
      {
        this.InfoBarContent = "";
        ChoiceGrid.Visibility = Visibility.Hidden;
      }
      else
      {
        InfoBarContent = Resource.ChooseManyInfoBarContent;
        ChoiceGrid.Visibility = Visibility.Visible;
      }
    }
    #endregion

    #region Event Handlers
    private bool soName_AddingFieldPart(object sender, Workflow.Authoring.K2FieldPart part)
    {
      // Returns true only after the dropped definition has been taken as the associated object;
      // any other part type or a part without data returns false.
      if (!(part is SourceCode.Workflow.Design.SmartDefinitionFieldPart))
        return false;
      
      SourceCode.Workflow.Design.SmartDefinitionFieldPart pickListPart = (SmartDefinitionFieldPart)part;

      // A second drop replaces the first, so the old alias parts are removed before the new alias
      // is built.
      if (!String.IsNullOrEmpty(_assocItem.AssociatedSmartObjectName))
        aliasName.K2Field.Parts.Clear();

      if (pickListPart.Data == null)
        return false;

      AddAssociatedObject(pickListPart.Data as SmartObjectDefinition);
      // Marks the association as changed, like the checkbox handlers at the end of this class.
      _assocItem.AssociationHasChanged = true;
      return true;
    }

    /// <summary>
    /// If One is Selected.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Radio1One_Select(object sender, EventArgs e)
    {
      // A call from an element other than the radio button, such as its text, checks the button
      // itself. Choosing One on either side collapses the index-8 row.
      if (!(sender is RadioButton))
        this.Radio1One.IsChecked = true;
      if (this.HasK2Error(this.Radio1One))
        this.HideK2Error(this.Radio1One);
      this.ChoiceGrid.RowDefinitions[8].Height = new GridLength(0);

    }

    /// <summary>
    /// If Many Selected.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Radio1Many_Select(object sender, EventArgs e)
    {
      if (!(sender is RadioButton))
        this.Radio1Many.IsChecked = true;

      // OnValidate attaches the missing-choice error to Radio1One, so that is where it is cleared
      // for both radios of the first group.
      if (this.HasK2Error(this.Radio1One))
        this.HideK2Error(this.Radio1One);

      // The index-8 row appears only when the other side is already Many.
      if ((bool)this.Radio2Many.IsChecked)
      {
        this.ChoiceGrid.RowDefinitions[8].Height = new GridLength(20);
      }
    }

    /// <summary>
    /// One
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Radio2One_Select(object sender, EventArgs e)
    {
      if (!(sender is RadioButton))
        this.Radio2One.IsChecked = true;

      // The error of the second group lives on Radio2One, as set by OnValidate.
      if (this.HasK2Error(this.Radio2One))
        this.HideK2Error(this.Radio2One);
      this.ChoiceGrid.RowDefinitions[8].Height = new GridLength(0);
    }

    /// <summary>
    /// Many
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Radio2Many_Select(object sender, EventArgs e)
    {
      if (!(sender is RadioButton))
        this.Radio2Many.IsChecked = true;

      if (this.HasK2Error(this.Radio2One))
        this.HideK2Error(this.Radio2One);
      // Like Radio1Many_Select, the row opens only when both sides are Many.
      if ((bool)this.Radio1Many.IsChecked)
      {
        this.ChoiceGrid.RowDefinitions[8].Height = new GridLength(20);
      }
    }

    #endregion

    /// <summary>
    /// Resets the composite and mapping data built for the previous cardinality, restoring flags to
    /// their starting values: association on current, composite visible, not manual.
    /// </summary>
    private void ClearSavedValues()
    {
      _assocItem.CompositeObjectDisplayName = "";
      _assocItem.CompositeProperties = null;
      _assocItem.IsAssocOnCurrent = true;
      _assocItem.IsCompositeVisisble = true;
      _assocItem.IsManualAssociation = false;
      _assocItem.IsPropertyJustExtended = true;
      _assocItem.MappedMethods = null;
      _assocItem.MappedProperties = null;
    }

    private void RADUseExistingCompositeSMO_Checked(object sender, EventArgs e)
    {
      // Either state of the checkbox counts as a change to the association.
      _assocItem.AssociationHasChanged = true;
    }

    private void RADUseExistingCompositeSMO_Unchecked(object sender, EventArgs e)
    {
      _assocItem.AssociationHasChanged = true;
    }
  }
}
