/*
 * Provides the heading strip of the SmartObject designer: name and description text boxes bound to
 * a SmartObjectDefinition, plus a toolbar that toggles edit mode and opens the association and
 * additional-settings popups. Name edits reach SetSOName by three routes: the Return key, losing
 * focus, or a 1.8-second timer restarted on each text change. Each accepted name is written inside
 * a designer transaction. Description edits are written on every key release and on focus loss.
 * The popups are owned by the designer's dialog handle from getHandle, and their content objects
 * are kept in fields so the OK and Cancel handlers and Dispose can reach them.
 */
using System;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.VisualDesigners.Properties;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using Button = System.Windows.Controls.Button;
using ScrollViewer = System.Windows.Controls.ScrollViewer;
using StackPanel = System.Windows.Controls.StackPanel;
using System.Windows.Threading;
using System.Windows.Controls;
using System.CodeDom.Compiler;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.SmartObjects.VisualDesigners
{
    /// <summary>
    /// Interaction logic for HeadingSection.xaml
    /// </summary>
    public partial class HeadingSection : Grid, IDisposable
    {
        private SmartObjectDefinition _soDef;
        private ModalWindow _extraSettingsPopup;
        /// <summary>
        /// Content of the settings popup, kept in a field so the OK and Cancel handlers can read it
        /// and dispose of it.
        /// </summary>
        private AdditionalSettings _extraSettings;
        private AssociationList _associationList;
        private ModalWindow _associationPopup;
        /// <summary>
        /// Set only through AllowModeChange; while false, clicks on the mode button are ignored.
        /// </summary>
        private bool _AllowModeChange;
        /// <summary>
        /// Debounce timer for name typing; each TextChanged restarts it, so NameTypeElapsed commits
        /// the name 1800 ms after the last change.
        /// </summary>
        private DispatcherTimer _timer;
        private bool _isDisposed;

        public HeadingSection(double width, SmartObjectDefinition soDef, bool showTopToolbar)
        {
            _soDef = soDef;
            InitializeComponent();
            SetWidth(width);
            ModeImage.Source = SOImage.GetItemPicture("advancedmode.gif");
            AssociationImage.Source = SOImage.GetItemPicture("association.gif");
            SettingsImage.Source = SOImage.GetItemPicture("additionalsettings.gif");
            AssociationText.Content = SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.AssociationHeading;
            ModeText.Content = SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.AdvancedEditSO;
            AdditionalText.Content = SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.ExtraSettings;
            if (!showTopToolbar)
            {
                MainToolbar.Visibility = Visibility.Collapsed;
            }
            _AllowModeChange = true;
            SoName.Text = SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.SoName;
            SODescription.Text = SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.SoDescription ;
            // The timer is left stopped here and only starts from nameEdit_TextChanged.
            _timer = new DispatcherTimer();
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 1800); //miliseconds
            _timer.Tick += new EventHandler(NameTypeElapsed);
            _timer.Stop();
            _nameEdit.LostFocus += new RoutedEventHandler(nameEdit_LostFocus);
            _nameEdit.KeyUp += new KeyEventHandler(nameEdit_keyUp);
            _nameEdit.TextChanged += new System.Windows.Controls.TextChangedEventHandler(nameEdit_TextChanged);
            _descEdit.LostFocus += new RoutedEventHandler(descEdit_LostFocus);
            _descEdit.KeyUp += new KeyEventHandler(_descEdit_KeyUp);
        }
        /// <summary>
        /// Builds a fresh AssociationList for the definition and hosts it in a modal window owned
        /// by the designer's dialog handle, with OK and help buttons. Once Show returns, it
        /// disposes both the window and the list and clears the fields, so nothing from the
        /// association popup outlives the call.
        /// </summary>
        internal void OpenAssociations()
        {
            _associationList = new AssociationList(_soDef);
            _associationPopup = (ModalWindow) ModalWindow.ShowModalWindow(getHandle(), _associationList, new System.Windows.Size(_associationList.Width, _associationList.Height), false);
            _associationList.Window = _associationPopup;
            _associationPopup.CreateButtonArea(true);
            _associationPopup.SetTitle(SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.AddAssociationTitle);
            _associationPopup.ShowButton(ModalWindowButtonTypes.Ok);
            _associationPopup.ShowButton(ModalWindowButtonTypes.HelpLink);
            _associationPopup.Show();
            _associationPopup.Dispose();
            _associationPopup = null;
            _associationList.Dispose();
            _associationList = null;
        }
        internal void OpenSettings()
        {
            // A settings control left from an earlier popup that was closed without OK or Cancel
            // is disposed first, so only one instance is held at a time.
            if (_extraSettings != null)
            {
                _extraSettings.Dispose();
                _extraSettings = null;
            }
            _extraSettings = new AdditionalSettings(_soDef);
            _extraSettings.SetInitialValues();
            _extraSettingsPopup = (ModalWindow)ModalWindow.ShowModalWindow(getHandle(), _extraSettings, new System.Windows.Size(_extraSettings.Width, _extraSettings.Height), false);
            _extraSettings.Window = _extraSettingsPopup;
            _extraSettingsPopup.CreateButtonArea(true);
            // The OK and Cancel handlers are attached only for the duration of this Show call and
            // detached right after, so a later popup does not fire them twice; those handlers are
            // what dispose of _extraSettings.
            _extraSettingsPopup.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(_extraSettingsPopup_OKClicked);
            _extraSettingsPopup.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(_extraSettingsPopup_CancelClicked);
            _extraSettingsPopup.SetTitle(SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.ExtraSettings);
            _extraSettingsPopup.ShowButton(ModalWindowButtonTypes.Ok);
            _extraSettingsPopup.ShowButton(ModalWindowButtonTypes.HelpLink);
            _extraSettingsPopup.Show();
            _extraSettingsPopup.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(_extraSettingsPopup_OKClicked);
            _extraSettingsPopup.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(_extraSettingsPopup_CancelClicked);
            _extraSettingsPopup.Dispose();
            _extraSettingsPopup = null;
        }
        /// <summary>
        /// Reports command availability. SmartObjectModeChange is enabled only while the definition
        /// is in SmartBox mode, and SmartObjectModeChange2 only while it is in Advanced mode. A
        /// mode command asked in any other mode reaches the final return and reports Invisible. The
        /// association and settings commands are always enabled, and any other ID is Unsupported.
        /// </summary>
        internal QueryCommandResult QueryState(DesignerCommandId id)
        {
            switch (id.ID.ToString())
            {
                case IDMSmartObject.SmartObjectModeChange:
#pragma warning disable 612,618
                    if (_soDef.Mode == SmartObjectDefinitionMode.SmartBox)
                    {
                        return QueryCommandResult.SupportedAndEnabled;
                    }
#pragma warning restore 612,618
                    break;
                case IDMSmartObject.SmartObjectModeChange2:
#pragma warning disable 612,618
                    if (_soDef.Mode == SmartObjectDefinitionMode.Advanced)
                    {
                        return QueryCommandResult.SupportedAndEnabled;
                    }
#pragma warning restore 612,618
                    break;
                case IDMSmartObject.SmartObjectOpenAssociations:
                    return QueryCommandResult.SupportedAndEnabled;

                case IDMSmartObject.SmartObjectOpenSettings:
                    return QueryCommandResult.SupportedAndEnabled;
                default:
                    return QueryCommandResult.Unsupported;
            }

            return QueryCommandResult.Invisible;
        }

        #region Properties

        internal bool AllowModeChange
        {
            set
            {
                _AllowModeChange = value;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Runs the same path as clicking the association toolbar item, passing a null sender and
        /// null args, which that handler does not read.
        /// </summary>
        internal void ShowAssociations()
        {
            Associations_MouseLeftButtonUp(null,null);
        }
        internal void SetWidth(double width)
        {
            this.Width = width;
        }
        /// <summary>
        /// Shows the metadata's trimmed display name and its description; unlike SetDisplayname, it
        /// sets no tooltip and does not stop the rename timer.
        /// </summary>
        internal void SetHeading(MetaDataDefinition soMetadata)
        {
            _nameEdit.Text = soMetadata.DisplayName.Trim();
            _descEdit.Text = soMetadata.Description;
        }
        internal void ToggleToolbar(bool showToolbar)
        {
            if (showToolbar)
            {
                MainToolbar.Visibility = Visibility.Visible;
            }
            else
            {
                MainToolbar.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// The tooltip always keeps the full trimmed name, while the box shows at most 40
        /// characters; a 45-character name becomes its first 37 characters plus "..." for 40 in
        /// total. Setting Text raises TextChanged, which restarts the rename timer, so the timer is
        /// stopped last to keep this programmatic update from being committed as a user edit.
        /// </summary>
        internal void SetDisplayname(string displayname)
        {
            _nameEdit.Text = displayname.Trim();
            _nameEdit.ToolTip = displayname.Trim();
            if (displayname.Trim().Length > 40)
            {
                _nameEdit.Text = displayname.Trim().Substring(0, 37) + "...";
            }
            _timer.Stop();
        }
        internal void SetDescription(string description)
        {
            _descEdit.Text = description;
            _descEdit.ToolTip = description;
        }
        /// <summary>
        /// Moves focus away from the description box in the direction the request gives.
        /// </summary>
        internal void SetFocus(TraversalRequest request)
        {
            _descEdit.MoveFocus(request);
        }
        internal void SetFocusName()
        {
            _nameEdit.Focus();
        }
        /// <summary>
        /// Sets the definition's mode, then makes the button offer the other mode. In SmartBox mode
        /// it shows the advanced image and text with Tag "simpleMode", and in Advanced mode the
        /// reverse. Mode_MouseLeftButtonUp reads that Tag, so each click toggles between the two
        /// modes.
        /// </summary>
        internal void ChangeMode(bool isAdvanced)
        {
            if (isAdvanced)
            {
                _soDef.Mode = SmartObjectDefinitionMode.Advanced;
            }
            else
            {
                _soDef.Mode = SmartObjectDefinitionMode.SmartBox;
            }
            if (!isAdvanced)
            {
                ModeImage.Source = SOImage.GetItemPicture("advancedmode.gif");
                ModeText.Content = SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.AdvancedEditSO;
                ModeButton.Tag = "simpleMode";
            }
            else
            {
                ModeImage.Source = SOImage.GetItemPicture("simplemode.gif");
                ModeText.Content = SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.SimpleEditSO;
                ModeButton.Tag = "advancedMode";
            }
        }

        #endregion

        #region Private
        /// <summary>
        /// Rejects any name containing one of # % &amp; * \ | : ; " &lt; &gt; ? /, so
        /// "Sales/Orders" fails on the slash while "Sales Orders" passes; every other character,
        /// spaces included, is allowed.
        /// </summary>
        private bool ValidName(string p)
        {
            string notValid = @"#%&*\|:;""<>?/";
            for(int ind = 0; ind < notValid.Length; ind ++ )
                { if (p.Contains(notValid[ind].ToString())) return false;}
            return true;
        }
        /// <summary>
        /// Finds the designer host through the definition's site and returns the DialogHandle of
        /// the SODDesigner registered for the definition, used as the owner of message boxes and
        /// popups; with no host it returns IntPtr.Zero.
        /// </summary>
        private IntPtr getHandle()
        {
            IDesignerHost idh = _soDef.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (idh != null)
            {
                return (idh.GetDesigner(_soDef) as SODDesigner).DialogHandle;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// SetDisplayname may shorten the visible text and keeps the full name in the tooltip, so
        /// on focus the full name is put back for editing.
        /// </summary>
        private void _nameEdit_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_nameEdit.ToolTip != null)
                _nameEdit.Text = _nameEdit.ToolTip.ToString();
        }

        #endregion

        /// <summary>
        /// Return stops the pending timer and commits at once. Focus moves to the next element only
        /// if the name was accepted; otherwise it stays in the box, which now shows the restored
        /// name. Moving focus raises LostFocus, which runs SetSOName again on the already trimmed
        /// text.
        /// </summary>
        void nameEdit_keyUp(object sender, KeyEventArgs e)
        {
            if (e.Key.ToString() == "Return")
            {
                _timer.Stop();
                if (SetSOName())
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    _nameEdit.MoveFocus(tRequest);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Stop followed by Start resets the countdown, so a burst of typing yields a single commit
        /// after the last keystroke.
        /// </summary>
        private void nameEdit_TextChanged(object sender, System.EventArgs e)
        {
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// Same flow as Return, but on focus loss; stopping the timer first keeps it from
        /// committing again after this call.
        /// </summary>
        private void nameEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            _timer.Stop();
            if (SetSOName())
            {
                TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                _nameEdit.MoveFocus(tRequest);
            }
        }

        /// <summary>
        /// The result is ignored here, because a rejected name has already been reported and
        /// reverted inside SetSOName.
        /// </summary>
        private void NameTypeElapsed(object sender, EventArgs e)
        {
            SetSOName();
            _timer.Stop();
        }

        /// <summary>
        /// Validates the name in the box, stores it and returns whether it was accepted. An empty
        /// box, or a name with a character ValidName rejects, shows an error, puts back the
        /// metadata display name and returns false. An accepted name is trimmed in the box and
        /// assigned to the definition inside a designer transaction, which is cancelled if the
        /// assignment throws.
        /// </summary>
        private bool SetSOName()
        {
            if (String.IsNullOrEmpty(_nameEdit.Text)) {
                ModalWindow.ShowMessage(getHandle(), ModalWindowIconTypes.Error, SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.ErrorHead, SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.DeleteSONameMessage, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Ok });
                _nameEdit.Text = _soDef.Metadata.DisplayName;
                return false;
            }
            if (ValidName(_nameEdit.Text))
            {
                if (_soDef != null)
                {
                    using (DesignerTransaction transaction = (_soDef.Site.GetService(typeof(IDesignerHost)) as IDesignerHost).CreateTransaction(SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.EditMethodWizard))
                    {
                        try
                        {
                            _nameEdit.Text = _nameEdit.Text.Trim();
                            _soDef.DisplayName = _nameEdit.Text;
                            transaction.Commit();
                        }
                        catch
                        {
                            transaction.Cancel();
                        }
                    }
                } 
                return true;
            }
            else
            {
                ModalWindow.ShowMessage(getHandle(), ModalWindowIconTypes.Error, SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.ErrorHead, SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.InvalidSONameMessage , new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Ok });
                _nameEdit.Text = _soDef.Metadata.DisplayName;
                return false;
            }
        }

        /// <summary>
        /// Every key release writes the whole current text to the metadata description in its own
        /// designer transaction, so each keystroke becomes a separate change; the key event is then
        /// marked handled.
        /// </summary>
        private void _descEdit_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (_soDef != null)
            {
                using (DesignerTransaction transaction = (_soDef.Site.GetService(typeof(IDesignerHost)) as IDesignerHost).CreateTransaction(SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.AddPropertiesTrans))
                {
                    try
                    {
                        _soDef.Metadata.Description = (sender as TextBox).Text;
                    }
                    catch
                    {
                        transaction.Cancel();
                    }
                    transaction.Commit();
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// Writes the description once more when focus leaves, using the same transaction pattern
        /// as the key handler.
        /// </summary>
        private void descEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_soDef != null)
            {
                using (DesignerTransaction transaction = (_soDef.Site.GetService(typeof(IDesignerHost)) as IDesignerHost).CreateTransaction(SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.AddPropertiesTrans))
                {
                    try
                    {
                        _soDef.Metadata.Description = (sender as TextBox).Text;
                    }
                    catch
                    {
                        transaction.Cancel();
                    }
                    transaction.Commit();
                }
            }
        }


        /// <summary>
        /// Ignored while AllowModeChange is false; otherwise the sender's Tag decides the
        /// direction, with "simpleMode" switching to Advanced and anything else switching to
        /// SmartBox.
        /// </summary>
        private void Mode_MouseLeftButtonUp(object sender, EventArgs e)
        {
            if (_AllowModeChange)
            {
                if ((sender as K2RibbonItem).Tag.ToString() == "simpleMode")
                {
                    ChangeMode(true);
                }
                else
                {
                    ChangeMode(false);
                }
            }
        }



        private void Settings_MouseLeftButtonUp(object sender, EventArgs e)
        {
            OpenSettings();
        }

        /// <summary>
        /// Drops the settings control on Cancel; nothing from it is written to the definition.
        /// </summary>
        private void _extraSettingsPopup_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            if (_extraSettings != null)
            {
                _extraSettings.Dispose();
                _extraSettings = null;
            }
        }

        /// <summary>
        /// Applies the popup's choices only when IsValidValues passes; otherwise the click is
        /// marked cancelled on the event args. The selected default Load and List methods are added
        /// when present. Any existing Lookup type is then removed and its key properties, display
        /// properties and method are cleared, so the lookup is rebuilt from scratch rather than
        /// merged.
        /// </summary>
        private void _extraSettingsPopup_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            if (_extraSettings.IsValidValues())
            {
                using (DesignerTransaction transaction = (_soDef.Site.GetService(typeof(IDesignerHost)) as IDesignerHost).CreateTransaction(SourceCode.SmartObjects.VisualDesigners.Properties.SmartObjectResources.AddPropertiesTrans))
                {
                    try
                    {
                        if (_extraSettings.SelectedLoad != null)
                            _soDef.Default.AddDefaultMethod(DefaultMethodType.Load, _extraSettings.SelectedLoad );
                        if (_extraSettings.SelectedList != null)
                            _soDef.Default.AddDefaultMethod(DefaultMethodType.List, _extraSettings.SelectedList);
                        if (_soDef.Types.Contains(SmartObjectDefinitionType.Lookup))
                        {
                            _soDef.Types.Remove(SmartObjectDefinitionType.Lookup);
                            _soDef.Lookup.LookupDisplayProperties.Clear();
                            _soDef.Lookup.LookupKeyProperties.Clear();
                            _soDef.Lookup.Method = null;
                        }
                        // When lookup is chosen, the type is added again with the selected key
                        // property, the display properties and the optional method; an exception
                        // while filling these is swallowed, keeping whatever was added before it.
                        if (_extraSettings.LookupType)
                        {
                            _soDef.Types.Add(SmartObjectDefinitionType.Lookup );
                            try
                            {
                                _soDef.Lookup.LookupKeyProperties.Add(_extraSettings.SelectedIdLookupProperty);
                                foreach (SmartPropertyDefinition def in _extraSettings.SelectedDisplayLookupProperties)
                                {
                                    _soDef.Lookup.LookupDisplayProperties.Add(def);
                                }
                                if (_extraSettings.SelectedMethodLookup != null)
                                {
                                    _soDef.Lookup.Method = _extraSettings.SelectedMethodLookup;
                                }
                            }
                            catch 
                            {
                            }                            
                        }
                        // Disposal sits inside the try, so _extraSettings is released here only
                        // when every step before it succeeded; otherwise the next OpenSettings or
                        // Dispose releases it.
                        if (_extraSettings != null)
                        {
                            _extraSettings.Dispose();
                            _extraSettings = null;
                        }
                    }
                    catch
                    {
                        transaction.Cancel();
                    }
                    transaction.Commit();
                }
            }
            else
                e.Cancelled = true;
        }

        private void Associations_MouseLeftButtonUp(object sender, EventArgs e)
        {
            OpenAssociations();
        }

        #region Dispose

        /// <summary>
        /// On the finalizer path, Dispose(false) skips detaching handlers and disposing children,
        /// and only clears the definition reference.
        /// </summary>
        ~HeadingSection()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// A second call returns at once because _isDisposed is set after the first;
        /// SuppressFinalize keeps the finalizer from running after an explicit dispose.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Detaches every handler attached in the constructor and in OpenSettings, drops the timer
        /// after unhooking Tick, and disposes any popup or content still held; _soDef is cleared on
        /// both paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_descEdit != null)
                {
                    _descEdit.LostFocus -= new RoutedEventHandler(descEdit_LostFocus);
                    _descEdit.KeyUp -= new KeyEventHandler(_descEdit_KeyUp);
                }
                if (_nameEdit != null)
                {
                    _nameEdit.LostFocus -= new RoutedEventHandler(nameEdit_LostFocus);
                    _nameEdit.KeyUp -= new KeyEventHandler(nameEdit_keyUp);
                    _nameEdit.TextChanged -= new System.Windows.Controls.TextChangedEventHandler(nameEdit_TextChanged);
                }
                if (_timer != null)
                {
                    _timer.Tick -= new EventHandler(NameTypeElapsed);
                    _timer = null;
                }
                if (_extraSettingsPopup != null)
                {
                    _extraSettingsPopup.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(_extraSettingsPopup_OKClicked);
                    _extraSettingsPopup.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(_extraSettingsPopup_CancelClicked);
                    _extraSettingsPopup.Dispose();
                    _extraSettingsPopup = null;
                }
                if (_extraSettings != null)
                {
                    _extraSettings.Dispose();
                    _extraSettings = null;
                }
                if (_associationList != null)
                {
                    _associationList.Dispose();
                    _associationList = null;
                }
                if (_associationPopup != null)
                {
                    _associationPopup.Dispose();
                    _associationPopup = null;
                }
            }
            _soDef = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion
    }
}
