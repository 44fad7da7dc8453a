/*
 * Exercises SettingsManager against a throwaway folder tree under the temp path, one subfolder per
 * configuration name, so two managers built with the same name share their files. Each test builds
 * managers through Config, which also sets SuiteProps.Configuration. Most tests save with one
 * manager and reload with a fresh one to see what reached disk. The cases cover per-user settings
 * across user switches, setting objects kept by reference across switches, export and import by
 * module, and encrypting configurations with users lacking a key. They also cover refusing foreign
 * types on import, per-setting access levels, and merging default files under saved ones.
 */
using System;
using System.IO;
using Common.Config;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Impedance;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Vo;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Moq;
using Xunit;

namespace Settings.Tests
{
    public class SettingsManagerTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance; Dispose deletes it whole.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The tests' logged-in user, a mock whose only set member is its Guid.
        /// </summary>
        private readonly IUser m_user = Mock.Of<IUser>(u => u.Guid == new Guid("0b5e6c1a-52d1-4f0c-9d3e-7a1f00c2ab44"));

        /// <summary>A configuration whose folders lie under <paramref name="name"/>; files are encrypted only when <paramref name="encrypted"/>.</summary>
        private IConfiguration Config(string name, bool encrypted = false)
        {
            var dir = Path.Combine(m_root, name);
            // Mock.Of builds the configuration from the property equalities, and Mock.Get turns it
            // back into a Mock so the encryption transforms can still be set up afterwards.
            var config = Mock.Get(Mock.Of<IConfiguration>(c => c.CommonSettingsPath == Path.Combine(dir, "Common") && c.UserSettingsPath == Path.Combine(dir, "Users")
                                                && c.DataPath == Path.Combine(dir, "Data") && c.DefaultSettingsPath == Path.Combine(dir, "Defaults")));
            if (encrypted)
            {
                // Returns with a lambda makes each read of the property yield a newly created
                // transform instead of one shared object.
                config.SetupGet(c => c.EncryptorTransform).Returns(() => SuiteProps.CreateCryptoTransform("pw", true));
                config.SetupGet(c => c.DecryptorTransform).Returns(() => SuiteProps.CreateCryptoTransform("pw", false));
            }
            // As at the program's start, the suite's configuration is the one the settings are read with.
            return SuiteProps.Configuration = config.Object;
        }

        public void Dispose()
        {
            if (Directory.Exists(m_root))
                Directory.Delete(m_root, true);
        }

        [Fact]
        public void SavedUserSettingIsLoadedAgainForTheSameUser()
        {
            // Calling Config("a") twice points both managers at the same folders, so the reload
            // sees only what Save wrote.
            var manager = new SettingsManager(Config("a"));
            manager.Load(m_user);
            manager.GetSetting<ImpSettings>().Device = "GSI 39";
            manager.Save();

            var reloaded = new SettingsManager(Config("a"));
            reloaded.Load(m_user);
            Assert.Equal("GSI 39", reloaded.GetSetting<ImpSettings>().Device);
        }

        [Fact]
        public void UserSettingsAreThoseOfTheLoggedInUser_AcrossASwitchOfUser()
        {
            var other = Mock.Of<IUser>(u => u.Guid == new Guid("6d1f2e3a-0c4b-4e55-8f1a-2b3c4d5e6f70"));
            var first = new SettingsManager(Config("a"));
            first.Load(m_user);
            first.GetSetting<GeneralSettings>().DefaultEarside = Earside.Left;
            first.Save();

            // The program reads the general settings before anyone logs in.
            var manager = new SettingsManager(Config("a"));
            // The object is fetched before any Load. The asserts below show that each Load refills
            // this same instance instead of replacing it.
            var general = manager.GetSetting<GeneralSettings>();
            manager.Load(m_user);
            Assert.Equal(Earside.Left, general.DefaultEarside);

            manager.Load(other);
            Assert.Same(general, manager.GetSetting<GeneralSettings>());
            // The other user never saved, so DefaultEarside reads Right for them.
            Assert.Equal(Earside.Right, general.DefaultEarside);
            // This false is set while the other user is loaded. The first user reads true
            // meanwhile, and the other user gets false back after switching away and back.
            general.HelpTopmost = false;

            manager.Load(m_user);
            Assert.Equal(Earside.Left, general.DefaultEarside);
            Assert.True(general.HelpTopmost);
            manager.Save();
            manager.Load(other);
            Assert.False(general.HelpTopmost);
            Assert.Equal(Earside.Right, general.DefaultEarside);
        }

