/*
 * Lets the user edit one dependency of a process that points at a SmartObject method, using name,
 * method and description boxes. The constructor keeps the process and the dependency being edited.
 * OnInitialized fills the boxes from that dependency, and OnActivate gives the process to the
 * method box as its context. OnValidate checks the name and the chosen method, and only after
 * every check passes writes the values back into the same dependency object. The two
 * AddingFieldPart handlers decide which parts each box will accept.
 */
using System;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

using WizardLibResource = SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources;

namespace SourceCode.Workflow.Wizards.References.SmartObject
{
    /// <summary>
    /// Interaction logic for ReferencesDetailPage.xaml
    /// </summary>
    public partial class ReferencesDetailPage
    {
        #region Private Members

        /// <summary>
        /// Used for the duplicate-name lookup and as the method box's plugin context.
        /// </summary>
        private Process _process;
        /// <summary>
        /// Changed in place by OnValidate, so the caller sees the edits through its own reference
        /// to this object.
        /// </summary>
        private ProcessDependency _currentReference;

        #endregion Private Members

        #region Constructors

        public ReferencesDetailPage(Process process, ProcessDependency currentReference)
        {
            _process = process;
            _currentReference = currentReference;
            this.InitializeComponent();
            this.PageHelpIndex = "23102";
        }
        #endregion Constructors

        #region WizardPage Events

        protected override void OnInitialized(EventArgs e)
        {
            try
            {
                base.OnInitialized(e);
                base.Enabled = true;
                Common.InitializeResources(this); //Initialize all localizable Resources

                txtSOMethod.ContextBrowserButton = btContextSOMethod;
                // Limits the method box's context browser to these three part types.
                txtSOMethod.FieldPartFilter = new Type[] { typeof(ArtifactLibraryFieldPart), typeof(SmartObjectFieldPart), typeof(SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField) };

                // Boxes are filled only when a Property exists, so a dependency without one starts
                // with all three boxes empty, even if it already has a name.
                if (_currentReference.Property != null)
                {
                    K2Field refName = new K2Field();
                    refName.Parts.Add(_currentReference.Name);
                    txtReferenceName.K2Field = refName;

                    K2Field k2Field = new K2Field();
                    k2Field.Parts.Add(_currentReference.Property);
                    txtSOMethod.K2Field = k2Field;

                    txtReferenceDescription.Text = _currentReference.Description;
                }
            }
            catch (Exception ex)
            {
                // Setup errors are shown in a message box on the host window and are not rethrown.
                Common.ShowMessage(Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, ex.Message);
            }
        }

        protected override bool OnActivate()
        {
            if (Wizard.Host != null)
            {
                // The context is set only when a host is present.
                txtSOMethod.PluginContext = _process;
            }
            
            return true;
        }

