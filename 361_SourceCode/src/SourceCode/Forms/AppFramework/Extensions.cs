namespace SourceCode.Forms.AppFramework
{
  using System;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Web;


  /// <summary>
  /// Utility extentions.
  /// </summary>
  internal static class Extensions
  {
    /// <summary>
    /// No caches the specified HTTP response.
    /// </summary>
    /// <param name="httpResponse">The HTTP response.</param>
    internal static void NoCache(this HttpResponse httpResponse)
    {
      // The expiry is set a day in the past, so any cache that ignores the directives below still
      // treats the response as stale.
      httpResponse.Cache.SetExpires(DateTime.UtcNow.AddDays(-1));
      httpResponse.Cache.SetValidUntilExpires(false);
      // Every cache, shared ones included, must revalidate with the server.
      httpResponse.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
      httpResponse.Cache.SetCacheability(HttpCacheability.NoCache);
      // no-store also stops the response from being written to disk by a browser or proxy.
      httpResponse.Cache.SetNoStore();
    }

    /// <summary>
    /// Gets the value of the name-value pair within the <paramref name="collection"/> that corresponds to the
    /// <paramref name="key"/>.
    /// If there is more than one name-value pair with the same <paramref name="key"/>, then
    /// the values are concatenated and returned as a single string.
    /// </summary>
    /// <typeparam name="T">The type to return/convert to.</typeparam>
    /// <param name="collection">The collection of name-value pairs to retriev the value from.</param>
    /// <param name="key">The key of the string to return from the collection.</param>
    /// <returns>The converted value from the <paramref name="collection"/>
    /// that matched the <paramref name="key"/> provided; or <c>null</c> if the <paramref name="key"/> do not exist.</returns>
    public static T GetValue<T>(this NameValueCollection collection, string key)
    {
      // A missing key is not an error and gives default(T), but a null collection is.
      if (collection == null)
      {
        throw new ArgumentNullException("collection");
      }

      // this is making the call to NameValueCollection to return a single
      // string that contains the concatenated entry.
      var items = collection[key];

      if (items != null)
      {
        // Conversion uses the invariant culture, so "1.5" parses the same whatever the server's
        // culture.
        return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(items);
      }

      return default(T);
    }
  }
}
