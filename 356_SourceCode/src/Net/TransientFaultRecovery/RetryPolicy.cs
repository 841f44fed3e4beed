using System;
using System.Threading;
using System.Configuration;

namespace SourceCode.Net.TransientFaultRecovery
{
	/// <summary>
	/// A policy which represents how a transient failure should be managed.
	/// </summary>
	[CLSCompliant(true)]
	public abstract class RetryPolicy : ConfigurationElement
	{
		#region Members

		private string _name;

		#endregion

		#region Events

		/// <summary>
		/// Called when a retry is about to be performed.
		/// </summary>
		public event EventHandler<RetryingEventArgs> Retrying;

		#endregion

		#region NewMethods

		/// <summary>
		/// Returns a <see cref="Func{Exception, Boolean}"/> which denotes when another retry should be attempted based on the raised exception.
		/// </summary>
		/// <returns></returns>
		public abstract Func<Exception, bool> GetShouldRetry();

		#endregion

		#region Properties

		/// <summary>
		/// The name of this policy. This is the unique identifier of the descerning this policy from other defined policies.
		/// </summary>
		[ConfigurationProperty("name", IsKey = true, IsRequired = true)]
		public string Name
		{
			// A name passed to the constructor takes precedence and is never written into the
			// configuration attribute.
			get { return _name ?? (_name = (string)this["name"]); }
		}

		#endregion

		#region Constructors

		/// <summary/>
		public RetryPolicy()
		{ }

		/// <summary/>
		/// <param name="name">The name of this <see cref="RetryPolicy"/>.</param>
		public RetryPolicy(string name)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			_name = name;
		}

		#endregion

		#region Virtuals

		/// <summary>
		/// Triggers the <see cref="RetryPolicy.Retrying"/> event.
		/// </summary>
		/// <param name="eventArgs">An instance of <see cref="RetryingEventArgs"/> which contains information about the attempt.</param>
		protected virtual void OnRetrying(RetryingEventArgs eventArgs)
		{
			// The delegate is read once atomically, so a handler removed on another thread cannot
			// leave a null between the check and the call.
			EventHandler<RetryingEventArgs> retrying = Interlocked.CompareExchange(ref Retrying, null, null);

			if (retrying != null)
				retrying(this, eventArgs);
		}

		#endregion

		/// <summary>
		/// An conveniance method to allow an <see cref="Action"/> to be executed using the teritory of this <see cref="RetryPolicy"/>.
		/// </summary>
		/// <param name="action">The <see cref="Action"/> to execute.</param>
		[System.Diagnostics.DebuggerNonUserCode]
		public void ExecuteAction(Action action)
		{
			if (action == null)
				throw new ArgumentNullException("action");

			ExecuteAction<object>(() =>
								{
									action();

									return null;
								});
		}

		/// <summary>
		/// An conveniance method to allow an <see cref="Func{Object}"/> to be executed using the teritory of this <see cref="RetryPolicy"/>.
		/// </summary>
		/// <typeparam name="TResult">The result type of this <see cref="Func{Object}"/>.</typeparam>
		/// <param name="func">The <see cref="Func{Object}"/> to execute.</param>
		/// <returns></returns>
		[System.Diagnostics.DebuggerNonUserCode]
		public TResult ExecuteAction<TResult>(Func<TResult> func)
		{
			if (func == null)
				throw new ArgumentNullException("func");

			// One predicate is created per execution, so retry counts start afresh on every
			// ExecuteAction call.
			Func<Exception, bool> shouldRetry = GetShouldRetry();

			// The loop ends when func succeeds or the predicate returns false. Because the
			// exception filter runs before unwinding, an exception that is not retried propagates
			// unchanged. Any waiting happens inside the predicate.
			while (true)
				try
				{
					return func();
				}
				catch (Exception ex) when (shouldRetry(ex))
				{
				}
		}
	}
}
