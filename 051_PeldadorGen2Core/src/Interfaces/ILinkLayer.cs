/*
 * Lowest link contract: open or close the link, write a string, and read back a collection of
 * strings, with events for data received and data sent.
 */
using System;
using System.Collections.Generic;

namespace Peldador.Gen2.Core.Interfaces
{
    internal interface ILinkLayer
    {
        bool IsOpen { get; }
        event EventHandler DataReceived;
        event EventHandler DataSent;        
        void Open();
        void Close();
        void Write(string data);
        ICollection<string> Read();
    }

    /// <summary>
    /// Adds a maximum message length and a message encoding type to the base link contract.
    /// </summary>
    internal interface IMMFLinkLayer : ILinkLayer
    {
        int MaxMessageLength { get; }
        MessageEncodingType MessageEncodingType { get; }
    }
}
