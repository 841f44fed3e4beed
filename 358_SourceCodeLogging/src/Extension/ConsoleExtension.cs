/*
 * Writes messages to standard output, either as the severity name and message text separated by a
 * tab or as the fully formatted line supplied by the caller. Init refuses to start when the
 * process is flagged as a service and the service check is enabled.
 */
using System;

//******************************************************************************
//
//	  Class:		ConsoleExtension
//
//******************************************************************************
namespace SourceCode.Logging.Extension {
	public class ConsoleExtension : BaseExtension {
		private bool	shorthand = true;
		private bool	disableIfService = true;
		private bool	runningAsService = false;

		//----------------------------------------------------------------------
		public string Shorthand {
			get { return shorthand.ToString(); }
			// Convert.ToBoolean accepts "true" or "false" in any case and throws FormatException
			// for other text.
			set { shorthand = Convert.ToBoolean(value); }
		}

		//----------------------------------------------------------------------
		public string DisableIfService {
			get { return disableIfService.ToString(); }
			set { disableIfService = Convert.ToBoolean(value); }
		}

		//----------------------------------------------------------------------
		public bool RunningAsService {
			get { return runningAsService; }
			set { runningAsService = value; }
		}

		//----------------------------------------------------------------------
		public override bool Init() {
			// Returns false only when both flags are true; RunningAsService is set from outside
			// this class.
			if (disableIfService && runningAsService)
				return false;
			return base.Init();
		}

		//----------------------------------------------------------------------
		protected override void LogMessage(MessageObject messageObject, string logStrMsg) {
			if (shorthand)
				Console.WriteLine("{0}\t{1}", messageObject.MessageSeverity.ToString(), messageObject.MessageString);
			else
				Console.WriteLine(logStrMsg);
		}
	}
}
