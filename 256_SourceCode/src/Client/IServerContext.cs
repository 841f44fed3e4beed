namespace SourceCode.Client
{
  using System;

  /// <summary>
  /// ServerContext
  /// </summary>
  public interface IServerContext :
    IServiceProvider
  {
    /// <summary>
    /// Gets the <see cref="IServerBinding"/> that was passed into the <see cref="ServerContext" />.
    /// </summary>
    /// <value>An <see cref="SourceCode.Client.ServerBinding"/> instance.</value>
    IServerBinding ServerBinding { get; }

    /// <summary>
    /// Registers the given component into the context.
    /// </summary>
    /// <typeparam name="T">The type of component to register.</typeparam>
    /// <param name="factory">A factory function that creates the component.</param>
    void Register<T>(Func<IServerContext, T> factory)
      where T : class, IServiceProvider;
  }
}
