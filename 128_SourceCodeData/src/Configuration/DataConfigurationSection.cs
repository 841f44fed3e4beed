/*
 * Loads the "sourcecode.data" configuration section and shares one instance across threads,
 * exposing its exception-factory and policy collections. CreateException turns a comma-separated
 * error message into an exception. On first use it builds a radix tree that maps each configured
 * factory name to a factory instance. It then looks up the message's first token in that tree and
 * passes the parsed tokens to the matching factory.
 */
namespace SourceCode.Data.Configuration
{
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Linq;
	using System.Text;
	using System.Threading;

	/// <summary>Exposes the <see cref="DataConfigurationSection"/> class in the application's XML-based configuration file.</summary>
	public class DataConfigurationSection : ConfigurationSection
	{
		/// <summary>
		/// Per-thread flag, so each thread inspects the shared _instance only on its first read and
		/// then returns the cached reference directly.
		/// </summary>
		[ThreadStatic]
		static bool _isInitialized;

		static DataConfigurationSection _instance;

		/// <summary>Gets <see cref="DataConfigurationSection"/> instance of the sourcecode.data configuration section.</summary>
		/// <value>The singleton <see cref="DataConfigurationSection"/> instance.</value>
		public static DataConfigurationSection Instance
		{
			get
			{
				if (!_isInitialized)
				{
					if (_instance == null)
					{
						// Falls back to an empty section when the section is absent or is not of
						// this type, so Instance never returns null.
						var instance = ConfigurationManager.GetSection("sourcecode.data") as DataConfigurationSection ?? new DataConfigurationSection();

						// Stores the instance only if none is stored yet, so when threads race,
						// every caller ends up with the first instance published and the others
						// are discarded.
						Interlocked.CompareExchange(ref _instance, instance, null);
					}

					_isInitialized = true;
				}

				return _instance;
			}
		}
		#region Exception Factories

		ExceptionFactoryConfigurationElementCollection _exceptionFactories;

		/// <summary>Gets the exception factories.</summary>
		/// <value>The exception factories.</value>
		[ConfigurationProperty("exceptionFactories", IsRequired = false)]
		public ExceptionFactoryConfigurationElementCollection ExceptionFactories
		{
			get
			{
				if (_exceptionFactories == null)
				{
					_exceptionFactories = ((ExceptionFactoryConfigurationElementCollection) base["exceptionFactories"])
						?? new ExceptionFactoryConfigurationElementCollection();

					// Writes the fallback collection back only while the section is writable, so
					// later reads of base["exceptionFactories"] return the same object.
					if (base["exceptionFactories"] == null && !IsReadOnly())
					{
						base["exceptionFactories"] = _exceptionFactories;
					}
				}

				return _exceptionFactories;
			}
		}

		#endregion

		#region Policies

		PolicyConfigurationElementCollection _policies;

		/// <summary>Gets the list of policies.</summary>
		/// <value>The policies.</value>
		[ConfigurationProperty("policies", IsRequired = false)]
		public PolicyConfigurationElementCollection Policies
		{
			get
			{
				if (_policies == null)
				{
					_policies = ((PolicyConfigurationElementCollection) base["policies"])
						?? new PolicyConfigurationElementCollection();

					if (base["policies"] == null && !IsReadOnly())
					{
						base["policies"] = _policies;
					}
				}

				return _policies;
			}
		}
		#endregion

		#region Exceptions
		RadixNode<char, IDataExceptionFactory> _exceptionTree;

		/// <summary>Creates the exception and nests the inner exception.</summary>
		/// <param name="innerException">The inner exception.</param>
		/// <param name="message">The message, as a CSV where the first token is the key into the exception construction tree.</param>
		/// <returns>The outer reliable exception, if any.</returns>
		public Exception CreateException(Exception innerException, string message)
		{
			IDataExceptionFactory factory;

			if (_exceptionTree == null)
			{
				// Built in a local and published in one exchange, so other callers never see a
				// partly filled tree; racing first calls may each build one, and the last
				// published wins.
				var exceptionTree = new RadixNode<char, IDataExceptionFactory>();
				var exceptionFactories = ExceptionFactories;

				if (exceptionFactories != null)
				{
					foreach (ExceptionFactoryConfigurationElement factory1 in exceptionFactories.OfType<ExceptionFactoryConfigurationElement>())
					{
						// Adds the factory under the element's Name; elements whose type cannot be
						// loaded or does not implement IDataExceptionFactory add nothing.
						factory1.CreateFactory(exceptionTree);
					}
				}

				Interlocked.Exchange(ref _exceptionTree, exceptionTree);
			}

			// The key is every character before the first comma, e.g. "A,b,c" looks up "A"; the
			// whole message, key included, is still parsed and passed as detail.
			if (_exceptionTree.TryGetValue(message.TakeWhile(x => x != ','), out factory))
			{
				return factory.CreateException(innerException, ParseCsv(message));
			}

			// No factory is registered under that key.
			return null;
		}

		/// <summary>
		/// Splits on commas until the first unquoted CR or LF. Commas inside double quotes are
		/// kept, and a doubled quote inside quotes yields one quote, e.g. a,"b,c",d gives a, b,c, d
		/// and "x""y" gives x"y.
		/// </summary>
		private static IEnumerable<string> ParseCsv(IEnumerable<char> input)
		{
			using (var enm = input.GetEnumerator())
			{
				var builder = new StringBuilder();

				while (enm.MoveNext())
				{
					if (enm.Current == ',')
					{
						yield return builder.ToString();
						// Clears the builder so it can be reused for the next field.
						builder.Remove(0, builder.Length);
					}
					else if (enm.Current == '\r' || enm.Current == '\n')
					{
						break;
					}
					else if (enm.Current == '\"')
					{
						while (enm.MoveNext())
						{
							if (enm.Current == '\"')
							{
								if (!enm.MoveNext())
								{
									yield return builder.ToString();
									// Input that ends right after a closing quote stops here,
									// skipping the final yield so no extra empty field is
									// produced.
									yield break;
								}

								if (enm.Current == ',')
								{
									yield return builder.ToString();
									builder.Remove(0, builder.Length);
									break;
								}
								else if (enm.Current == '\r' || enm.Current == '\n')
								{
									break;
								}
								else if (enm.Current != '\"')
								{
									builder.Append(enm.Current);
									break;
								}
							}

							builder.Append(enm.Current);
						}
					}
					else
					{
						builder.Append(enm.Current);
					}
				}

				// The pending field is always yielded, so empty input gives one empty string and
				// "a," gives "a" then "".
				yield return builder.ToString();
			}
		}

		#endregion
	}
}
