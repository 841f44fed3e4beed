/*
 * Adds fluent BindToEvent overloads that return the handler as its own type: one binds with a null
 * predicate, so every defined command matches, the other matches only the given CommandID.
 */
namespace SourceCode.Management.Controls
{
  using SourceCode.Management.Controls.Framework;

  public static class Extensions
  {
    public static T BindToEvent<T>(this T handler, CommandEventBinding binding) where T : ICommandHandler
    {
      handler.BindToEvent<System.EventArgs>(binding, null);
      return handler;
    }

    public static T BindToEvent<T>(this T handler, CommandEventBinding binding, System.ComponentModel.Design.CommandID commandID) where T : ICommandHandler
    {
      handler.BindToEvent<System.EventArgs>(binding, (c, e) => c == commandID);
      return handler;
    }
  }
}
