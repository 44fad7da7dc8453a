using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Modules.VROAModule.Base.Remote
{
    /// <summary>
    /// Lets remote VRA display clients find this computer: once a second it broadcasts "tag:port" on the
    /// local network (UDP, to the same port number), where port is the one the remote server listens on.
    /// </summary>
    public class IPBroadcaster
    {
        private const int IntervalMs = 1000;

        private readonly string m_tag;
        private UdpClient m_client;
        private Timer m_timer;

        public IPBroadcaster(string tag)
        {
            m_tag = tag;
        }

        public void StartServer(int port)
        {
            Stop();
            m_client = new UdpClient { EnableBroadcast = true };
            var message = Encoding.UTF8.GetBytes($"{m_tag}:{port}");
            var target = new IPEndPoint(IPAddress.Broadcast, port);
            m_timer = new Timer(_ =>
            {
                try
                {
                    m_client?.Send(message, message.Length, target);
                }
                catch (Exception)
                {
                    // No network: the next tick tries again.
                }
            }, null, 0, IntervalMs);
        }

        public void Stop()
        {
            m_timer?.Dispose();
            m_timer = null;
            m_client?.Close();
            m_client = null;
        }
    }
}
