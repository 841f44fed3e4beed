using System;
using System.Threading;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions
{
	/// <summary>
	/// Runs its RetryMethod on a target and tries again, after Settings.DefaultRetryDelay, up to
	/// the target's MaxRetries (Settings.DefaultRetryCount by default) while retries are enabled.
	/// </summary>
	public abstract class RetryableAction : ActionBase
	{
		protected RetryableMethod RetryMethod { get; set; }

		public override bool Execute(ITarget target)
		{
			try
			{
				InitializeParameters(target);
				var success = ExecuteRetryable(target, t => RetryMethod(t as Target));
				return target is Target t2 ? LogWarningsErrors(success, t2) : success;
			}
			catch (Exception ex)
			{
				Log.WriteError($"{this} failed on target {target.ID}: {ex}");
				return false;
			}
		}

		/// <summary>
		/// The last try's exception is thrown on, its false returned.
		/// </summary>
		protected bool ExecuteRetryable(ITarget target, Func<ITarget, bool> method, int retryCount = 0)
		{
			try
			{
				if (method(target))
				{
					return true;
				}
				if (!CanRetry(target, retryCount))
				{
					return false;
				}
				Log.Write($"{this} returned false on target {target.ID}, retry {retryCount + 1}.");
			}
			catch (Exception ex) when (CanRetry(target, retryCount))
			{
				Log.Write($"{this} failed on target {target.ID}, retry {retryCount + 1}: {ex.Message}");
			}

			Thread.Sleep(Settings.DefaultRetryDelay);
			return ExecuteRetryable(target, method, retryCount + 1);
		}

		private static bool CanRetry(ITarget target, int retryCount)
		{
			var maxRetries = target.Parameters.TryGetValue("MaxRetries", out var value) ? int.Parse(value) : Settings.DefaultRetryCount;
			return Settings.RetryableExecutionEnabled && retryCount < maxRetries;
		}
	}
}