        protected override bool OnValidate()
        {
            //Validate
            if (txtReferenceName.IsEmpty)
            {
                ShowK2Error(txtReferenceName, WizardLibResource.lblErrorReferenceName);
                return false;
            }
            // Any dependency of the process with the typed name is found, including the one being
            // edited.
            ProcessDependency existingRef = Common.FindDependency(txtReferenceName.K2Field.Text, _process);
            //if reference eith the same name exists and it's not the one that we are editing, it's an error
            if (existingRef != null)
            {
                // The Guids are compared as lower-cased strings, so the dependency being edited
                // may keep its own name. For example, saving "Orders" unchanged finds itself, the
                // Guids match, and validation goes on.
                if (_currentReference.Guid.ToString().ToLower() != existingRef.Guid.ToString().ToLower())
                {
                    ShowK2Error(txtReferenceName, WizardLibResource.lblErrorReferenceNameExists);
                    return false;
                }
            }

            if (txtSOMethod.IsEmpty)
            {
                ShowK2Error(txtSOMethod, WizardLibResource.lblErrorReferenceMethod);
                return false;
            }

            // Only the first part of the method field is inspected.
            if (txtSOMethod.K2Field.Parts[0] is SmartObjectFieldPart)
            {
                SmartObjectFieldPart smoPart = txtSOMethod.K2Field.Parts[0] as SmartObjectFieldPart;

                try
                {
                    // Looks up the SmartObject by Guid on the server the part names. Any exception
                    // from connecting or fetching is reported as "does not exist".
                    using (SourceCode.Workflow.Common.HostedServers.SmartObjects hs = new SourceCode.Workflow.Common.HostedServers.SmartObjects(smoPart.Server.DesignTimeValue))
                    {
                        hs.GetSmartObject(smoPart.SmartObjectGuid);
                    }
                }
                catch
                {
                    ShowK2Error(txtSOMethod, string.Format(WizardLibResource.lblErrorSMONotExist, smoPart.Text));
                    return false;
                }

                // A SmartObject chosen without a method is rejected.
                if (string.IsNullOrEmpty(smoPart.MethodName.Text))
                {
                        ShowK2Error(txtSOMethod, WizardLibResource.lblErrorReferenceMethod);
                        return false;
                }
            }
            // Nothing is written before this point, so a failed check leaves the dependency
            // untouched.
            _currentReference.Name = txtReferenceName.K2Field.Text;
            _currentReference.Description = this.txtReferenceDescription.Text.Trim();
            if (_currentReference.Property != null)
            {
                // The Property is replaced only when its text differs, ignoring case, so a change
                // in case alone keeps the old part. A clone is stored so that later edits to the
                // box do not change the dependency.
                if (_currentReference.Property.Text.Equals(txtSOMethod.K2Field.Parts[0].Text, StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    _currentReference.Property = txtSOMethod.K2Field.Parts[0].Clone<K2FieldPart>();
                }
            }
            else
            {
                _currentReference.Property = txtSOMethod.K2Field.Parts[0].Clone<K2FieldPart>();
            }
            
            return base.OnValidate();
        }

        protected override bool OnDeactivate()
        {
            // Closes the browser window so it does not stay open after leaving the page.
            txtSOMethod.CloseContextBrowserWindow();
            return true;
        }

        /// <summary>
        /// Accepts a part into the method box only if it is a SmartObjectFieldPart that names a
        /// method. Any other part type leaves the result false.
        /// </summary>
        private bool SOMethod_AddingFieldPart(object sender, K2FieldPart part)
        {
            bool result = false;
            try
            {

                if (part is SourceCode.Workflow.Design.SmartObjectFieldPart)
                {
                    SourceCode.Workflow.Design.SmartObjectFieldPart smoPart = part as SourceCode.Workflow.Design.SmartObjectFieldPart;
                    //This field must be a method.
                    foreach (SourceCode.Framework.PersistableObjectDictionaryEntry entry in smoPart.Properties.Returns)
                    {
                        SourceCode.Workflow.Design.Return ret = (SourceCode.Workflow.Design.Return)entry.Value;
                        ret.IsSelected = false;
                    }
                    if (string.IsNullOrEmpty(smoPart.MethodName.Text))
                    {
                        ShowK2Error(txtSOMethod, WizardLibResource.lblErrorReferenceMethod);
                        result = false;
                    }
                    else
                    {
                        result = true;
                        // Replaces the whole field with one holding just this part, so the box
                        // never holds more than one part.
                        txtSOMethod.K2Field = new K2Field(part);
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Errors are shown on the box, and the part is rejected because the result is
                // still false.
                ShowK2Error(txtSOMethod, ex.Message);
            }
            return result;
        }

        private bool ReferenceName_AddingFieldPart(object sender, K2FieldPart part)
        {
            // The reference name accepts only literal values or data fields.
            if (part is ValueTypePart || part is DataFieldPart)
            {
                return true;
            }
            return false;
        }

        #endregion WizardPage Events
    }
}