        [Fact]
        public void AChildSettingsObjectAnOpenModuleHolds_ShowsTheSettingsOfTheUserSwitchedTo()
        {
            var other = Mock.Of<IUser>(u => u.Guid == new Guid("6d1f2e3a-0c4b-4e55-8f1a-2b3c4d5e6f70"));
            var first = new SettingsManager(Config("a"));
            first.Load(m_user);
            first.GetSetting<RemSettings>().MpoSettings.RunCount = 4;
            first.Save();

            // The MPO test keeps the MPO settings of the REM settings it was made with.
            var manager = new SettingsManager(Config("a"));
            manager.Load(other);
            // The child object is taken once, with the other user loaded; RunCount 2 is what a
            // user without saved REM settings reads.
            var mpo = manager.GetSetting<RemSettings>().MpoSettings;
            Assert.Equal(2, mpo.RunCount);

            manager.Load(m_user);
            Assert.Equal(4, mpo.RunCount);
            mpo.ShowUcl = false;
            manager.Load(other);
            Assert.Equal(2, mpo.RunCount);
            Assert.True(mpo.ShowUcl);
            manager.Load(m_user);
            Assert.False(mpo.ShowUcl);
            // The same MpoSettings instance survives every switch, so a test holding it sees each
            // user's values in turn.
            Assert.Same(mpo, manager.GetSetting<RemSettings>().MpoSettings);
        }

        [Fact]
        public void ExportOfAModuleHoldsItsSettingsOnly_AndImportRestoresThem()
        {
            var manager = new SettingsManager(Config("a"));
            manager.GetSetting<MT10Settings>().PortName = "COM3";
            manager.GetSetting<VoSettings>().VideoQuality = 3;
            manager.Save();
            Assert.Contains(ModuleId.Impedance, manager.GetExportModules());
            var file = Path.Combine(m_root, "export.json");
            // Only the Impedance module is exported. After import the MT10 port comes across,
            // while VideoQuality stays at -1, the value configuration b reads with no saved file.
            Assert.True(manager.Export(file, new[] { ModuleId.Impedance }));

            var other = new SettingsManager(Config("b"));
            Assert.True(other.Import(file));
            Assert.Equal("COM3", other.GetSetting<MT10Settings>().PortName);
            Assert.Equal(-1, other.GetSetting<VoSettings>().VideoQuality);
        }

        // A user without a key keeps plain .json settings under an encrypting configuration.
        [Fact]
        public void SettingsOfAUserWithoutAKey_AreExportedAndImportedAsTheyAreRead()
        {
            var manager = new SettingsManager(Config("a", true));
            manager.Load(m_user);
            manager.GetSetting<ImpSettings>().Device = "GSI 39";
            var file = Path.Combine(m_root, "export.json");
            Assert.True(manager.Export(file));

            // Configurations a and b are built with the same encrypting transforms. The reload
            // afterwards shows that the import reached disk in b.
            var other = new SettingsManager(Config("b", true));
            other.Load(m_user);
            Assert.True(other.Import(file));
            var reloaded = new SettingsManager(Config("b", true));
            reloaded.Load(m_user);
            Assert.Equal("GSI 39", reloaded.GetSetting<ImpSettings>().Device);
        }

        // Reading a default marks the user's dates, which are kept as plain as the settings of a user without a key.
        [Fact]
        public void AUserWithoutAKeyLogsInAgain_AfterReadingDefaultsUnderAnEncryptingConfiguration()
        {
            var dir = Path.Combine(m_root, "a");
            Directory.CreateDirectory(Path.Combine(dir, "Data", "DefaultSettings"));
            // An empty default file for GeneralSettings makes the first Load read a default. The
            // reload then checks that the user's saved value still loads under encryption.
            File.WriteAllText(Path.Combine(dir, "Data", "DefaultSettings", "GeneralSettings.json"), "{ }");
            var manager = new SettingsManager(Config("a", true));
            manager.Load(m_user);
            manager.GetSetting<GeneralSettings>().DefaultEarside = Earside.Left;
            manager.Save();

            var reloaded = new SettingsManager(Config("a", true));
            reloaded.Load(m_user);
            Assert.Equal(Earside.Left, reloaded.GetSetting<GeneralSettings>().DefaultEarside);
        }

