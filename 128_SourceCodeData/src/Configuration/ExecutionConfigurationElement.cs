/*
 * Holds a policy's execution settings, at present only the command timeout, which defaults to one
 * minute.
 */
namespace SourceCode.Data.Configuration
{
	using System;
	using System.Configuration;

	/// <summary>Represents a configuration element containing execution settings.</summary>
	public class ExecutionConfigurationElement : ConfigurationElement
	{
		TimeSpan? _commandTimeout;

		/// <summary>Gets the command timeout.</summary>
		/// <value>The command timeout.</value>
		[ConfigurationProperty("commandTimeout", IsRequired = false, DefaultValue = "0.00:01:00.00")]
		public TimeSpan CommandTimeout
		{
			get
			{
				// Caches the configured value on first read; the declared default "0.00:01:00.00"
				// parses to one minute when the attribute is absent.
				return _commandTimeout ?? (_commandTimeout = (TimeSpan) base["commandTimeout"]) ?? TimeSpan.FromMinutes(1);
			}
			set
			{
				// Negative timeouts are rejected; zero is accepted.
				if (value.TotalMilliseconds < 0)
					throw new ArgumentOutOfRangeException("CommandTimeout");

				base["commandTimeout"] = value;
				// Writes configuration first, then the cache, so both hold the same value.
				_commandTimeout = value;
			}
		}
	}
}
