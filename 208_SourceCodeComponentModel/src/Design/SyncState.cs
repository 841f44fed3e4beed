using System;

using System.Runtime.Serialization;
using System.Text;

namespace SourceCode.ComponentModel.Design
{
	/// <summary>
	/// To make workflow actions testable, we store these parameters in a 'SyncState' class.
	/// </summary>
	public abstract class SyncState : IInstruction, ISerializable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SyncState"/> class.
		/// </summary>
		protected SyncState()
		{
			// Instances start out as client-side with no status; subclasses can change
			// ClientExecution.
			this.Status = ResultStatus.None;
			this.ClientExecution = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncState"/> class.
		/// </summary>
		/// <param name="resultStatus">The status.</param>
		/// <param name="message">The message.</param>
		public SyncState(ResultStatus resultStatus, string message)
		{
			this.Status = resultStatus;
			this.Message = message;
			this.ClientExecution = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncState"/> class.
		/// </summary>
		/// <param name="resultStatus">The status.</param>
		/// <param name="message">The message.</param>
		/// <param name="exception">The exception.</param>
		public SyncState(ResultStatus resultStatus, string message, Exception exception)
			: this(resultStatus, message)
		{
			this.Exception = exception;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncState"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		protected SyncState(SerializationInfo info, StreamingContext context)
		{
			// The keys and types read here must match GetObjectData exactly; Status is stored as
			// an int so the enum value survives serialization.
			this.Message = info.GetString("Message");
			this.Status = (ResultStatus)info.GetInt32("Status");
			this.Exception = (Exception)info.GetValue("Exception", typeof(Exception));
			this.ClientExecution = info.GetBoolean("ClientExecution");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncState"/> class.
		/// </summary>
		/// <param name="resultStatus">The status.</param>
		public SyncState(ResultStatus resultStatus)
			: this(resultStatus, null)
		{
		}

		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		/// <value>The status.</value>
		public ResultStatus Status { get; protected set; }

		/// <summary>
		/// Gets or sets the message.
		/// </summary>
		/// <value>The message.</value>
		public string Message { get; protected set; }

		/// <summary>
		/// Gets or sets the exception.
		/// </summary>
		/// <value>The exception.</value>
		public Exception Exception { get; protected set; }

		/// <summary>
		/// Gets a value indicating whether this part of the action will get executed on the client, or on the host.
		/// </summary>
		/// <value>
		/// <c>true</c> if this work will get done in the UI; otherwise, <c>false</c>.
		/// </value>
		public bool ClientExecution { get; protected set; }

		#region IInstruction Members

		object IInstruction.Execute(IServiceProvider provider)
		{
			try
			{
				SyncState result = Execute(provider);
				// Status is set to Success only after Execute returns, so a state that throws is
				// left marked Error and the exception still reaches the caller.
				this.Status = ResultStatus.Success;
				return result;
			}
			catch
			{
				this.Status = ResultStatus.Error;
				throw;
			}
		}

		/// <summary>
		/// Execute the state changes of an instruction.
		/// </summary>
		/// <param name="provider">
		/// A provider that is used to connect to the source of the instructions.
		/// </param>
		public abstract SyncState Execute(IServiceProvider provider);

		#endregion

		#region ISerializable Members

		/// <summary>
		/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param>
		/// <exception cref="T:System.Security.SecurityException">
		/// The caller does not have the required permission.
		/// </exception>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Message", this.Message);
			info.AddValue("Status", (int)this.Status);
			// The exception is stored with the declared type Exception so the constructor can read
			// it back by that type.
			info.AddValue("Exception", this.Exception, typeof(Exception));
			info.AddValue("ClientExecution", this.ClientExecution);
		}

		#endregion
	}
}
