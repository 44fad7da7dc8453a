/*
 * Hosts one AudService object on a local named-pipe WCF endpoint and relays the host's lifecycle
 * to this class's events. Start builds and opens the host, handing the service a reference back to
 * this server. It returns false and clears the host if endpoint setup or opening throws. Stop
 * unhooks the host handlers first, asks the service to close its link, then closes or aborts the
 * host. Disconnect only raises RequestClose while a host exists.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace AudApi
{
  public class AudServer
  {
    public event Action Opened;
    public event Action Closed;
    public event Action RequestClose;

    public bool Start()
    {
      // Debug mode is on when a debugger is attached or, failing that, when a current-user
      // registry value is a nonzero int; a missing key or a non-int value leaves it off.
      bool debugInterproc = Debugger.IsAttached;
      if (!debugInterproc)
      {
        RegistryKey oKey = Registry.CurrentUser.OpenSubKey("Software\\SelviTix", false);
        if (oKey != null)
        {
          object o = oKey.GetValue("DebugInterproc", 0);
          debugInterproc = o is int && ((int)o) != 0;
        }
      }

      // Unlimited timeouts keep a paused process on either end from tripping open, close or send
      // timeouts; the fields keep these values for later Start calls.
      if (debugInterproc)
      {
        m_initTimeout = TimeSpan.MaxValue;
        m_ioTimeout = TimeSpan.MaxValue;
      }

      m_audService = new AudService(this);

      // Passing an instance makes the host serve every call through this single object; the
      // endpoint name below is resolved against this base address.
      m_serviceHost = new ServiceHost(m_audService, new Uri("net.pipe://localhost"));
      m_serviceHost.OpenTimeout = m_initTimeout;
      m_serviceHost.CloseTimeout = m_initTimeout;

      try
      {
        NetNamedPipeBinding oBinding = new NetNamedPipeBinding();
        oBinding.OpenTimeout = m_initTimeout;
        oBinding.CloseTimeout = m_initTimeout;
        oBinding.SendTimeout = m_ioTimeout;
        // Unlimited receive timeout keeps an idle client session from being dropped.
        oBinding.ReceiveTimeout = TimeSpan.MaxValue;

        m_serviceHost.AddServiceEndpoint(typeof(IAudService), oBinding, "SelviTixAudService");

        ServiceDebugBehavior oBehavior = m_serviceHost.Description.Behaviors.Find<ServiceDebugBehavior>();
        if (oBehavior != null)
        {
          oBehavior.IncludeExceptionDetailInFaults = true;
        }

        m_serviceHost.Opened += new EventHandler(OnServiceHostOpened);
        m_serviceHost.Closed += new EventHandler(OnServiceHostClosed);
        m_serviceHost.Faulted += new EventHandler(OnServiceHostFaulted);

        m_serviceHost.Open();
      }
      catch (Exception)
      {
        // Clearing the host makes Stop a no-op after a failed start.
        m_serviceHost = null;
        return false;
      }

      return true;
    }

    public void Stop()
    {
      if (m_serviceHost != null)
      {
        try
        {
          // Removing the handlers first means the shutdown below raises no Opened or Closed; a new
          // delegate to the same method on this instance compares equal, so removal works.
          m_serviceHost.Opened -= new EventHandler(OnServiceHostOpened);
          m_serviceHost.Closed -= new EventHandler(OnServiceHostClosed);
          m_serviceHost.Faulted -= new EventHandler(OnServiceHostFaulted);

          m_audService.CloseLink();

          // A faulted host cannot close gracefully, so it is aborted; an exception during close
          // also falls back to Abort.
          if (m_serviceHost.State != System.ServiceModel.CommunicationState.Faulted)
          {
            m_serviceHost.Close();
          }
          else
          {
            m_serviceHost.Abort();
          }
        }
        catch (Exception)
        {
          m_serviceHost.Abort();
        }

        m_audService = null;
        m_serviceHost = null;
      }
    }

    public void Disconnect()
    {
      if (m_serviceHost != null)
      {
        RequestClose?.Invoke();
      }
    }

    private void OnServiceHostOpened(object sender, EventArgs args)
    {
      Opened?.Invoke();
    }

    private void OnServiceHostClosed(object sender, EventArgs args)
    {
      Closed?.Invoke();
    }

    /// <summary>
    /// Subscribers see a fault as Closed and cannot tell the two apart.
    /// </summary>
    private void OnServiceHostFaulted(object sender, EventArgs args)
    {
      Closed?.Invoke();
    }

    /// <summary>
    /// Defaults are 20 seconds for opening and closing and 5 seconds per send.
    /// </summary>
    private TimeSpan m_initTimeout = new TimeSpan(0, 0, 20);
    private TimeSpan m_ioTimeout = new TimeSpan(0, 0, 5);

    private ServiceHost m_serviceHost;
    private AudService m_audService;
  }
}
