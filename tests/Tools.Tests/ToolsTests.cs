using System.IO;
using System.Text;
using Tools;
using Xunit;

public class CryptoWrapperTests
{
    [Fact]
    public void EncryptsInPlaceAndOnlyTheSamePasswordRestores()
    {
        byte[] plain = Encoding.UTF8.GetBytes("longer than one block of sixteen bytes");
        byte[] data = (byte[])plain.Clone();
        var crypto = new CryptoWrapper();

        crypto.Encrypt("secret", data);
        Assert.Equal(plain.Length, data.Length);
        Assert.NotEqual(plain, data);

        byte[] wrong = (byte[])data.Clone();
        crypto.Decrypt("other", wrong);
        Assert.NotEqual(plain, wrong);

        crypto.Decrypt("secret", data);
        Assert.Equal(plain, data);
    }
}

public class SupervisorKeyTests
{
    [Fact]
    public void NoKeyMeansNoSupervisor()
    {
        Assert.False(SupervisorKey.HaveSupervisor);
    }

    [Fact]
    public void RefusesMissingPlainAndEmptyKeys()
    {
        string path = Path.GetTempFileName();
        try
        {
            Assert.False(SupervisorKey.CheckKey(path + ".none", "5A3C9F12"));

            // The key must hold the drive's serial encrypted, not in plain text.
            File.WriteAllText(path, "5A3C9F12");
            Assert.False(SupervisorKey.CheckKey(path, "5A3C9F12"));

            // An empty key file decrypts to an empty text, which matches no serial.
            File.WriteAllBytes(path, new byte[0]);
            Assert.False(SupervisorKey.CheckKey(path, ""));
        }
        finally
        {
            File.Delete(path);
        }
    }
}

public class DeviceChangeWatcherTests
{
    [Fact]
    public void MatchesSameUsbVendorAndProduct()
    {
        Assert.True(DeviceChangeWatcher.MatchDevices(@"USB\VID_0D8C&PID_0014&MI_00\7&1A2B", @"{0.0.1.00000000}.{x}#usb\vid_0d8c&pid_0014&mi_00"));
        Assert.True(DeviceChangeWatcher.MatchDevices(@"USB\VID_0D8C&PID_0014\5&1", @"USB\VID_0D8C&PID_0014&MI_03"));
        Assert.False(DeviceChangeWatcher.MatchDevices(@"USB\VID_0D8C&PID_0014&MI_00", @"USB\VID_0D8C&PID_0014&MI_03"));
        Assert.False(DeviceChangeWatcher.MatchDevices(@"USB\VID_0D8C&PID_0014", @"USB\VID_0D8C&PID_0015"));
        Assert.False(DeviceChangeWatcher.MatchDevices(null, @"USB\VID_0D8C&PID_0014"));
    }
}
