/*
 * Checks that an asynchronous command ends even when the device's completion event reaches the
 * handler before the pending reply to the send does. A fake transport raises the Progress event on
 * a separate thread and joins that thread inside SendCommand, so the dispatcher's subscriber gets
 * the event first. Only after that does SendCommand return EXE_PENDING. The handler subscribes to
 * Progress, and the test waits for its progress callback to run.
 */
using System;
using System.Threading;
using Peldador.Gen2.Core;
using Peldador.Gen2.Core.Interfaces;
using Peldador.Gen2.Protocol;
using Xunit;

public class AsyncCommandsHandlerTests
{
    private enum Cmd { Start }

    private enum Evt { Progress }

    private class Handler : AsyncCommandsHandler<Cmd, Evt>
    {
        public Handler(IDispatcher<Cmd, Evt> dispatcher) : base(dispatcher) { }
        protected override void SubscribeToDispatcherAsyncCommandEvent() { m_dispatcher.SubscribeToEvent(Evt.Progress, this); }
        /// <summary>
        /// Reports every event it parses as a successful command at 100 percent, so a single
        /// Progress event is enough to finish the command.
        /// </summary>
        protected override void ParseDeviceEvent(DeviceEvent<Evt> deviceEvent, out ProtocolReturnValue result, out int executionPercentage)
        {
            result = ProtocolReturnValue.SUCCESS;
            executionPercentage = 100;
        }
    }

    // The device answers "pending" and sends its completion event from its own thread before the
    // reply reaches the sender.
    private class Transport : ITransportLayer<Cmd, Evt>
    {
        private ITransportSubscriber<Cmd, Evt> m_subscriber;
        public event EventHandler CommandResultSendError;
        public event EventHandler MessageReadingError;
        public void Subscribe(ITransportSubscriber<Cmd, Evt> subscriber) { m_subscriber = subscriber; }
        public void Unsubscribe() { m_subscriber = null; }
        public void SendEvent(DeviceEvent<Evt> ev) { }
        public CommandResult<Cmd> SendCommand(CommandRequest<Cmd> cmd)
        {
            // Joining before the return fixes the order: the subscriber has handled the event
            // before the pending result is even built.
            var device = new Thread(() => m_subscriber.NotifyEvent(new DeviceEvent<Evt>(Evt.Progress)));
            device.Start();
            device.Join();
            return new CommandResult<Cmd>(cmd.CommandType, ProtocolReturnValue.EXE_PENDING, 1);
        }
    }

    [Fact]
    public void CompletionEventArrivingBeforeThePendingReplyEndsTheCommand()
    {
        var dispatcher = new Dispatcher<Cmd, Evt>(new Transport());
        dispatcher.OpenCommunicationChannel();
        using (var handler = new Handler(dispatcher))
        {
            var progressed = new ManualResetEventSlim();
            handler.SendAsyncCommand(new CommandRequest<Cmd>(Cmd.Start), percentage => progressed.Set());
            // Fails the test if the progress callback has not run within two seconds.
            Assert.True(progressed.Wait(2000));
        }
    }
}
