/*
 * Wraps a Windows Forms Message, a struct copied in at construction, and exposes it read-only to
 * event handlers.
 */
using System;
using System.Windows.Forms;

namespace WelvoVex
{
    internal class MessageReceivedEventArgs : EventArgs
    {
        private readonly Message _message;

        public MessageReceivedEventArgs(Message message)
        {
            _message = message;
        }

        public Message Message
        {
            get { return _message; }
        }
    }
}
