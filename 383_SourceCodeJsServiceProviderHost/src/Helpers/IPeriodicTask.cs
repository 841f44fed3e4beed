/*
 * Contract for running an action with a given period and cancellation token.
 */
namespace SourceCode.JsServiceProvider.Host.Helpers;
public interface IPeriodicTask
{
    Task Run(Action action, TimeSpan period, CancellationToken cancellationToken);
}
