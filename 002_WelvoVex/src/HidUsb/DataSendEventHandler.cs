/*
 * Declares an internal callback shape taking a sender and DataSendEventArgs, usable only inside
 * this assembly.
 */
namespace HidUsb
{
    internal delegate void DataSendEventHandler(object sender, DataSendEventArgs args);
}
