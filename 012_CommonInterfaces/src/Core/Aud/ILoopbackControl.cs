using System.Collections.Generic;
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Aud
{

/// <summary>
/// Selects and toggles a loopback input device; the addNone flag shifts list indices by one.
/// </summary>
public interface ILoopbackControl
{

	/// <summary>
	/// Enumerate loopback capable, loopback inputs
	/// </summary>
	/// <param name="addNone">
	/// Should the none be in the list or not.
	/// True: The first entry index 0 will be the absence of the device, just a none
	/// Values greater than 0: they are indeces of device list where index 0 is none
	/// False: The first entry index 0 will be the first device. Everything is one off.
	/// </param>
	/// <returns>List of devices available</returns>
	IList<IStreamingDeviceInfo> EnumerateDevices(bool addNone = false);

	/// <summary>
	/// Activate loopback state: true to activate the given loopback device, false to deactivate it.
	/// </summary>
	bool IsActive {get; set; }

	/// <summary>
	/// Get or set device
	/// </summary>
	IStreamingDeviceInfo Device {get; set; }
}
}
