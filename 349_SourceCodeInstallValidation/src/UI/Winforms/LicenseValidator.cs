/*
 * Lays out a title, a read-only machine key, an editable license key and an error label, and binds
 * them to a LicenseValidation. LoadValidator must run before the license box loses focus, because
 * ValidateControl uses Validation. Each time the box loses focus, the trimmed key is validated and
 * the box is coloured. A valid key is committed, and a failure shows the validation's message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SourceCode.Install.Validation.Validators;

namespace SourceCode.Install.Validation.UI.Winforms
{
	/// <summary>
	/// Shows this machine's key and asks for the license key that goes with it (LicenseValidation).
	/// </summary>
	public class LicenseValidator : ValidatorControlBase
	{
		public LicenseValidation Validation { get; set; }

		/// <summary>
		/// Positions and sizes are fixed pixels within the 630 by 100 control.
		/// </summary>
		public Label TitleLabel = new Label { AutoSize = true, Font = new Font("Verdana", 9F, FontStyle.Bold), ForeColor = Color.FromArgb(51, 63, 76), Location = new Point(7, 8) };
		public TextBox MachineKeyBox = new TextBox { BorderStyle = BorderStyle.FixedSingle, Font = new Font("Verdana", 9F), Location = new Point(116, 29), Size = new Size(379, 22), ReadOnly = true };
		public TextBox LicenseKeyBox = new TextBox { BorderStyle = BorderStyle.FixedSingle, Font = new Font("Verdana", 9F), Location = new Point(116, 56), Size = new Size(379, 22) };
		public Label ErrorLabel = new Label { AutoSize = true, Font = new Font("Verdana", 6F), ForeColor = Color.Red, Location = new Point(112, 82) };

		public LicenseValidator()
		{
			Controls.AddRange(new Control[] { TitleLabel, new Label { AutoSize = true, Font = new Font("Verdana", 9F), Location = new Point(17, 32), Text = "Machine key:" }, MachineKeyBox,
				new Label { AutoSize = true, Font = new Font("Verdana", 9F), Location = new Point(17, 59), Text = "License key:" }, LicenseKeyBox, ErrorLabel });
			Size = new Size(630, 100);
			// Validation runs every time the box loses focus, not only on submit.
			LicenseKeyBox.LostFocus += (sender, e) => ValidateControl();
		}

		public override void LoadValidator(IValidator validator)
		{
			base.LoadValidator(validator);
			// Only a LicenseValidation works here. Any other validator leaves Validation null.
			Validation = validator as LicenseValidation;
			SetLabelAndMessage(TitleLabel, null, null, Validation.Label, Validation.Message);
			MachineKeyBox.Text = Validation.MachineKey;
			LicenseKeyBox.Text = Validation.LicenseKey;
		}

		public override bool ValidateControl()
		{
			// Trimming first means spaces picked up when pasting do not fail the key.
			Validation.LicenseKey = LicenseKeyBox.Text.Trim();
			bool valid = Validation.Validate();
			LicenseKeyBox.BackColor = valid ? Color.LightGreen : Color.LightCoral;
			// The message is cleared on success, so an old error does not stay on screen.
			ErrorLabel.Text = valid ? string.Empty : Validation.Message;
			if (valid)
				Validation.Commit();
			return valid;
		}
	}
}
