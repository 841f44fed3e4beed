using System.Globalization;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// A UI culture that remembers the specific culture the user asked for, which translations are
	/// looked up by, while the culture itself may be the neutral one the resources come in.
	/// </summary>
	public class CultureInfoEx : CultureInfo
	{
		private CultureInfoEx(string name, string specificOriginalUICulture)
			: base(name)
		{
			SpecificOriginalUICulture = specificOriginalUICulture;
		}

		/// <summary>
		/// The specific culture name of the culture asked for, such as "fr-FR" for "fr".
		/// </summary>
		public string SpecificOriginalUICulture { get; private set; }

		public static CultureInfoEx Create(string name)
		{
			return new CultureInfoEx(name, CreateSpecificCulture(name).Name);
		}

		public static CultureInfoEx CreateWithSpecificCulture(string name)
		{
			string specificName = CreateSpecificCulture(name).Name;
			return new CultureInfoEx(specificName, specificName);
		}
	}
}
