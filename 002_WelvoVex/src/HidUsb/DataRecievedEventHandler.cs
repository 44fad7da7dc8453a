/*
 * Declares an internal callback shape taking a sender and DataRecievedEventArgs, usable only
 * inside this assembly.
 */
namespace HidUsb
{
    internal delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);
}
