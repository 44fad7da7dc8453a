/*
 * Tests for the JsonTools, SuiteProps and LicenseKey helpers, each test working in a fresh
 * temporary folder that the constructor creates and Dispose deletes with its contents. JSON
 * objects are saved to files or byte arrays and loaded back into an existing Item instance, either
 * as plain text or through a transform that CreateCryptoTransform builds from a password, with a
 * flag choosing encryption or decryption. In the cases checked here, failures show up as false or
 * null results and never as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common.SuiteTools;
using System.Security.Cryptography;
using Xunit;

public class SuiteToolsTests : IDisposable
{
    /// <summary>
    /// Item is the type that goes through JSON; its Values list checks that collections come back
    /// as well as the string.
    /// </summary>
    public class Item { public string Name { get; set; } public List<int> Values { get; set; } }

    /// <summary>
    /// The GUID in the folder name keeps each test instance's folder apart, because xUnit creates a
    /// new instance for every test.
    /// </summary>
    readonly string m_dir = Path.Combine(Path.GetTempPath(), "SuiteToolsTests_" + Guid.NewGuid().ToString("N"));

    public SuiteToolsTests() => Directory.CreateDirectory(m_dir);
    public void Dispose() => Directory.Delete(m_dir, true);

    static Item Sample(string name) => new Item { Name = name, Values = new List<int> { 1, 2, 3 } };

    [Fact]
    public void JsonFileSavesAndLoadsAndIsReplacedOnResave()
    {
        var path = Path.Combine(m_dir, "sub", "item.json");
        // The sub folder does not exist yet, so this successful save shows that Save creates
        // missing folders; the second save then overwrites the first.
        Assert.True(JsonTools.Save(Sample("first"), path, (ICryptoTransform)null));
        Assert.True(JsonTools.Save(Sample("second"), path, (ICryptoTransform)null));

        var loaded = new Item();
        Assert.True(JsonTools.Load(loaded, path, (ICryptoTransform)null));
        Assert.Equal("second", loaded.Name);
        Assert.Equal(new[] { 1, 2, 3 }, loaded.Values);
        // No .~save file is left beside the target after the saves.
        Assert.False(File.Exists(path + ".~save"));
        Assert.False(JsonTools.Load(new Item(), Path.Combine(m_dir, "missing.json"), (ICryptoTransform)null));
    }

    [Fact]
    public void EncryptedJsonFileNeedsTheRightPassword()
    {
        var path = Path.Combine(m_dir, "item.cjson");
        Assert.True(JsonTools.Save(Sample("secret"), path, SuiteProps.CreateCryptoTransform("pw", true)));
        // The plain name does not appear in the written text, which shows the transform was
        // applied to the file content.
        Assert.DoesNotContain("secret", File.ReadAllText(path));

        var loaded = new Item();
        Assert.True(JsonTools.Load(loaded, path, SuiteProps.CreateCryptoTransform("pw", false)));
        Assert.Equal("secret", loaded.Name);
        // A transform built from another password makes Load return false instead of throwing.
        Assert.False(JsonTools.Load(new Item(), path, SuiteProps.CreateCryptoTransform("other", false)));
    }

    [Fact]
    public void EncryptedJsonBytesRoundTrip()
    {
        Assert.True(JsonTools.Save(Sample("bytes"), out byte[] data, JsonTools.Flags.None, SuiteProps.CreateCryptoTransform("pw", true)));
        var loaded = new Item();
        Assert.True(JsonTools.Load(loaded, data, JsonTools.Flags.None, SuiteProps.CreateCryptoTransform("pw", false)));
        Assert.Equal("bytes", loaded.Name);
    }

    [Fact]
    public void JsonTextCreatesOnlyTheTypesTheSuiteWrites()
    {
        // The $type names a type from this test assembly and a generic List of Int32, and both are
        // created; a System.Version $type instead gives null, not an object.
        var own = JsonTools.DeserializeObject<object>("{\"$type\":\"SuiteToolsTests+Item, Common.SuiteTools.Tests\",\"Name\":\"own\","
            + "\"Values\":{\"$type\":\"System.Collections.Generic.List`1[[System.Int32, mscorlib]], mscorlib\",\"$values\":[4]}}");
        Assert.Equal("own", Assert.IsType<Item>(own).Name);
        Assert.Equal(new[] { 4 }, ((Item)own).Values);

        Assert.Null(JsonTools.DeserializeObject<object>("{\"$type\":\"System.Version, mscorlib\"}"));
    }

    [Fact]
    public void CompressionRoundTripsAndRejectsGarbage()
    {
        var data = Encoding.UTF8.GetBytes(new string('a', 1000));
        var compressed = SuiteProps.CompressData(data);
        // A thousand equal bytes compress to fewer than 1000 bytes.
        Assert.True(compressed.Length < data.Length);
        Assert.Equal(data, SuiteProps.DecompressData(compressed));
        Assert.Equal(new[] { 1, 2 }, (int[])SuiteProps.DecompressObject(SuiteProps.CompressObject(new[] { 1, 2 })));
        // Four arbitrary bytes are not compressed data, and decompressing them gives null.
        Assert.Null(SuiteProps.DecompressData(new byte[] { 1, 2, 3, 4 }));
    }

    [Fact]
    public void CryptoHelpersRoundTripAndHash()
    {
        var cipher = SuiteProps.EncryptString("pw", "clear text", "salt1234");
        Assert.NotEqual("clear text", cipher);
        Assert.Equal("clear text", SuiteProps.DecryptString("pw", cipher, "salt1234"));
        // A wrong password is checked only as not giving the clear text, so DecryptString may
        // return some value here rather than throw.
        Assert.NotEqual("clear text", SuiteProps.DecryptString("other", cipher, "salt1234"));

        var bytes = SuiteProps.EncryptBytes(new byte[] { 1, 2, 3 }, SuiteProps.CreateCryptoTransform("pw", true));
        // Only the first three bytes are compared, so any bytes DecryptBytes returns after them
        // are not checked.
        Assert.Equal(new byte[] { 1, 2, 3 }, SuiteProps.DecryptBytes(bytes, SuiteProps.CreateCryptoTransform("pw", false)).Take(3));
        // HashString returns lowercase hex; this is the fixed digest expected for "abc".
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", SuiteProps.HashString("abc"));
    }

    [Fact]
    public void LicenceIsRefusedWhenMissingOrNotForThisMachine()
    {
        Assert.False(LicenseKey.CheckLicense("pw", Path.Combine(m_dir, "missing.lic")));

        var path = Path.Combine(m_dir, "other.lic");
        var json = "{\"TimeLimit\":\"0\",\"Keys\":[\"key-a\",\"key-b\"],\"Data\":{\"ACT\":1}}";
        // The licence file holds the JSON encrypted with the same kind of transform the JSON tests
        // use.
        File.WriteAllBytes(path, SuiteProps.EncryptBytes(Encoding.UTF8.GetBytes(json), SuiteProps.CreateCryptoTransform("pw", true)));

        // The keys passed here differ from the file's key-a and key-b, so the check fails and the
        // data out value stays null.
        Assert.False(LicenseKey.CheckLicense("pw", path, out var data, out var _, new[] { "key-x", "key-y" }));
        Assert.Null(data);
        LicenseKey.Reset();
        // Reset is called first; then, with the file's own keys but a different password, the
        // licence is still refused.
        Assert.False(LicenseKey.CheckLicense("wrong", path, out data, out var _, new[] { "key-a", "key-b" }));
    }
}
