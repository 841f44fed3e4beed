/*
 * Argument guards that throw ArgumentException with a shared resource message and the parameter
 * name.
 */
#region Imports

using System;

using ServiceBrokerStore.Properties;

using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

#endregion

namespace SourceCode.SmartObjects.ServiceBrokerStore.Extensions
{
	internal static class ValidationExtensions
	{
		public static void ThrowIfNull<T>(this T parameter, string name) where T : class
		{
			if (parameter == null)
				throw new ArgumentException(Resources.ErrorRequiredEmpty, name);
		}

		public static void ThrowIfNullOrWhiteSpace(this string value, string name)
		{
			// Empty and whitespace-only strings are rejected as well as null.
			if (string.IsNullOrWhiteSpace(value))
				throw new ArgumentException(Resources.ErrorRequiredEmpty, name);
		}
	}
}
