/*
 * Writes product identity values to a connected device's EPROM from a command-line string and
 * returns an exit-style code: 0 on success, -1 on failure. WriteEPROM parses key=value pairs,
 * finds the device by Id among the HardwareManager's available devices, checks that it exposes a
 * writable IProductInfo, opens it and writes the values. Each failure is thrown as an Exception
 * and caught at the end, where an 's' in the flags suppresses the message box. WriteEPROM_Old
 * reads a different "flags/device" form and runs the same lookup and open checks.
 */
namespace SelviTix.Studio.Services
{
    using System;
    using System.Linq;

    using Common.Interfaces.Configuration;
    using Common.Interfaces.Enums;
    using Common.Interfaces.Hardware;
    using Common.SuiteTools;
    using Seldavex.MvvmTools.Helpers.Implementations;

    using Hardware.CommonHardware;
    using Hardware.HardwareManager;

    public static class EpromWriter
    {
        public static int WriteEPROM(string command, IConfiguration configuration)
        {
            // Declared outside the try so the catch block can test it for 's'. A failure before
            // the Flags key is parsed therefore always shows a message.
            var flags = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(command))
                {
                    SuiteProps.WinMessageBox("Usage:\n\n-EPROM:\"Device=DevId, ProductId=NNN, Serial=serial, Features=NNN, License=NNN, Options=NNN, OEM=NNN, Flags=qps\"");
                    // A null or empty command only shows the usage text, and the call counts as
                    // success, returning 0.
                    return 0;
                }

                using (new WaitCursor())
                {
                    string device = null;
                    string serial = null;
                    uint productId = 0, options = 0, features = 0, license = 0, oem = 0;

                    // Pairs may be separated by a comma or a semicolon. Keys are compared
                    // lowercased, so "ProductId" and "PRODUCTID" both match; unknown keys are
                    // ignored.
                    var helper = new CommandLineHelper { Separators = new[] { ',', ';' } };
                    helper.Parse(command, (cmd, args) =>
                    {
                        switch (cmd.ToLowerInvariant())
                        {
                            case "flags": flags = args; break;
                            case "device": device = args; break;
                            case "serial": serial = args; break;
                            // TryParse sets the out value to 0 when the text is not an unsigned
                            // integer, so a bad value such as "abc" or "-1" writes 0 instead of
                            // failing.
                            case "productid": uint.TryParse(args, out productId); break;
                            case "options": uint.TryParse(args, out options); break;
                            case "features": uint.TryParse(args, out features); break;
                            case "license": uint.TryParse(args, out license); break;
                            case "oem": uint.TryParse(args, out oem); break;
                        }
                        return null;
                    });

                    if (string.IsNullOrEmpty(device))
                        throw new Exception("No Device specified");

                    var hardwareManager = new HardwareManager(configuration);
                    // Device Ids are compared ordinally and case-insensitively, so "dev1" finds a
                    // device whose Id is "DEV1"; the first match wins.
                    var hardware = hardwareManager.AvailableDevices.FirstOrDefault(d => device.Equals(d.Id, StringComparison.OrdinalIgnoreCase));

                    if (hardware == null)
                        throw new Exception($"Device {device} not connected");

                    var product = hardware.Device.GetInterface<IProductInfo>();
                    if (product == null || !product.CanWrite)
                        throw new Exception("Cannot write to device EPROM");

                    using (var helper1 = new OpenDeviceHelper(hardware.Device))
                    {
                        if (!helper1.IsOpen)
                            throw new Exception($"Cannot connect to device {device}");

                        // The product id is cast to byte, keeping only its low 8 bits, so
                        // ProductId=300 is written as 44. The write happens while the using block
                        // holds the device open.
                        product.Write((byte) productId, options, features, serial, license, oem, flags);
                        return 0;
                    }
                }
            }
            catch (Exception ex)
            {
                if (flags.IndexOf('s') == -1)
                    SuiteProps.WinMessageBox(ex.Message);
            }
            return -1;
        }

        public static int WriteEPROM_Old(string command, IConfiguration configuration)
        {
            var flags = string.Empty;
            try
            {
                using (new WaitCursor())
                {
                    string deviceId;

                    // The form is "flags/device:..." or "device,...". With a '/', the part before
                    // it becomes the lowercased flags, and the device Id is the text before the
                    // first ':' or ','. For example, "qs/DEV1:5" gives flags "qs" and device
                    // "DEV1". A null command throws here, and the catch reports it.
                    var parts = command.Split('/');
                    if (parts.Length > 1)
                    {
                        flags = parts[0].ToLowerInvariant();
                        deviceId = parts[1].Split(':', ',')[0];
                    }
                    else
                    {
                        deviceId = command.Split(':', ',')[0];
                    }

                    var hardwareManager = new HardwareManager(configuration);
                    var hardware = hardwareManager.AvailableDevices.FirstOrDefault(d => deviceId.Equals(d.Id, StringComparison.OrdinalIgnoreCase));

                    if (hardware == null)
                        throw new Exception($"Device {deviceId} not connected");

                    var product = hardware.Device.GetInterface<IProductInfo>();
                    if (product == null || !product.CanWrite)
                        throw new Exception("Cannot write to device EPROM");

                    using (var helper = new OpenDeviceHelper(hardware.Device))
                    {
                        if (!helper.IsOpen)
                            throw new Exception($"Cannot connect to device {deviceId}");

                        return 0;
                    }
                }
            }
            catch (Exception ex)
            {
                if (flags.IndexOf('s') == -1)
                    SuiteProps.ErrorMessageBox(ex.Message);
            }
            return -1;
        }
    }
}
