/*
 * Run a delegate against a WPF element on the thread that owns its dispatcher, with or without a
 * return value. A caller on any other thread blocks in Dispatcher.Invoke until the delegate
 * finishes.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace SourceCode.Workflow.SmartWizards.Framework
{
  internal static class Extensions
  {

    public static TResult Invoke<TControl, TResult>(this TControl control, Func<TControl, TResult> fn) where TControl : FrameworkElement
    {
      TResult result = default(TResult);
      Exception e = null;
      // On the owning thread the delegate runs inline, so any exception it throws propagates
      // unwrapped.
      if (control.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
        return fn(control);

      control.Dispatcher.Invoke(new Action(() =>
      {
        try
        {
          result = fn(control);
        }
        catch(Exception ex)
        {
          e = ex;
        }
      }));
      // An exception caught on the dispatcher thread resurfaces here, wrapped, with the original
      // as InnerException.
      if (e != null)
        throw new System.Reflection.TargetInvocationException(e.Message, e);
      return result;
    }

    public static void Invoke<TControl>(this TControl control, Action<TControl> fn) where TControl : FrameworkElement
    {
      Exception e = null;
      if (control.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
      {
        fn(control);
        return;
      }

      control.Dispatcher.Invoke(new Action(() =>
      {
        try
        {
          fn(control);
        }
        catch(Exception ex)
        {
          e = ex;
        }
      }));
      if (e != null)
        throw new System.Reflection.TargetInvocationException(e.Message, e);
    }
  }
}
