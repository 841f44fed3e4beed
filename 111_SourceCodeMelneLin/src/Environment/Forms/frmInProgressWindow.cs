/*
 * Shows a fixed, centred waiting dialog with no control box while a compile or deploy runs. The
 * constructor picks the title, image and heading for the kind of window. Each activation starts a
 * 150 ms timer whose ticks move the progress bar forward and wrap it back to zero at its maximum.
 * UnloadWindow stops the timer and closes the form, and moves onto the UI thread first when it is
 * called from another thread.
 */
using System;
using System.Windows.Forms;

namespace SourceCode.MelneLin.Environment.Forms
{
	/// <summary>
	/// UI object to show progress of compiling or deploying.
	/// </summary>
	public class frmInProgressWindow : Form
	{
		/// <summary>
		/// Owns the timer, so disposing this container in Dispose also frees the timer.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer timer;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel lblHeading;
		private System.Windows.Forms.PictureBox pictureBox;
		private System.Windows.Forms.ProgressBar progressBar;
		/// <summary>
		/// Lets UnloadWindow call itself again on the UI thread through Invoke.
		/// </summary>
		private delegate void UnloadWindowCallback();

        /// <summary>
        /// Creates the in progress window
        /// </summary>
        /// <param name="windowtype">The type of window to create</param>
        public frmInProgressWindow(MelneLinInProgressWindow windowtype)
        {
            this.InitializeComponent();

            // A value that matches neither case keeps the designer defaults: title
            // "CompileDeployInProgress", the designer image and the label text "lblHeading".
            switch (windowtype)
            {
                case MelneLinInProgressWindow.Compile:
                    this.Text = SourceCode.MelneLin.Resources.Resource2.String_InProgressWindow_TitleCompile;
                    // Both kinds use the same image, so only the title and heading text tell them
                    // apart.
                    this.pictureBox.BackgroundImage = SourceCode.MelneLin.Resources.Resource2.Image_Deploy_32x32;
                    this.lblHeading.Text = SourceCode.MelneLin.Resources.Resource2.String_InProgressWindow_HeadingCompile;
                    break;
                case MelneLinInProgressWindow.Deploy:
                    this.Text = SourceCode.MelneLin.Resources.Resource2.String_InProgressWindow_TitleDeploy;
                    this.pictureBox.BackgroundImage = SourceCode.MelneLin.Resources.Resource2.Image_Deploy_32x32;
                    this.lblHeading.Text = SourceCode.MelneLin.Resources.Resource2.String_InProgressWindow_HeadingDeploy;
                    break;
            }
        }

        /// <summary>
        /// Starts the ticking when the form is activated
        /// </summary>
        private void InProgressWindow_Activated(object sender, EventArgs e)
        {
            // Runs on every activation, so when the window regains focus it reapplies the same
            // interval and keeps the timer running.
            this.timer.Interval = 150;
            this.timer.Enabled = true;
        }

        /// <summary>
        /// Closes the form.
        /// </summary>
        public void UnloadWindow()
        {
            // The timer is stopped before the thread check, so on the cross-thread path it is
            // stopped here and again when the invoked call runs this method.
            this.timer.Enabled = false;
            if (InvokeRequired)
            {
                //We're executing on a different thread than the UI, so we need to invoke the method.
                UnloadWindowCallback func = new UnloadWindowCallback(this.UnloadWindow);

                try
                {
                    // Invoke blocks until the UI thread runs UnloadWindow, which then takes the
                    // else branch and closes the form. A failure here is published and not
                    // rethrown, so the caller carries on.
                    this.Invoke(func);
                }
                catch (Exception ex)
                {
                    using (K2ExceptionManager exceptionManager = new K2ExceptionManager())
                    {
                        exceptionManager.PublishException(ex);
                    }
                }
            }
            else
            {
                //We're executing on the same thread as the UI, so we can just carry on.
                this.Close();
            }
        }

        /// <summary>
        /// Sets the progress bar value.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetProgressBarValue(int value)
        {
            try
            {
                //Make sure that the progress bar still exists.
                if ((this.progressBar != null) && (!this.progressBar.IsDisposed) && (!this.IsDisposed))
                {
                    // The checks skip updates after the form or bar is disposed. A value outside
                    // Minimum..Maximum makes the setter throw, and the catch below swallows that.
                    this.progressBar.Value = value;
                }
            }
            catch
            {
                //Errors are ignored since they don't impact on the waiting dialog
            }
        }

        /// <summary>
        /// Handles the Timer Tick event
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                //Make sure that the progress bar still exists.
                if ((this.progressBar != null) && (!this.progressBar.IsDisposed) && (!this.IsDisposed))
                {
                    //Move the progress bar
                    int value = this.progressBar.Value;

                    // With Maximum 300 and the default Step of 10, the value runs 0, 10, ..., 300
                    // and then wraps to 0 on the next tick.
                    if (value == this.progressBar.Maximum)
                    {
                        value = 0;
                    }
                    else
                    {
                        value += this.progressBar.Step;
                    }

                    this.SetProgressBarValue(value);
                }
            }
            catch
            {
                //Errors are ignored since they don't impact on the waiting dialog
            }
        }

        #region Windows Form Designer generated code
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The components container, and so the timer, is only freed on an explicit Dispose,
            // not during finalization.
            if( disposing )
            {
                if( this.components != null )
                {
                    this.components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmInProgressWindow));
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lblHeading = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // timer
            // 
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.lblHeading);
            this.kryptonPanel1.Controls.Add(this.pictureBox);
            this.kryptonPanel1.Controls.Add(this.progressBar);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.Size = new System.Drawing.Size(471, 72);
            this.kryptonPanel1.TabIndex = 8;
            // 
            // lblHeading
            // 
            this.lblHeading.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.ItalicControl;
            this.lblHeading.Location = new System.Drawing.Point(62, 12);
            this.lblHeading.Name = "lblHeading";
            this.lblHeading.Size = new System.Drawing.Size(70, 20);
            this.lblHeading.TabIndex = 10;
            this.lblHeading.Values.Text = "lblHeading";
            // 
            // pictureBox
            // 
            this.pictureBox.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox.BackgroundImage")));
            this.pictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox.Location = new System.Drawing.Point(11, 12);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(48, 48);
            this.pictureBox.TabIndex = 9;
            this.pictureBox.TabStop = false;
            // 
            // progressBar
            // 
            this.progressBar.BackColor = System.Drawing.Color.Gainsboro;
            this.progressBar.Location = new System.Drawing.Point(65, 37);
            this.progressBar.Maximum = 300;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(394, 23);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 8;
            // 
            // frmInProgressWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(471, 72);
            this.ControlBox = false;
            this.Controls.Add(this.kryptonPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmInProgressWindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CompileDeployInProgress";
            this.Activated += new System.EventHandler(this.InProgressWindow_Activated);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.kryptonPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
