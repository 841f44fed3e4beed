using System;
using System.Linq;
using System.Configuration;

using System.Collections;
using System.Collections.Generic;

namespace SourceCode.Net.TransientFaultRecovery
{
	/// <summary>
	/// A <see cref="RetryPolicy"/> which combines multiple <see cref="SingleRetryPolicy"/> instances into one <see cref="RetryPolicy"/>.
	/// </summary>
	[CLSCompliant(true)]
	[ConfigurationCollection(typeof(SingleRetryPolicy), AddItemName = "add")]
	public class MultipleRetryPolicy : RetryPolicy, IEnumerable<SingleRetryPolicy>
	{
		#region MultipleRetryPolicyAssociativeCollection

		/// <summary>
		/// A specialized associative collection which allows new instances of <see cref="SingleRetryPolicy"/> to be called using the <see cref="ConfigurationElementCollection.BaseAdd(ConfigurationElement)"/> method.
		/// </summary>
		public sealed class MultipleRetryPolicyAssociativeCollection : ConfigurationElementCollection
		{
			/// <summary/>
			public new SingleRetryPolicy this[string name]
			{
				// Returns null when no policy has that name.
				get { return (SingleRetryPolicy)BaseGet(name); }
			}

			/// <summary/>
			public MultipleRetryPolicyAssociativeCollection()
			{ }

			#region NewMethods

			/// <summary>
			/// Adds a new <see cref="SingleRetryPolicy"/> to the collection, by calling <see cref="ConfigurationElementCollection.BaseAdd(ConfigurationElement)"/>.
			/// </summary>
			/// <param name="name"></param>
			/// <param name="decision"></param>
			/// <param name="strategy"></param>
			public void Add(string name, RetryDecision decision, RetryStrategy strategy)
			{
				// All three arguments are required; an empty name is rejected the same way as a
				// null one.
				if (decision == null)
					throw new ArgumentNullException("decision");

				if (strategy == null)
					throw new ArgumentNullException("strategy");

				if (String.IsNullOrEmpty(name))
					throw new ArgumentNullException("name");

				SingleRetryPolicy policy = new SingleRetryPolicy(name) { Decision = decision, Strategy = strategy };

				base.BaseAdd(policy);
			}

			#endregion

			#region Overrides

			/// <summary/>
			protected override ConfigurationElement CreateNewElement()
			{
				return new SingleRetryPolicy();
			}

			/// <summary/>
			protected override object GetElementKey(ConfigurationElement element)
			{
				// Policies are keyed by Name, so names must be distinct within one collection.
				return ((SingleRetryPolicy)element).Name;
			}

			#endregion
		}

		#endregion

		#region Members

		private MultipleRetryPolicyAssociativeCollection _policies;

		/// <summary/>
		[ConfigurationProperty("", Options = ConfigurationPropertyOptions.IsDefaultCollection)]
		[ConfigurationCollection(typeof(MultipleRetryPolicyAssociativeCollection), AddItemName = "add", ClearItemsName = "clear", RemoveItemName = "remove")]
		public MultipleRetryPolicyAssociativeCollection Policies
		{
			get
			{
				if (_policies == null)
				{
					// <Policies/> is required for this <policy/> to make sense, and thus it does not have its own property of <Policies/>
					//	This also means that because <Policies/> is on its own collection element, it means that the child elements
					//	will not be saved because ConfigurationSection.IsModified will not see the propert anywhere... so we need to
					//	set it so that modifications cause a save.

					ConfigurationProperty policyProperty = Properties[""];
					// The policies sit in the default, unnamed collection property, so they are
					// read directly from this element rather than from a named child.
					_policies = (MultipleRetryPolicyAssociativeCollection)base[policyProperty];

					// When the configuration had no entries, an empty collection is used instead
					// of null.
					if (_policies == null)
						_policies = new MultipleRetryPolicyAssociativeCollection();

					// The statement ConfigurationElement.BasesAdd(...) does not check whether the collection
					//	has a value already; which resulted in an ArgumentException when retrieving <Policies/>.
					if (base[policyProperty] == null && !IsReadOnly())
						base[policyProperty] = _policies;
				}

				return _policies;
			}
		}

		#endregion

		#region Constructors

		/// <summary/>
		public MultipleRetryPolicy()
		{ }

		/// <summary/>
		/// <param name="name">The name of this <see cref="RetryPolicy"/>.</param>
		public MultipleRetryPolicy(string name)
			: base(name)
		{ }

		#endregion

		#region NewMethods

		/// <summary>
		/// Adds a new <see cref="SingleRetryPolicy"/> to the collection.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="decision"></param>
		/// <param name="strategy"></param>
		public void Add(string name, RetryDecision decision, RetryStrategy strategy)
		{
			Policies.Add(name, decision, strategy);
		}

		#endregion

		#region Overrides

		/// <summary/>
		public override Func<Exception, bool> GetShouldRetry()
		{
			// The strategy predicates are built once per call, so every execution starts each
			// strategy's retry count from zero.
			Func<Exception, bool>[] shouldRetries = new Func<Exception, bool>[Policies.Count];
			RetryDecision[] decisions = new RetryDecision[Policies.Count];

			int i = 0;
			foreach (SingleRetryPolicy policy in Policies.Cast<SingleRetryPolicy>())
			{
				decisions[i] = policy.Decision;
				shouldRetries[i++] = policy.Strategy.GetShouldRetry();
			}

			int retryCount = 0;

			return new Func<Exception, bool>(
				e =>
				{
					// This counts every exception seen, including ones no policy retries, so the
					// count raised in the event is the number of the attempt that failed.
					retryCount++;

					// Policies are checked in collection order, and the first one whose decision
					// accepts the exception and whose strategy still allows a retry wins. Later
					// policies are not consulted, and their strategy counters do not advance.
					for(int index = 0; index < shouldRetries.Length; index++)
						if (decisions[index].IsTransientFailure(e) && shouldRetries[index](e))
						{
							OnRetrying(new RetryingEventArgs(retryCount, e));

							return true;
						}

					// If the collection is empty, or no policy accepts the exception, the
					// exception is not retried.
					return false;
				});
		}

		#endregion

		#region IEnumerable<SingleRetryPolicy> Members

		/// <summary/>
		public IEnumerator<SingleRetryPolicy> GetEnumerator()
		{
			return Policies.Cast<SingleRetryPolicy>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

	}

}
