/*
 * Callback type reporting a device error as a numeric code plus message text.
 */
namespace Hardware.CommonHardware;

public delegate void DeviceErrorDelegate(uint code, string message);
