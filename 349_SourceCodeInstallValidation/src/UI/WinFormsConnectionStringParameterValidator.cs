/*
 * Shows the connection-encryption warning and a checkbox that lets the user allow the installer to
 * rewrite connection strings. The checkbox does not touch the loaded validator instance; it sets a
 * static flag on ConnectionEncryptionValidation, which that class reads during its next Validate
 * call.
 */
using System;
using System.Windows.Forms;
using SourceCode.Install.Validation.Validators;

namespace SourceCode.Install.Validation.UI
{
    public partial class WinFormsConnectionStringParameterValidator : ValidatorControlBase
    {
        public string FailureMessage { get; set; }

        public ConnectionEncryptionValidation Validation { get; set; }

        public WinFormsConnectionStringParameterValidator()
        {
            InitializeComponent();
        }

        public WinFormsConnectionStringParameterValidator(IValidator validator) : this()
        {
            LoadValidator(validator);
        }

        public override void LoadValidator(IValidator validator)
        {
            // Only a ConnectionEncryptionValidation works here. Any other validator type becomes
            // null through the as cast, and the label assignment below then throws.
            Validation = validator as ConnectionEncryptionValidation;

            TitleLabel.Text = Validation.Label;
            MessageLabel.Text = Validation.Message;
            ToolTip.SetToolTip(MessageLabel, Validation.Message);
        }

        private void confirmCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            // The flag is static, so ticking the box affects every ConnectionEncryptionValidation
            // instance, not just this control's Validation.
            ConnectionEncryptionValidation.AcceptChange(confirmCheckbox.Checked);
        }
    }
}
