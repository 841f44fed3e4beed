namespace SourceCode.Client
{
  using System;

  /// <summary>
  /// Extension methods for <see cref="IServiceProvider"/>.
  /// </summary>
  public static class ServiceProviderExtensions
  {
    /// <summary>
    /// Gets the service object of the specified type.
    /// </summary>
    /// <typeparam name="T">An object that specifies the type of service object to get.</typeparam>
    /// <param name="serviceProvider">An object that specifies the type of service object to get.</param>
    /// <returns>A service object of type <typeparamref name="T"/> -or-
    /// null if there is no service object of type <typeparamref name="T"/>.</returns>
    public static T GetService<T>(this IServiceProvider serviceProvider)
      where T : class
    {
      // The as-cast yields null both when the service is absent and when it is of another type, so
      // callers cannot tell the two apart.
      return serviceProvider.GetService(typeof(T)) as T;
    }
  }
}
