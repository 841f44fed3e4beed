/*
 * Three WinForms user controls that each bind an installer validator to on-screen inputs.
 * LoadValidator takes the validator and fills the widgets from it. ValidateControl pushes the
 * user's input back, runs Validate and colors the fields green or red. The directory control
 * validates whenever its text box loses focus and commits the path only on success, and the
 * message control only shows text and always passes. The SQL control keeps a
 * SqlConnectionStringBuilder that its text boxes and authentication radio buttons edit, and
 * validation turns that builder into a connection string. Each control must be built by a
 * constructor that runs InitializeComponent before LoadValidator touches the widgets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SourceCode.Install.Validation.Validators;
using SourceCode.Install.Logging;
using SourceCode.Install.Licensing;

namespace SourceCode.Install.Validation.UI.Winforms
{
	/// <summary>
	/// Edits one directory path: LoadValidator fills the box, and each focus loss appends a
	/// trailing backslash, validates and, on success, commits the path.
	/// </summary>
	public class DirectoryValidator : ValidatorControlBase
	{
		#region " Properties "

		public DirectoryValidation Validation { get; set; }

		#endregion

		#region " Windows Form Designer generated code "

		//UserControl overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
			// Child components are released only on an explicit Dispose; InitializeComponent here
			// never assigns components, so the null check below is what keeps this from throwing.
			if (disposing)
			{
				if ((this.components != null))
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components;
		private Label lblURL;
		/// <summary>
		/// Builds the child controls and wires the focus events; LoadValidator later overwrites the
		/// title text and clears the error text set here.
		/// </summary>
		private void InitializeComponent()
		{
            this.lblURL = new Label();
            this.DirectoryBox = new TextBox();
            this.DirectoryLabel = new Label();
            this.BrowseButton = new Button();
            this.TitleLabel = new Label();
            this.ErrorLabel = new Label();
            SuspendLayout();
            // 
            // lblURL
            // 
            this.lblURL.AutoSize = true;
            this.lblURL.BackColor = Color.Firebrick;
            this.lblURL.Location = new Point(111, 29);
            this.lblURL.MaximumSize = new Size(3, 22);
            this.lblURL.MinimumSize = new Size(3, 22);
            this.lblURL.Name = "lblURL";
            this.lblURL.Size = new Size(3, 22);
            this.lblURL.TabIndex = 78;
            // 
            // DirectoryBox
            // 
            this.DirectoryBox.BorderStyle = BorderStyle.FixedSingle;
            this.DirectoryBox.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.DirectoryBox.ForeColor = Color.FromArgb(51, 63, 76);
            this.DirectoryBox.Location = new Point(116, 29);
            this.DirectoryBox.Name = "DirectoryBox";
            this.DirectoryBox.Size = new Size(379, 22);
            this.DirectoryBox.TabIndex = 77;
            this.DirectoryBox.GotFocus += this.DirectoryBox_GotFocus;
            this.DirectoryBox.LostFocus += this.DirectoryBox_LostFocus;
            // 
            // DirectoryLabel
            // 
            this.DirectoryLabel.AutoSize = true;
            this.DirectoryLabel.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.DirectoryLabel.ForeColor = Color.FromArgb(51, 63, 76);
            this.DirectoryLabel.Location = new Point(17, 32);
            this.DirectoryLabel.Name = "DirectoryLabel";
            this.DirectoryLabel.Size = new Size(68, 14);
            this.DirectoryLabel.TabIndex = 76;
            this.DirectoryLabel.Text = "Directory:";
            // 
            // BrowseButton
            // 
            this.BrowseButton.BackColor = Color.White;
            this.BrowseButton.FlatAppearance.BorderColor = Color.FromArgb(109, 125, 141);
            this.BrowseButton.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 239, 229);
            this.BrowseButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(206, 231, 247);
            this.BrowseButton.FlatStyle = FlatStyle.Flat;
            this.BrowseButton.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.BrowseButton.ForeColor = Color.FromArgb(51, 63, 76);
            this.BrowseButton.Location = new Point(504, 29);
            this.BrowseButton.Name = "BrowseButton";
            this.BrowseButton.Size = new Size(76, 24);
            this.BrowseButton.TabIndex = 79;
            this.BrowseButton.Text = "&Browse";
            this.BrowseButton.UseVisualStyleBackColor = false;
            this.BrowseButton.Click += this.BrowseButton_Click;
            // 
            // TitleLabel
            // 
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Font = new Font("Verdana", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.TitleLabel.ForeColor = Color.FromArgb(51, 63, 76);
            this.TitleLabel.Location = new Point(7, 8);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new Size(135, 14);
            this.TitleLabel.TabIndex = 81;
            this.TitleLabel.Text = "Password Required";
            // 
            // ErrorLabel
            // 
            this.ErrorLabel.AutoSize = true;
            this.ErrorLabel.Font = new Font("Verdana", 6F);
            this.ErrorLabel.ForeColor = Color.Red;
            this.ErrorLabel.Location = new Point(112, 55);
            this.ErrorLabel.MaximumSize = new Size(150, 15);
            this.ErrorLabel.MinimumSize = new Size(150, 15);
            this.ErrorLabel.Name = "ErrorLabel";
            this.ErrorLabel.Size = new Size(150, 15);
            this.ErrorLabel.TabIndex = 82;
            this.ErrorLabel.Text = "The directory path is not rooted.";
            // 
            // DirectoryValidator
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.DirectoryBox);
            this.Controls.Add(this.TitleLabel);
            this.Controls.Add(this.BrowseButton);
            this.Controls.Add(this.lblURL);
            this.Controls.Add(this.DirectoryLabel);
            this.Controls.Add(this.ErrorLabel);
            this.Name = "DirectoryValidator";
            this.Size = new Size(630, 70);
            ResumeLayout(false);
            PerformLayout();
		}
		public TextBox DirectoryBox;
		private Label DirectoryLabel;
		public Button BrowseButton;
		private Label TitleLabel;
		public Label ErrorLabel;
		#endregion

		#region " Constructors "

		public DirectoryValidator()
		{
			//required for the windows form designer
			InitializeComponent();
		}

		/// <summary>
		/// Chains to the parameterless constructor so every widget exists before LoadValidator
		/// writes to it.
		/// </summary>
		public DirectoryValidator(IValidator validator) : this()
		{
			LoadValidator(validator);
		}

		#endregion

		#region " IValidationControl "

		public override void LoadValidator(IValidator validator)
		{
            base.LoadValidator(validator);

			// The cast yields null for any other validator type, so a DirectoryValidation is
			// required before Validation is used on the next line.
			Validation = validator as DirectoryValidation;
			SetLabelAndMessage(TitleLabel, null, null, Validation.Label, Validation.Message);
			ErrorLabel.Text = String.Empty;

			if ( !Validation.Validate() )
			    //if validation is failing, use the default box instead of the failing Installvar
				DirectoryBox.Text = Validation.DefaultPath;
			else DirectoryBox.Text = Validation.FullPath;
		}

		#endregion

		#region " Event Handlers "

		private void BrowseButton_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog cbDialog = new FolderBrowserDialog()
            {
                ShowNewFolderButton = true
            };
            // The dialog result is not checked; a new dialog starts with an empty SelectedPath, so
            // cancelling leaves the box untouched, and setting the text here does not validate it.
            cbDialog.ShowDialog();
			if ( !string.IsNullOrEmpty(cbDialog.SelectedPath) )
				DirectoryBox.Text = cbDialog.SelectedPath;
		}

		private void DirectoryBox_GotFocus(object sender, EventArgs e)
		{
			// Clears the green or red result color while the user edits.
			DirectoryBox.BackColor = Color.White;
		}

		public override bool ValidateControl()
		{
			// Normalizes to a trailing backslash, for example C:\Data becomes C:\Data\; an empty
			// box stays empty and an existing backslash is not doubled.
			if (!string.IsNullOrEmpty(DirectoryBox.Text) && !DirectoryBox.Text.EndsWith(@"\"))
				DirectoryBox.Text = DirectoryBox.Text + @"\";
            Validation.FullPath = DirectoryBox.Text;

            if (Validation.Validate())
            {
                DirectoryBox.BackColor = Color.LightGreen;
                ErrorLabel.Text = string.Empty;
                // Commit runs only after a passing Validate, so a failing path stays in FullPath
                // but is never committed.
                Validation.Commit();
                return true;
            }
            else
            {
                DirectoryBox.BackColor = Color.LightCoral;
                ErrorLabel.Text = Validation.Error;
                return false;
            }
		}

		private void DirectoryBox_LostFocus(object sender, EventArgs e)
		{
			// Runs the full validation every time focus leaves the box, so tabbing away can commit
			// the path.
			ValidateControl();
		}
		#endregion
	}

	/// <summary>
	/// Shows a title, message and tooltip from any validator and never blocks progress.
	/// </summary>
	public class MessageValidator : ValidatorControlBase
	{
		#region " Properties "

		public IValidator Validator { get; set; }

		#endregion

		#region " Windows Form Designer generated code "

		//UserControl overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                components?.Dispose();
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// Created in InitializeComponent as the owner of the ToolTip, so Dispose releases the
        /// tooltip through it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        public Label MessageLabel;
        public ToolTip ToolTip;
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.MessageLabel = new Label();
            this.ToolTip = new ToolTip(this.components);
            this.TitleLabel = new Label();
            this.BottomLabel = new Label();
            SuspendLayout();
            // 
            // MessageLabel
            // 
            this.MessageLabel.AutoSize = true;
            this.MessageLabel.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.MessageLabel.ForeColor = Color.FromArgb(51, 63, 76);
            this.MessageLabel.Location = new Point(10, 30);
            this.MessageLabel.MaximumSize = new Size(610, 70);
            this.MessageLabel.MinimumSize = new Size(610, 70);
            this.MessageLabel.Name = "MessageLabel";
            this.MessageLabel.Size = new Size(610, 70);
            this.MessageLabel.TabIndex = 6;
            // 
            // TitleLabel
            // 
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Font = new Font("Verdana", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.TitleLabel.ForeColor = Color.FromArgb(0, 106, 113);
            this.TitleLabel.Location = new Point(0, 0);
            this.TitleLabel.MaximumSize = new Size(610, 20);
            this.TitleLabel.MinimumSize = new Size(610, 20);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new Size(610, 20);
            this.TitleLabel.TabIndex = 7;
            // 
            // BottomLabel
            // 
            this.BottomLabel.AutoSize = true;
            this.BottomLabel.Font = new Font("Verdana", 9F);
            this.BottomLabel.ForeColor = Color.FromArgb(51, 63, 76);
            this.BottomLabel.Location = new Point(10, 105);
            this.BottomLabel.MaximumSize = new Size(610, 20);
            this.BottomLabel.MinimumSize = new Size(610, 20);
            this.BottomLabel.Name = "BottomLabel";
            this.BottomLabel.Size = new Size(610, 20);
            this.BottomLabel.TabIndex = 8;
            // 
            // MessageValidator
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.BottomLabel);
            this.Controls.Add(this.TitleLabel);
            this.Controls.Add(this.MessageLabel);
            this.Name = "MessageValidator";
            this.Size = new Size(630, 130);
            ResumeLayout(false);
            PerformLayout();
		}
		public Label TitleLabel;
		public Label BottomLabel;
		#endregion

		#region " Constructors "

		public MessageValidator()
		{
			//required for the windows form designer
			InitializeComponent();
		}

		public MessageValidator(IValidator validator) : this()
		{
			LoadValidator(validator);
		}

		#endregion

		#region " IValidationControl "

		public override void LoadValidator(IValidator validator)
		{
			base.LoadValidator(validator);
            Validator = validator;
            // Passes both the message label and the tooltip, whereas the directory control passes
            // neither.
            SetLabelAndMessage(TitleLabel, MessageLabel, ToolTip, Validator.Label, Validator.Message);
		}

		public override bool ValidateControl()
		{
			// Always passes, since there is no input to check.
			return true;
		}
		#endregion
	}

	/// <summary>
	/// Collects SQL server, database and authentication settings into a connection string and
	/// checks it through ConnectionStringValidation.
	/// </summary>
	public class ConnectionStringValidator : ValidatorControlBase
	{
		#region " Properties "

		public ConnectionStringValidation Validation { get; set; }

		public string FailureMessage { get; set; }

		#endregion

		#region " Variables "

        /// <summary>
        /// Shared state: LoadValidator creates or parses it, the two TextChanged handlers write
        /// DataSource and InitialCatalog into it, and GetConnectionString adds the credentials; it
        /// must exist before either text box changes or the handlers throw.
        /// </summary>
        internal System.Data.SqlClient.SqlConnectionStringBuilder _connectionStringBuilder;

        #endregion

        #region " Event Handlers "

        public void TestButton_Click(object sender, EventArgs e)
		{
		    // Validation is started through the base class with ValidateControl as the work.
		    StartValidation(() => ValidateControl());

            //if running the installer under "local system", disable windows auth for SQL
		    if (Validation.ServiceAccount.Equals("LocalSystem", StringComparison.OrdinalIgnoreCase))
		    {
                WindowsAuthButton.Enabled = false;
                SqlAuthButton.Checked = true;
                // Setting Checked raises CheckedChanged only when the value changes, so the
                // handler is called directly to sync the panel even when SQL authentication was
                // already selected.
                RadioButton_CheckedChanged(null, EventArgs.Empty);
            }
        }

		public override bool ValidateControl()
		{
			// The string comes from the shared builder, which already holds the latest server and
			// database text.
			Validation.ConnectionString = GetConnectionString();

			if (Validation.Validate())
			{
				SqlServerText.BackColor = Color.LightGreen;
				DatabaseText.BackColor = Color.LightGreen;
				return true;
			}
			else
			{			    
				SqlServerText.BackColor = Color.LightCoral;
				DatabaseText.BackColor = Color.LightCoral;
				return false;
			}
		}

		#endregion

		#region " Constructors "

		public ConnectionStringValidator()
		{
			//required for the windows form designer
			InitializeComponent();
		}

		#endregion

		#region " IValidationControl "

		public override void LoadValidator(IValidator validator)
		{
			base.LoadValidator(validator);

            //set this to the cast validator option
			Validation = validator as ConnectionStringValidation;

			SetLabelAndMessage(TitleLabel, null, ToolTip, Validation.Label, Validation.Message);

            //if running the installer under "local system", disable windows auth for SQL
            if (Validation.ServiceAccount.Equals("LocalSystem", StringComparison.OrdinalIgnoreCase))
            {
                WindowsAuthButton.Enabled = false;
                SqlAuthButton.Checked = true;
                RadioButton_CheckedChanged(null, EventArgs.Empty);
            }

			//parse the sql connection string
            _connectionStringBuilder = new System.Data.SqlClient.SqlConnectionStringBuilder();
			// The builder is created above before any text box is set, because setting
			// SqlServerText and DatabaseText fires their TextChanged handlers, which write back
			// into it; a stored string is parsed only when it is non-empty and not reported empty
			// by VariableEmpty.
			if (!(string.IsNullOrEmpty(Validation.ConnectionString)) && (!VariableStore.VariableCollection.VariableEmpty(Validation.ConnectionString)))
			{
                _connectionStringBuilder = SQL.DBQuery.GetConnectionStringBuilder(Validation.ConnectionString);
                SqlServerText.Text = _connectionStringBuilder.DataSource;
                DatabaseText.Text = _connectionStringBuilder.InitialCatalog;

                //activate sql auth button if it's set
                if (!(_connectionStringBuilder.IntegratedSecurity))
				{
					// A stored string without integrated security switches to SQL authentication
					// and pre-fills the credentials; the panel's enabled state is settled by the
					// handler call at the end.
					SqlAuthButton.Checked = true;
					SqlAuthUser.Text = _connectionStringBuilder.UserID;
					SqlAuthPass.Text = _connectionStringBuilder.Password;
				}

			}
			else
			{
				//Setting default control values.
				SqlServerText.Text = Environment.MachineName;
				// With nothing usable stored, the server defaults to this machine's name and the
				// database to the validator's default, both copied into the builder by the
				// TextChanged handlers.
				DatabaseText.Text = Validation.DefaultDatabaseName;
            }
            RadioButton_CheckedChanged(null, EventArgs.Empty); //fire this event to activate/deactivate based on above settings
        }

		#endregion

		private void RadioButton_CheckedChanged(object sender, EventArgs e)
		{
			// GetConnectionString reads the panel's enabled state to choose the authentication
			// mode, so it must follow the Windows button whenever either radio button changes.
			SqlAuthPanel.Enabled = !WindowsAuthButton.Checked;
		}

		#region " Helper Methods "

		private string GetConnectionString()
		{
            //Remove entries in case they are present.
            _connectionStringBuilder.Remove("User ID");
            // Old credentials are dropped first so switching to Windows authentication leaves none
            // behind; for example Data Source=S;Initial Catalog=D;User ID=u;Password=p with
            // Windows selected becomes Data Source=S;Initial Catalog=D;Integrated Security=True.
            _connectionStringBuilder.Remove("Password");

            //If the authentication panel is disabled, then use windows authentication.
			if (SqlAuthPanel.Enabled)
			{
                _connectionStringBuilder.IntegratedSecurity = false;
                _connectionStringBuilder.UserID = SqlAuthUser.Text;
                _connectionStringBuilder.Password = SqlAuthPass.Text;
            }
			else
			    _connectionStringBuilder.IntegratedSecurity = true;

			return _connectionStringBuilder.ToString();
		}

        private void SqlServerText_TextChanged(object sender, EventArgs e)
		{
			// Any edit clears the last test result color before the new text goes into the
			// builder.
			ResetUi();
            _connectionStringBuilder.DataSource = SqlServerText.Text;
		}

		private void DatabaseText_TextChanged(object sender, EventArgs e)
		{
			ResetUi();
            _connectionStringBuilder.InitialCatalog = DatabaseText.Text;
		}

		public void ResetUi()
		{
			SqlServerText.BackColor = Color.White;
			DatabaseText.BackColor = Color.White;
		}

		#endregion

		#region " Windows Form Designer generated code "

		//UserControl overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
			// components owns the ToolTip, so disposing it here also releases the tooltip.
			if (disposing)
			{
				if ((components != null))
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components;
        private Label label1;
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.PasswordLabel = new System.Windows.Forms.Label();
			this.DatabaseText = new System.Windows.Forms.TextBox();
			this.UserLabel = new System.Windows.Forms.Label();
			this.TitleLabel = new System.Windows.Forms.Label();
			this.TestButton = new System.Windows.Forms.Button();
			this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.lblURL = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
            this.SqlServerText = new System.Windows.Forms.TextBox();
            this.lblap = new System.Windows.Forms.Label();
            this.lblau = new System.Windows.Forms.Label();
            this.SqlAuthPass = new System.Windows.Forms.TextBox();
            this.SqlAuthButton = new System.Windows.Forms.RadioButton();
            this.lblPass = new System.Windows.Forms.Label();
            this.SqlAuthUser = new System.Windows.Forms.TextBox();
            this.lblName = new System.Windows.Forms.Label();
            this.WindowsAuthButton = new System.Windows.Forms.RadioButton();
            this.SqlAuthPanel = new System.Windows.Forms.Panel();
            this.SqlAuthPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // PasswordLabel
            // 
            this.PasswordLabel.AutoSize = true;
            this.PasswordLabel.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PasswordLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.PasswordLabel.Location = new System.Drawing.Point(309, 31);
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Size = new System.Drawing.Size(113, 14);
            this.PasswordLabel.TabIndex = 0;
            this.PasswordLabel.Text = "Database Name:";
            // 
            // DatabaseText
            // 
            this.DatabaseText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.DatabaseText.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DatabaseText.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.DatabaseText.Location = new System.Drawing.Point(432, 26);
            this.DatabaseText.Name = "DatabaseText";
            this.DatabaseText.Size = new System.Drawing.Size(195, 22);
            this.DatabaseText.TabIndex = 1;
            this.DatabaseText.TextChanged += new System.EventHandler(this.DatabaseText_TextChanged);
            // 
            // UserLabel
            // 
            this.UserLabel.AutoSize = true;
            this.UserLabel.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UserLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.UserLabel.Location = new System.Drawing.Point(0, 31);
            this.UserLabel.Name = "UserLabel";
            this.UserLabel.Size = new System.Drawing.Size(82, 14);
            this.UserLabel.TabIndex = 2;
            this.UserLabel.Text = "SQL Server:";
            // 
            // TitleLabel
            // 
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TitleLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.TitleLabel.Location = new System.Drawing.Point(0, 3);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new System.Drawing.Size(135, 14);
            this.TitleLabel.TabIndex = 4;
            this.TitleLabel.Text = "Password Required";
            // 
            // TestButton
            // 
            this.TestButton.BackColor = System.Drawing.Color.White;
            this.TestButton.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(125)))), ((int)(((byte)(141)))));
            this.TestButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(239)))), ((int)(((byte)(229)))));
            this.TestButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(206)))), ((int)(((byte)(231)))), ((int)(((byte)(247)))));
            this.TestButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.TestButton.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TestButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.TestButton.Location = new System.Drawing.Point(549, 145);
            this.TestButton.Name = "TestButton";
            this.TestButton.Size = new System.Drawing.Size(78, 24);
            this.TestButton.TabIndex = 5;
            this.TestButton.Text = "&Test";
            this.TestButton.UseVisualStyleBackColor = false;
            this.TestButton.Click += new System.EventHandler(this.TestButton_Click);
            // 
            // lblURL
            // 
            this.lblURL.AutoSize = true;
            this.lblURL.BackColor = System.Drawing.Color.Firebrick;
            this.lblURL.Location = new System.Drawing.Point(428, 26);
            this.lblURL.MaximumSize = new System.Drawing.Size(3, 22);
            this.lblURL.MinimumSize = new System.Drawing.Size(3, 22);
            this.lblURL.Name = "lblURL";
            this.lblURL.Size = new System.Drawing.Size(3, 22);
            this.lblURL.TabIndex = 75;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Firebrick;
            this.label1.Location = new System.Drawing.Point(119, 26);
            this.label1.MaximumSize = new System.Drawing.Size(3, 22);
            this.label1.MinimumSize = new System.Drawing.Size(3, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(3, 22);
            this.label1.TabIndex = 77;
            // 
            // SqlServerText
            // 
            this.SqlServerText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.SqlServerText.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SqlServerText.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.SqlServerText.Location = new System.Drawing.Point(123, 26);
            this.SqlServerText.Name = "SqlServerText";
            this.SqlServerText.Size = new System.Drawing.Size(168, 22);
            this.SqlServerText.TabIndex = 76;
            this.SqlServerText.TextChanged += new System.EventHandler(this.SqlServerText_TextChanged);
            // 
            // lblap
            // 
            this.lblap.AutoSize = true;
            this.lblap.BackColor = System.Drawing.Color.Firebrick;
            this.lblap.Location = new System.Drawing.Point(116, 36);
            this.lblap.MaximumSize = new System.Drawing.Size(3, 22);
            this.lblap.MinimumSize = new System.Drawing.Size(3, 22);
            this.lblap.Name = "lblap";
            this.lblap.Size = new System.Drawing.Size(3, 22);
            this.lblap.TabIndex = 85;
            // 
            // lblau
            // 
            this.lblau.AutoSize = true;
            this.lblau.BackColor = System.Drawing.Color.Firebrick;
            this.lblau.Location = new System.Drawing.Point(116, 7);
            this.lblau.MaximumSize = new System.Drawing.Size(3, 22);
            this.lblau.MinimumSize = new System.Drawing.Size(3, 22);
            this.lblau.Name = "lblau";
            this.lblau.Size = new System.Drawing.Size(3, 22);
            this.lblau.TabIndex = 84;
            // 
            // SqlAuthPass
            // 
            this.SqlAuthPass.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.SqlAuthPass.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SqlAuthPass.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.SqlAuthPass.Location = new System.Drawing.Point(120, 36);
            this.SqlAuthPass.Name = "SqlAuthPass";
            this.SqlAuthPass.PasswordChar = '●';
            this.SqlAuthPass.Size = new System.Drawing.Size(169, 22);
            this.SqlAuthPass.TabIndex = 81;
            // 
            // SqlAuthButton
            // 
            this.SqlAuthButton.AutoSize = true;
            this.SqlAuthButton.BackColor = System.Drawing.Color.Transparent;
            this.SqlAuthButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.SqlAuthButton.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SqlAuthButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.SqlAuthButton.Location = new System.Drawing.Point(7, 83);
            this.SqlAuthButton.Name = "SqlAuthButton";
            this.SqlAuthButton.Size = new System.Drawing.Size(144, 18);
            this.SqlAuthButton.TabIndex = 79;
            this.SqlAuthButton.Text = "SQL Authentication";
            this.SqlAuthButton.UseVisualStyleBackColor = false;
            this.SqlAuthButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // lblPass
            // 
            this.lblPass.AutoSize = true;
            this.lblPass.BackColor = System.Drawing.Color.Transparent;
            this.lblPass.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPass.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblPass.Location = new System.Drawing.Point(4, 38);
            this.lblPass.Name = "lblPass";
            this.lblPass.Size = new System.Drawing.Size(69, 14);
            this.lblPass.TabIndex = 83;
            this.lblPass.Text = "Password";
            // 
            // SqlAuthUser
            // 
            this.SqlAuthUser.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.SqlAuthUser.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SqlAuthUser.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.SqlAuthUser.Location = new System.Drawing.Point(120, 7);
            this.SqlAuthUser.Name = "SqlAuthUser";
            this.SqlAuthUser.Size = new System.Drawing.Size(169, 22);
            this.SqlAuthUser.TabIndex = 80;
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.BackColor = System.Drawing.Color.Transparent;
            this.lblName.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblName.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblName.Location = new System.Drawing.Point(4, 9);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(43, 14);
            this.lblName.TabIndex = 82;
            this.lblName.Text = "Name";
            // 
            // WindowsAuthButton
            // 
            this.WindowsAuthButton.AutoSize = true;
            this.WindowsAuthButton.BackColor = System.Drawing.Color.Transparent;
            this.WindowsAuthButton.Checked = true;
            this.WindowsAuthButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.WindowsAuthButton.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WindowsAuthButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.WindowsAuthButton.Location = new System.Drawing.Point(7, 59);
            this.WindowsAuthButton.Name = "WindowsAuthButton";
            this.WindowsAuthButton.Size = new System.Drawing.Size(177, 18);
            this.WindowsAuthButton.TabIndex = 78;
            this.WindowsAuthButton.TabStop = true;
            this.WindowsAuthButton.Text = "Windows Authentication";
            this.WindowsAuthButton.UseVisualStyleBackColor = false;
            this.WindowsAuthButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // SqlAuthPanel
            // 
            this.SqlAuthPanel.Controls.Add(this.lblName);
            this.SqlAuthPanel.Controls.Add(this.lblap);
            this.SqlAuthPanel.Controls.Add(this.SqlAuthUser);
            this.SqlAuthPanel.Controls.Add(this.lblau);
            this.SqlAuthPanel.Controls.Add(this.lblPass);
            this.SqlAuthPanel.Controls.Add(this.SqlAuthPass);
            this.SqlAuthPanel.Enabled = false;
            this.SqlAuthPanel.Location = new System.Drawing.Point(2, 107);
            this.SqlAuthPanel.Name = "SqlAuthPanel";
            this.SqlAuthPanel.Size = new System.Drawing.Size(533, 62);
            this.SqlAuthPanel.TabIndex = 86;
            // 
            // ConnectionStringValidator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.SqlAuthPanel);
            this.Controls.Add(this.SqlAuthButton);
            this.Controls.Add(this.WindowsAuthButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.SqlServerText);
            this.Controls.Add(this.lblURL);
            this.Controls.Add(this.TestButton);
            this.Controls.Add(this.TitleLabel);
            this.Controls.Add(this.UserLabel);
            this.Controls.Add(this.DatabaseText);
            this.Controls.Add(this.PasswordLabel);
            this.Name = "ConnectionStringValidator";
            this.Size = new System.Drawing.Size(630, 175);
            this.SqlAuthPanel.ResumeLayout(false);
            this.SqlAuthPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		public TextBox DatabaseText;
		private Label PasswordLabel;
		public Button TestButton;
		public Label UserLabel;
		private Label TitleLabel;
		public ToolTip ToolTip;
        private Label lblURL;
		public TextBox SqlServerText;
		private Label lblap;
		private Label lblau;
		private TextBox SqlAuthPass;
		private RadioButton SqlAuthButton;
		private Label lblPass;
		private TextBox SqlAuthUser;
		private Label lblName;
		private RadioButton WindowsAuthButton;
		/// <summary>
		/// Starts disabled to match WindowsAuthButton starting checked.
		/// </summary>
		private Panel SqlAuthPanel;

		#endregion

	}
}
