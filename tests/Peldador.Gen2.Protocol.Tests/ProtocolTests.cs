/*
 * Tests for the generic protocol serializers and the `Protocol` registry. Typed serializers write
 * each message as JSON with numeric enum values and no type-name field, and read it back into the
 * same typed message. A `RootSerializer` over the base `Message` reads only the shared header, so
 * an incoming message can be classified before its typed serializer is chosen. `Protocol` keeps
 * one request and one result serializer per command kind, one serializer per event kind, and a
 * single base event serializer.
 */
using System;
using System.Collections.Generic;
using Peldador.Gen2.Protocol;
using Xunit;

namespace Peldador.Gen2.Protocol.Tests
{
    /// <summary>
    /// `Reset` is the second member, so its value is 1; that is the `CommandType` the JSON
    /// assertions expect.
    /// </summary>
    internal enum Cmd { Ping, Reset }

    internal enum Evt { Battery, Docked }

    public class ProtocolTests
    {
        [Fact]
        public void ResultIsWrittenUnderTheDeviceNamesAndReadBack()
        {
            var serializer = new CommandResultSerializer<Cmd>();
            // The result carries the command kind, a return value and the message id 7, which must
            // all appear in the written JSON.
            string json = serializer.Write(new CommandResult<Cmd>(Cmd.Reset, ProtocolReturnValue.HW_ERROR, 7));

            // The output holds no serializer type-name metadata, only the message's own fields.
            Assert.DoesNotContain("__type", json);
            // Type 2 is what `MessageType.CommandResult` is written as, and `HW_ERROR` is written
            // as 8, as the next assertions require.
            Assert.Contains("\"Type\":2", json);
            Assert.Contains("\"Id\":7", json);
            Assert.Contains("\"CommandType\":1", json);
            Assert.Contains("\"ReturnValue\":8", json);

            CommandResult<Cmd> read = serializer.Read(json);
            Assert.Equal(MessageType.CommandResult, read.Type);
            Assert.Equal(7, read.Id);
            Assert.Equal(Cmd.Reset, read.CommandType);
            Assert.Equal(ProtocolReturnValue.HW_ERROR, read.ReturnValue);
        }

        [Fact]
        public void RootReaderTellsIncomingMessagesApart()
        {
            // The root serializer is typed on the base `Message`, so reading fills only the header
            // fields that every message shares.
            var root = new RootSerializer<Message>(typeof(Message));
            string request = new CommandRequestSerializer<Cmd>().Write(new CommandRequest<Cmd>(Cmd.Reset));
            string ev = new DeviceEventSerializer<Evt>().Write(new DeviceEvent<Evt>(Evt.Docked));

            Message first = root.Read(request);
            Assert.Equal(MessageType.CommandRequest, first.Type);
            // A request built without an id reads back with `Id` 0.
            Assert.Equal(0, first.Id);
            Assert.Equal(MessageType.Event, root.Read(ev).Type);

            // The same text read again through the typed serializers still yields the command and
            // event kinds that the root reader ignored.
            Assert.Equal(Cmd.Reset, new CommandRequestSerializer<Cmd>().Read(request).CommandType);
            Assert.Equal(Evt.Docked, new DeviceEventSerializer<Evt>().Read(ev).EventType);
        }

        [Fact]
        public void RegistryKeepsOneSerializerPerKind()
        {
            var protocol = new Protocol<Cmd, Evt>();
            var request = new CommandRequestSerializer<Cmd>();
            var result = new CommandResultSerializer<Cmd>();
            protocol.RegisterCommandRequestSerializer(Cmd.Ping, request);
            protocol.RegisterCommandResultSerializer(Cmd.Ping, result);

            Assert.Same(request, protocol.GetCommandRequestSerializer(Cmd.Ping));
            Assert.Same(result, protocol.GetCommandResultSerializer(Cmd.Ping));
            // A second registration for a command kind that already has a request serializer
            // throws `ArgumentException` rather than replacing it.
            Assert.Throws<ArgumentException>(() => protocol.RegisterCommandRequestSerializer(Cmd.Ping, request));
            // Asking for an event kind that was never registered throws `KeyNotFoundException`,
            // not null.
            Assert.Throws<KeyNotFoundException>(() => protocol.GetEventSerializer(Evt.Battery));

            var second = new DeviceEventSerializer<Evt>();
            // The base event serializer is a single slot, so unlike the per-kind tables a second
            // registration replaces the first without throwing.
            protocol.RegisterBaseEventSerializer(new DeviceEventSerializer<Evt>());
            protocol.RegisterBaseEventSerializer(second);
            Assert.Same(second, protocol.GetBaseEventSerializer());
        }
    }
}
