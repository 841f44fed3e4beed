using System;

namespace SourceCode.Framework.Deployment
{
	/// <summary>
	/// Class that will hold the Name of the event and the arguments that 
	/// were received during it's call. This class will be accessable across
	/// AppDomains.
	/// </summary>
	[Serializable]
	public class CrossDomainData : MarshalByRefObject
	{
		#region Variables
		private EventNames _name;
		private EventArgs _args;
		#endregion
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="CrossDomainData"/> class.
		/// </summary>
		/// <param name="name">The event name.</param>
		/// <param name="args">The args.</param>
		public  CrossDomainData(EventNames name, EventArgs args)
		{
			_name    = name;
			_args    = args;
		}
		#endregion
		#region Public Properties
		/// <summary>
		/// Gets the args.
		/// </summary>
		/// <value>The args.</value>
		public EventArgs Args
		{
			get
			{
				return _args;
			}
		}
		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public EventNames Name
		{
			get
			{
				return _name;
			}
			}
		#endregion
	}
}
