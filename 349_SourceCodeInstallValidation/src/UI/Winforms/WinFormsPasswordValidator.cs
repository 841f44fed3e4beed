/*
 * Shows a panel that asks only for the password of a user fixed by the PasswordValidation: the
 * user appears as a label, and the password is checked and committed each time the password box
 * loses focus. LoadValidator must bind the validator before focus can leave the box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SourceCode.Install.Validation.Validators;

namespace SourceCode.Install.Validation.UI.Winforms
{
	/// <summary>
	/// Asks for the password of a known user (PasswordValidation).
	/// </summary>
	public class WinFormsPasswordValidator : ValidatorControlBase
	{
		public PasswordValidation Validation { get; set; }

		public Label TitleLabel = new Label { AutoSize = true, Font = new Font("Verdana", 9F, FontStyle.Bold), ForeColor = Color.FromArgb(51, 63, 76), Location = new Point(7, 8) };
		public Label UserLabel = new Label { AutoSize = true, Font = new Font("Verdana", 9F), Location = new Point(116, 32) };
		public TextBox PasswordBox = new TextBox { BorderStyle = BorderStyle.FixedSingle, Font = new Font("Verdana", 9F), Location = new Point(116, 56), Size = new Size(379, 22), UseSystemPasswordChar = true };
		public Label ErrorLabel = new Label { AutoSize = true, Font = new Font("Verdana", 6F), ForeColor = Color.Red, Location = new Point(112, 82) };

		public WinFormsPasswordValidator()
		{
			Controls.AddRange(new Control[] { TitleLabel, new Label { AutoSize = true, Font = new Font("Verdana", 9F), Location = new Point(17, 32), Text = "User:" }, UserLabel,
				new Label { AutoSize = true, Font = new Font("Verdana", 9F), Location = new Point(17, 59), Text = "Password:" }, PasswordBox, ErrorLabel });
			Size = new Size(630, 100);
			// Validation runs on every focus loss, even when the text hasn't changed; the result
			// is dropped here and shows only as the box colour and the error label.
			PasswordBox.LostFocus += (sender, e) => ValidateControl();
		}

		public override void LoadValidator(IValidator validator)
		{
			base.LoadValidator(validator);
			Validation = validator as PasswordValidation;
			SetLabelAndMessage(TitleLabel, null, null, Validation.Label, Validation.Message);
			UserLabel.Text = Validation.User;
			PasswordBox.Text = Validation.Password;
		}

		public override bool ValidateControl()
		{
			Validation.Password = PasswordBox.Text;
			bool valid = Validation.Validate();
			PasswordBox.BackColor = valid ? Color.LightGreen : Color.LightCoral;
			ErrorLabel.Text = valid ? string.Empty : Validation.Message;
			// Commit runs only after a successful Validate, so a rejected password is not
			// committed from here.
			if (valid)
				Validation.Commit();
			return valid;
		}
	}
}
