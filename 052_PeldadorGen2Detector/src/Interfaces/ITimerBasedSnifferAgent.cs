/*
 * Extends the agent contract with a SearchDevices call that scans for devices on demand.
 */
namespace Peldador.Gen2.Detector.Interfaces
{
   interface ITimerBasedSnifferAgent : ISnifferAgent
   {
      void SearchDevices();
   }
}
