/*
 * Tests the snap-in's farm server connection, the messages it shows for native errors, the
 * per-user settings store and the icon index mapper. Store keys get a Guid suffix so that separate
 * runs never read one another's values. Reading through a second store instance shows that values
 * outlive the instance that wrote them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Microsoft.ManagementConsole;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.SnapIns.CalraRia;
using SourceCode.Management.SnapIns.Common;
using SourceCode.Management.SnapIns.K2Management;
using Xunit;

namespace SourceCode.Management.SnapIns.Tests
{
    public class SnapInTests
    {
        [Fact]
        public void FarmServerReportsTheFailedConnectionToItsHost()
        {
            // The test expects the constructor to record the failed connection instead of
            // throwing, and the using block disposes the server either way.
            using (var server = new Server("Host=localhost;Port=5259;Integrated=True;IsPrimaryLogin=True;Authenticate=True"))
            {
                Assert.Equal("localhost", server.Host);
                Assert.Equal(5259u, server.Port);
                // A localhost host does not count as remote.
                Assert.False(server.IsRemoteConnection);
                Assert.False(server.IsRunning);
                // ConnnectionException holds the failure that the constructor recorded.
                Assert.NotNull(server.ConnnectionException);
            }
        }

        [Fact]
        public void NativeErrorsGetTheSnapInsMessages()
        {
            // Code 5 inside an outer exception is found through InnerException and maps to
            // AccessDenied.
            Assert.Equal(NativeErrorCodes.AccessDenied, ErrorInfo.GetNativeErrorCode(new Exception("x", new Win32Exception(5))));
            // The snap-in's own text replaces the outer message x.
            Assert.StartsWith("Access to this server is denied.", ErrorInfo.GetExceptionMessage(new Exception("x", new Win32Exception(5))));
            // An exception without a native code keeps its own message.
            Assert.Equal("plain", ErrorInfo.GetExceptionMessage(new InvalidOperationException("plain")));
        }

        [Fact]
        public void StoredFormSizeIsReadBackByTheNextSession()
        {
            string key = "size-" + Guid.NewGuid();
            IDataStoreService store = new UserAppSettingsDataStoreService(null);
            store.SetValue(key, new Size(10, 20));
            // The second write replaces the first under the same key.
            store.SetValue(key, new Size(820, 614));
            // A fresh store instance reads back the replacement Size, so the value is persisted
            // rather than held per instance.
            Assert.Equal(new Size(820, 614), ((IDataStoreService)new UserAppSettingsDataStoreService(null)).GetValue(key));
            string count = "count-" + Guid.NewGuid();
            // An int is stored and read back as an int under a separate key.
            store.SetValue(count, 7);
            Assert.Equal(7, store.GetValue(count));
        }

        [Fact]
        public void StoreRefusesWhatItCannotType()
        {
            IDataStoreService store = new UserAppSettingsDataStoreService(null);
            // A null key is refused.
            Assert.Throws<ArgumentNullException>(() => store.SetValue(null, 1));
            // A null value is refused for a key that was never stored.
            Assert.Throws<ArgumentNullException>(() => store.SetValue("never-" + Guid.NewGuid(), null));
            // An unknown key reads as null rather than throwing.
            Assert.Null(store.GetValue("never-" + Guid.NewGuid()));
        }

        [Fact]
        public void StoredNullAndRetypedValuesAreReadBack()
        {
            IDataStoreService store = new UserAppSettingsDataStoreService(null);
            string key = "retyped-" + Guid.NewGuid();
            store.SetValue(key, 7);
            // Unlike a new key, an existing key accepts null. It can then take a string after
            // having held an int.
            store.SetValue(key, null);
            Assert.Null(store.GetValue(key));
            store.SetValue(key, "text");
            Assert.Equal("text", store.GetValue(key));
        }

        [Fact]
        public void IconNameKeepsItsFirstSlot()
        {
            var snapIn = new SnapIn();
            // The first image takes slot 0.
            IconIndexMapper.AddImage(new Bitmap(16, 16), "a-" + Guid.NewGuid(), snapIn);
            string name = "b-" + Guid.NewGuid();
            IconIndexMapper.AddImage(new Bitmap(16, 16), name, snapIn);
            // Adding the same name again keeps slot 1 and adds no second image.
            IconIndexMapper.AddImage(new Bitmap(16, 16), name, snapIn);
            Assert.Equal(1, IconIndexMapper.GetImageIndex(name));
            Assert.Equal(2, snapIn.SmallImages.Count);
            // Unknown names fall back to slot 0.
            Assert.Equal(0, IconIndexMapper.GetImageIndex("unknown"));
        }
    }
}
