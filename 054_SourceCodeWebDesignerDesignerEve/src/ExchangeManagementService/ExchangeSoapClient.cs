/*
 * Wraps the service contract in event-based calls. Each XAsync method passes
 * ClientBase.InvokeAsync a begin delegate, an end delegate that packs the reply string into a
 * one-element result array, and a completion callback that turns the shared completion arguments
 * into the typed event for that call. No user state is passed, so UserState in every event is
 * null, and overlapping calls of the same kind cannot be told apart by it.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SourceCode.WebDesigner.Designer.Events.Exchange.ExchangeManagementService
{
    /// <summary>
    /// Client of the Exchange management web service: each XAsync call raises XCompleted on the
    /// caller's synchronization context with the reply or the error.
    /// </summary>
    public class ExchangeSoapClient : ClientBase<ExchangeSoap>
    {
        public ExchangeSoapClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public event EventHandler<GetEnvironmentDefaultsCompletedEventArgs> GetEnvironmentDefaultsCompleted;
        public event EventHandler<GetExchangeServersCompletedEventArgs> GetExchangeServersCompleted;
        public event EventHandler<GetStorageGroupsCompletedEventArgs> GetStorageGroupsCompleted;
        public event EventHandler<GetMailboxDatabasesCompletedEventArgs> GetMailboxDatabasesCompleted;

        public void GetEnvironmentDefaultsAsync(string connectionString)
        {
            // The arguments travel as an object array and are cast back by position, so index 0
            // must match the connectionString slot.
            InvokeAsync((v, cb, s) => Channel.BeginGetEnvironmentDefaults((string)v[0], cb, s), new object[] { connectionString },
                r => new object[] { Channel.EndGetEnvironmentDefaults(r) },
                st => Raise(st, (o, e) => GetEnvironmentDefaultsCompleted?.Invoke(this, new GetEnvironmentDefaultsCompletedEventArgs(o, e.Error, e.Cancelled, e.UserState))), null);
        }

        public void GetExchangeServersAsync()
        {
            InvokeAsync((v, cb, s) => Channel.BeginGetExchangeServers(cb, s), new object[0],
                r => new object[] { Channel.EndGetExchangeServers(r) },
                st => Raise(st, (o, e) => GetExchangeServersCompleted?.Invoke(this, new GetExchangeServersCompletedEventArgs(o, e.Error, e.Cancelled, e.UserState))), null);
        }

        public void GetStorageGroupsAsync(string server)
        {
            InvokeAsync((v, cb, s) => Channel.BeginGetStorageGroups((string)v[0], cb, s), new object[] { server },
                r => new object[] { Channel.EndGetStorageGroups(r) },
                st => Raise(st, (o, e) => GetStorageGroupsCompleted?.Invoke(this, new GetStorageGroupsCompletedEventArgs(o, e.Error, e.Cancelled, e.UserState))), null);
        }

        public void GetMailboxDatabasesAsync(string server, string storageGroup)
        {
            // Index 0 carries server and index 1 storageGroup, in the order the array is built.
            InvokeAsync((v, cb, s) => Channel.BeginGetMailboxDatabases((string)v[0], (string)v[1], cb, s), new object[] { server, storageGroup },
                r => new object[] { Channel.EndGetMailboxDatabases(r) },
                st => Raise(st, (o, e) => GetMailboxDatabasesCompleted?.Invoke(this, new GetMailboxDatabasesCompletedEventArgs(o, e.Error, e.Cancelled, e.UserState))), null);
        }

        /// <summary>Closes the channel without waiting for it.</summary>
        public void CloseAsync()
        {
            // BeginClose is an explicit member of ICommunicationObject, so the client is cast to
            // reach it. EndClose runs in the callback and completes the close.
            ICommunicationObject channel = this;
            channel.BeginClose(r => channel.EndClose(r), null);
        }

        private static void Raise(object state, Action<object[], InvokeAsyncCompletedEventArgs> raise)
        {
            // InvokeAsync hands its completion arguments over as the callback's state object,
            // which is why the cast holds for the callbacks built above.
            var e = (InvokeAsyncCompletedEventArgs)state;
            raise(e.Results, e);
        }
    }
}
