using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace SourceCode.ServiceObjectModel.Server.UI.Admin
{
	/// <summary>
	/// A small window with a running progress bar and a text, shown on its own thread while the
	/// caller's thread does the work; StopThread closes it, and may be called more than once.
	/// </summary>
	public class GeneralProgressBar
	{
		private readonly string _text;
		private readonly Thread _thread;
		private readonly ManualResetEvent _shown = new ManualResetEvent(false);
		private Form _form;

		public GeneralProgressBar(string Text)
		{
			_text = Text;
			_thread = new Thread(Run);
			_thread.IsBackground = true;
			_thread.SetApartmentState(ApartmentState.STA);
			_thread.Start();
			_shown.WaitOne(5000);
		}

		private void Run()
		{
			_form = new Form();
			_form.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			_form.StartPosition = FormStartPosition.CenterScreen;
			_form.ControlBox = false;
			_form.ShowInTaskbar = false;
			_form.Text = Runtime.Service.Information.MessageBoxHeader;
			_form.ClientSize = new Size(360, 70);
			Label label = new Label();
			label.Text = _text;
			label.SetBounds(10, 8, 340, 20);
			ProgressBar bar = new ProgressBar();
			bar.Style = ProgressBarStyle.Marquee;
			bar.SetBounds(10, 36, 340, 20);
			_form.Controls.Add(label);
			_form.Controls.Add(bar);
			_form.Shown += delegate { _shown.Set(); };
			Application.Run(_form);
			_shown.Set();
		}

		public void StopThread()
		{
			Form form = _form;
			if (form != null && form.IsHandleCreated && !form.IsDisposed)
			{
				try
				{
					form.BeginInvoke(new MethodInvoker(form.Close));
				}
				catch (InvalidOperationException)
				{
					// The window closed in the meantime.
				}
			}
		}
	}
}
