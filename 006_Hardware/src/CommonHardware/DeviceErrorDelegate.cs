/*
 * Callback signature for device errors, carrying a numeric code and message.
 */
namespace Hardware.CommonHardware
{
    public delegate void DeviceErrorDelegate(uint code, string message);
}
