using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WelvoVex
{
    /// <summary>
    /// Hidden window whose handle is given to the USB port for device notifications; it raises
    /// MessageReceived for the message types passed to WatchMessage. Messages arrive through the
    /// message loop of the thread that created it.
    /// </summary>
    internal class MessageEvents : NativeWindow
    {
        private readonly HashSet<int> m_watchedMessages = new HashSet<int>();

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public MessageEvents()
        {
            // Where no window system can start (no display under Mono) there is no window, the
            // handle stays zero and no message arrives.
            try
            {
                CreateHandle(new CreateParams());
            }
            catch (TypeInitializationException)
            {
            }
        }

        public IntPtr WindowHandle
        {
            get { return Handle; }
        }

        public void WatchMessage(int message)
        {
            m_watchedMessages.Add(message);
        }

        protected override void WndProc(ref Message m)
        {
            if (m_watchedMessages.Contains(m.Msg))
            {
                MessageReceived?.Invoke(this, new MessageReceivedEventArgs(m));
            }

            base.WndProc(ref m);
        }
    }
}
