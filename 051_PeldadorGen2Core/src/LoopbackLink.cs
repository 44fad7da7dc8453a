/*
 * In-memory link layer that echoes writes back as reads. Write stores the string and raises
 * DataReceived, and Read returns the last stored string. Opening, closing and the open-state query
 * are not supported, so callers must not drive it through those members.
 */
using System;
using System.Collections.Generic;
using Peldador.Gen2.Core.Interfaces;

namespace Peldador.Gen2.Core
{
    internal class LoopbackLink : ILinkLayer
    {
        #region Event handlers

        public event EventHandler DataReceived;
        public event EventHandler DataSent;

        #endregion

        #region Properties

        public bool IsOpen
        {
            get { throw new NotSupportedException("Not supported by the loopback link"); }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Holds only the most recent write; each new Write overwrites the previous value.
        /// </summary>
        private string m_currentData;

        #endregion

        #region Public methods

        public ICollection<string> Read()
        {
            // Reading does not clear the value, so repeated reads return the same string. Before
            // any Write, the list contains a single null.
            return new List<String> {m_currentData};
        }


        public void Write(string data)
        {
            // The data is stored before DataReceived fires, so a handler that calls Read sees the
            // new value.
            m_currentData = data;
            if(DataReceived != null)
            {

                DataReceived(this, EventArgs.Empty);
            }
        }


        public void Open()
        {
            throw new NotSupportedException("Not supported by the loopback link");
        }

        public void Close()
        {
            throw new NotSupportedException("Not supported by the loopback link");
        }

        #endregion
    }
}
