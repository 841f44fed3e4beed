using System;
using System.Configuration;
using System.Globalization;
using SourceCode.Configuration;

namespace SourceCode.Net.TransientFaultRecovery.Configuration
{
	/// <summary>
	/// Allows for a whole collection of <see cref="RetryPolicy"/> to be stored within the strongly typed <see cref="TransientFaultRecoveryConfigurationSection"/>.
	/// </summary>
	[CLSCompliant(true)]
	public class RetryPolicyConfigurationElementCollection : ExtensibleConfigurationElementCollection<RetryPolicy>
	{
		/// <summary/>
		public RetryPolicyConfigurationElementCollection()
		{ }

		/// <summary/>
		protected override object GetElementKey(RetryPolicy element)
		{
			// Policies are keyed by Name, so names must be unique in the section.
			return element.Name;
		}

		#region NewMethods

		/// <summary>
		/// Returns an instance of <see cref="RetryPolicy"/> that meets the <paramref name="name"/> constraint. <see cref="ConfigurationException"/> will
		/// be raised when <paramref name="name"/> cannot match a policy in the collection.
		/// </summary>
		/// <param name="name">The name of the <see cref="RetryPolicy"/> to return.</param>
		/// <param name="containingElementInformation">An instance of <see cref="ElementInformation"/> that describes where the originating call was made. Used for the violation filename and line number information.</param>
		/// <exception cref="ConfigurationErrorsException"><paramref name="name"/> is not defined in the collection.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="containingElementInformation"/> is <c>null</c>.</exception>
		/// <returns>An instance of <see cref="RetryPolicy"/>.</returns>
		public RetryPolicy GetPolicy(string name, ElementInformation containingElementInformation)
		{
			// The null check runs before the lookup, so a null argument throws even when the name
			// exists.
			if (containingElementInformation == null)
				throw new ArgumentNullException("containingElementInformation");

			var element = BaseGet(name);

			// A missing name throws with the source file and line of the referencing element, so
			// the error points at the place that used the name.
			if (element == null)
				throw new ConfigurationErrorsException(String.Format(CultureInfo.CurrentCulture, Resources.Transient_RetryPolicyNotFound, name), containingElementInformation.Source, containingElementInformation.LineNumber);

			return (RetryPolicy)element;
		}

		#endregion

	}
}
