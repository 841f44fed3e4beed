/*
 * Shows a panel where the user enters an account name and password, checks them through a
 * UserAndPasswordValidation and stores them when the check passes. LoadValidator must run first,
 * because it binds the validator and fills the boxes. ValidateControl, started from the Test
 * button, writes the boxes back into that same validator before validating.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SourceCode.Install.Validation.Validators;

namespace SourceCode.Install.Validation.UI.Winforms
{
	/// <summary>
	/// Asks for a user and its password (UserAndPasswordValidation); the user box is read-only unless
	/// the validator enables user input.
	/// </summary>
	public class UserValidator : ValidatorControlBase
	{
		public UserAndPasswordValidation Validation { get; set; }

		public Label TitleLabel = new Label { AutoSize = true, Font = new Font("Verdana", 9F, FontStyle.Bold), ForeColor = Color.FromArgb(51, 63, 76), Location = new Point(7, 8) };
		public TextBox UserBox = new TextBox { BorderStyle = BorderStyle.FixedSingle, Font = new Font("Verdana", 9F), Location = new Point(116, 29), Size = new Size(379, 22) };
		public TextBox PasswordBox = new TextBox { BorderStyle = BorderStyle.FixedSingle, Font = new Font("Verdana", 9F), Location = new Point(116, 56), Size = new Size(379, 22), UseSystemPasswordChar = true };
		public Button TestButton = new Button { FlatStyle = FlatStyle.Flat, Font = new Font("Verdana", 9F), Location = new Point(504, 55), Size = new Size(76, 24), Text = "&Test" };
		public Label ErrorLabel = new Label { AutoSize = true, Font = new Font("Verdana", 6F), ForeColor = Color.Red, Location = new Point(112, 82) };

		public UserValidator()
		{
			Controls.AddRange(new Control[] { TitleLabel, new Label { AutoSize = true, Font = new Font("Verdana", 9F), Location = new Point(17, 32), Text = "User:" }, UserBox,
				new Label { AutoSize = true, Font = new Font("Verdana", 9F), Location = new Point(17, 59), Text = "Password:" }, PasswordBox, TestButton, ErrorLabel });
			Size = new Size(630, 100);
			// Invoke runs ValidateControl on the thread that owns this control, so it can read and
			// colour the boxes whatever thread StartValidation calls the lambda on; the bool
			// result comes back through Invoke.
			TestButton.Click += (sender, e) => StartValidation(() => Invoke(new Func<bool>(ValidateControl)));
		}

		public override void LoadValidator(IValidator validator)
		{
			base.LoadValidator(validator);
			Validation = validator as UserAndPasswordValidation;
			SetLabelAndMessage(TitleLabel, null, null, Validation.Label, Validation.Message);
			UserBox.Text = Validation.User;
			// Only the text "true", in any case, makes the user box editable; null, empty or any
			// other value leaves it read-only.
			UserBox.ReadOnly = !"true".Equals(Validation.EnableUserInput, StringComparison.OrdinalIgnoreCase);
			PasswordBox.Text = Validation.Password;
		}

		public override bool ValidateControl()
		{
			// The boxes go into the validator before Validate, so it checks what is on screen.
			Validation.User = UserBox.Text;
			Validation.Password = PasswordBox.Text;
			bool valid = Validation.Validate();
			PasswordBox.BackColor = valid ? Color.LightGreen : Color.LightCoral;
			ErrorLabel.Text = valid ? string.Empty : Validation.Message;
			if (valid)
				Validation.Commit();
			return valid;
		}
	}
}
