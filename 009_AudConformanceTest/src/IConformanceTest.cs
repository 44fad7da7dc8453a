/*
 * Contract for the test's active and running flags and its SPL meter.
 */
using System.ComponentModel;
using Common.Interfaces.Hardware;

internal interface IConformanceTest : INotifyPropertyChanged
{
    bool IsActive { get; set; }

    bool IsRunning { get; set; }

    ISplMeter SplMeter { get; }
}
