/*
 * Shows a marquee progress dialog while a background thread seeks host servers, then closes
 * itself. OnLoad starts Discover on a new thread. Discover replaces the server list with the
 * result of DiscoverHost.Seek and marshals Close back to the UI thread with BeginInvoke. Cancel,
 * reached from the button or from Escape, aborts that thread and closes the form, so List keeps
 * whatever was last assigned to it.
 */
using System.Threading;
using System.Collections.Generic;

namespace SourceCode.Management.SnapIns.K2Management
{
	/// <summary>
	/// Searches the network for host servers while showing progress.
	/// </summary>
	public class DiscoverServers : System.Windows.Forms.Form
	{
		Thread _thread;
		List<string> _servers;

		private System.Windows.Forms.ProgressBar progressBar1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnCancel;

		public DiscoverServers()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// List starts as an empty list, so a caller reading it after a cancel that came before
			// Seek returned gets no servers rather than null.
			_servers = new List<string>();
			btnCancel.Text = Resources.DiscoverServers_CancelButton;
		}

		internal Thread RunningThread
		{
			get{ return _thread;}
		}

		public List<string> List
		{
			get{ return _servers;}
		}

		void Cancel()
		{
			_thread.Abort();
			btnCancel.Enabled = false;
			Close();
		}

		void Discover()
		{
			_servers = SourceCode.Hosting.Client.BaseAPI.DiscoverHost.Seek(49499, 5000);
			try
			{
				// Close must run on the form's own thread, so it is queued with BeginInvoke. The
				// two catches absorb the case where the form is already disposed or has no handle
				// left to invoke on.
				BeginInvoke(new System.Windows.Forms.MethodInvoker(Close));
			}
			catch(System.ObjectDisposedException)
			{
			}
			catch(System.InvalidOperationException)
			{
			}
		}

		protected override void OnPreviewKeyDown(System.Windows.Forms.PreviewKeyDownEventArgs e)
		{
			if(e.KeyCode == System.Windows.Forms.Keys.Escape)
				Cancel();

			base.OnPreviewKeyDown (e);
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad (e);
			_thread = new Thread(new ThreadStart(Discover));
			_thread.Start();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 12);
            this.progressBar1.MarqueeAnimationSpeed = 30;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(353, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 0;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(150, 41);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "*Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // DiscoverServers
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(377, 73);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "DiscoverServers";
            this.Text = "Discovering...";
            this.ResumeLayout(false);

		}
		#endregion

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Cancel();
		}

	}
}
