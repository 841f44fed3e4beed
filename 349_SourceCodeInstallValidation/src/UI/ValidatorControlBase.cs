using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace SourceCode.Install.Validation.UI
{
	public class ValidatorControlBase : UserControl, IValidatorControl
	{
		/// <summary>
		/// Gets or sets the base validator.
		/// </summary>
		/// <value>The base validator.</value>
		public IValidator BaseValidator { get; set; }

		/// <summary>
		/// Disables the inputs.
		/// </summary>
		public void DisableInputs()
		{
			SetControlState(false);
		}

		/// <summary>
		/// Enables the inputs.
		/// </summary>
		public void EnableInputs()
		{
			SetControlState(true);
		}

		/// <summary>
		/// Loads the validator.
		/// </summary>
		/// <param name="validator">The validator.</param>
		public virtual void LoadValidator(IValidator validator)
		{
			BaseValidator = validator;
		}

		/// <summary>
		/// Checks the values the control holds; by default the validator itself decides.
		/// </summary>
		public virtual bool ValidateControl()
		{
			return BaseValidator.Validate();
		}

		/// <summary>
		/// Sets the state of the control.
		/// </summary>
		/// <param name="enabled">if set to <c>true</c> [enabled].</param>
		public void SetControlState(bool enabled)
		{
			// Only direct children of these three types are toggled; controls inside panels are
			// left as they are.
			foreach (Control control in Controls)
			{
				if (control is TextBox || control is Button || control is RadioButton)
				{
					control.Enabled = enabled;
				}
			}
		}

		/// <summary>
		/// Sets the label and message.
		/// </summary>
		/// <param name="titleLabel">The title label.</param>
		/// <param name="messageLabel">The message label.</param>
		/// <param name="toolTip">The tool tip.</param>
		/// <param name="title">The title.</param>
		/// <param name="description">The description.</param>
		public void SetLabelAndMessage(Label titleLabel, Label messageLabel, ToolTip toolTip, string title, string description)
		{
			titleLabel.Text = title;
			if (messageLabel != null)
			{
				messageLabel.Text = description;
				// Example: a 100-character description shows its first 80 characters plus "...",
				// and the tooltip holds the full text.
				if (!String.IsNullOrEmpty(description) && description.Length > 80)
					messageLabel.Text = description.Substring(0, 80) + "...";
				if (toolTip != null)
					toolTip.SetToolTip(messageLabel, description);
			}
		}

		/// <summary>
		/// Starts the validation.
		/// </summary>
		/// <param name="validationMethod">The validation method.</param>
		public void StartValidation(ValidationMethod validationMethod)
		{
			// Inputs are disabled first, because DoEvents below lets user clicks run while
			// validation is in progress.
			DisableInputs();
			var validationControl = new ValidationControl();
			Controls.Add(validationControl);
			// The overlay is centred vertically at x 10. Example: a height of 150 and an overlay
			// of 98 give y 26.
			validationControl.Location = new System.Drawing.Point(10, this.Size.Height / 2 - validationControl.Height / 2);
			validationControl.BringToFront();
			Refresh();
			// Lets the overlay paint before the work starts.
			Application.DoEvents();

			// The validation method runs off the UI thread, so any control update it makes must go
			// through UIHelper.
			var thread = new Thread(delegate() { validationMethod(); });
			thread.Start();

			// Pumps messages until the worker ends, so the window keeps repainting and the loader
			// timer keeps ticking. The loop spins without sleeping.
			while (thread.IsAlive)
			{
				Application.DoEvents();
			}

			// The overlay is removed and disposed only after the worker thread has finished.
			Controls.Remove(validationControl);
			validationControl.Dispose();
			EnableInputs();
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ValidatorControlBase
			// 
			this.Name = "ValidatorControlBase";
			this.Size = new System.Drawing.Size(630, 150);
			this.ResumeLayout(false);
		}

		public delegate void ValidationMethod();
	}
}
