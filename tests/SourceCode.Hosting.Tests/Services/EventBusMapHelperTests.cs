/*
 * Checks that EventBusMapHelper.ConvertWebhookToRemoteEventType turns each webhook ChangeType into
 * its RemoteEventType, with NoChange giving None.
 */
using SourceCode.Hosting.Server.Services.Enums;
using SourceCode.Hosting.Server.Services.Helpers;
using Xunit;

namespace SourceCode.Hosting.Tests.Services
{
    public class EventBusMapHelperTests
    {
        [Theory]
        [InlineData(ChangeType.Add, RemoteEventType.ItemAdded)]
        [InlineData(ChangeType.Update, RemoteEventType.ItemUpdated)]
        [InlineData(ChangeType.DeleteObject, RemoteEventType.ItemDeleted)]
        [InlineData(ChangeType.ItemAttachmentAdd, RemoteEventType.ItemAttachmentAdded)]
        [InlineData(ChangeType.ItemCheckedOut, RemoteEventType.ItemCheckedOut)]
        [InlineData(ChangeType.ItemCheckedIn, RemoteEventType.ItemCheckedIn)]
        [InlineData(ChangeType.NoChange, RemoteEventType.None)]
        public void WebhookChangeMapsToTheEventBusEvent(ChangeType changeType, RemoteEventType expected)
        {
            Assert.Equal(expected, EventBusMapHelper.ConvertWebhookToRemoteEventType(changeType));
        }

        [Fact]
        public void UnlistedChangeTypeStartsNothing()
        {
            // 99 is not among the listed change types, and the conversion gives the enum's zero
            // value rather than throwing.
            Assert.Equal(0, (int)EventBusMapHelper.ConvertWebhookToRemoteEventType((ChangeType)99));
        }
    }
}
