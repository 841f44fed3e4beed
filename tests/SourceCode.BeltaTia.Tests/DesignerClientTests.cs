/*
 * Drives the user options controller and the process data provider against an IDesignerClient made
 * by a recording RealProxy. The tests then check both the calls that reached the client and the
 * JSON returned to the caller. Each test builds its own recorder, so recorded calls are never
 * shared between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Newtonsoft.Json.Linq;
using SourceCode.BeltaTia.Controllers;
using SourceCode.BeltaTia.Model.UserOptions;
using SourceCode.BeltaTia.Providers.Legacy;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using Xunit;

namespace SourceCode.BeltaTia.Tests
{
    /// <summary>
    /// The controllers and their legacy providers over a designer client that records its calls
    /// and answers them as the designer server would.
    /// </summary>
    public class DesignerClientTests
    {
        /// <summary>
        /// Adds every call made through the transparent proxy to Calls in arrival order, then
        /// answers it with the result of the given function, which is null by default.
        /// </summary>
        private sealed class Recorder : RealProxy
        {
            private readonly Func<IMethodCallMessage, object> _answer;
            public readonly List<IMethodCallMessage> Calls = new List<IMethodCallMessage>();

            public Recorder(Func<IMethodCallMessage, object> answer = null) : base(typeof(IDesignerClient))
            {
                _answer = answer ?? (call => null);
            }

            public IDesignerClient Client => (IDesignerClient)GetTransparentProxy();

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                Calls.Add(call);
                return new ReturnMessage(_answer(call), null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void TheCanvasSelectionOptionIsSavedAndReadThroughTheDesignerClient()
        {
            var preferences = new UserPreferences { canvasSelectionInverted = true };
            // Only GetUserOptions gets an answer; SetUserOptions is just recorded, so the saved
            // value is read from the first argument of that recorded call.
            var designer = new Recorder(call => call.MethodName == nameof(IDesignerClient.GetUserOptions) ? preferences : null);
            var controller = new UserOptionsController(new UserOptionsDataProvider(designer.Client), new UserOptionsManagementProvider(designer.Client));

            controller.SetUserOptions(new UserOptionsParameter { CanvasSelectionInverted = true });
            var saved = designer.Calls.Single(c => c.MethodName == nameof(IDesignerClient.SetUserOptions));
            Assert.Equal(true, saved.Args[0]);

            Assert.Equal(true, (bool)JObject.Parse(controller.GetUserOptions())["CanvasSelectionInverted"]);
        }

        [Fact]
        public void AProcessNameIsRefusedForItsCharactersBeforeTheServerIsAskedThenForBeingInUse()
        {
            // Every call answers that the name was found, so any name that passes the character
            // check is reported as in use.
            var designer = new Recorder(call => "{\"found\": true}");
            var provider = new ProcessDataProvider(designer.Client);

            // The semicolon makes this name fail the character check. The empty call list proves
            // the check runs before the designer client is asked.
            var refused = JObject.Parse(provider.EnsureProcessName("host", @"Sales\Leave;Request"));
            Assert.False((bool)refused["Valid"]);
            Assert.Equal("special_characters_error", (string)refused["Message"]);
            Assert.Empty(designer.Calls);

            // This name differs only by a space in place of the semicolon and is not refused for
            // its characters. Its single recorded call carries a framework method info asking for
            // ProcessExistsByName.
            var inUse = JObject.Parse(provider.EnsureProcessName("host", @"Sales\Leave Request"));
            Assert.False((bool)inUse["Valid"]);
            Assert.Equal("name_in_use_error", (string)inUse["Message"]);
            var asked = (IFrameworkMethodInfo)designer.Calls.Single().Args[0];
            Assert.Equal(FrameworkMethodInfoConstants.Method.ProcessExistsByName, asked.Method);
        }
    }
}
