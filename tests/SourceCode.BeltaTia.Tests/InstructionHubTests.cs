using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security.Principal;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hosting;
using Microsoft.AspNet.SignalR.Hubs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.BeltaTia.SignalR;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Interfaces.Providers;
using Xunit;

namespace SourceCode.BeltaTia.Tests
{
    /// <summary>
    /// The instruction hub's save and edit calls for a process, with its collaboration store, user lookup and
    /// process providers answered in memory in place of the database and the host server.
    /// </summary>
    public class InstructionHubTests
    {
        /// <summary>
        /// Turns each call on the proxied interface into a call of the given function with the
        /// method name and arguments. An exception from the function is put into the return
        /// message, so the proxy throws it to the code under test.
        /// </summary>
        private sealed class Stand : RealProxy
        {
            private readonly Func<string, object[], object> _answer;

            public Stand(Type type, Func<string, object[], object> answer) : base(type)
            {
                _answer = answer;
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                var args = call.Args;
                try
                {
                    return new ReturnMessage(_answer(call.MethodName, args), args, args.Length, call.LogicalCallContext, call);
                }
                catch (Exception e)
                {
                    return new ReturnMessage(e, call);
                }
            }
        }

        /// <summary>
        /// Creates a transparent proxy of interface T whose members, property getters included, are
        /// answered by the function; a getter arrives under its get_ name, as get_CheckedOutBy
        /// below shows.
        /// </summary>
        private static T Answer<T>(Func<string, object[], object> answer) => (T)new Stand(typeof(T), answer).GetTransparentProxy();

        /// <summary>
        /// One client identifier is shared by the store's GetClientIdentifier answer and the
        /// identifier the tests pass to the hub, so both sides name the same client.
        /// </summary>
        private static readonly Guid Client = Guid.NewGuid();

        /// <summary>A hub for user anna whose store holds the given session of process 7.</summary>
        private static InstructionHub Hub(Guid session, Func<object> fetch, List<string> saved, string saveResult, IProcessInfo process = null)
        {
            // The store answers only the client id, the session id and the fetch; every other
            // repository call returns null.
            var store = Answer<IRepository>((name, args) =>
            {
                switch (name)
                {
                    case nameof(IRepository.GetClientIdentifier): return Client;
                    case nameof(IRepository.GetSessionIdForProject): return session;
                    case nameof(IRepository.ExecuteFetchObjects): return fetch();
                }
                return null;
            });
            var user = new GenericPrincipal(new GenericIdentity(@"denallix\anna"), new string[0]);
            // The user lookup returns the name of whichever principal it is given, so the hub's
            // current user is the domain-style name set just above.
            var users = Answer<IConnectionClassContext>((name, args) => ((IPrincipal)args[0]).Identity.Name);
            var management = Answer<IProcessManagementProvider>((name, args) =>
            {
                // The sixth argument of every management provider call is recorded as the saved
                // definition, which the first test parses as JSON.
                saved.Add((string)args[5]);
                return saveResult;
            });
            var data = Answer<IProcessDataProvider>((name, args) => process);
            var hub = new InstructionHub(store, new JsonSerializerSettings(), users, management, data, null, null, Serilog.Core.Logger.None);
            hub.Context = new HubCallerContext(Answer<IRequest>((name, args) => user), "connection");
            return hub;
        }

        [Fact]
        public void AFlushSavesOnlyASessionReadFromTheStoreAndASaveWithErrorsListedStaysSaved()
        {
            var session = Guid.NewGuid();
            var saved = new List<string>();
            const string savedWithErrors = "{\"Success\":true,\"SavedId\":\"8\",\"Errors\":[{\"Message\":\"Deployed with warnings\"}]}";

            // The store cannot be read: the save is refused rather than made with no definition.
            var hub = Hub(session, () => throw new InvalidOperationException("The store is offline."), saved, savedWithErrors);
            Assert.Throws<HubException>(() => hub.Flush("host", "solution", 7, "Leave", Client.ToString()));
            Assert.Empty(saved);

            // A save that returns its id with errors listed is reported as saved.
            var root = JObject.Parse("{\"title\":\"Leave\"}");
            // The fetched pair keys the root by the same session id that the root carries as its
            // own id.
            root.SetId(session);
            hub = Hub(session, () => new[] { new KeyValuePair<Guid, JObject>(session, root) }, saved, savedWithErrors);
            var result = JObject.Parse(hub.Flush("host", "solution", 7, "Leave", Client.ToString()));

            // The result still carries saved id 8 although its Errors list is not empty. Exactly
            // one definition reached the management provider, from the second hub, because the
            // failed flush saved nothing.
            Assert.Equal("8", (string)result["SavedId"]);
            Assert.Equal("Leave", (string)JObject.Parse(Assert.Single(saved))["title"]);
        }

        [Fact]
        public void EditsToAProcessLockedByAnotherUserAreRefusedWithTheLock()
        {
            var locked = Answer<IProcessInfo>((name, args) => name == "get_CheckedOutBy" ? @"denallix\bob" : "{}");
            var hub = Hub(Guid.Empty, () => null, new List<string>(), null, locked);
            var context = new Context { Host = "host", SolutionId = "solution", ProjectId = 7, ClientIdentifier = Client.ToString() };

            var error = Assert.Throws<HubException>(() => hub.ProcessBulk(new[] { new BulkInstructionItem { Type = 1, Instruction = new SimpleInstructionObject { Context = context } } }));

            Assert.EndsWith(@"denallix\bob", error.Message);
        }
    }
}
