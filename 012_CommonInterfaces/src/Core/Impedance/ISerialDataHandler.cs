/*
 * Callbacks for serial input: received text data, errors, and read timeouts.
 */
namespace Common.Interfaces.Core.Impedance
{
    public interface ISerialDataHandler
    {
        void OnError();
        void ProcessData(string data);
        void OnReadTimeout();
    }
}
