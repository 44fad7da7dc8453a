/*
 * Routes traffic between a transport layer and in-process subscribers. Outgoing commands and
 * events pass through SendCommand and SendEvent, which translate transport failures and bad return
 * codes into DeviceConnectionException or DeviceCommunicationException and raise the SendError,
 * ReceiveError or ProtocolError events. Incoming commands and events arrive from the transport,
 * once OpenCommunicationChannel has registered this object, through NotifyCommand and NotifyEvent.
 * These look up handlers in two tables: one subscriber per command type and a list of subscribers
 * per event type. Only the event table is guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Peldador.Gen2.Core.Exceptions;
using Peldador.Gen2.Core.Interfaces;
using Peldador.Gen2.Protocol;
using log4net;

namespace Peldador.Gen2.Core
{
    /// <typeparam name="TCommandType">Type of the command</typeparam>
    /// <typeparam name="TEventType">Type of the event</typeparam>
    internal class Dispatcher<TCommandType, TEventType> : IDispatcher<TCommandType, TEventType>, ITransportSubscriber<TCommandType, TEventType>, ILinkUpdater
    {
        #region Private Attributes

        private ITransportLayer<TCommandType, TEventType> m_transport;
        /// <summary>
        /// Holds exactly one handler per command type; SubscribeToCommand rejects a second one, and
        /// it is read and written without locking.
        /// </summary>
        private readonly IDictionary<TCommandType, IDispatcherSubscriber<TCommandType, TEventType>>
            m_commandsSubscribers;

        /// <summary>
        /// Maps each event type to every subscriber registered for it, in registration order; a
        /// subscriber added twice appears twice and is notified twice.
        /// </summary>
        private readonly IDictionary<TEventType, List<IDispatcherSubscriber<TCommandType, TEventType>>>
            m_eventsSubscribers;

        /// <summary>
        /// Guards all reads and writes of m_eventsSubscribers, since subscription changes and
        /// incoming events can happen on different threads.
        /// </summary>
        private readonly Object m_eventsSubscribersLock;

        #endregion

        #region Event Handlers

        public event EventHandler SendError;
        public event EventHandler ReceiveError;
        public event EventHandler ProtocolError;

        #endregion

        #region Constructors

        /// <exception cref="ArgumentNullException">A parameter is null </exception>
        internal Dispatcher(ITransportLayer<TCommandType, TEventType> transport)
        {
            if (transport == null)
            {
                throw new ArgumentNullException("transport", "Transport cannot be null");
            }

            m_transport = transport;
            m_commandsSubscribers = new Dictionary<TCommandType, IDispatcherSubscriber<TCommandType, TEventType>>();
            m_eventsSubscribers = new Dictionary<TEventType, List<IDispatcherSubscriber<TCommandType, TEventType>>>();
            m_eventsSubscribersLock = new Object();
        }

        #endregion

        #region IDispatcher Methods

        public void OpenCommunicationChannel()
        {
            m_transport.MessageReadingError += OnMessageReadingError;
            // Incoming messages reach NotifyCommand and NotifyEvent only after this registration,
            // so subscriptions made earlier are not lost; calling this method twice attaches the
            // error handler twice.
            m_transport.Subscribe(this);
        }

        public void CloseCommunicationChannel()
        {
            // Detaches in the reverse order of OpenCommunicationChannel.
            m_transport.Unsubscribe();
            m_transport.MessageReadingError -= OnMessageReadingError;
        }

        
        /// <exception cref="DeviceCommunicationException">Transport returned unexpected value</exception>
        /// <exception cref="DeviceConnectionException">Hardware returned hardware error or connection error</exception>
        public CommandResult<TCommandType> SendCommand(CommandRequest<TCommandType> cmd)
        {
            try
            {
                if (cmd == null)
                {
                    throw new ArgumentNullException("cmd", "CommandRequest cannot be null");
                }

                // Exceptions thrown from here on, including the ones raised inside this try block,
                // fall through the catch clauses below in order. For example, a null cmd raises
                // ArgumentNullException, which reaches the last clause, raises SendError and is
                // wrapped as "Connection error".
                CommandResult<TCommandType> cmdResult = m_transport.SendCommand(cmd);
                // A null result would throw NullReferenceException here, which the general catch
                // also turns into a DeviceConnectionException.
                if (cmdResult.ReturnValue == ProtocolReturnValue.HW_ERROR)
                {
                    throw new HardwareErrorException("Hardware error", true);
                }

                // EXE_PENDING counts as accepted. The caller gets the result back and must
                // deal with completion itself.
                if (cmdResult.ReturnValue != ProtocolReturnValue.SUCCESS &&
                    cmdResult.ReturnValue != ProtocolReturnValue.EXE_PENDING)
                {
                    // Any return value other than SUCCESS, EXE_PENDING or HW_ERROR ends up here;
                    // for example BUSY is mapped through AsReturnValue and then caught by the
                    // DeviceCommunicationException clause, which raises ReceiveError.
                    throw new DeviceCommunicationException(cmdResult.ReturnValue.AsReturnValue(),
                        String.Format("Unexpected return value {0} to the command {1}",
                            cmdResult.ReturnValue, cmdResult.CommandType), true);
                }

                return cmdResult;

            }
            catch (ProtocolException e)
            {
                if(ProtocolError != null)
                {
                    ProtocolError(this, EventArgs.Empty);
                }

                // The protocol exception is kept as the inner exception, so callers only need to
                // catch DeviceConnectionException.
                throw new DeviceConnectionException("Protocol error", e, true);
            }
            catch (DeviceCommunicationException)
            {
                if (ReceiveError != null)
                {
                    ReceiveError(this, EventArgs.Empty);
                }
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
            catch (DeviceConnectionException)
            {
                if (SendError != null)
                {
                    SendError(this, EventArgs.Empty);
                }
               // Connection exceptions from the transport are passed through unchanged after
               // SendError is raised.
               throw;
            }
            catch (HardwareErrorException e)
            {
                // The HardwareErrorException is to be handled on the
                // level of API instead of user application
                // We thus convert the HardwareErrorException 
                // to DeviceConnectionException
                throw new DeviceConnectionException(e.Message, e, true);
            }
            catch (Exception e)
            {
                if (SendError != null)
                {
                    SendError(this, EventArgs.Empty);
                }

                // This wraps every other exception, so callers of SendCommand see only
                // DeviceConnectionException or DeviceCommunicationException.
                throw new DeviceConnectionException("Connection error", e, true);
            }

        }

        /// <exception cref="DeviceConnectionException">Cannot connect to device</exception>
        public void SendEvent(DeviceEvent<TEventType> deviceEvent)
        {
            try
            {
                if (deviceEvent == null)
                {
                    throw new ArgumentNullException("deviceEvent", "DeviceEvent cannot be null");
                }

                // As in SendCommand, a null argument ends up in the general catch and is reported
                // as a connection error with SendError raised.
                m_transport.SendEvent(deviceEvent);
            }
            catch (DeviceConnectionException)
            {
                if (SendError != null)
                {
                    SendError(this, EventArgs.Empty);
                }

                throw;
            }
            catch (Exception e)
            {
                if (SendError != null)
                {
                    SendError(this, EventArgs.Empty);
                }

                throw new DeviceConnectionException("Connection error", e, true);
            }
        }

        /// <exception cref="ArgumentNullException">A parameter is null</exception>
        /// <exception cref="InvalidOperationException">The subscriber for command already exists</exception>
        public void SubscribeToCommand(TCommandType cmdType,
            IDispatcherSubscriber<TCommandType, TEventType> subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException("subscriber", "Subscriber cannot be null");
            }

            // A command type can have only one subscriber, because NotifyCommand must return a
            // single CommandResult.
            if (m_commandsSubscribers.ContainsKey(cmdType))
            {
                throw new InvalidOperationException(String.Format("Subscriber already present for command {0}",
                    cmdType));
            }

            m_commandsSubscribers.Add(cmdType, subscriber);
        }


        /// <exception cref="ArgumentNullException">A parameter is null</exception>
        public void SubscribeToEvent(TEventType eventType,
            IDispatcherSubscriber<TCommandType, TEventType>
                subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException("subscriber", "Subscriber cannot be null");
            }

            // No duplicate check is made, so the same subscriber registered twice for one event
            // type receives that event twice.
            lock (m_eventsSubscribersLock)
            {
                if (m_eventsSubscribers.ContainsKey(eventType))
                {
                    m_eventsSubscribers[eventType].Add(subscriber);
                }
                else
                {
                    m_eventsSubscribers.Add(eventType, new List<IDispatcherSubscriber<TCommandType, TEventType>> { subscriber });
                }
            }
        }

        /// <exception cref="ArgumentNullException">A parameter is null</exception>
        public void UnsubscribeFromEvents(IDispatcherSubscriber<TCommandType, TEventType> subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException("subscriber", "Subscriber cannot be null");
            }

            lock (m_eventsSubscribersLock)
            {
                // Only the lists are changed, not the dictionary, so the key enumeration stays
                // valid. List.Remove drops only the first occurrence, and emptied lists stay in
                // the table.
                foreach (TEventType eventType in m_eventsSubscribers.Keys)
                {
                    m_eventsSubscribers[eventType].Remove(subscriber);
                }
            }
        }

        #endregion


        #region ITransportSubscriber Methods

        /// <exception cref="ArgumentNullException">The request is null</exception>
        /// <exception cref="InvalidOperationException">No subscriber found for the specified command</exception>
        public CommandResult<TCommandType> NotifyCommand(CommandRequest<TCommandType> request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request", "CommandRequest cannot be null");
            }

            IDispatcherSubscriber<TCommandType, TEventType> subscriber;
            // No lock is taken here, so command subscriptions should be complete before the
            // channel is opened.
            if (m_commandsSubscribers.TryGetValue(request.CommandType, out subscriber))
            {
                return subscriber.ExecuteCommand(request);
            }
            else
            {
                throw new InvalidOperationException(String.Format("Subscriber for command {0} not found",
                    request.CommandType));
            }
        }

        public void NotifyEvent(DeviceEvent<TEventType> deviceEvent)
        {
            // The transport hands over a null event to mean an unreadable message, so it is
            // reported as a protocol error rather than thrown.
            if (deviceEvent == null)
            {
                if (ProtocolError != null)
                {
                    ProtocolError(this, EventArgs.Empty);
                }
                return;
            }

            List<IDispatcherSubscriber<TCommandType, TEventType>> subscribers = null;
            lock (m_eventsSubscribersLock)
            {
                m_eventsSubscribers.TryGetValue(deviceEvent.EventType, out subscribers);
                // An event type whose list was emptied by UnsubscribeFromEvents is found here as
                // an empty list. In that case nothing is delivered and no "not found" error is
                // logged.
                if (subscribers != null)
                {
                    // Use a copy in order to allow a subscriber to unsubscribe itself
                    // in the event handling function
                    subscribers = new List<IDispatcherSubscriber<TCommandType, TEventType>>(subscribers);
                }
            }

            // Handlers run outside the lock, so a slow handler does not block subscription
            // changes.
            if (subscribers != null)
            {
                try
                {
                    foreach (IDispatcherSubscriber<TCommandType, TEventType> subscriber in subscribers)
                    {
                        // If one handler throws a ProtocolException, delivery stops and the
                        // remaining subscribers in the copy do not receive this event. Other
                        // exception types propagate back to the transport.
                        subscriber.HandleEvent(deviceEvent);
                    }
                }
                catch (ProtocolException e)
                {
                    m_log.Error(String.Format("Error while handling device event {0}", deviceEvent.EventType), e);
                    if (ProtocolError != null)
                    {
                        ProtocolError(this, EventArgs.Empty);
                    }
                }
            }
            else
            {
                m_log.Error(String.Format("Subscribers for event {0} not found", deviceEvent.EventType));
                if (ProtocolError != null)
                {
                    ProtocolError(this, EventArgs.Empty);
                }
            }
        }

        #endregion


        #region Event Handlers' Implementation

        /// <summary>
        /// Reading failures reported by the transport are passed on as ProtocolError, the same
        /// signal used for bad or unhandled incoming events.
        /// </summary>
        private void OnMessageReadingError(object sender, EventArgs e)
        {
            if(ProtocolError != null)
            {
                ProtocolError(this, EventArgs.Empty);
            }
        }

        #endregion


        #region Abstract Methods' Implementation

        #region ILinkUpdater

        /// <summary>
        /// Requires the transport to also implement ILinkUpdater; otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        void ILinkUpdater.UpdateLink(ILinkLayer link)
        {
            ((ILinkUpdater)m_transport).UpdateLink(link);
        }

        #endregion

        #endregion

        #region private
        /// <summary>
        /// The logger is static and shared by every generic instantiation of the class.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
