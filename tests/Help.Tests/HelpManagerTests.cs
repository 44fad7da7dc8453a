/*
 * Tests how HelpManager.GetPage finds pages next to the help file. The tests set the private
 * static m_path by reflection and create the manager without running its constructor. Both tests
 * write that shared static, and the first resets it to null afterwards.
 */
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Help;
using Xunit;

public class HelpManagerTests
{
    // The constructor finds the help file beside the entry program, which the test host lacks, so
    // the found path is set directly.
    [Fact]
    public void GetPage_LooksBesideTheHelpFile_CultureFolderFirst()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string cultureDir = Directory.CreateDirectory(Path.Combine(dir, "de-DE")).FullName;
        foreach (string page in new[] { Path.Combine(dir, "Plain.html"), Path.Combine(dir, "Both.html"), Path.Combine(cultureDir, "Both.html") })
            File.WriteAllText(page, "");
        FieldInfo path = typeof(HelpManager).GetField("m_path", BindingFlags.NonPublic | BindingFlags.Static);
        path.SetValue(null, Path.Combine(dir, "Studio.chm"));
        // GetUninitializedObject skips the constructor, so no path search runs. Because m_path is
        // static, the value set above is still seen.
        var help = (HelpManager)FormatterServices.GetUninitializedObject(typeof(HelpManager));
        CultureInfo culture = CultureInfo.CurrentCulture;
        // With de-DE as the current culture, the lookup first tries the de-DE subfolder.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // Plain exists only in the base folder and is found there. Both exists in both folders
            // and resolves to the culture folder. A missing name and an empty name give null.
            Assert.Equal(Path.Combine(dir, "Plain.html"), help.GetPage("Plain"));
            Assert.Equal(Path.Combine(cultureDir, "Both.html"), help.GetPage("Both"));
            Assert.Null(help.GetPage("Missing"));
            Assert.Null(help.GetPage(""));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
            path.SetValue(null, null);
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void GetPage_WithNoHelpFileFound_FindsNoPage()
    {
        typeof(HelpManager).GetField("m_path", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        var help = (HelpManager)FormatterServices.GetUninitializedObject(typeof(HelpManager));

        Assert.Null(help.GetPage("about"));
    }
}
