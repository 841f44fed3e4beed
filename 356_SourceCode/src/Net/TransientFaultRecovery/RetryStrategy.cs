using System;
using System.ComponentModel;
using SourceCode.Configuration;
using System.Configuration;

namespace SourceCode.Net.TransientFaultRecovery
{
	/// <summary>
	/// A <see cref="RetryStrategy"/> defines how a caller will retry a call based on whether an transient failure occured previously.
	/// </summary>
	[CLSCompliant(true)]
    public abstract class RetryStrategy : ConfigurationElement
	{
		#region NewMethods

		/// <summary>
		/// Returns a <see cref="Func{Exception, Boolean}"/> which when called, indicates that the caller should retry accoring to a specific retry strategy.
		/// </summary>
		/// <returns></returns>
		public abstract Func<Exception, bool> GetShouldRetry();

		#endregion

        #region Constants
        /// <summary>
        /// This count is used when a strategy's retryCount attribute is absent.
        /// </summary>
        public const int DefaultRetryCount = 10;
        #endregion 

		#region Members

		string _name;
        bool? _fastFirstRetry;

		#endregion

		#region Properties

		/// <summary>
		/// The name of this particular <see cref="RetryStrategy"/>. <c>null</c> will cause the strategy not to be catalogued and added the the core <see cref="ActiveSetCollection{T}"/>.
		/// </summary>
		[ConfigurationProperty("name", IsKey = true, IsRequired = true)]
		public string Name
		{
			// A name passed to the constructor wins over the configured attribute.
			get { return _name ?? (_name = (string)this["name"]); }
		}

        /// <summary>
        /// A flag which will allow the the first retry to be sent immediately.
        /// </summary>
        [ConfigurationProperty("fastFirstRetry", IsRequired = false, DefaultValue = false)]
        public bool FastFirstRetry
        {
            get
            {
                // A missing value falls back to false, the same as the attribute default.
                if (_fastFirstRetry == null)
                    _fastFirstRetry = (bool?)this["fastFirstRetry"] ?? false;

                return _fastFirstRetry.Value;
            }
            set
            {
                _fastFirstRetry = value;
                this["fastFirstRetry"] = value;
            }
        }
		#endregion

		#region Constructors

		/// <summary/>
		protected RetryStrategy()
		{ }

		/// <summary/>
		/// <param name="name">The name of this <see cref="RetryStrategy"/>.</param>
		protected RetryStrategy(string name)
		{
			// An empty name is rejected the same way as a null one.
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			_name = name;
		}

		#endregion

	}
}
