/*
 * Event data naming the option that changed; derived classes may reassign Option.
 */
namespace SourceCode.Deployment.Management
{
	using System;

	public class SessionOptionChangedEventArgs : EventArgs
	{
		public string Option
		{
			get;
			protected set;
		}

		public SessionOptionChangedEventArgs(string option)
		{
			this.Option = option;
		}
	}
}
