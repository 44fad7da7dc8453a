/*
 * Runs the shared connection lifecycle for a device model: it drives the model's protocol steps
 * through a locked state machine and reports failures as events. Connect moves the state from Idle
 * through FwConnected, APIOk, NoErrors and StatusReady to Connected, calling the abstract steps in
 * a fixed order. If a step throws, the stage reached tells the catch blocks how much to undo
 * before returning to Idle. Disconnect, Reset and several error handlers move a Connected device
 * back to Idle. State changes after construction share one reentrant monitor, and a one-shot timer
 * that is rearmed on every link send issues keep-alive requests while connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Peldador.Gen2.Core.Exceptions;
using Peldador.Gen2.Core.Interfaces;
using Peldador.Gen2.Core.EventArgTypes;
using Peldador.Gen2.Protocol;

namespace Peldador.Gen2.Core
{
    ///
    /// <summary>
    /// Base C# class that must be inherited by each device in order to provide a .NET interface to the external world.
    /// </summary>
    /// <typeparam name="TCommandType">the enum type for the commands related to that particular device model</typeparam>
    /// <typeparam name="TEventType">the enum type for the events for that particular device model</typeparam>
    /// <typeparam name="TErrorTypeFromDevice">the enum type for the device hardware errors reported in the events</typeparam>
    /// <typeparam name="TErrorTypeToApp">the enum type for the device hardware errors reported to the application</typeparam>
    internal abstract class Device<TCommandType, TEventType, TErrorTypeFromDevice, TErrorTypeToApp> : IDevice, IDeviceConnectionHandler<TErrorTypeToApp>, IFeaturesCollection, ILinkUpdater, IDisposable
    {
        #region Members

        /// <summary>
        /// Logger named after the declaring type; it records state transitions and errors that are
        /// caught and not rethrown.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        bool m_disposedValue; //ensures the Dispose pattern implementation does not get executed more than once.

        #region Variables initialized through the constructor

        protected IProtocol<TCommandType, TEventType> m_protocol;
        protected IDispatcher<TCommandType, TEventType> m_dispatcher;
        protected IAsyncCommandsHandler<TCommandType> m_asyncCommandsHandler;
        protected IHardwareErrorsHandler<TErrorTypeFromDevice> m_hardwareErrorsHandler;
        /// <summary>
        /// Source of the DataSent notifications that rearm the keep-alive timer;
        /// ILinkUpdater.UpdateLink replaces it and moves that subscription to the new link.
        /// </summary>
        protected ILinkLayer m_link;

        protected TransportParameters m_transportParameters;
        protected ISDKSettings m_sdkSettings;

        #endregion

        /// <summary>
        /// Delay in milliseconds for the one-shot keep-alive timer; ConnectDevice arms the timer
        /// with it after NegotiateSafetyTimeout, and OnDataSent rearms it on every send.
        /// </summary>
        protected int m_safetyTimeout;
        /// <summary>
        /// Holds the value returned by CheckAPIVersion; InitializeStatus and the connection failure
        /// paths that pass through APIOk set it back to 0.
        /// </summary>
        protected int m_apiVersion;
        protected SoftwareVersion m_firmwareVersion;
        protected HardwareVersion m_hardwareVersion;

        /// <summary>
        /// Connection state machine. Apart from the constructor, it is read and written only while
        /// holding m_deviceStateTransitionMonitor, so timer, dispatcher and application threads see
        /// transitions one at a time.
        /// </summary>
        private DeviceConnectionState m_currentState;
        /// <summary>
        /// Lock object for every state transition. Monitor is reentrant for the owning thread, and
        /// the nested calls depend on that: Connect holds it while ConnectDevice enters it again,
        /// and Disconnect and Reset hold it while Disconnect(bool) enters it again.
        /// </summary>
        private object m_deviceStateTransitionMonitor;
        /// <summary>
        /// Created stopped and always armed with an infinite period, so it fires at most once per
        /// arming and relies on ConnectDevice or OnDataSent to schedule it again.
        /// </summary>
        private Timer m_keepAliveTimer;

        /// <summary>
        /// Client identifier passed to the successful connect request; it is reused for the
        /// disconnect request and in log messages, and emptied on connection failure and by
        /// InitializeStatus.
        /// </summary>
        private string m_clientId;
        private DeviceModelCode m_modelCode;
        private string m_serialNumber;
        /// <summary>
        /// Filled by SendGetBootloaderVersionRequest during ConnectDevice and set back to null by
        /// InitializeStatus, like the serial number and the hardware and firmware versions.
        /// </summary>
        private SoftwareVersion m_bootloaderVersion;

        /// <summary>
        /// Dictionary collecting feature names and their interface implementations
        /// </summary>
        protected Dictionary<Type, object> m_supportedFeatures;

        /// <summary>
        /// Read-only collection of the supported features' interfaces.
        /// Initialized at the end of InitializeFeatures() in every derived class, after all features are installed.
        /// </summary>
        private ReadOnlyCollection<Type> m_roSupportedFeatures;

        #endregion //Members

        #region Events
        /// <summary>
        /// Most paths invoke these on a thread-pool task, so subscribers run outside the state
        /// lock; OnProtocolError raises ConnectionError synchronously while the lock is still held.
        /// </summary>
        public event EventHandler ConnectionError;
        public event EventHandler CommunicationError;
        public event EventHandler<HardwareErrorEventArgs<TErrorTypeToApp>> HardwareError;
        #endregion

        #region Device-specific steps

        /// <summary>
        /// Steps each device model supplies. ConnectDevice calls them in this order: connect
        /// request, API check, device error check, safety timeout negotiation, model code,
        /// incremental id, hardware, firmware and bootloader versions, then the custom APIOk step.
        /// Connect then calls InitializeFeatures and InitializeProperties.
        /// </summary>
        protected abstract void InitializeCommunicationTimeouts();
        protected abstract void SendConnectRequest(string clientId);
        protected abstract void SendDisconnectRequest(string clientId);
        protected abstract void SendKeepAliveRequest();
        protected abstract int CheckAPIVersion();
        protected abstract void CheckDeviceErrors();
        protected abstract void NegotiateSafetyTimeout();
        protected abstract string SendGetIncrementalIdRequest();
        protected abstract string SendGetModelCodeRequest();
        protected abstract void GetHardwareVersion();
        protected abstract void GetFirmwareVersion();
        protected abstract SoftwareVersion SendGetBootloaderVersionRequest();
        protected abstract void PerformCustomAPIOkConnectionStep();
        protected abstract void PerformCustomDisconnectionStep();
        protected abstract void InitializeFeatures();
        protected abstract void ResetFeatures();
        protected abstract void InitializeProperties();
        protected abstract void ResetProperties();
        protected abstract void RegisterProtocol();
        protected abstract void SendRebootRequest();
        /// <summary>
        /// Receives device hardware errors only while Connected; a model can translate them and
        /// publish them through RaiseHardwareError.
        /// </summary>
        protected abstract void HandleHardwareError(TErrorTypeFromDevice errorTypeFromDevice);

        #endregion //Device-specific steps

        #region Constructor / Dispose

        //Constructor
        protected Device(IProtocol<TCommandType, TEventType> protocol,
                        IDispatcher<TCommandType, TEventType> dispatcher,
                        IAsyncCommandsHandler<TCommandType> asyncCommandsHandler,
                        IHardwareErrorsHandler<TErrorTypeFromDevice> hwErrorsHandler,
                        ILinkLayer link,
                        DeviceModelCode modelCode,
                        TransportParameters transportParameters,
                        ISDKSettings sdkSettings)
        {
            // Every argument is validated before any event subscription, so a rejected argument
            // leaves no handler attached to the objects passed in.
            if (protocol == null)
            {
                throw new ArgumentNullException("protocol", "Protocol cannot be null");
            }

            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher", "Dispatcher cannot be null");
            }

            if (asyncCommandsHandler == null)
            {
                throw new ArgumentNullException("asyncCommandsHandler", "Async commands handler cannot be null");
            }

            if (hwErrorsHandler == null)
            {
                throw new ArgumentNullException("hwErrorsHandler", "Hardware errors handler cannot be null");
            }

            if (link == null)
            {
                throw new ArgumentNullException("link", "Link cannot be null");
            }

            if (modelCode == DeviceModelCode.None)
            {
                throw new ArgumentException(string.Format("Model code cannot be {0}", DeviceModelCode.None), "modelCode");
            }

            if (transportParameters == null)
            {
                throw new ArgumentNullException("transportParameters", "Transport parameters cannot be null");
            }

            if (sdkSettings == null)
            {
                throw new ArgumentNullException("sdkSettings", "SDK settings cannot be null");
            }

            //Initialization

            m_protocol = protocol;
            // Dispatcher, async command and hardware error notifications all go to handlers that
            // take the state lock; Dispose removes each of these subscriptions.
            m_dispatcher = dispatcher;
            m_dispatcher.SendError += this.OnSendError;
            m_dispatcher.ReceiveError += this.OnReceiveError;
            m_dispatcher.ProtocolError += this.OnProtocolError;

            m_asyncCommandsHandler = asyncCommandsHandler;
            m_asyncCommandsHandler.AsyncCommandError += this.OnAsyncCommandError;

            m_hardwareErrorsHandler = hwErrorsHandler;
            m_hardwareErrorsHandler.HardwareErrorOccurred += this.OnHardwareErrorOccurred;

            m_link = link;
            // Every send on the link pushes the keep-alive deadline back, so a keep-alive fires
            // only after m_safetyTimeout milliseconds without outgoing data.
            m_link.DataSent += this.OnDataSent;

            m_modelCode = modelCode;

            m_transportParameters = transportParameters;
            m_sdkSettings = sdkSettings;

            //Finite state machine


            m_deviceStateTransitionMonitor = new Object();

            // Idle is the only state from which Connect and ConnectDevice accept a connection
            // attempt.
            m_currentState = DeviceConnectionState.Idle; //The initial state for the FSM
            m_log.Info(string.Format("Initial device state: {0}", m_currentState));

            //Keep-alive timer.
            m_keepAliveTimer = new Timer(OnKeepAliveTimerElapsed, null, Timeout.Infinite, Timeout.Infinite);

            //Supported Features collection
            m_supportedFeatures = new Dictionary<Type, object>();

            // Both are virtual calls made from the base constructor, so the derived overrides of
            // InitializeCommunicationTimeouts and RegisterProtocol run before the derived
            // constructor body. They can rely only on derived field initializers and on the fields
            // assigned above.
            InitializeStatus();
            RegisterProtocol();
        }

        /// <summary>
        /// Runs on a thread-pool thread when the keep-alive deadline passes. Under the state lock
        /// it sends a keep-alive only if the device is Connected; in any other state the tick is
        /// ignored and the timer stays unarmed until the next send or connection.
        /// </summary>
        private void OnKeepAliveTimerElapsed(object state)
        {
            Monitor.Enter(m_deviceStateTransitionMonitor);

            try
            {
                if (m_currentState == DeviceConnectionState.Connected)
                {
                    try
                    {
                        SendKeepAliveRequest();
                    }
                    catch (DeviceCommunicationException dce)
                    {
                        m_log.Error("Error while sending KeepAlive command", dce);

                        // A communication failure here counts as a lost connection. The public
                        // Disconnect re-enters the lock, attempts a disconnect request, resets
                        // properties and features, and returns the state to Idle.
                        Disconnect();

                        // Raised on a separate task so the subscriber does not run inside the lock
                        // held by this timer callback.
                        Task.Factory.StartNew(() =>
                        {
                            if (ConnectionError != null)
                            {
                                ConnectionError(this, EventArgs.Empty);
                            }
                        }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
                    }
                    catch (DeviceConnectionException dc_ex)
                    {
                        // A connection-level failure is only logged: the state stays Connected and
                        // nothing here rearms the timer.
                        m_log.Error("Error while sending KeepAlive command", dc_ex);
                    }
                }
            }
            finally
            {
                Monitor.Exit(m_deviceStateTransitionMonitor);
            }
        }

        /// <summary>
        /// Rearms the one-shot timer for m_safetyTimeout milliseconds from now. It takes no lock
        /// and also runs when the device is not Connected, in which case the later tick is
        /// discarded by the state check.
        /// </summary>
        private void OnDataSent(object sender, EventArgs e)
        {
            m_keepAliveTimer.Change(m_safetyTimeout, Timeout.Infinite);
        }

        /// <summary>
        /// A failed send while Connected drops the connection locally: Reset tears it down without
        /// a disconnect request, and ConnectionError is then raised on a separate task. In any
        /// other state the notification is ignored.
        /// </summary>
        private void OnSendError(object sender, EventArgs e)
        {
            Monitor.Enter(m_deviceStateTransitionMonitor);

            try
            {
                if (m_currentState == DeviceConnectionState.Connected)
                {
                    Reset();

                    Task.Factory.StartNew(() =>
                    {
                        if (ConnectionError != null)
                        {
                            ConnectionError(this, EventArgs.Empty);
                        }
                    }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
                }
            }
            finally
            {
                Monitor.Exit(m_deviceStateTransitionMonitor);
            }
        }

        /// <summary>
        /// Receive errors do not change state; while Connected they are only reported through
        /// CommunicationError, which is raised on a separate task.
        /// </summary>
        private void OnReceiveError(object sender, EventArgs e)
        {
            Monitor.Enter(m_deviceStateTransitionMonitor);

            try
            {
                if (m_currentState == DeviceConnectionState.Connected)
                {
                    Task.Factory.StartNew(() =>
                        {
                            if (CommunicationError != null)
                            {
                                CommunicationError(this, EventArgs.Empty);
                            }
                        }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
                }
            }
            finally
            {
                Monitor.Exit(m_deviceStateTransitionMonitor);
            }
        }

        /// <summary>
        /// Handled like a send error: while Connected, the device is reset to Idle without a
        /// disconnect request and ConnectionError is raised asynchronously.
        /// </summary>
        private void OnAsyncCommandError(object sender, EventArgs e)
        {
            Monitor.Enter(m_deviceStateTransitionMonitor);

            try
            {
                if (m_currentState == DeviceConnectionState.Connected)
                {
                    Reset();

                    Task.Factory.StartNew(() =>
                    {
                        if (ConnectionError != null)
                        {
                            ConnectionError(this, EventArgs.Empty);
                        }
                    }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
                }
            }
            finally
            {
                Monitor.Exit(m_deviceStateTransitionMonitor);
            }
        }

        /// <summary>
        /// Forwards the device-level error to the model's HandleHardwareError under the state lock,
        /// and only while Connected; errors that arrive during the handshake or after disconnection
        /// are dropped.
        /// </summary>
        private void OnHardwareErrorOccurred(object sender, HardwareErrorEventArgs<TErrorTypeFromDevice> eventArgs)
        {
            Monitor.Enter(m_deviceStateTransitionMonitor);

            try
            {
                if (m_currentState == DeviceConnectionState.Connected)
                {
                    HandleHardwareError(eventArgs.Error);
                }
            }
            finally
            {
                Monitor.Exit(m_deviceStateTransitionMonitor);
            }
        }

        /// <summary>
        /// Returns the values gathered during connection to their defaults and lets the model
        /// restore its communication timeouts. Called by the constructor, by Disconnect(bool), and
        /// by failure cleanup from NoErrors onward.
        /// </summary>
        private void InitializeStatus()
        {
            m_apiVersion = 0;
            m_serialNumber = string.Empty;
            m_hardwareVersion = null;
            m_firmwareVersion = null;
            m_bootloaderVersion = null;
            m_clientId = string.Empty;

            InitializeCommunicationTimeouts();
        }

        /// <summary>
        /// Performs the handshake and advances the state after each step succeeds. If a step
        /// throws, the state stays at the last completed stage and the exception propagates to
        /// Connect, whose catch blocks undo exactly what that stage set up. It ends in StatusReady,
        /// not Connected; Connect makes the final transition.
        /// </summary>
        private void ConnectDevice(string clientId)
        {
            Monitor.Enter(m_deviceStateTransitionMonitor);

            try
            {
                // Same precondition as Connect; a second attempt has to wait until Disconnect,
                // Reset or a failure cleanup returns the state to Idle.
                if (m_currentState != DeviceConnectionState.Idle)
                {
                    throw new InvalidOperationException(string.Format("Invalid device state: {0}", m_currentState));
                }

                //Open the communication channel to the device first
                m_dispatcher.OpenCommunicationChannel();

                //Next try to issue the Connect request
                SendConnectRequest(clientId);

                // Assigned only after the connect request succeeds, so a failure in
                // SendConnectRequest leaves the client id empty and the state Idle.
                m_clientId = clientId;

                //The device is connected
                m_currentState = DeviceConnectionState.FwConnected;
                m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.Idle, m_currentState));
                
                // A DeviceAPIMismatchException from this check leaves the state at FwConnected,
                // the only state in which Connect's mismatch handler cleans up.
                m_apiVersion = CheckAPIVersion();

                //The API has been checked
                m_currentState = DeviceConnectionState.APIOk;
                m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.FwConnected, m_currentState));


                //If the above checks are ok, check if there are errors
                CheckDeviceErrors();

                //If no error have been found, bring the device to the NoErrors state
                m_currentState = DeviceConnectionState.NoErrors;
                m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.APIOk, m_currentState));

                // Failures from here on leave the state at NoErrors, and the cleanup for that
                // state also stops the keep-alive timer armed just below.
                NegotiateSafetyTimeout();

                // Starts the first keep-alive countdown with the negotiated timeout.
                m_keepAliveTimer.Change(m_safetyTimeout, Timeout.Infinite);

                //The specification mentions that these requests should be issued in this case.
                string modelCode = SendGetModelCodeRequest();
                string incrementalId = SendGetIncrementalIdRequest();

                // Plain concatenation with no separator: a model code "AB" and an incremental id
                // "00042" give the serial number "AB00042".
                m_serialNumber = modelCode + incrementalId;

                GetHardwareVersion();
                GetFirmwareVersion();

                m_bootloaderVersion = SendGetBootloaderVersionRequest();

                PerformCustomAPIOkConnectionStep();

                // StatusReady means the device data is complete but features and properties are
                // not built yet; a failure in Connect after this point resets those as well.
                m_currentState = DeviceConnectionState.StatusReady;
                m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.NoErrors, m_currentState));

                return;

            }
            finally
            {
                Monitor.Exit(m_deviceStateTransitionMonitor);
            }
        }

        /// <summary>
        /// Tears down a Connected device without changing the state: it stops the timer, optionally
        /// sends a disconnect request whose failure is only logged, closes the channel and clears
        /// the status. Callers reset properties and features and set Idle afterwards. In any other
        /// state it does nothing.
        /// </summary>
        private void Disconnect(bool sendDisconnectCommand)
        {
            Monitor.Enter(m_deviceStateTransitionMonitor);

            try
            {
                if (m_currentState == DeviceConnectionState.Connected)
                {
                    //The timer will be restarted and set to a correct value when connecting again
                    m_keepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    // Reset passes false to drop the link locally, and the public Disconnect
                    // passes true to notify the device.
                    if (sendDisconnectCommand)
                    {
                        try
                        {
                            //Let the device know that this client is going to disconnect
                            SendDisconnectRequest(m_clientId);
                        }
                        catch (Exception ex)
                        {
                            m_log.Error("Unable to disconnect the device from " + m_clientId, ex);
                        }
                    }

                    //Close the communication channel to the device
                    m_dispatcher.CloseCommunicationChannel();

                    //Go on with the clean up
                    InitializeStatus();

                    //Second step in putting back the device to the initial state
                    PerformCustomDisconnectionStep();
                }
            }
            finally
            {
                Monitor.Exit(m_deviceStateTransitionMonitor);
            }
        }

        /// <summary>
        /// Cleans up a connection attempt that failed with a communication or protocol error,
        /// according to the stage reached, and every path ends by throwing. A known stage gives a
        /// ConnectionFailureException, any other state an InvalidOperationException, and any other
        /// exception type an ArgumentException. The catch blocks in Connect that call it therefore
        /// never complete normally.
        /// </summary>
        private void HandleProtocolAndCommunicationExceptionsDuringConnection(Exception ex, string clientId)
        {
            if (!(ex is DeviceCommunicationException || ex is ProtocolException))
            {
                throw new ArgumentException("Unhandled exception", ex);
            }

            Monitor.Enter(m_deviceStateTransitionMonitor);

            try
            {
                // The state says which handshake step failed and so what has been set up and must
                // be undone.
                switch (m_currentState)
                {
                    // Failure before or during the connect request. The channel that ConnectDevice
                    // may already have opened is closed, and no disconnect request is sent because
                    // the connect request did not complete.
                    case DeviceConnectionState.Idle:
                        m_clientId = string.Empty;

                        m_dispatcher.CloseCommunicationChannel();
                        throw new ConnectionFailureException("Unable to connect the device to " + clientId, ex, true);

                    // The connect request succeeded but the API check failed, so the device is
                    // told this client will not proceed before the channel is closed; a failure of
                    // that request is only logged.
                    case DeviceConnectionState.FwConnected:
                        try
                        {
                            //Let the device know that this client is NOT going to disconnect.
                            //This is also done in the case the device reported an API mismatch. In this case, the device is still expecting
                            //connection attempts from previous client versions: sending this command is exactly meant to notify the
                            //device that this API version won't issue any connection attempts.
                            SendDisconnectRequest(m_clientId);
                        }
                        catch (Exception dcex)
                        {
                            m_log.Error("Unable to disconnect the device from " + m_clientId, dcex);
                        }

                        m_clientId = string.Empty;

                        m_dispatcher.CloseCommunicationChannel();

                        m_currentState = DeviceConnectionState.Idle;
                        m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.FwConnected, m_currentState));

                        throw new ConnectionFailureException("Unable to connect the device to " + clientId, ex, true);

                    // Failure in the device error check: the same cleanup as FwConnected, plus
                    // clearing the API version.
                    case DeviceConnectionState.APIOk:
                        m_apiVersion = 0;

                        try
                        {
                            //Let the device know that this client is NOT going to disconnect
                            SendDisconnectRequest(m_clientId);
                        }
                        catch (Exception dcex)
                        {
                            m_log.Error("Unable to disconnect the device from " + m_clientId, dcex);
                        }

                        m_clientId = string.Empty;

                        m_dispatcher.CloseCommunicationChannel();

                        m_currentState = DeviceConnectionState.Idle;
                        m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.APIOk, m_currentState));

                        throw new ConnectionFailureException("Unable to connect the device to " + clientId, ex, true);

                    // Failure after the keep-alive timer was armed, so the timer is stopped first.
                    // InitializeStatus runs after the disconnect request because it empties
                    // m_clientId, which that request uses.
                    case DeviceConnectionState.NoErrors:
                        m_keepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);

                        try
                        {
                            //Let the device know that this client is NOT going to disconnect
                            SendDisconnectRequest(m_clientId);
                        }
                        catch (Exception dcex)
                        {
                            m_log.Error("Unable to disconnect the device from " + m_clientId, dcex);
                        }

                        InitializeStatus();

                        m_dispatcher.CloseCommunicationChannel();

                        m_currentState = DeviceConnectionState.Idle;
                        m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.NoErrors, m_currentState));

                        throw new ConnectionFailureException("Unable to connect the device to " + clientId, ex, true);

                    // Failure in InitializeFeatures or InitializeProperties: those are undone
                    // first, then the cleanup is the same as for NoErrors.
                    case DeviceConnectionState.StatusReady:
                        ResetProperties();
                        ResetFeatures();

                        m_keepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);

                        try
                        {
                            //Let the device know that this client is NOT going to disconnect
                            SendDisconnectRequest(m_clientId);
                        }
                        catch (Exception dcex)
                        {
                            m_log.Error("Unable to disconnect the device from " + m_clientId, dcex);
                        }

                        InitializeStatus();

                        m_dispatcher.CloseCommunicationChannel();

                        m_currentState = DeviceConnectionState.Idle;
                        m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.StatusReady, m_currentState));

                        throw new ConnectionFailureException("Unable to connect the device to " + clientId, ex, true);
                    // Any other state is reported without any cleanup.
                    default:
                        throw new InvalidOperationException(string.Format("Unexpected device state: {0}", m_currentState));
                }
            }
            finally
            {
                Monitor.Exit(m_deviceStateTransitionMonitor);
            }
        }

        #endregion //Constructor

        #region Protocol / communication layer error handlers

        /// <summary>
        /// Milliseconds that OnProtocolError waits for the state lock before giving up.
        /// </summary>
        private const int PROTOCOL_ERROR_TIMEOUT = 10000;
        /// <summary>
        /// A protocol error while Connected disconnects through the public Disconnect, including a
        /// disconnect request, then raises ConnectionError on this thread while the lock is still
        /// held. The wait for the lock is bounded: after 10000 ms the error is logged and dropped.
        /// Derived models may override this handler.
        /// </summary>
        protected virtual void OnProtocolError(object sender, EventArgs e)
        {
            if (Monitor.TryEnter(m_deviceStateTransitionMonitor, PROTOCOL_ERROR_TIMEOUT))
            {
                try
                {
                    if (m_currentState == DeviceConnectionState.Connected)
                    {
                        Disconnect();

                        if (ConnectionError != null)
                        {
                            ConnectionError(this, EventArgs.Empty);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(m_deviceStateTransitionMonitor);
                }
            }
            else
            {
                m_log.Error("Unable to acquire monitor in OnProtocolError");
            }
        }

        #endregion //Protocol / communication layer error handlers

        #region Device features

        /// <summary>
        /// Copies the current feature keys into the read-only list that SupportedFeatures returns.
        /// Features added to m_supportedFeatures later do not appear until it is called again, and
        /// SupportedFeatures returns null before the first call.
        /// </summary>
        protected void SealFeatures()
        {
            m_roSupportedFeatures = new ReadOnlyCollection<Type>(m_supportedFeatures.Keys.ToList());
        }

        /// <summary>
        /// Publishes an application-level hardware error on a separate task without taking the
        /// state lock. The event args are built before the task starts, so every subscriber
        /// receives the same instance.
        /// </summary>
        protected void RaiseHardwareError(TErrorTypeToApp errorTypeToApp)
        {
            HardwareErrorEventArgs<TErrorTypeToApp> eventArgs = new HardwareErrorEventArgs<TErrorTypeToApp>(errorTypeToApp);

            Task.Factory.StartNew(() =>
            {
                if (HardwareError != null)
                {
                    HardwareError(this, eventArgs);
                }
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);

        }
        #endregion //Device features

        #region Device states

        /// <summary>
        /// Reset this particular object returning it in the DeviceConnectionState.Idle state.
        /// </summary>
        protected void Reset()
        {
            // The disposed check comes before the lock; Dispose still reaches the body because it
            // calls Reset before setting m_disposedValue.
            if (m_disposedValue)
            {
                throw new ObjectDisposedException("Device", "Cannot access a disposed object");
            }

            Monitor.Enter(m_deviceStateTransitionMonitor);

            try
            {
                // Only a Connected device is reset; in every other state, including the handshake
                // stages, the call does nothing.
                if (m_currentState == DeviceConnectionState.Connected)
                {
                    m_log.Info("Reset started");

                    //Perform the disconnection but without sending the disconnect command through the communication channel
                    Disconnect(false);

                    //Disconnect above does not change m_currentState, so properties and features are reset here
                    ResetProperties();
                    ResetFeatures();

                    // Set last, after the model has released its features and properties.
                    m_currentState = DeviceConnectionState.Idle;
                    m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.Connected, m_currentState));
                }
            }
            finally
            {
                Monitor.Exit(m_deviceStateTransitionMonitor);
            }
        }

        #endregion //Device states

        #region Device properties

        /// <summary>
        /// This getter and the other device data getters below only check disposal and read their
        /// field without the state lock, unlike IsConnected.
        /// </summary>
        public DeviceModelCode ModelCode
        {
            get
            {
                if (m_disposedValue)
                {
                    throw new ObjectDisposedException("Device", "Cannot access a disposed object");
                }

                return m_modelCode;
            }
        }

        public string SerialNumber
        {
            get
            {
                if (m_disposedValue)
                {
                    throw new ObjectDisposedException("Device", "Cannot access a disposed object");
                }

                // Empty until ConnectDevice has read the model code and incremental id, and empty
                // again after disconnection.
                return m_serialNumber;
            }
        }

        public HardwareVersion HardwareVersion
        {
            get
            {
                if (m_disposedValue)
                {
                    throw new ObjectDisposedException("Device", "Cannot access a disposed object");
                }

                // This class only ever resets the field to null; during connection the model's
                // GetHardwareVersion fills it.
                return m_hardwareVersion;
            }
        }

        public SoftwareVersion FirmwareVersion
        {
            get
            {
                if (m_disposedValue)
                {
                    throw new ObjectDisposedException("Device", "Cannot access a disposed object");
                }

                // Filled by the model's GetFirmwareVersion during connection and set back to null
                // by InitializeStatus.
                return m_firmwareVersion;
            }
        }

        public SoftwareVersion BootloaderVersion
        {
            get
            {
                if (m_disposedValue)
                {
                    throw new ObjectDisposedException("Device", "Cannot access a disposed object");
                }

                return m_bootloaderVersion;
            }
        }

        /// <summary>
        /// True only in the final Connected state, so the handshake stages report false. It reads
        /// under the lock and therefore waits for a Connect or Disconnect that is in progress.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (m_disposedValue)
                {
                    throw new ObjectDisposedException("Device", "Cannot access a disposed object");
                }

                Monitor.Enter(m_deviceStateTransitionMonitor);

                try
                {
                    return m_currentState == DeviceConnectionState.Connected;
                }
                finally
                {
                    Monitor.Exit(m_deviceStateTransitionMonitor);
                }
            }
        }

        #endregion //Device properties

        #region API

        /// <summary>
        /// Public entry point that runs the handshake and builds features and properties while
        /// holding the state lock for the whole attempt. Each catch block maps the state in which
        /// the exception surfaced to the cleanup needed to return to Idle, and the finally releases
        /// the lock after any rethrow.
        /// </summary>
        public void Connect(string clientId)
        {
            if (m_disposedValue)
            {
                throw new ObjectDisposedException("Device", "Cannot access a disposed object");
            }

            Monitor.Enter(m_deviceStateTransitionMonitor);

            try
            {
                if (m_currentState != DeviceConnectionState.Idle)
                {
                    throw new InvalidOperationException(string.Format("Invalid device state: {0}", m_currentState));
                }

                m_log.Info("Connection to " + clientId + " started");

                //Establish the connection with the device
                ConnectDevice(clientId);

                //Initialization of feature objects through their instantiation
                InitializeFeatures();

                //Initialization of device instances for each of the installed features
                InitializeProperties();

                //Everything's carried out well, return in the Connected state
                m_currentState = DeviceConnectionState.Connected;
                m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.StatusReady, m_currentState));

                return;
            }
            catch (DeviceAPIMismatchException)
            {
                // A mismatch is expected only from CheckAPIVersion, at FwConnected. The device is
                // told this client will not connect, the channel is closed and the original
                // exception is rethrown. In any other state it is replaced by an
                // InvalidOperationException and nothing is cleaned up.
                if (m_currentState == DeviceConnectionState.FwConnected)
                {
                    m_apiVersion = 0;

                    try
                    {
                        //Let the device know that this client is NOT going to disconnect.
                        //This is also done in the case the device reported an API mismatch. In this case, the device is still expecting
                        //connection attempts from previous client versions: sending this command is exactly meant to notify the
                        //device that this API version won't issue any connection attempts.
                        SendDisconnectRequest(m_clientId);
                    }
                    catch (Exception dcex)
                    {
                        m_log.Error("Unable to disconnect the device from " + m_clientId, dcex);
                    }

                    m_clientId = string.Empty;

                    m_dispatcher.CloseCommunicationChannel();

                    m_currentState = DeviceConnectionState.Idle;
                    m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.FwConnected, m_currentState));

                    throw;
                }
                else
                {
                    throw new InvalidOperationException(string.Format("Unexpected device state: {0}", m_currentState));
                }
            }
            catch (DeviceFirmwareErrorsException<TErrorTypeToApp>)
            {
                // Device errors are expected only from CheckDeviceErrors, at APIOk. The cleanup
                // matches the mismatch case plus clearing the API version, and the original
                // exception is rethrown.
                if (m_currentState == DeviceConnectionState.APIOk)
                {
                    m_apiVersion = 0;

                    try
                    {
                        //Let the device know that this client is with errors and is not going to disconnect
                        SendDisconnectRequest(m_clientId);
                    }
                    catch (Exception dcex)
                    {
                        m_log.Error("Unable to disconnect the device from " + m_clientId, dcex);
                    }

                    m_clientId = string.Empty;

                    m_dispatcher.CloseCommunicationChannel();

                    m_currentState = DeviceConnectionState.Idle;
                    m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.APIOk, m_currentState));

                    throw;
                }
                else
                {
                    throw new InvalidOperationException(string.Format("Unexpected device state: {0}", m_currentState));
                }
            }
            catch (DeviceConnectionException deviceConnectionEx)
            {
                // A connection exception that wraps a protocol error takes the
                // communication-failure path, which sends a disconnect request. The inner
                // ProtocolException is passed so that the helper's type check accepts it.
                if (deviceConnectionEx.InnerException is ProtocolException)
                {
                    HandleProtocolAndCommunicationExceptionsDuringConnection(deviceConnectionEx.InnerException, clientId);
                }
                else
                {
                    // Other connection exceptions unwind by stage like the communication path, but
                    // they never send a disconnect request.
                    switch (m_currentState)
                    {
                        case DeviceConnectionState.Idle:
                            m_clientId = string.Empty;

                            m_dispatcher.CloseCommunicationChannel();
                            throw new ConnectionFailureException("Unable to connect the device to " + clientId, deviceConnectionEx, true);

                        case DeviceConnectionState.FwConnected:
                            m_clientId = string.Empty;

                            m_dispatcher.CloseCommunicationChannel();

                            m_currentState = DeviceConnectionState.Idle;
                            m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.FwConnected, m_currentState));

                            throw new ConnectionFailureException("Unable to connect the device to " + clientId, deviceConnectionEx, true);

                        case DeviceConnectionState.APIOk:
                            m_apiVersion = 0;
                            m_clientId = string.Empty;

                            m_dispatcher.CloseCommunicationChannel();

                            m_currentState = DeviceConnectionState.Idle;
                            m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.APIOk, m_currentState));

                            throw new ConnectionFailureException("Unable to connect the device to " + clientId, deviceConnectionEx, true);

                        // InitializeStatus also empties m_clientId and resets m_apiVersion here.
                        case DeviceConnectionState.NoErrors:
                            m_keepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            InitializeStatus();

                            m_dispatcher.CloseCommunicationChannel();

                            m_currentState = DeviceConnectionState.Idle;
                            m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.NoErrors, m_currentState));

                            throw new ConnectionFailureException("Unable to connect the device to " + clientId, deviceConnectionEx, true);

                        // Features and properties built after StatusReady are reset before the
                        // status is cleared.
                        case DeviceConnectionState.StatusReady:
                            ResetProperties();
                            ResetFeatures();

                            m_keepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            InitializeStatus();

                            m_dispatcher.CloseCommunicationChannel();

                            m_currentState = DeviceConnectionState.Idle;
                            m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.StatusReady, m_currentState));

                            throw new ConnectionFailureException("Unable to connect the device to " + clientId, deviceConnectionEx, true);

                        default:
                            throw new InvalidOperationException(string.Format("Unexpected device state: {0}", m_currentState));
                    }
                }
            }
            catch (DeviceCommunicationException dce)
            {
                // The helper always throws, so this catch never completes normally, and the
                // finally below still releases the lock.
                this.HandleProtocolAndCommunicationExceptionsDuringConnection(dce, clientId);
            }
            finally
            {
                Monitor.Exit(m_deviceStateTransitionMonitor);
            }
        }

        /// <summary>
        /// Formal disconnect: only from Connected, it sends the disconnect request, resets
        /// properties and features and returns to Idle. In any other state, including the handshake
        /// stages, it does nothing.
        /// </summary>
        public void Disconnect()
        {
            if (m_disposedValue)
            {
                throw new ObjectDisposedException("Device", "Cannot access a disposed object");
            }

            Monitor.Enter(m_deviceStateTransitionMonitor);

            try
            {
                if (m_currentState == DeviceConnectionState.Connected)
                {
                    //Perform the disconnection formally
                    m_log.Info("Disconnection from " + m_clientId + " started");

                    Disconnect(true);

                    //Second step in putting back the device to the initial state
                    ResetProperties();
                    ResetFeatures();

                    m_currentState = DeviceConnectionState.Idle;
                    m_log.Info(string.Format("Device state transition from {0} to {1}", DeviceConnectionState.Connected, m_currentState));
                }
            }
            finally
            {
                Monitor.Exit(m_deviceStateTransitionMonitor);
            }
        }

        /// <summary>
        /// Sends the reboot request under the state lock in any state and does not change the
        /// state.
        /// </summary>
        public void Reboot()
        {
            if (m_disposedValue)
            {
                throw new ObjectDisposedException("Device", "Cannot access a disposed object");
            }

            Monitor.Enter(m_deviceStateTransitionMonitor);

            try
            {
                SendRebootRequest();
            }
            finally
            {
                Monitor.Exit(m_deviceStateTransitionMonitor);
            }
        }

        /// <summary>
        /// Returns the snapshot taken by SealFeatures, or null before SealFeatures has been called.
        /// </summary>
        public ReadOnlyCollection<Type> SupportedFeatures
        {
            get
            {
                if (m_disposedValue)
                {
                    throw new ObjectDisposedException("Device", "Cannot access a disposed object");
                }

                return m_roSupportedFeatures;
            }
        }

        /// <summary>
        /// Looks up a feature by its exact interface type, so a base or derived interface of a
        /// registered key does not match. It returns null when the type is not registered or the
        /// stored object is not a T, and reads m_supportedFeatures without the lock.
        /// </summary>
        public T GetFeatureInterface<T>()
            where T : class
        {
            if (m_disposedValue)
            {
                throw new ObjectDisposedException("Device", "Cannot access a disposed object");
            }

            Type typeQueried = typeof(T);
            T result = default(T);

            foreach (Type feature in m_supportedFeatures.Keys)
            {
                if (typeQueried == feature)
                {
                    //We can always safely cast because T is a reference type
                    result = m_supportedFeatures[feature] as T;

                    //One match is enough
                    break;
                }
            }

            return result;
        }

        #endregion //API

        #region ILinkUpdater

        /// <summary>
        /// Moves the DataSent subscription from the old link to the new one so keep-alive rearming
        /// follows the link, then hands the new link to the dispatcher. The cast throws
        /// InvalidCastException if the dispatcher does not implement ILinkUpdater.
        /// </summary>
        void ILinkUpdater.UpdateLink(ILinkLayer link)
        {
            m_link.DataSent -= this.OnDataSent;

            m_link = link;
            m_link.DataSent += this.OnDataSent;

            //Chain the update to other layers that need to receive the update
            ((ILinkUpdater)m_dispatcher).UpdateLink(m_link);
        }

        #endregion //ILinkUpdater

        #region Dispose

        /// <summary>
        /// Reset runs first, so a Connected device is torn down locally without a disconnect
        /// request before the subscriptions and the timer are released. When disposing is false,
        /// only the reset and the flag change happen, and m_disposedValue turns repeated calls into
        /// no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposedValue)
            {
                Reset();

                if (disposing)
                {
                    m_link.DataSent -= this.OnDataSent;

                    m_keepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    m_keepAliveTimer.Dispose();
                    m_dispatcher.SendError -= this.OnSendError;
                    m_dispatcher.ReceiveError -= this.OnReceiveError;
                    m_dispatcher.ProtocolError -= this.OnProtocolError;
                    m_asyncCommandsHandler.AsyncCommandError -= this.OnAsyncCommandError;
                    m_hardwareErrorsHandler.HardwareErrorOccurred -= this.OnHardwareErrorOccurred;
                }

                // Once set, Reset and the public members that check it throw
                // ObjectDisposedException.
                m_disposedValue = true;
                m_log.Info("Device disposed");
            }
        }

        /// <summary>
        /// Finalization is suppressed because Dispose(true) has already released the timer and
        /// event subscriptions.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion //Dispose
    }
}
