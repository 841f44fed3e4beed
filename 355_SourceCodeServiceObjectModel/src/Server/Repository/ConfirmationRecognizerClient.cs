/*
 * Wraps a caller-supplied delegate as an IConfirmationRecognizer; deriving from MarshalByRefObject
 * lets it be used by reference across remoting boundaries.
 */
using System;
using SourceCode.ServiceObjectModel.Core;
using SourceCode.ServiceObjectModel.Core.XmlSerialization;


namespace SourceCode.ServiceObjectModel.Server.Repository
{
	public class ConfirmationRecognizerClient : MarshalByRefObject, IConfirmationRecognizer
	{
		public OnUserConfirmation OnConfirmationByUser;
		/// <summary>
		/// Confirmation method
		/// </summary>
		/// <param name="Text">Text</param>
		/// <returns>is confirmed or not</returns>
		public bool Confirm(string Text)
		{
			// With no handler attached, every prompt counts as declined.
			return OnConfirmationByUser!= null && OnConfirmationByUser(Text);
		}
	}
}
