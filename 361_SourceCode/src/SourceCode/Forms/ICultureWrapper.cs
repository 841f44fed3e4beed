using System.Globalization;

namespace SourceCode.Forms
{
	/// <summary>
	/// Interface for Culture Wrapper
	/// </summary>
	public interface ICultureWrapper
	{
		/// <summary>
		/// Gets CurrentCulture
		/// </summary>
		/// <returns>Culture Info instance</returns>
		CultureInfo GetCurrentCulture();

		/// <summary>
		/// Gets CurrentUICulture
		/// </summary>
		/// <returns>Culture Info instance</returns>
		CultureInfo GetCurrentUICulture();

		/// <summary>
		/// Sets CurrentCulture
		/// </summary>
		/// <param name="cultureInfo">Culture Info for current culture</param>
		void SetCurrentCulture(CultureInfo cultureInfo);

		/// <summary>
		/// Sets CurrentUICulture
		/// </summary>
		/// <param name="cultureInfo">Culture Info for current culture</param>
		void SetCurrentUICulture(CultureInfo cultureInfo);
	}
}
