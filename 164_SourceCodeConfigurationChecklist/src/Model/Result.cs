using SourceCode.Configuration.Checklist.Storage;
using SourceCode.Configuration.Checklist.View;

namespace SourceCode.Configuration.Checklist.Model
{
	/// <summary>
	/// Summary description for Result.
	/// </summary>
	public class Result
	{
		#region Private Members
		private bool _isWarning;
		private bool _dependencyFailed;
		private bool _canRepair;
		private bool _isSuccess;
		private bool _isInformation;
		private Task _parent;
		#endregion

		#region Properties and Accessors
		public bool IsWarning
		{
			get{ return _isWarning;}
			set { _isWarning = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [dependancy failed].
		/// </summary>
		/// <value><c>true</c> if [dependancy failed]; otherwise, <c>false</c>.</value>
		public bool DependancyFailed
		{
			get{ return _dependencyFailed;}
			internal set{_dependencyFailed = value;}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance can repair.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance can repair; otherwise, <c>false</c>.
		/// </value>
		public bool CanRepair
		{
			// Repair is offered only when enabled and the result failed or is a warning. A plain
			// success never offers repair.
			get{ return _canRepair && (CanAlwaysRepair || !_isSuccess || _isWarning);}
			protected set {_canRepair = value;}
		}

        /// <summary>
        /// Defaults to true and is independent of CanRepair.
        /// </summary>
        /// <summary>
        /// Lets a passing result still be repaired (an action that can force its repair).
        /// </summary>
        public bool CanAlwaysRepair { get; protected set; }

        private bool _canRepairAll = true;
        /// <summary>
        /// Gets or sets a value indicating whether this instance can [repair all].
        /// </summary>
        /// <value><c>true</c> if this instance can [repair all]; otherwise, <c>false</c>.</value>
        public bool CanRepairAll
        {
            get { return _canRepairAll; }
            protected set { _canRepairAll = value; }
        }

		/// <summary>
		/// Gets or sets a value indicating whether this test was a success.
		/// </summary>
		/// <value><c>true</c> if success; otherwise, <c>false</c>.</value>
		public virtual bool IsSuccess
		{
			get{ return _isSuccess;}
			set { _isSuccess = value; }
		}

		public virtual bool IsInformation
		{
			get { return _isInformation; }
			set { _isInformation = value; }
		}
		/// <summary>
		/// Gets the parent.
		/// </summary>
		/// <value>The parent.</value>
		public Task Parent
		{
			get{ return _parent;}
		}

		/// <summary>
		/// Independent of IsSuccess; setting one does not change the other.
		/// </summary>
		public bool IsFailure { get; set; }
		#endregion
		#region Constructors

		public Result(Task parent) :
            this(parent, false)
		{
        
		}

		public Result(Task parent, bool success)
		{
			if (IsInformation) {
				_isSuccess = true;
			}
			else {
                _isSuccess = success;
			}
			_parent = parent;
		}
		#endregion
		#region Protected methods
		/// <summary>
		/// Makes this the parent's current result, replacing any earlier one. Subclasses call it
		/// last in their constructors, and parent must be non-null.
		/// </summary>
		protected void Initialize()
		{
			_parent.Result = this;
		}
		#endregion
		#region Exposed methods
		/// <summary>
		/// Writes only the task title. Subclasses call this first, then add their body text.
		/// </summary>
		public virtual void GenerateView(IDataView view)
		{
            view.CreateHeader(Parent.Title);
		}
		#endregion
	}
}
