/*
 * Describes one named data policy: its provider, an optional connection string, execution settings
 * and four retry policies referenced by name. The four policy attributes are declared in the
 * constructor as required strings. Their public properties return RetryPolicy objects, resolved on
 * first read from the name stored in TransientFaultRecoveryConfigurationSection and then cached.
 * GetPolicy(RetryPolicyType) picks one of the four by type.
 */
namespace SourceCode.Data.Configuration
{
	using System;
	using System.Configuration;
	using SourceCode.Net.TransientFaultRecovery;
	using SourceCode.Net.TransientFaultRecovery.Configuration;

	/// <summary>Represents a configuration element containing policy settings.</summary>
	public class PolicyConfigurationElement : ConfigurationElement
	{
		/// <summary>Initializes a new instance of the <see cref="PolicyConfigurationElement"/> class.</summary>
		public PolicyConfigurationElement()
		{
			// Declared as required with no default, so the configuration system rejects a policy
			// element that omits any of the four attributes.
			Properties.Add(new ConfigurationProperty("connectionPolicy", typeof(string), null, ConfigurationPropertyOptions.IsRequired));
			Properties.Add(new ConfigurationProperty("commandPolicy", typeof(string), null, ConfigurationPropertyOptions.IsRequired));
			Properties.Add(new ConfigurationProperty("transactionPolicy", typeof(string), null, ConfigurationPropertyOptions.IsRequired));
			Properties.Add(new ConfigurationProperty("failoverPolicy", typeof(string), null, ConfigurationPropertyOptions.IsRequired));
		}

		/// <summary>
		/// Cached on first read; the setter assigns configuration and cache together so they agree.
		/// </summary>
		string _name;

		/// <summary>Gets or sets the name of the policy.</summary>
		/// <value>The policy name.</value>
		[ConfigurationProperty("name", IsKey = true, IsRequired = true)]
		public string Name
		{
			get { return _name ?? (_name = (string) base["name"]); }
			set { base["name"] = _name = value; }
		}

		string _provider;

		/// <summary>Gets or sets the name of the provider.</summary>
		/// <value>The provider settings name.</value>
		[ConfigurationProperty("provider", IsRequired = true)]
		public string Provider
		{
			get { return _provider ?? (_provider = (string) base["provider"]); }
			set { base["provider"] = _provider = value; }
		}

		string _connectionString;

		/// <summary>Gets or sets connection settings.</summary>
		[ConfigurationProperty("connectionString", IsRequired = false)]
		public string ConnectionString
		{
			get { return _connectionString ?? (_connectionString = (string) base["connectionString"]); }
			set { base["connectionString"] = _connectionString = value; }
		}

		/// <summary>
		/// Null until first resolved by the getter or assigned by the setter.
		/// </summary>
		RetryPolicy _connectionPolicy;

		/// <summary>Gets or sets connection policy.</summary>
		/// <value>The connection policy.</value>
		public RetryPolicy ConnectionPolicy
		{
			get { return GetPolicy("connectionPolicy", ref _connectionPolicy); }
			set { SetPolicy("connectionPolicy", nameof(ConnectionPolicy), ref _connectionPolicy, value); }
		}

		RetryPolicy _commandPolicy;

		/// <summary>Gets or sets command policy.</summary>
		public RetryPolicy CommandPolicy
		{
			get { return GetPolicy("commandPolicy", ref _commandPolicy); }
			set { SetPolicy("commandPolicy", nameof(CommandPolicy), ref _commandPolicy, value); }
		}

		RetryPolicy _transactionPolicy;

		/// <summary>Gets or sets transaction policy.</summary>
		public RetryPolicy TransactionPolicy
		{
			get { return GetPolicy("transactionPolicy", ref _transactionPolicy); }
			set { SetPolicy("transactionPolicy", nameof(TransactionPolicy), ref _transactionPolicy, value); }
		}

		RetryPolicy _failoverPolicy;

		/// <summary>Gets or sets failover policy.</summary>
		public RetryPolicy FailoverPolicy
		{
			get { return GetPolicy("failoverPolicy", ref _failoverPolicy); }
			set { SetPolicy("failoverPolicy", nameof(FailoverPolicy), ref _failoverPolicy, value); }
		}

		ExecutionConfigurationElement _execution;

		/// <summary>Gets execution settings.</summary>
		[ConfigurationProperty("execution", IsRequired = false)]
		public ExecutionConfigurationElement Execution
		{
			// Falls back to a new element, so Execution and its default timeout are available
			// without an execution element; the setter replaces only the cache, not the
			// configuration.
			get { return _execution ?? (_execution = (ExecutionConfigurationElement) base["execution"] ?? new ExecutionConfigurationElement()); }
			set { _execution = value; }
		}

		/// <summary>
		/// Reads the stored name on each call but looks it up only while the cache is null, so once
		/// a policy is resolved, later changes to the name have no effect.
		/// </summary>
		RetryPolicy GetPolicy(string configurationPropertyName, ref RetryPolicy backingField)
		{
			var policyName = (string) base[configurationPropertyName];

			// A missing or empty name skips the lookup and returns the current cache, which is
			// null unless a setter assigned one.
			if (backingField == null && !string.IsNullOrEmpty(policyName))
			{
				backingField = TransientFaultRecoveryConfigurationSection
						.Instance
						.RetryPolicies
						.GetPolicy(policyName, ElementInformation);
			}

			return backingField;
		}

		/// <summary>
		/// A null value throws with the public property's name. The name is stored only when the
		/// element is writable and the policy has a non-empty name. Otherwise only the cache
		/// changes, so the getter returns the new policy while configuration keeps the old name.
		/// </summary>
		void SetPolicy(string configurationPropertyName, string propertyName, ref RetryPolicy backingField, RetryPolicy value)
		{
			if (value == null)
				throw new ArgumentNullException(propertyName);

			if (!IsReadOnly() && !string.IsNullOrEmpty(value.Name))
			{
				base[configurationPropertyName] = value.Name;
			}

			backingField = value;
		}

		/// <summary>Gets the policy by type.</summary>
		/// <param name="policyType">Type of the policy.</param>
		/// <returns>The policy.</returns>
		public RetryPolicy GetPolicy(RetryPolicyType policyType)
		{
			// Example: RetryPolicyType.ConnectionFailover returns FailoverPolicy, resolving it by
			// name on first call.
			switch (policyType)
			{
				case RetryPolicyType.Connection:
					return ConnectionPolicy;

				case RetryPolicyType.Command:
					return CommandPolicy;

				case RetryPolicyType.Transaction:
					return TransactionPolicy;

				case RetryPolicyType.ConnectionFailover:
					return FailoverPolicy;

				default:
					// Any value outside the four defined policy types is rejected.
					throw new ArgumentOutOfRangeException(nameof(policyType));
			}
		}
	}
}
