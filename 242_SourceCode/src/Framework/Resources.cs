namespace SourceCode.Framework
{
	/// <summary>
	/// Gives the framework's localized strings under the SourceCode.Framework namespace, as its
	/// classes name them; the strings themselves are those of <see cref="Properties.Resources"/>.
	/// </summary>
	internal class Resources : Properties.Resources
	{
		/// <summary>
		/// Looks up the XAML image shown for a wizard that has none of its own.
		/// </summary>
		internal static string DefaultWizardImageXAML
		{
			get { return ResourceManager.GetString("DefaultWizardImageXAML", Culture); }
		}
	}
}
