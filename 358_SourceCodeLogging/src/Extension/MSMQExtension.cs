/*
 * Sends each message, serialized by its ToXml method, to a message queue at the configured path;
 * messages are only sent while that path is non-empty.
 */
using System.Messaging;

//******************************************************************************
//
//	  Class:		MSMQExtension
//
//******************************************************************************
namespace SourceCode.Logging.Extension {
	public class MSMQExtension : BaseExtension {
		/// <summary>
		/// Created without a path; QueuePath sets it.
		/// </summary>
		private MessageQueue		messageQueue = new MessageQueue();

		//----------------------------------------------------------------------
		public string QueuePath {
			get { return messageQueue.Path; }
			set { messageQueue.Path = value; }
		}

		//----------------------------------------------------------------------
		protected override void LogMessage(MessageObject messageObject, string logStrMsg) {
			if (messageQueue.Path.Length > 0)
				messageQueue.Send(messageObject.ToXml());
		}
	}
}
