using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Reflection;
using System.Threading;

namespace SourceCode.Server.Extensibility
{
  /// <summary>
  /// Lets a part compose itself when the caller does not control server Init.
  /// </summary>
  public static class CompositionExtensions
  {
    // The following extension methods are for special cirumstances where you don't control ExecutionServer.Init (eg, in your Worklist Item)

    /// <summary>
    /// Async method of composing parts using the desired configured custom catalogs. 
    /// </summary>
    public static IAsyncResult BeginComposeParts(this object attributedPart, string configurationName, AsyncCallback callback, object asyncState, ComposablePartCatalog additionalCatalog)
    {
      var server = CompositionServices.Instance;

      //if the server is running we can go directly to the container without the async call
      //this helps help limit resource utilization in the host process
      if (server != null)
      {
        // The work runs inline here, yet CompletedSynchronously returns false. The callback fires
        // before this method returns.
        SyncAsyncResult result = new SyncAsyncResult(asyncState);

        try
        {
          var container = server.GetContainer(configurationName, additionalCatalog);
          AttributedModelServices.ComposeParts(container, attributedPart);
        }
        catch (Exception ex)
        {
          // If Init never set _logger, this call itself throws out of the catch block.
          CompositionServices._logger.LogMessage(typeof(CompositionServices).FullName, (long)LogMessage.CompositionFailed, ex.ToString());
          result._exception = ex;
        }

        if (callback != null)
          callback(result);

        return result;
      }

      Action<string, object, ComposablePartCatalog> del = DoComposeParts;

      WrappedAsyncResult result2 = new WrappedAsyncResult(asyncState);
      result2._callback = callback;
      result2._delegate = del;
      // EndComposePartsInternal receives the outer result as its state, and the callback gets that
      // outer result, not the delegate's result.
      result2._wrapped = del.BeginInvoke(configurationName, attributedPart, additionalCatalog, EndComposePartsInternal, result2);

      return result2;
    }

    /// <summary>
    /// Async method to compose MEF parts for a worklistitem or similar use case where ExecutionServer.Init is not under the caller's control
    /// </summary>
    private static void DoComposeParts(string configurationName, object attributedPart, ComposablePartCatalog additionalCatalog)
    {
      //if the server is not yet available in this appdomain, wait.
      var server = CompositionServices.Instance;

      // Polls every 30 ms with no timeout, so the worker thread blocks until Init succeeds.
      while (server == null)
      {
        Thread.Sleep(30);

        server = CompositionServices.Instance;
      }

      AttributedModelServices.ComposeParts(server.GetContainer(configurationName, additionalCatalog), attributedPart);
    }

    private static void EndComposePartsInternal(IAsyncResult result)
    {
      WrappedAsyncResult wrappedResult = (WrappedAsyncResult)result.AsyncState;

      try
      {
        // Must be called to finish the BeginInvoke pair. It rethrows any exception from
        // DoComposeParts.
        wrappedResult._delegate.EndInvoke(result);
      }
      catch (Exception ex)
      {
        Exception actual = ex;
        // Unwrapping applies only to the logged text. The stored exception keeps its original
        // wrapping.
        while (actual is TargetInvocationException)
        {
          actual = actual.InnerException;
        }
        CompositionServices._logger.LogMessage(typeof(CompositionServices).FullName, (long)LogMessage.CompositionFailed, actual.ToString());
        wrappedResult._exception = ex;
      }
      if (wrappedResult._callback != null)
      {
        wrappedResult._callback(wrappedResult);
      }
    }

    /// <summary>
    /// Does nothing when the result is neither wrapper type. It does not wait, so with the async
    /// path it must be called after completion, for example from the callback.
    /// </summary>
    public static void EndComposeParts(IAsyncResult result)
    {
      if (result is SyncAsyncResult)
      {
        SyncAsyncResult realResult = (SyncAsyncResult)result;

        if (realResult._exception != null)
        {
          // The original exception is kept as InnerException.
          throw new TargetInvocationException(realResult._exception);
        }
      }
      else if (result is WrappedAsyncResult)
      {
        WrappedAsyncResult realResult = (WrappedAsyncResult)result;

        if (realResult._exception != null)
        {
          throw new TargetInvocationException(realResult._exception);
        }
      }
    }

    private class SyncAsyncResult : IAsyncResult
    {
      public Exception _exception;

      public SyncAsyncResult(object state)
      {
        AsyncState = state;
      }

      #region IAsyncResult Members

      public object AsyncState { get; private set; }
      /// <summary>
      /// No wait handle exists, because the result is already complete when it is returned.
      /// </summary>
      public WaitHandle AsyncWaitHandle { get { return null; } }
      public bool CompletedSynchronously { get { return false; } }
      public bool IsCompleted { get { return true; } }

      #endregion
    }

    // This class encapsulate both the inner and outer IAsync results and the delegate
    // needed to propagate completion and exception information.
    private class WrappedAsyncResult : IAsyncResult
    {
      public Action<string, object, ComposablePartCatalog> _delegate;
      public IAsyncResult _wrapped;
      public AsyncCallback _callback;
      public Exception _exception;

      public WrappedAsyncResult(object asyncState)
      {
        AsyncState = asyncState;
      }

      #region IAsyncResult Members

      public object AsyncState { get; set; }
      /// <summary>
      /// Completion state is delegated to the inner BeginInvoke result.
      /// </summary>
      public WaitHandle AsyncWaitHandle { get { return _wrapped.AsyncWaitHandle; } }
      public bool CompletedSynchronously { get { return _wrapped.CompletedSynchronously; } }
      public bool IsCompleted { get { return _wrapped.IsCompleted; } }

      #endregion
    }
  }
}
