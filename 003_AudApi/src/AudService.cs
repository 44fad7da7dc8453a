/*
 * Implements the remotely callable audiometer service as one WCF instance shared by all calls.
 * OpenLink binds it to the Aud hardware, builds the transducer list and output map, prepares the
 * monitor and talk-forward, subscribes to patient responses and starts a watchdog timer. CloseLink
 * undoes this and disconnects the server. While the link is open, clients must call Ping before
 * each timeout or the link closes itself. In the per-ear getters and setters, channel 0 is the
 * left ear and channel 1 the right. Offsets are rebuilt lazily: setters raise m_offsetNeedUpdate,
 * and GetOffsets rebuilds only when it is set.
 */
namespace AudApi
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Common.Interfaces.Core.Aud;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Enums;
    using Common.Interfaces.Hardware;
    using Common.Interfaces.ModuleInterface;
    using System.ServiceModel;
    using System.Threading;
    using Seldavex.MvvmTools.Services;
    using Common.Config.TestSettings.Aud.Common;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal partial class AudService : MarshalByRefObject, IAudService
    {
        #region private data

        /// <summary>
        /// Server that hosts this service; CloseLink asks it to disconnect.
        /// </summary>
        private AudServer m_audServer;

        private readonly IModuleController m_moduleController;

        /// <summary>
        /// Offset points per ear, filled by UpdateOffsets. Only the Left and Right keys exist, so
        /// GetOffsets with any other earside throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Common.Interfaces.Enums.Earside, List<OffsetPoint>> m_offsets = new Dictionary<Common.Interfaces.Enums.Earside, List<OffsetPoint>>
        {
            { Common.Interfaces.Enums.Earside.Left, new List<OffsetPoint>() },
            { Common.Interfaces.Enums.Earside.Right, new List<OffsetPoint>() }
        };

        /// <summary>
        /// Cache of the last audiogram read per ear. GetAudiogram writes it and OpenLink clears it.
        /// </summary>
        private readonly Dictionary<Common.Interfaces.Enums.Earside, List<AudDataPoint>> m_audData = new Dictionary<Common.Interfaces.Enums.Earside, List<AudDataPoint>>();

        /// <summary>
        /// Transducer assigned to each hardware output. OpenLink fills it for outputs that have a
        /// managed transducer, and SetTransducer replaces entries.
        /// </summary>
        private readonly Dictionary<Common.Interfaces.Enums.OutputType, Transducer> m_outputMap = new Dictionary<Common.Interfaces.Enums.OutputType, Transducer>();
        /// <summary>
        /// Requested signal type per channel, with index 0 for left and 1 for right. A request is
        /// recorded here even while talk-forward keeps it from reaching the channel. The list
        /// starts empty and gets its two entries in OpenLink, so SetSignal needs the link to be
        /// open.
        /// </summary>
        private readonly List<Common.Interfaces.Enums.SignalType> m_signals = new List<Common.Interfaces.Enums.SignalType>();
        /// <summary>
        /// Requested level per channel, kept as a double while the channel itself receives an int.
        /// Like m_signals, it is seeded in OpenLink.
        /// </summary>
        private readonly List<double> m_levels = new List<double>();
        private bool m_isOpen;

        private Common.Interfaces.Hardware.IHardware m_hardware;

        private List<Transducer> m_transducers;

        private StreamingDeviceInfo m_streamingDeviceInfo;

        private ClientInfo m_client;

        private Cores.Core.Aud.Audiometer m_audiometer;

        /// <summary>
        /// Set by each change of output, transducer or signal so that the next GetOffsets rebuilds;
        /// UpdateOffsets clears it.
        /// </summary>
        private bool m_offsetNeedUpdate = false;

        private Cores.Core.Aud.TalkForward m_talkForward;

        private MonitorSettings m_monitorSettings;

        /// <summary>
        /// One-shot watchdog timer. OpenLink starts it with the connect timeout, and each Ping
        /// re-arms it.
        /// </summary>
        private Timer m_pingTimer;

        /// <summary>
        /// Callback channel of the client that opened the link, used to report patient button
        /// presses.
        /// </summary>
        private IAudServiceContext m_audServiceContext;

        ErrorLoggerService m_errorLogger = null;


        // API must verify that this calibration data
        // data corresponding to this selected transducer may
        // have changed.
        private Common.Interfaces.Core.Aud.ITransducerManager m_transducerManager;

        /// <summary>
        /// Both flags are read from the registry in OpenLink. m_isDebugging lengthens the timeouts
        /// and keeps a ping timeout from closing the link; m_debugData makes data transfers also
        /// write files.
        /// </summary>
        private bool m_isDebugging = false;
        private bool m_debugData = false;

        /// <summary>
        /// Timer periods in milliseconds: 20 s until the first ping and 15 s between pings, or 60 s
        /// for each while debugging.
        /// </summary>
        private int CONNECT_TIMEOUT => this.m_isDebugging ? (60 * 1000) : 20000;
        private int PING_TIMEOUT => this.m_isDebugging ? (60 * 1000) : 15000;

        #endregion

        #region ctor
        /// <summary>
        /// Only stores the server and resolves the module controller; the hardware is not touched
        /// until OpenLink.
        /// </summary>
        public AudService(AudServer server)
        {
            this.m_audServer = server;
            this.m_moduleController = SeldavexServiceProvider.Resolve<IModuleController>();
        }



        #endregion


        #region Open/Close
        /// <summary>
        /// Does nothing when the link is already open. It must run inside a WCF operation, because
        /// it takes the callback channel from OperationContext.Current.
        /// </summary>
        public void OpenLink()
        {
            if (this.m_isOpen)
            {
                return;
            }
            // A missing key or value counts as off. A flag is on only if its value is a non-zero
            // int, so a value stored as a string also reads as off.
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\SelviTix", false))
            {
                this.m_isDebugging = key?.GetValue("DebugInterproc", 0) is int i && i != 0;
                this.m_debugData = key?.GetValue("DebugInterprocData", 0) is int x && x != 0;
            }

            this.m_errorLogger = new ErrorLoggerService(
                enableAppend: false,
                enableDuration: true,
                logFilePath: Path.Combine(this.m_moduleController.Configuration.ErrorLogPath, "AudService.log"));

            if (this.m_isDebugging)
            {
                this.m_errorLogger?.LogError("Debugging enabled. Timeouts are extended.");
            }


            this.m_hardware = this.m_moduleController.GetHardware(Common.Interfaces.Enums.ModuleId.Aud);
            this.m_audiometer = (Cores.Core.Aud.Audiometer)this.m_hardware.Device.GetInterface<Common.Interfaces.Core.Aud.IAudiometer>();
            this.m_audiometer.Activate(false);
            using (new SuspendUpdate(this.m_audiometer))
            {
                this.m_streamingDeviceInfo = new StreamingDeviceInfo(this.m_audiometer.AudioDeviceName, this.m_audiometer.AudioDeviceId, this.m_audiometer.AudioDeviceGuid);
                this.m_transducerManager = (ITransducerManager)SeldavexServiceProvider.Resolve<Common.Interfaces.Core.Aud.IAudCore>().TransducerManager;
                this.m_transducerManager.Hardware = this.m_hardware;
                // Only transducers calibrated for tone on the test side are offered through
                // Transducers and GetTransducer(). Each one is wrapped in a new Transducer.
                this.m_transducers = this.m_transducerManager.Transducers
                    .Where(n => n.Calibration.IsCalibrated(Common.Interfaces.Enums.Earside.Test, Common.Interfaces.Enums.SignalType.Tone))
                    .Select(n => new Transducer(n)).ToList();

                // The map is rebuilt from scratch. Outputs that are not transducers, or that have
                // no managed transducer, get no entry, and GetTransducer(OutputType) then returns
                // null for them. Add throws if the device lists the same output twice.
                this.m_outputMap.Clear();

                foreach (var o in this.m_hardware.Device.Outputs)
                {
                    if (o.IsTransducer())
                    {
                        Common.Interfaces.Core.Aud.ITransducer transducer = this.m_transducerManager.GetTransducer(o);
                        if (transducer != null)
                        {
                            this.m_outputMap.Add(o, new Transducer(transducer));
                        }
                    }
                }

                // Forces this first UpdateOffsets to compute offsets for the channels as they
                // stand at open.
                this.m_offsetNeedUpdate = true;
                // Wraps the client selected at open, or null if none is selected. Client returns
                // this object until the next open.
                this.m_client = Database.SelectedClient == null ? null : new ClientInfo(Database.SelectedClient);
                this.UpdateOffsets();

                this.m_audData.Clear();

                this.m_monitorSettings = this.m_moduleController.Configuration.SettingsManager.GetSetting<Common.Config.TestSettings.Aud.AudSettings>().GeneralAudSettings.MonitorSettings;
                this.m_monitorSettings.Hardware = this.m_hardware;

                var monitor = this.m_audiometer?.Monitor;
                if (monitor != null)
                {
                    // With external monitoring, the monitor's signal path is switched off;
                    // otherwise it is on. Talkback is enabled in both cases.
                    if ((monitor.Capabilities & MonitorCapabilities.ExternalMonitoring) != 0)
                    {
                        monitor.IsSignalEnabled = false;
                    }
                    else
                    {
                        monitor.IsSignalEnabled = true;
                    }

                    monitor.IsTalkBackEnabled = true;
                }

                this.m_talkForward = new Cores.Core.Aud.TalkForward(this.m_audiometer, this.m_monitorSettings);

                // Seeds the requested signal and level lists from the channels' current state, so
                // SetSignal and SetLevel can index 0 and 1.
                this.m_signals.Add(this.m_audiometer.Channels[0].SignalType);
                this.m_signals.Add(this.m_audiometer.Channels[1].SignalType);
                this.m_levels.Add(this.m_audiometer.Channels[0].Level);
                this.m_levels.Add(this.m_audiometer.Channels[1].Level);
                // m_isOpen is set before the patient response handler is attached, because that
                // handler ignores events while the link is closed.
                this.m_isOpen = true;
                this.m_audiometer.Channels[0].IsSignalPresented = true;
                this.m_audiometer.Channels[1].IsSignalPresented = true;
                this.m_audServiceContext = OperationContext.Current.GetCallbackChannel<IAudServiceContext>();
                this.m_audiometer.PatientResponse.PropertyChanged += OnPatientResponsePropertyChanged;
                this.m_audiometer.PatientResponse.IsEnabled = true;
            }
            // The timer is created after setup, so the connect timeout counts from here. It fires
            // once unless Ping re-arms it.
            this.m_pingTimer = new Timer(this.OnPingTimeOut, null, this.CONNECT_TIMEOUT, Timeout.Infinite);
        }

        /// <summary>
        /// Does nothing when the link is not open. It clears m_isOpen first, so handlers and timer
        /// callbacks arriving meanwhile return early.
        /// </summary>
        public void CloseLink()
        {
            if (!this.m_isOpen)
            {
                return;
            }
            this.m_isOpen = false;
            // The timer is stopped before disposal so that no new timeout is scheduled for a
            // closing link.
            this.m_pingTimer.Change(Timeout.Infinite, Timeout.Infinite);
            this.m_pingTimer.Dispose();
            this.m_pingTimer = null;
            this.m_audiometer.PatientResponse.IsEnabled = false;
            this.m_audiometer.PatientResponse.PropertyChanged -= OnPatientResponsePropertyChanged;
            this.m_audiometer.Deactivate();

            // Callback to close the Named Pipe. We need a seperate thread. Otherwise the thread here is
            // used to make the callback to shut things down and it can't block waiting for the operation
            // to complete.
            Task t = new Task(() =>
            {
                // The short delay lets the current call return before the server disconnect is
                // queued on the module controller's dispatcher.
                Task.Delay(100).Wait();
                this.m_moduleController.Dispatcher.BeginInvoke(new Action(() => { this.m_audServer.Disconnect(); }));
            });
            t.Start();

            // Logging stops after close; the next OpenLink creates a new logger.
            m_errorLogger = null;
        }

        public bool IsOpen => this.m_isOpen;

        #endregion

        #region Callback

        /// <summary>
        /// Forwards only changes of IsPushed to the client, and only while the link is open. If the
        /// callback throws, for example because the client has gone, the message is logged and the
        /// link is closed.
        /// </summary>
        private void OnPatientResponsePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsPushed")
            {
                if (!this.m_isOpen)
                {
                    return;
                }

                try
                {
                    this.m_audServiceContext.PatientResponseChanged(this.m_audiometer.PatientResponse.IsPushed);
                }
                catch(Exception e)
                {
                    this.m_errorLogger?.LogError(e.Message);
                    this.CloseLink();
                }
            }
        }
        #endregion

        #region Ping

        /// <summary>
        /// Runs on a thread-pool thread when no ping arrived in time. It logs and closes the link,
        /// except while debugging, when it only logs; the one-shot timer then stays stopped until
        /// the next Ping.
        /// </summary>
        private void OnPingTimeOut(object state)
        {
            if (!this.m_isOpen)
            {
                return;
            }

            this.m_errorLogger?.LogError("Ping timeout!");

            if( this.m_isDebugging )
            {
                return;
            }

            this.m_errorLogger?.LogError(msg: "Ping timeout, client not responding. Closing.");
            this.CloseLink();
        }

        /// <summary>
        /// Restarts the one-shot timer with the ping timeout. After close the timer is null, so
        /// this does nothing.
        /// </summary>
        private void RearmTimout()
        {
            this.m_pingTimer?.Change(this.PING_TIMEOUT, Timeout.Infinite);
        }

        /// <summary>
        /// Clients call this periodically to keep the link open; each call gives them another
        /// PING_TIMEOUT.
        /// </summary>
        public void Ping()
        {
            this.RearmTimout();
        }

        #endregion

        #region Hardware

        public string HardwareName => this.m_hardware?.Name;
        /// <summary>
        /// Null when there is no hardware, no device or no product info interface.
        /// </summary>
        public string HardwareSerial => this.m_hardware?.Device?.GetInterface<Common.Interfaces.Hardware.IProductInfo>()?.Serial;

        #endregion

        #region Audiometer

        public Common.Interfaces.Enums.AudioMode AudioMode
        {
            get => this.m_audiometer.AudioMode;
            set => this.m_audiometer.AudioMode = value;
        }

        /// <summary>
        /// Returns the first calibrated transducer from the list built in OpenLink. It returns null
        /// before open or when no transducer is calibrated.
        /// </summary>
        public Transducer GetTransducer()
        {
            return this.m_transducers?.FirstOrDefault();
        }

        public IList<Transducer> Transducers => this.m_transducers;
        

        public IList<Common.Interfaces.Enums.OutputType> Outputs => this.m_hardware?.Device.Outputs;

        /// <summary>
        /// Records the transducer for the output. Each channel currently routed to that output then
        /// gets a new output channel, carrying the managed transducer whose Id matches: channel 0
        /// as left and channel 1 as right. If no managed transducer has that Id, the channel gets a
        /// null transducer. The transducer argument must not be null when a channel uses that
        /// output, since its Id is read.
        /// </summary>
        public void SetTransducer(Common.Interfaces.Enums.OutputType outputType, Transducer transducer)
        {
            this.m_offsetNeedUpdate = true;

            using (new SuspendUpdate(this.m_audiometer))
            {
                this.m_outputMap[outputType] = transducer;

                if (this.m_audiometer.Channels[0].OutputChannel.OutputType == outputType)
                {
                    this.m_audiometer.Channels[0].OutputChannel = new Cores.Core.Aud.OutputChannel(outputType, this.m_transducerManager.Transducers.FirstOrDefault(n => n.Id == this.m_outputMap[outputType].Id), Common.Interfaces.Enums.Earside.Left);
                }

                if (this.m_audiometer.Channels[1].OutputChannel.OutputType == outputType)
                {
                    this.m_audiometer.Channels[1].OutputChannel = new Cores.Core.Aud.OutputChannel(outputType, this.m_transducerManager.Transducers.FirstOrDefault(n => n.Id == this.m_outputMap[outputType].Id), Common.Interfaces.Enums.Earside.Right);
                }
            }
        }

        public Transducer GetTransducer( OutputType outputType )
        {
            if( this.m_outputMap.ContainsKey(outputType))
            {
                return this.m_outputMap[outputType];
            }

            return null;
        }

        public StreamingDeviceInfo StreamingDeviceInfo => this.m_streamingDeviceInfo;

        /// <summary>
        /// Routes each channel whose ear earside includes to the output. The transducer is looked
        /// up by the Id of the one that m_outputMap holds for that output. Offsets are marked for
        /// rebuild, and the method always returns true.
        /// </summary>
        public bool SetOutput(Common.Interfaces.Enums.Earside earside, Common.Interfaces.Enums.OutputType outputType)
        {
            this.m_offsetNeedUpdate = true;

            using (new SuspendUpdate(this.m_audiometer))
            {
                if (earside.Includes(Common.Interfaces.Enums.Earside.Left))
                {
                    this.m_audiometer.Channels[0].OutputChannel = new Cores.Core.Aud.OutputChannel(outputType, this.m_transducerManager.Transducers.FirstOrDefault(n => n.Id == this.GetTransducer((Common.Interfaces.Enums.OutputType)outputType)?.Id), Common.Interfaces.Enums.Earside.Left);
                }

                if (earside.Includes(Common.Interfaces.Enums.Earside.Right))
                {
                    this.m_audiometer.Channels[1].OutputChannel = new Cores.Core.Aud.OutputChannel(outputType, this.m_transducerManager.Transducers.FirstOrDefault(n => n.Id == this.GetTransducer((Common.Interfaces.Enums.OutputType)outputType)?.Id), Common.Interfaces.Enums.Earside.Right);
                }
            }

            return true;
        }

        /// <summary>
        /// Only Left or Right returns a channel's output; any other earside value returns
        /// OutputType.None.
        /// </summary>
        public Common.Interfaces.Enums.OutputType GetOutput(Common.Interfaces.Enums.Earside earside)
        {
            using (new SuspendUpdate(this.m_audiometer))
            {
                if (earside == Common.Interfaces.Enums.Earside.Left)
                {
                    return this.m_audiometer.Channels[0].OutputChannel.OutputType;
                }
                else if (earside == Common.Interfaces.Enums.Earside.Right)
                {
                    return this.m_audiometer.Channels[1].OutputChannel.OutputType;
                }
            }

            return (Common.Interfaces.Enums.OutputType)Common.Interfaces.Enums.OutputType.None;
        }

        /// <summary>
        /// Offsets are marked for rebuild even when talk-forward keeps the channel unchanged, and
        /// the method always returns true.
        /// </summary>
        public bool SetSignal(Common.Interfaces.Enums.Earside earside, Common.Interfaces.Enums.SignalType signal)
        {
            using (new SuspendUpdate(this.m_audiometer))
            {
                this.m_offsetNeedUpdate = true;
                if (earside.Includes(Common.Interfaces.Enums.Earside.Left))
                {
                    // Order is important since we set the level on the emit signal setter.
                    if (!this.m_talkForward.IsActive)
                    {
                        this.m_audiometer.Channels[0].SignalType = signal;
                    }
                    this.m_signals[0] = signal;
                }

                if (earside.Includes(Common.Interfaces.Enums.Earside.Right))
                {
                    // Order is important since we set the level on the emit signal setter.
                    if (!this.m_talkForward.IsActive)
                    {
                        this.m_audiometer.Channels[1].SignalType = signal;
                    }
                    this.m_signals[1] = signal;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the channel itself, so during talk-forward this can differ from the value last
        /// passed to SetSignal, which is held in m_signals. Any earside other than Left or Right
        /// gives SignalType.None.
        /// </summary>
        public Common.Interfaces.Enums.SignalType GetSignal(Common.Interfaces.Enums.Earside earside)
        {
            if (earside == Common.Interfaces.Enums.Earside.Left)
            {
                return this.m_audiometer.Channels[0].SignalType;
            }
            else if (earside == Common.Interfaces.Enums.Earside.Right)
            {
                return this.m_audiometer.Channels[1].SignalType;
            }

            return (Common.Interfaces.Enums.SignalType)Common.Interfaces.Enums.SignalType.None;
        }

        /// <summary>
        /// Frequency goes straight to the selected channels, with no talk-forward check and no
        /// offset rebuild. The method always returns true.
        /// </summary>
        public bool SetFrequency(Common.Interfaces.Enums.Earside earside, int freqency)
        {
            using (new SuspendUpdate(this.m_audiometer))
            {
                if (earside.Includes(Common.Interfaces.Enums.Earside.Left))
                {
                    this.m_audiometer.Channels[0].Frequency = freqency;
                }

                if (earside.Includes(Common.Interfaces.Enums.Earside.Right))
                {
                    this.m_audiometer.Channels[1].Frequency = freqency;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns 0 for any earside other than Left or Right.
        /// </summary>
        public int GetFrequency(Common.Interfaces.Enums.Earside earside)
        {
            if (earside == Common.Interfaces.Enums.Earside.Left)
            {
                return this.m_audiometer.Channels[0].Frequency;
            }
            else if (earside == Common.Interfaces.Enums.Earside.Right)
            {
                return this.m_audiometer.Channels[1].Frequency;
            }

            return 0;
        }

        /// <summary>
        /// The channel receives the level truncated to an int: 42.7 becomes 42, and -5.5 becomes
        /// -5. m_levels keeps 42.7. During talk-forward only m_levels changes.
        /// </summary>
        public bool SetLevel(Common.Interfaces.Enums.Earside earside, double level)
        {
            using (new SuspendUpdate(this.m_audiometer))
            {
                if (earside.Includes(Common.Interfaces.Enums.Earside.Left))
                {
                    // Order is important since we set the level on the emit signal setter.
                    if (!this.m_talkForward.IsActive)
                    {
                        this.m_audiometer.Channels[0].Level = (int)level;
                    }
                    this.m_levels[0] = level;
                }

                if (earside.Includes(Common.Interfaces.Enums.Earside.Right))
                {
                    // Order is important since we set the level on the emit signal setter.
                    if (!this.m_talkForward.IsActive)
                    {
                        this.m_audiometer.Channels[1].Level = (int)level;
                    }
                    this.m_levels[1] = level;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the channel's integer level, so after SetLevel(Left, 42.7) this gives 42. The
        /// value -200 means the earside was neither Left nor Right.
        /// </summary>
        public double GetLevel(Common.Interfaces.Enums.Earside earside)
        {
            if (earside == Common.Interfaces.Enums.Earside.Left)
            {
                return this.m_audiometer.Channels[0].Level;
            }
            else if (earside == Common.Interfaces.Enums.Earside.Right)
            {
                return this.m_audiometer.Channels[1].Level;
            }

            return -200;
        }

        /// <summary>
        /// Left lights the LED blue; every other earside value lights it red.
        /// </summary>
        public bool SetLed(Common.Interfaces.Enums.Earside earside)
        {
            this.m_hardware.Device.SetLed(earside == Common.Interfaces.Enums.Earside.Left ? Common.Interfaces.Enums.LedColors.Blue : Common.Interfaces.Enums.LedColors.Red);
            return true;
        }

        /// <summary>
        /// Rebuilds the offsets first if a setter flagged them, then returns the live list for the
        /// ear. That same list object is cleared and refilled by a later rebuild.
        /// </summary>
        public IList<OffsetPoint> GetOffsets(Common.Interfaces.Enums.Earside earside)
        {
            this.UpdateOffsets();
            return this.m_offsets[earside];
        }

        /// <summary>
        /// For channels 0 and 1, each mapped to an ear by ToEarside, builds one point per
        /// transducer frequency. Each point holds the RETSPL for the channel's signal, the constant
        /// -10.0 and the channel's maximum level at that frequency. A channel without a transducer,
        /// or with signal None, keeps its previous points. The flag is cleared in every case, so
        /// those points stay until a setter raises it again.
        /// </summary>
        private void UpdateOffsets()
        {
            if (!this.m_offsetNeedUpdate)
            {
                return;
            }

            for (int channelIndex = 0; channelIndex < 2; ++channelIndex)
            {
                var earside = Common.Interfaces.Enums.EarsideExtensions.ToEarside(channelIndex);
                if (this.m_audiometer.Channels[channelIndex]?.OutputChannel?.Transducer is Common.Interfaces.Core.Aud.ITransducer transducer)
                {
                    var signal = this.m_audiometer.Channels[channelIndex].SignalType;
                    if( signal != SignalType.None )
                    {
                        this.m_offsets[earside].Clear();
                        foreach (var f in transducer.Frequencies)
                        {
                            var reft = transducer.GetRETSPL(signal, f, true);
                            double maxLevel = this.m_audiometer.Channels[channelIndex].GetMaxLevel(f, signal);
                            var o = new OffsetPoint(f, reft, -10.0, maxLevel);
                            this.m_offsets[earside].Add(o);
                        }
                    }
                }
            }
            this.m_offsetNeedUpdate = false;
        }
        #endregion

        #region Save

        /// <summary>
        /// Refreshes the left-ear cache and returns its first point, or the default value when the
        /// left audiogram is empty.
        /// </summary>
        public AudDataPoint GetAudDataPoint()
        {
            return this.GetAudiogram(Common.Interfaces.Enums.Earside.Left).FirstOrDefault();
        }

        public ClientInfo Client => this.m_client;

        #endregion
    }
}
