/*
 * Checks client-side rules that run without any server. The tests cover parsing and rebuilding
 * connection strings, round-tripping values through an ArchiveX buffer, reading discovery packets
 * and the argument checks in the security management API. Each test builds its input in memory and
 * then reads it back or expects an exception.
 */
using System;
using System.Collections.Generic;
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Serialization;
using Xunit;

namespace SourceCode.Hosting.Tests.Client
{
    public class ClientRulesTests
    {
        [Fact]
        public void ConnectionStringKeysAreCaseInsensitiveAndAbsentKeysReadAsDefaults()
        {
            // Keys match regardless of case, so "host" and "PORT" fill Host and Port. Keys left
            // out read as defaults: IsPrimaryLogin and Authenticate true, EncryptedPassword false
            // and UserID empty.
            var builder = new SCConnectionStringBuilder("host=server1;PORT=5555;Integrated=False;SecurityLabelName=K2SQL;KeepAlive=30");
            Assert.Equal("server1", builder.Host);
            Assert.Equal(5555u, builder.Port);
            Assert.False(builder.Integrated);
            Assert.True(builder.IsPrimaryLogin);
            Assert.True(builder.Authenticate);
            Assert.False(builder.EncryptedPassword);
            Assert.Equal("K2SQL", builder.SecurityLabelName);
            Assert.Equal(30, builder.KeepAlive);
            Assert.Equal("", builder.UserID);

            // Values set through properties appear in ConnectionString, so a builder parsed from
            // it reads Port 5252 and Authenticate false. A builder made from nothing reads Port 0.
            builder.Port = 5252;
            builder.Authenticate = false;
            var copy = new SCConnectionStringBuilder(builder.ConnectionString);
            Assert.Equal(5252u, copy.Port);
            Assert.False(copy.Authenticate);
            Assert.Equal(0u, new SCConnectionStringBuilder().Port);
        }

        [Fact]
        public void ArchiveReadsBackWhatWasAddedWithTheVersionFromItsHeader()
        {
            var archive = new ArchiveX();
            // Values must be read back in the same order they were added, each with the matching
            // Get call; the version is written first.
            archive.AddVersion(12);
            // A null string and, further down, a null object are stored so that they read back as
            // null.
            archive.AddString(null);
            archive.AddString("text é");
            archive.AddTypeArray(new[] { typeof(string), typeof(List<Guid>) });
            archive.AddTypeOf(typeof(int), 42);
            archive.AddTypeOf(typeof(Version), new Version(1, 2));
            archive.AddBoolArray(new[] { true, false });
            archive.AddDecimal(12.5m);
            archive.AddObject(null);

            // The header is kept current by each Add, so the raw buffer reads back without Update.
            var copy = new ArchiveX(archive.Buffer);
            // The buffer copy reads the same version and size as the archive that built it.
            Assert.Equal(12, copy.GetVersion());
            Assert.Equal(archive.Size, copy.Size);
            Assert.Null(copy.GetString());
            Assert.Equal("text é", copy.GetString());
            Type[] types = copy.GetTypeArray();
            Assert.Equal(new[] { typeof(string), typeof(List<Guid>) }, types);
            Assert.Equal(42, copy.GetTypeOf(typeof(int)));
            Assert.Equal(new Version(1, 2), copy.GetTypeOf(typeof(Version)));
            Assert.Equal(new[] { true, false }, copy.GetBoolArray());
            Assert.Equal(12.5m, copy.GetDecimal());
            Assert.Null(copy.GetObject());
            // Reading past the last added value throws IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => copy.GetInt32());
        }

        [Fact]
        public void DiscoveryPacketWithALengthPastItsEndReadsAsNull()
        {
            var data = new DiscoveryData { Command = DiscoveryCommand.PingReply };
            data.AddMessageItem("host1");
            data.AddMessageItem("5555");
            // ToByte writes the command followed by the message items in order. Reading the packet
            // back gives PingReply, and index 1 gives the second item, "5555".
            byte[] packet = data.ToByte();

            var read = new DiscoveryData(packet);
            Assert.Equal(DiscoveryCommand.PingReply, read.Command);
            Assert.Equal("5555", read.GetMessageItem(1));

            // Dropping the last byte leaves the final item's length pointing past the packet end.
            // The packet then reads with Command Null instead of throwing.
            Array.Resize(ref packet, packet.Length - 1);
            Assert.Equal(DiscoveryCommand.Null, new DiscoveryData(packet).Command);
        }

        [Fact]
        public void SecurityManagementRefusesAnEmptyLabelAndUnknownItemsBeforeCallingTheServer()
        {
            var api = new SecurityManagementAPI();
            // Both calls fail on argument checks alone. An empty label name gives
            // ArgumentNullException, and an item name not known as a security label item gives
            // ArgumentException quoting that name.
            Assert.Throws<ArgumentNullException>(() => api.AddSecurityLabel("", Guid.Empty, null, Guid.Empty, null));
            var error = Assert.Throws<ArgumentException>(() => api.SetSecurityLabelItem("K2", "Colour", 1));
            Assert.Equal("'Colour' is not a security label item.", error.Message);
        }
    }
}
