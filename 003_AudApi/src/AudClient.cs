/*
 * Connects to a local service over a WCF duplex named-pipe channel, returning an IAudService proxy
 * whose callbacks go to the supplied IAudServiceContext. OpenService builds the channel factory
 * and proxy once and hands back that same proxy on later calls until CloseService clears both.
 * Timeouts become unlimited when a debugger is attached or a registry flag is set. The factory's
 * Opened and Closed events are passed on as PipeOpened and PipeClosed.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;

namespace AudApi
{
    //*****************************************************************************
    //*****************************************************************************
    //*****************************************************************************
    public class AudClient
    {
        /// <summary>
        /// Used for both open and close. This field and the next are set to TimeSpan.MaxValue in
        /// debug mode and keep that value for later calls on this instance.
        /// </summary>
        private TimeSpan m_initTimeout = new TimeSpan(0, 0, 20);
        private TimeSpan m_ioTimeout = new TimeSpan(0, 0, 5);
        private ChannelFactory<IAudService> m_channelFactory;
        private IAudService m_service;

        public event Action PipeOpened;
        public event Action PipeClosed;

        //*************************************************************************
        public IAudService OpenService(IAudServiceContext audServiceContext)
        {
            // An attached debugger turns on debug mode by itself; the registry is read only when
            // no debugger is attached.
            bool debugInterproc = Debugger.IsAttached;
            if (!debugInterproc)
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\SelviTix", false))
                {
                    // A missing key gives null through the ?. operator, and null fails the int
                    // test below. Only a nonzero DWORD turns debug mode on, so a string value such
                    // as "1" does not count.
                    object val = key?.GetValue("DebugInterproc", 0);
                    debugInterproc = val is int && (int)val != 0;
                }
            }

            if (debugInterproc)
            {
                m_initTimeout = TimeSpan.MaxValue;
                m_ioTimeout = TimeSpan.MaxValue;
            }

            try
            {
                // Only the first call builds the channel. Later calls return the existing proxy
                // and ignore their audServiceContext argument.
                if (m_channelFactory == null)
                {
                    // Setup the callback interface.
                    var context = new InstanceContext(audServiceContext);

                    // Create the binding object
                    var binding = new NetNamedPipeBinding()
                    {
                        OpenTimeout = m_initTimeout,
                        CloseTimeout = m_initTimeout,
                        SendTimeout = m_ioTimeout,
                        ReceiveTimeout = TimeSpan.MaxValue,
                    };

                    // ReceiveTimeout is unlimited so that an idle duplex session is not dropped
                    // while it waits for callbacks.
                    m_channelFactory = new DuplexChannelFactory<IAudService>(context, binding, new EndpointAddress(@"net.pipe://localhost/SelviTixAudService"));
                    m_channelFactory.Opened += OnPipeFactoryOpened;
                    m_channelFactory.Closed += OnPipeFactoryClosed;
                    // The handlers are attached before CreateChannel, so an opening of the factory
                    // during this call is still reported.
                    m_service = m_channelFactory.CreateChannel();
                }
            }
            catch
            {
            }

            // Returns null if the first build threw. If the factory was assigned before a later
            // step threw, later calls return null until CloseService resets the fields.
            return m_service;
        }

        //*************************************************************************
        public void CloseService()
        {
            // Does nothing when no factory exists, so repeated calls are harmless.
            if (m_channelFactory != null)
            {
                try
                {
                    // The handlers are detached first, so a close started here never raises
                    // PipeClosed.
                    m_channelFactory.Opened -= OnPipeFactoryOpened;
                    m_channelFactory.Closed -= OnPipeFactoryClosed;

                    // A faulted factory is not closed here. It is only dropped below.
                    if (m_channelFactory.State != CommunicationState.Faulted)
                    {
                        m_channelFactory.Close();
                    }
                }
                catch (Exception)
                {
                    // Abort tears the factory down when Close or the detaching steps threw.
                    m_channelFactory.Abort();
                }

                // Clearing both fields lets the next OpenService build a fresh factory and proxy.
                m_service = null;
                m_channelFactory = null;
            }
        }

        //*************************************************************************
        public void Abort()
        {
            // Needs a factory from OpenService. The fields are kept, so OpenService keeps
            // returning the same aborted proxy until CloseService runs.
            m_channelFactory.Abort();
        }

        //*************************************************************************
        public bool IsOpened
        {
            // False when no factory exists, and in every state other than Opened.
            get { return m_channelFactory?.State == CommunicationState.Opened; }
        }

        //*************************************************************************
        private void OnPipeFactoryOpened(object sender, EventArgs args)
        {
            PipeOpened?.Invoke();
        }

        //*************************************************************************
        private void OnPipeFactoryClosed(object sender, EventArgs args)
        {
            PipeClosed?.Invoke();
        }
    }
}
