namespace SourceCode.Web.Api.Common.Caching
{
	/// <summary>
	/// Application cache interface.
	/// </summary>
	public interface IApplicationCache
	{
		/// <summary>
		/// Add or update non-generic values in the cache
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		void AddOrUpdate(string key, bool value);
		/// <summary>
		/// Add or update a class (reference type) value in the cache
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="key"></param>
		/// <param name="value"></param>
		void AddOrUpdate<T>(string key, T value) where T : class;
		/// <summary>
		/// Add or update a struct (primitive type) value in the cache
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="key"></param>
		/// <param name="value"></param>
		void AddOrUpdateStruct<T>(string key, T value) where T : struct;
		/// <summary>
		/// Get the value matching the specified key
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="key"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		T Get<T>(string key, T defaultValue) where T : class;
		/// <summary>
		/// Get the struct (primitive) value matching the specified key
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="key"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		T GetStruct<T>(string key, T defaultValue) where T : struct;
		/// <summary>
		/// Get Primitive types
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="key"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		T GetPrimitive<T>(string key, T defaultValue) where T : struct;
		/// <summary>
		/// Get nullable value type primitive types (bool?, int?, etc)
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="key"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		T? GetPrimitive<T>(string key, T? defaultValue) where T : struct;
		/// <summary>
		/// Attempt to copy data from this cache to the specified destination
		/// </summary>
		/// <param name="destinationCache"></param>
		/// <returns></returns>
		bool TryCopyTo(ref IApplicationCache destinationCache);
		/// <summary>
		/// Add or update values in the cache
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		void AddOrUpdate(string key, object value);
	}
}
