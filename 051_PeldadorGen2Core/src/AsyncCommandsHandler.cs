/*
 * Turns a device command that first replies EXE_PENDING into a blocking call. SendAsyncCommand
 * sends the command through the dispatcher, then waits on an auto-reset event that HandleEvent
 * sets each time the dispatcher delivers a progress event. Both methods share m_commandResult and
 * m_notifyExecutionProgress, but each holds its own lock. HandleEvent parses the event into the
 * shared result and passes the percentage to the caller's callback on a thread-pool task. Every
 * outcome except a pending reply that ends in SUCCESS raises AsyncCommandError and throws, and
 * synchronous execution always throws.
 */
using log4net;
using Peldador.Gen2.Core.Exceptions;
using Peldador.Gen2.Core.Interfaces;
using Peldador.Gen2.Protocol;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Peldador.Gen2.Core
{
    //It handles the asynchronous commands sent to a specific device, it allows only one async command at a time.
    internal abstract class AsyncCommandsHandler<TCommandType, TEventType> : IAsyncCommandsHandler<TCommandType>, IDispatcherSubscriber<TCommandType, TEventType>, IDisposable
    {
        private object m_sendCommandLock;
        private object m_handleEventLock;
        private AutoResetEvent m_autoResetEventForPendingCommand;
        private ProtocolReturnValue m_commandResult;
        private Action<int> m_notifyExecutionProgress;
        
        protected IDispatcher<TCommandType, TEventType> m_dispatcher;

        /// <summary>
        /// Maximum gap in ms between consecutive progress events, not a limit on the whole command:
        /// a command sending an event every 1500 ms can run indefinitely.
        /// </summary>
        private const int EXECUTION_PROGRESS_EVENTS_TIMEOUT = 2000;

        /// <summary>
        /// Raised just before each exception for a rejected, failed or timed-out command, but not
        /// for null-argument or disposed errors.
        /// </summary>
        public event EventHandler AsyncCommandError;

        protected abstract void SubscribeToDispatcherAsyncCommandEvent();
        /// <summary>
        /// Implementations set result to the device's return value and executionPercentage to its
        /// progress; HandleEvent stores result directly into m_commandResult.
        /// </summary>
        protected abstract void ParseDeviceEvent(DeviceEvent<TEventType> deviceEvent, out ProtocolReturnValue result, out int executionPercentage);

        protected AsyncCommandsHandler(IDispatcher<TCommandType, TEventType> dispatcher)
        {
            if(dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher", "Dispatcher cannot be null");
            }

            m_dispatcher = dispatcher;
            SubscribeToDispatcherAsyncCommandEvent();

            m_sendCommandLock = new object();
            m_handleEventLock = new object();
            m_autoResetEventForPendingCommand = new AutoResetEvent(false);
        }

        public void SendAsyncCommand(CommandRequest<TCommandType> command, Action<int> notifyExecutionProgress)
        {
            if (m_disposedValue)
                throw new ObjectDisposedException("AsyncCommandsHandler", "Cannot access a disposed object");
            if (command == null)
                throw new ArgumentNullException("command", "Command cannot be null");
            if (notifyExecutionProgress == null)
                throw new ArgumentNullException("notifyExecutionProgress", "NotifyExecutionProgress callback cannot be null");

            // Serialises senders so only one command is outstanding; HandleEvent uses a separate
            // lock, so events can still be processed while a sender blocks inside this one.
            lock (m_sendCommandLock)
            {
                m_notifyExecutionProgress = notifyExecutionProgress;
                // Clears any signal left by an earlier event, so the first WaitOne below waits for
                // an event that arrives after this reset.
                m_autoResetEventForPendingCommand.Reset();

                CommandResult<TCommandType> result = m_dispatcher.SendCommand(command);
                CommandResult<TCommandType> cmdResult;
                cmdResult = result;

                if (cmdResult.ReturnValue == ProtocolReturnValue.EXE_PENDING)
                {
                    //Lets wait until the command finishes or an error occurs
                    bool eventReceived;
                    var pendingCommandReturnValue = m_commandResult;

                    //Events have to be received, otherwise report a TimeoutException
                    do
                    {
                        // Each wake-up re-reads the shared result; an event still reporting
                        // EXE_PENDING starts another 2000 ms window. Several events between waits
                        // leave a single signal, but the latest stored value is what gets read.
                        eventReceived = m_autoResetEventForPendingCommand.WaitOne(EXECUTION_PROGRESS_EVENTS_TIMEOUT);
                        pendingCommandReturnValue = m_commandResult;
                    }
                    while (eventReceived && pendingCommandReturnValue == ProtocolReturnValue.EXE_PENDING);

                    //If no event is received within the timeout, report that an unknown Exception has to be handled (as TimeoutException)
                    if (!eventReceived)
                    {
                        AsyncCommandError?.Invoke(this, EventArgs.Empty);
                        throw new TimeoutException(string.Format("Execution progress event not received within the expected time: {0} ms", EXECUTION_PROGRESS_EVENTS_TIMEOUT));
                    }

                    //If the event corresponds to an error during the command execution, report it to the client
                    if (pendingCommandReturnValue != ProtocolReturnValue.SUCCESS)
                    {
                        // A final event whose value is neither EXE_PENDING nor SUCCESS ends the
                        // wait and is reported with the command type.
                        AsyncCommandError?.Invoke(this, EventArgs.Empty);
                        //Unexpected return value from the device
                        throw new DeviceCommunicationException(pendingCommandReturnValue.AsReturnValue(), string.Format("Unexpected return value {0} during the execution of the command {1}", pendingCommandReturnValue, cmdResult.CommandType), true);
                    }
                }
                else
                {
                    // Any immediate reply other than EXE_PENDING, including SUCCESS, is treated as
                    // an error by this handler.
                    AsyncCommandError?.Invoke(this, EventArgs.Empty);

                    //Unexpected return value from the device
                    throw new DeviceCommunicationException(cmdResult.ReturnValue.AsReturnValue(), string.Format("Unexpected return value {0} to the command {1}", cmdResult.ReturnValue, cmdResult.CommandType), true);
                }
            }
        }
        private readonly static ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void HandleEvent(DeviceEvent<TEventType> deviceEvent)
        {
            if (deviceEvent == null)
                throw new ArgumentNullException("deviceEvent", "DeviceEvent cannot be null");

            lock (m_handleEventLock)
            {
                int executionPercentage;

                // Writes the parsed value into the field that SendAsyncCommand polls, before the
                // Set below wakes it.
                ParseDeviceEvent(deviceEvent, out m_commandResult, out executionPercentage);

                m_log.Info(string.Format("Async command execution progress event received. Return value: {0} - execution percentage: {1}%", m_commandResult, executionPercentage));

                //No need to wait until this event is processed by the client. It has to be risen in a separate thread.
                Task.Factory.StartNew(() =>
                {
                    // Runs on the default scheduler so a slow callback neither holds
                    // m_handleEventLock nor delays the Set; callbacks for successive events may
                    // run in any order.
                    m_notifyExecutionProgress(executionPercentage);

                }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);

                // Set follows the store of the result, so the woken waiter reads this event's
                // value.
                m_autoResetEventForPendingCommand.Set();
            }
        }

        #region Sync commands are not allowed in this AsyncCommandsHandler
        /// <summary>
        /// Always throws: this handler only accepts commands sent through SendAsyncCommand.
        /// </summary>
        public CommandResult<TCommandType> ExecuteCommand(CommandRequest<TCommandType> cmd)
        {
            throw new NotSupportedException("Sync commands are not allowed in this AsyncCommandsHandler");
        }
        #endregion

        #region IDisposable Support
        private bool m_disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposedValue)
            {
                if (disposing)
                {
                    m_autoResetEventForPendingCommand.Dispose();
                    // Unsubscribing stops the dispatcher from calling HandleEvent, which would
                    // otherwise Set the event just disposed.
                    m_dispatcher.UnsubscribeFromEvents(this);
                }

                // The flag turns repeated Dispose calls into no-ops and makes SendAsyncCommand
                // throw ObjectDisposedException.
                m_disposedValue = true;
                m_log.Info("AsyncCommandsHandler disposed");
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
