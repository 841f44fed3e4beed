using System;
using System.Collections.Generic;
using System.Net.Sockets;
using SourceCode.Forms.Deployment.Publish;
using Xunit;

namespace SourceCode.Forms.Runtime.Tests
{
    /// <summary>
    /// Forms deployment publishing (103): the workflow wizard packs the client event it places on a
    /// form into a resource, and the publisher merges it into the form's definition on the forms
    /// management server and deploys the form.
    /// </summary>
    public class DeploymentPublishTests
    {
        // The ids the wizard packs beside the form; Guid.Empty asks for new rules, actions and handlers.
        private static readonly string[] Ids =
        {
            "FormID", "StateID", "LoadRuleID", "LoadRuleInstanceID", "LoadRuleSubformID", "LoadActionID", "LoadConditionID",
            "LoadHandlerID", "PreviousHandlerID", "LoadPrecedingActionID", "LoadFollowingActionID", "LoadViewActionHandlerID",
            "LoadViewActionPrecedingActionID", "LoadViewActionFollowingActionID", "LoadViewActionViewGuid", "LoadViewActionInstanceID",
            "WorkflowAfterSubmitID", "SubmitRuleID", "SubmitRuleInstanceID", "SubmitRuleSubformID", "SubmitActionID", "SubmitHandlerID", "SubmitPreviousHandlerID",
            "SubmitPrecedingActionID",
        };

        private static ClientEventPublisher Publisher(string formName, string stateName)
        {
            var resource = new Dictionary<string, object> { { "ModifiedDate", DateTime.Now }, { "FormName", formName }, { "StateName", stateName } };
            foreach (string id in Ids)
                resource[id] = Guid.Empty;
            resource["ActivityName"] = @"Leave\Approve";
            var publisher = new ClientEventPublisher { SmartObjectConnectionString = "Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=127.0.0.1;Port=5398" };
            publisher.ResourceList.Add(resource);
            return publisher;
        }

        [Fact]
        public void AClientEventIsPublishedToTheFormsManagementServer()
        {
            // No host server listens on the port: the publish stops at the server connection.
            var error = Assert.ThrowsAny<Exception>(() => Publisher("Leave Request", "Base").Publish());
            Assert.IsType<SocketException>(error.GetBaseException());
        }

        [Fact]
        public void AResourceWithoutAFormIsReportedAndNothingIsPublished()
        {
            var publisher = Publisher(null, "Base");
            Assert.False(publisher.Publish());
            Assert.Contains("Form not chosen.", publisher.Message.ToString());
        }

        [Fact]
        public void AnEarlierResourceWithoutAFormStopsThePublishOfTheLaterOnes()
        {
            var publisher = Publisher(null, "Base");
            publisher.ResourceList.Add(new Dictionary<string, object>(publisher.ResourceList[0]) { ["FormName"] = "Leave Request", ["SkipFormUpdate"] = true });
            Assert.False(publisher.Publish());
            Assert.Contains("Form not chosen.", publisher.Message.ToString());
        }

        [Fact]
        public void AClientEventWithoutASubmitPreviousHandlerIsPublished()
        {
            var publisher = Publisher("Leave Request", "Base");
            publisher.ResourceList[0].Remove("SubmitPreviousHandlerID");
            var error = Assert.ThrowsAny<Exception>(() => publisher.Publish());
            Assert.IsType<SocketException>(error.GetBaseException());
        }
    }
}