        [Fact]
        public void ImportOfASettingThatNamesATypeTheSuiteNeverWrites_IsRefusedAndWritesNothing()
        {
            var manager = new SettingsManager(Config("a"));
            var file = Path.Combine(Directory.CreateDirectory(m_root).FullName, "import.json");
            // $type asks Newtonsoft.Json to create the named type, and the test expects the import
            // to throw a JsonException for it.
            File.WriteAllText(file, "{ \"CommonSettings\": { \"VoSettings\": { \"$type\": \"System.Version, mscorlib\" } } }");

            Assert.ThrowsAny<Newtonsoft.Json.JsonException>(() => new SettingsExportImport(manager).Import(file));
            // Nothing was written: the common VoSettings file under configuration a is absent
            // afterwards.
            Assert.False(File.Exists(Path.Combine(m_root, "a", "Common", "VoSettings.cjson")));
        }

        [Fact]
        public void AccessLevelIsKeptPerSetting()
        {
            var manager = new SettingsManager(Config("a"));
            manager.GetSetting<VoSettings>().SetAccessLevel(nameof(VoSettings.VideoQuality), AccessLevel.Technician);
            manager.Save();

            var vo = new SettingsManager(Config("a")).GetSetting<VoSettings>();
            // For a property with no stored level, the default passed in comes back, as the
            // JpeqQuality check shows.
            Assert.Equal(AccessLevel.Technician, vo.GetAccessLevel(nameof(VoSettings.VideoQuality), AccessLevel.Developer));
            Assert.Equal(AccessLevel.Developer, vo.GetAccessLevel(nameof(VoSettings.JpeqQuality), AccessLevel.Developer));
        }

        [Fact]
        public void ChangedDefaultsAreMergedUnderTheSavedSettings()
        {
            var dir = Path.Combine(m_root, "a");
            Directory.CreateDirectory(Path.Combine(dir, "Common"));
            Directory.CreateDirectory(Path.Combine(dir, "Data", "DefaultSettings"));
            // The saved file sets only VideoQuality 3, and the default file sets JpeqQuality 60
            // and VideoQuality 1. The merge takes 60 from the defaults and keeps the saved 3 over
            // the default 1.
            File.WriteAllText(Path.Combine(dir, "Common", "VoSettings.cjson"), "{ \"VideoQuality\": 3 }");
            File.WriteAllText(Path.Combine(dir, "Data", "DefaultSettings", "VoSettings.cjson"), "{ \"JpeqQuality\": 60, \"VideoQuality\": 1 }");

            var vo = new SettingsManager(Config("a")).GetSetting<VoSettings>();
            Assert.Equal(60, vo.JpeqQuality);
            Assert.Equal(3, vo.VideoQuality);
        }

        // Defaults read for a user mark that user's dates changed; saving after the user has logged out still works.
        [Fact]
        public void SettingsAreSavedAfterTheUserLogsOut_WhenTheUserReadDefaults()
        {
            var dir = Path.Combine(m_root, "a");
            Directory.CreateDirectory(Path.Combine(dir, "Data", "DefaultSettings"));
            File.WriteAllText(Path.Combine(dir, "Data", "DefaultSettings", "GeneralSettings.json"), "{ }");
            var manager = new SettingsManager(Config("a"));
            manager.Load(m_user);
            manager.GetSetting<GeneralSettings>().DefaultEarside = Earside.Left;

            // Load(null) logs the user out before the save; the reload shows the change made while
            // logged in was still written.
            manager.Load(null);
            manager.Save();

            var reloaded = new SettingsManager(Config("a"));
            reloaded.Load(m_user);
            Assert.Equal(Earside.Left, reloaded.GetSetting<GeneralSettings>().DefaultEarside);
        }
    }
}
