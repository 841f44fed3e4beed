/*
 * Shows error, information and yes/no messages through a snap-in's MMC console, or through a plain
 * Windows Forms message box when the snap-in is null. Each display method fills
 * MessageBoxParameters and passes them to DisplayMessage, which moves the call onto the snap-in's
 * thread before calling Console.ShowDialog. DisplayAndLogError first logs through EventLogger,
 * then shows the error with a warning icon. GetDateString turns a date into universal full
 * date/time text and returns an empty string if formatting fails.
 */
using System;
using System.Windows.Forms;
using Microsoft.ManagementConsole;

namespace SourceCode.Management.SnapIns.Common
{
	public static class Helper
	{
		public static DialogResult DisplayError(SnapIn snapIn, string message)
		{
			return DisplayError(snapIn, message, Resources.ErrorCaption);
		}

		public static DialogResult DisplayError(SnapIn snapIn, string message, string caption) 
		{
			var messageBoxParameters = new Microsoft.ManagementConsole.Advanced.MessageBoxParameters();
			MessageBoxIcon iconMessageBoxWarning = MessageBoxIcon.Warning;

			messageBoxParameters.Icon = iconMessageBoxWarning;
			messageBoxParameters.Buttons = MessageBoxButtons.OK;
			messageBoxParameters.Caption = caption;
			messageBoxParameters.Text = message;

			// A null snap-in falls through to MessageBox.Show, so these helpers also work where no
			// console exists.
			if (snapIn != null)
				return DisplayMessage(snapIn, messageBoxParameters);

			return MessageBox.Show(message, caption, MessageBoxButtons.OK, iconMessageBoxWarning);
		}

		/// <summary>
		/// Lets DisplayMessage pass itself to snapIn.Invoke so it can run again on the snap-in's
		/// thread.
		/// </summary>
		delegate DialogResult DisplayMessageDelegate(SnapIn snapIn, Microsoft.ManagementConsole.Advanced.MessageBoxParameters messageBoxParameters);

		static DialogResult DisplayMessage(SnapIn snapIn, Microsoft.ManagementConsole.Advanced.MessageBoxParameters messageBoxParameters)
		{
			// Off the snap-in's thread, the call re-enters itself through Invoke. The nested call
			// sees InvokeRequired as false and shows the dialog, and its DialogResult is unboxed
			// here.
			if (snapIn.InvokeRequired)
				return (DialogResult)snapIn.Invoke(new DisplayMessageDelegate(DisplayMessage), new object[] { snapIn, messageBoxParameters });

			return snapIn.Console.ShowDialog(messageBoxParameters);
		}

		/// <summary>
		/// Extension form that uses the resource error caption and leaves the caption choice to the
		/// overload below.
		/// </summary>
		public static DialogResult DisplayAndLogError(this SnapIn snapIn, IEventLogger eventLogger, string message, Exception exception)
		{
			return DisplayAndLogError(snapIn, eventLogger, message, Resources.ErrorCaption, exception);
		}

		public static DialogResult DisplayAndLogError(SnapIn snapIn, IEventLogger eventLogger, string message, string caption, Exception exception)
		{
			// The event is logged before the dialog opens, so the entry exists while the dialog
			// waits for the user. A null logger only skips logging.
			EventLogger.LogEvent(eventLogger, message, exception);

			return DisplayError(snapIn, message, caption);
		}

		public static DialogResult DisplayInfo(SnapIn snapIn, string message, string caption)
		{
			var messageBoxParameters = new Microsoft.ManagementConsole.Advanced.MessageBoxParameters();
			MessageBoxIcon iconMessageBoxInformation = MessageBoxIcon.Information;

			messageBoxParameters.Icon = iconMessageBoxInformation;
			messageBoxParameters.Buttons = MessageBoxButtons.OK;
			messageBoxParameters.Caption = caption;
			messageBoxParameters.Text = message;

			if (snapIn != null)
				return DisplayMessage(snapIn, messageBoxParameters);

			return MessageBox.Show(message, caption, MessageBoxButtons.OK, iconMessageBoxInformation);
		}

		/// <summary>
		/// Offers Yes and No buttons, so the result tells the caller which one the user chose.
		/// </summary>
		public static DialogResult DisplayQuestion(SnapIn snapIn, string message, string caption)
		{
			var messageBoxParameters = new Microsoft.ManagementConsole.Advanced.MessageBoxParameters();
			MessageBoxIcon iconMessageBoxQuestion = MessageBoxIcon.Question;

			messageBoxParameters.Icon = iconMessageBoxQuestion;
			messageBoxParameters.Buttons = MessageBoxButtons.YesNo;
			messageBoxParameters.Caption = caption;
			messageBoxParameters.Text = message;

			if (snapIn != null)
				return DisplayMessage(snapIn, messageBoxParameters);

			return MessageBox.Show(message, caption, MessageBoxButtons.YesNo, iconMessageBoxQuestion);
		}

		public static string GetDateString(DateTime date)
		{
			string result = "";
			try
			{
				// "U" converts the date to universal time and formats it with the culture's long
				// date and long time patterns.
				result = date.ToString("U");
			}
			catch
			{
				result = "";
			}

			return result;
		}
	}
}
