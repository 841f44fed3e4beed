namespace SourceCode.Forms.Caching
{
	/// <summary>
	/// An interface for storing cache related utilities
	/// </summary>
	public interface ICacheUtility
	{
		/// <summary>
		/// Expires cache for default locale
		/// </summary>
		void ExpireDefaultLocale();

		/// <summary>
		/// Expires cache for supported locale
		/// </summary>
		void ExpireSupportedLocales();

		/// <summary>
		/// Expires cache for user locale
		/// </summary>
		void ExpireUserLocales();

		/// <summary>
		/// Expires cache for system locale
		/// </summary>
		void ExpireSystemFallbackLocale();

		/// <summary>
		/// Expires cache for events
		/// </summary>
		void ExpireEvents();

		/// <summary>
		/// Expires cache for controllers
		/// </summary>
		void ExpireControllers();
	}
}
