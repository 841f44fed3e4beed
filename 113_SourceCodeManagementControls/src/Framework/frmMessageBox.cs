/*
 * Builds a modal message box whose designer code creates every result button hidden; the detailed
 * constructor then shows the buttons for the chosen set, assigns the Enter and Esc buttons, picks
 * the icon and caption, and grows the form to fit the measured message text. An optional details
 * text box is toggled by the Show Details button, which switches the form between a stored full
 * height and a collapsed one. Each result button closes the form with its own DialogResult, and
 * ShowDialog centres over a parent only when one is passed.
 */
namespace SourceCode.Management.Controls.Framework
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>
  /// Summary description for MessageBox.
  /// </summary>
  public class frmMessageBox : Form
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public frmMessageBox()
    {
      this.InitializeComponent();

      // Set after InitializeComponent, so child controls without their own font take this one,
      // while the details box keeps its explicit monospace font.
      this.Font = SystemFonts.MessageBoxFont;
    }

    /// <summary>
    /// The constructor that shows the MessageBox.
    /// </summary>
    /// <param name="icon">One of the MessageBoxIcon values that specifies which icon to display in the message box.</param>
    /// <param name="buttons">One of the ExtendedMessageBoxButtons values that specifies which buttons to display in the message box.</param>
    /// <param name="title">The title of the message box.</param>
    /// <param name="message">The text to display in the message box.</param>
    /// <param name="details">The details to display in the message box.</param>
    public frmMessageBox(MessageBoxIcon icon, ExtendedMessageBoxButtons buttons, string title, string message, string details)
      : this()
    {
      this.Icon = Resources.K2Logo32;

      // Set bold font style for this message box title label.

      this._titleLabel.Font = new Font(this._titleLabel.Font, FontStyle.Bold);

      // Stores original MessageBox height and layout panel top.

      this._originalHeight = this.Height;
      this._originalTop  = this._buttonsFlowLayoutPanel.Top;

      // Force sizes and visibilities.

      this._retryButton.Height  = 26;
      this._retryButton.Width   = 88;
      this._abortButton.Height  = 26;
      this._abortButton.Width   = 88;
      this._okButton.Height     = 26;
      this._okButton.Width      = 88;
      this._cancelButton.Height = 26;
      this._cancelButton.Width  = 88;
      this._yesButton.Height    = 26;
      this._yesButton.Width     = 88;
      this._noButton.Height     = 26;
      this._noButton.Width      = 88;
      this._showDetailsButton.Height = 26;
      this._showDetailsButton.Width  = 88;

      // Determine which buttons to show.

      switch ( buttons )
      {
        // AcceptButton answers Enter and CancelButton answers Esc. A value with no case here
        // leaves every result button hidden, because the designer code starts them all invisible.
        case ExtendedMessageBoxButtons.AbortRetryIgnore:
          this._abortButton.Visible = this._retryButton.Visible = this._ignoreButton.Visible = true;
          this.AcceptButton = this._retryButton;
          this.CancelButton = this._abortButton;
          break;
        case ExtendedMessageBoxButtons.OK:
          IButtonControl okButton;

          this._okButton.Visible = true;
          okButton = this._okButton;
          // The single OK button is both Accept and Cancel, so Enter and Esc both close with OK.
          this.CancelButton = okButton;
          this.AcceptButton = okButton;
          break;
        case ExtendedMessageBoxButtons.OKCancel:
          this._okButton.Visible = this._cancelButton.Visible = true;
          this.AcceptButton = this._okButton;
          this.CancelButton = this._cancelButton;
          break;
        case ExtendedMessageBoxButtons.RetryCancel:
          this._retryButton.Visible = this._cancelButton.Visible = true;
          this.AcceptButton = this._retryButton;
          this.CancelButton = this._cancelButton;
          break;
        case ExtendedMessageBoxButtons.SaveCancel:
          this._okButton.Visible = this._cancelButton.Visible = true;
          // Save reuses the OK button with new text; its DialogResult stays OK, so callers see OK
          // for Save.
          this._okButton.Text = Resources.Save;
          this.AcceptButton = this._okButton;
          this.CancelButton = this._cancelButton;
          break;
        case ExtendedMessageBoxButtons.YesNo:
          this._yesButton.Visible = this._noButton.Visible = true;
          this.AcceptButton = this._yesButton;
          this.CancelButton = this._noButton;
          break;
        case ExtendedMessageBoxButtons.YesNoCancel:
          this._yesButton.Visible = this._noButton.Visible = this._cancelButton.Visible = true;
          this.AcceptButton = this._yesButton;
          this.CancelButton = this._cancelButton;
          break;
      }

      // Determine which icon and form title to show.
        
      switch ( icon )
      {
        case MessageBoxIcon.Error:
          this._iconPictureBox.Image = Resources.DisplayError;
          this.Text = Resources.MessageBoxHeaderError;
          break;
        case MessageBoxIcon.Information:
          this._iconPictureBox.Image = Resources.DisplayInfo;
          this.Text = Resources.MessageBoxHeaderInfo;
          break;
        case MessageBoxIcon.Question:
          this._iconPictureBox.Image = Resources.DisplayQuestion;
          this.Text = Resources.MessageBoxHeaderQuestion;
          break;
        case MessageBoxIcon.Warning:
          this._iconPictureBox.Image = Resources.DisplayWarning;
          this.Text = Resources.MessageBoxHeaderWarning;
          break;
        case MessageBoxIcon.None:
          {
            // With designer positions this is 49 - 11 = 38. Each label moves left by that amount
            // and widens by the same, so its right edge stays put: the title goes from left 49,
            // width 520 to left 11, width 558.
            int delta = this._titleLabel.Left - this._iconPictureBox.Left;

            this._iconPictureBox.Visible = false;
            this._titleLabel.Width += delta;
            this._titleLabel.Left = this._iconPictureBox.Left;
            this._messageLabel.Width += delta;
            this._messageLabel.Left = this._iconPictureBox.Left;
          }
          break;
      }

      // Show text and details.

      this._titleLabel.Text = title;

      // When message and title match, the message label is cleared so the text is not shown twice;
      // SetLabelText still runs, so the form height follows the label's new height.
      if ( message.Equals(title) )
      {
        this.SetLabelText(this._messageLabel, null);
      }
      else
      {
        this.SetLabelText(this._messageLabel, message);
      }

      // An empty or null details string leaves the Show Details button hidden.
      if ( !string.IsNullOrEmpty(details) )
      {
        this._detailsTextBox.Text = details;
        this._showDetailsButton.Visible = true;
      }

      // _detailsShown starts true, so this first toggle collapses the details pane and sets the
      // button text to Show Details; the box always opens collapsed.
      this.ToggleVisibility();
    }

    public DialogResult ShowDialog()
    {
      return this.ShowDialog(null);
    }

    public new DialogResult ShowDialog(IWin32Window parent)
    {
      // Without a parent, the designer's CenterScreen position stays in effect.
      if ( parent != null )
      {
        this.StartPosition = FormStartPosition.CenterParent;
      }

      return base.ShowDialog(parent);
    }

    private void AnyButton_Click(object sender, EventArgs e)
    {
      // Every result button is wired here; it copies its own DialogResult to the form before
      // closing.
      this.DialogResult = ((Button)sender).DialogResult;
      this.Close();
    }

    private void _showDetailsButton_Click(object sender, EventArgs e)
    {
      this.ToggleVisibility();
    }

    private void ToggleVisibility()
    {
      if ( this._detailsShown )
      {
        this._detailsShown = false;
        this._detailsTextBox.Visible = false;
        // Both the details box and the button panel dock to the bottom, so the gap between their
        // tops is the details box height. With designer values 234 - 103 = 131, the form shrinks
        // by 131.
        this.Height = this._originalHeight - this._buttonsFlowLayoutPanel.Top + this._detailsTextBox.Top;
        this._showDetailsButton.Text = Resources.ShowDetails;
      }
      else
      {
        this._detailsShown = true;
        this._detailsTextBox.Visible = true;
        // _originalHeight already includes any growth from SetLabelText, so expanding restores the
        // fitted full height.
        this.Height = this._originalHeight;
        this._showDetailsButton.Text = Resources.HideDetails;
      }
    }

    /// <summary>
    /// Full expanded form height, taken in the constructor and updated by SetLabelText.
    /// </summary>
    private int _originalHeight;

    private int _originalTop;

    private void SetLabelText(Label lbl, string text)
    {
      using ( var g = this.CreateGraphics() )
      {
        // Measuring at the label's width wraps the text, so the height reflects the line count.
        SizeF size = g.MeasureString(text, lbl.Font, lbl.Width);
        int tempHeight = lbl.Height;

        // Example: label height 44, measured 61.3, rounds up to 62, so the form grows by 18.
        lbl.Height = (int)Math.Ceiling(size.Height);
        lbl.Text = text;
        this.Height += lbl.Height - tempHeight;
        // This runs while details are still shown, before ToggleVisibility, so the current height
        // is the full height to store.
        this._originalHeight = this.Height;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if ( disposing )
      {
        if ( this.components != null )
        {
          this.components.Dispose();
        }
      }

      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    #region Private variablen
    private IContainer components;
    /// <summary>
    /// Must start true; the constructor's final ToggleVisibility flips it to the collapsed state.
    /// </summary>
    private bool _detailsShown = true;
    private TextBox _titleLabel;
    private Label _messageLabel;
    private TextBox _detailsTextBox;
    private PictureBox _iconPictureBox;
    private FlowLayoutPanel _buttonsFlowLayoutPanel;
    private Button _okButton;
    private Button _cancelButton;
    private Button _noButton;
    private Button _yesButton;
    private Button _ignoreButton;
    private Button _retryButton;
    private Button _abortButton;
    private Button _showDetailsButton;
    #endregion Private variablen

    /// <summary>
    /// The button panel flows right to left, so the first added, Show Details, sits rightmost and
    /// the fixed Locations inside it are replaced by the flow layout.
    /// </summary>
    private void InitializeComponent()
    {
      this._titleLabel = new TextBox();
      this._messageLabel = new Label();
      this._detailsTextBox = new TextBox();
      this._iconPictureBox = new PictureBox();
      this._buttonsFlowLayoutPanel = new FlowLayoutPanel();
      this._showDetailsButton = new Button();
      this._cancelButton = new Button();
      this._okButton = new Button();
      this._noButton = new Button();
      this._yesButton = new Button();
      this._ignoreButton = new Button();
      this._retryButton = new Button();
      this._abortButton = new Button();

      ((ISupportInitialize)(this._iconPictureBox)).BeginInit();
      this._buttonsFlowLayoutPanel.SuspendLayout();
      this.SuspendLayout();

      // _titleLabel

      this._titleLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this._titleLabel.BorderStyle = BorderStyle.None;
      this._titleLabel.Location = new Point(49, 11);
      this._titleLabel.Multiline = true;
      this._titleLabel.Name = "_titleLabel";
      this._titleLabel.ReadOnly = true;
      this._titleLabel.Size = new Size(520, 32);
      this._titleLabel.TabIndex = 1;

      // _messageLabel

      this._messageLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this._messageLabel.AutoEllipsis = true;
      this._messageLabel.Location = new Point(49, 44);
      this._messageLabel.Name = "_messageLabel";
      this._messageLabel.Size = new Size(520, 44);
      this._messageLabel.TabIndex = 2;
      this._messageLabel.Text = " ";

      // _detailsTextBox

      this._detailsTextBox.BackColor = SystemColors.Window;
      this._detailsTextBox.Dock = DockStyle.Bottom;
      this._detailsTextBox.Font = new Font("Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
      this._detailsTextBox.Location = new Point(0, 103);
      this._detailsTextBox.Multiline = true;
      this._detailsTextBox.Name = "_detailsTextBox";
      this._detailsTextBox.ReadOnly = true;
      this._detailsTextBox.ScrollBars = ScrollBars.Vertical;
      this._detailsTextBox.Size = new Size(582, 131);
      this._detailsTextBox.TabIndex = 3;

      // _iconPictureBox

      this._iconPictureBox.Location = new Point(11, 11);
      this._iconPictureBox.Name = "_iconPictureBox";
      this._iconPictureBox.Size = new Size(32, 32);
      this._iconPictureBox.TabIndex = 6;
      this._iconPictureBox.TabStop = false;

      // _buttonsFlowLayoutPanel

      this._buttonsFlowLayoutPanel.Controls.Add(this._showDetailsButton);
      this._buttonsFlowLayoutPanel.Controls.Add(this._cancelButton);
      this._buttonsFlowLayoutPanel.Controls.Add(this._okButton);
      this._buttonsFlowLayoutPanel.Controls.Add(this._noButton);
      this._buttonsFlowLayoutPanel.Controls.Add(this._yesButton);
      this._buttonsFlowLayoutPanel.Controls.Add(this._ignoreButton);
      this._buttonsFlowLayoutPanel.Controls.Add(this._retryButton);
      this._buttonsFlowLayoutPanel.Controls.Add(this._abortButton);
      this._buttonsFlowLayoutPanel.Dock = DockStyle.Bottom;
      this._buttonsFlowLayoutPanel.FlowDirection = FlowDirection.RightToLeft;
      this._buttonsFlowLayoutPanel.Location = new Point(0, 234);
      this._buttonsFlowLayoutPanel.Name = "_buttonsFlowLayoutPanel";
      this._buttonsFlowLayoutPanel.Size = new Size(582, 32);
      this._buttonsFlowLayoutPanel.TabIndex = 0;

      // _showDetailsButton

      this._showDetailsButton.Location = new Point(491, 3);
      this._showDetailsButton.Margin = new Padding(9, 3, 3, 3);
      this._showDetailsButton.Name = "_showDetailsButton";
      this._showDetailsButton.Size = new Size(88, 26);
      this._showDetailsButton.TabIndex = 7;
      this._showDetailsButton.Text = "&Show Details";
      this._showDetailsButton.UseVisualStyleBackColor = true;
      this._showDetailsButton.Visible = false;
      this._showDetailsButton.Click += new EventHandler(this._showDetailsButton_Click);

      // _cancelButton

      this._cancelButton.DialogResult = DialogResult.Cancel;
      this._cancelButton.Location = new Point(391, 3);
      this._cancelButton.Name = "_cancelButton";
      this._cancelButton.Size = new Size(88, 26);
      this._cancelButton.TabIndex = 6;
      this._cancelButton.Text = "&Cancel";
      this._cancelButton.UseVisualStyleBackColor = true;
      this._cancelButton.Visible = false;
      this._cancelButton.Click += new EventHandler(this.AnyButton_Click);

      // _okButton

      this._okButton.DialogResult = DialogResult.OK;
      this._okButton.Location = new Point(297, 3);
      this._okButton.Name = "_okButton";
      this._okButton.Size = new Size(88, 26);
      this._okButton.TabIndex = 5;
      this._okButton.Text = "&OK";
      this._okButton.UseVisualStyleBackColor = true;
      this._okButton.Visible = false;
      this._okButton.Click += new EventHandler(this.AnyButton_Click);

      // _noButton

      this._noButton.DialogResult = DialogResult.No;
      this._noButton.Location = new Point(203, 3);
      this._noButton.Name = "_noButton";
      this._noButton.Size = new Size(88, 26);
      this._noButton.TabIndex = 4;
      this._noButton.Text = "&No";
      this._noButton.UseVisualStyleBackColor = true;
      this._noButton.Visible = false;
      this._noButton.Click += new EventHandler(this.AnyButton_Click);

      // _yesButton

      this._yesButton.DialogResult = DialogResult.Yes;
      this._yesButton.Location = new Point(109, 3);
      this._yesButton.Name = "_yesButton";
      this._yesButton.Size = new Size(88, 26);
      this._yesButton.TabIndex = 3;
      this._yesButton.Text = "&Yes";
      this._yesButton.UseVisualStyleBackColor = true;
      this._yesButton.Visible = false;
      this._yesButton.Click += new EventHandler(this.AnyButton_Click);

      // _ignoreButton

      this._ignoreButton.DialogResult = DialogResult.Ignore;
      this._ignoreButton.Location = new Point(15, 3);
      this._ignoreButton.Name = "_ignoreButton";
      this._ignoreButton.Size = new Size(88, 26);
      this._ignoreButton.TabIndex = 2;
      this._ignoreButton.Text = "&Ignore";
      this._ignoreButton.UseVisualStyleBackColor = true;
      this._ignoreButton.Visible = false;
      this._ignoreButton.Click += new EventHandler(this.AnyButton_Click);

      // _retryButton

      this._retryButton.DialogResult = DialogResult.Retry;
      this._retryButton.Location = new Point(491, 35);
      this._retryButton.Name = "_retryButton";
      this._retryButton.Size = new Size(88, 26);
      this._retryButton.TabIndex = 1;
      this._retryButton.Text = "&Retry";
      this._retryButton.UseVisualStyleBackColor = true;
      this._retryButton.Visible = false;
      this._retryButton.Click += new EventHandler(this.AnyButton_Click);

      // _abortButton

      this._abortButton.DialogResult = DialogResult.Abort;
      this._abortButton.Location = new Point(397, 35);
      this._abortButton.Name = "_abortButton";
      this._abortButton.Size = new Size(88, 26);
      this._abortButton.TabIndex = 0;
      this._abortButton.Text = "&Abort";
      this._abortButton.UseVisualStyleBackColor = true;
      this._abortButton.Visible = false;
      this._abortButton.Click += new EventHandler(this.AnyButton_Click);

      // frmMessageBox

      this.AutoScaleDimensions = new SizeF(96F, 96F);
      this.AutoScaleMode = AutoScaleMode.Dpi;
      this.ClientSize = new Size(582, 266);
      this.Controls.Add(this._titleLabel);
      this.Controls.Add(this._messageLabel);
      this.Controls.Add(this._detailsTextBox);
      this.Controls.Add(this._iconPictureBox);
      this.Controls.Add(this._buttonsFlowLayoutPanel);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "frmMessageBox";
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterScreen;

      ((ISupportInitialize)(this._iconPictureBox)).EndInit();
      this._buttonsFlowLayoutPanel.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion //Windows Form Designer generated code
  }
}
