/*
 * Tests for the Studio's services. Command-line parsing drives file encryption, EPROM arguments
 * and the choice of start module. Other tests check resource keys against the XAML dictionaries,
 * session auto-save and auto-load, client store permissions, user access and lockout, update
 * selection, keyboard override state, plugin discovery and the Noah IMC link. Most tests build
 * their collaborators from Moq mocks of `IConfiguration` and `ISettingsManager`. Tests that touch
 * the disk work in a per-instance temporary directory, which `Dispose` deletes after the test.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using Common.Config.Suite;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Common;
using Common.Data.Hit.Common;
using Common.Data.Hit.FrequencyResponse;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Configuration;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Himsa.IMC2.DataDefinitions;
using Himsa.Noah.Modules;
using Moq;
using Newtonsoft.Json;
using Seldavex.Imc.ServerWrapper;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Helpers.Implementations;
using SelviTix.Studio.Plugins;
using SelviTix.Studio.Services;
using Xunit;

namespace SelviTix.Studio.Tests
{
    public class CommandLineTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own directory, which
        /// the constructor creates and `Dispose` deletes.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "StudioTests_" + Guid.NewGuid().ToString("N"));

        public CommandLineTests() => Directory.CreateDirectory(m_dir);

        public void Dispose() => Directory.Delete(m_dir, true);

        /// <summary>
        /// Records every option the parser reports, with its value, in order of first sight. It
        /// parses the helper's own command line when `commandLine` is null and the given text
        /// otherwise.
        /// </summary>
        private static Dictionary<string, string> Options(CommandLineHelper helper, string commandLine = null)
        {
            var options = new Dictionary<string, string>();
            Func<string, string, int?> take = (cmd, param) => { options[cmd] = param; return null; };
            if (commandLine == null)
                helper.Parse(take);
            else
                helper.Parse(commandLine, take);
            return options;
        }

        [Fact]
        public void EncryptAndDecryptRoundTripAFile()
        {
            var configuration = new ConfigurationNS.Configuration("Studio", typeof(CommandLineTests).Assembly);
            var plain = Path.Combine(m_dir, "data.txt");
            var text = "Audiogram export of client 0042";
            File.WriteAllText(plain, text);

            // As App does: the file is the option's value or -in, with -out and -password.
            var helper = new CommandLineHelper($"-encrypt:\"{plain}\" -out:\"{Path.Combine(m_dir, "data.ctxt")}\" -password:secret", false);
            var options = Options(helper);
            // The file comes from the `encrypt` option's value, or from `-in` when that value is
            // null.
            var encrypted = FileCrypter.EncryptFile(options["encrypt"] ?? helper["in"], helper["out"], helper["password"], configuration);
            Assert.NotEqual(text, File.ReadAllText(encrypted));

            File.Delete(plain);
            // With no output path given, decryption writes to the source's original path, which is
            // why the plain file is deleted first and its path comes back.
            var decrypted = FileCrypter.DecryptFile(encrypted, null, "secret", configuration);
            Assert.Equal(plain, decrypted);
            // The decrypted text is compared after trimming trailing NUL characters, so padding
            // left by the cipher does not count.
            Assert.Equal(text, File.ReadAllText(decrypted).TrimEnd('\0'));

            // An empty password means the built-in key both ways.
            FileCrypter.EncryptFile(plain, encrypted, "", configuration);
            File.Delete(plain);
            FileCrypter.DecryptFile(encrypted, null, "", configuration);
            Assert.Equal(text, File.ReadAllText(plain).TrimEnd('\0'));
        }

        [Fact]
        public void EpromArgumentIsSplitIntoItsFields()
        {
            // Commas and semicolons both separate fields, and a quoted value keeps its inner
            // space.
            var options = Options(new CommandLineHelper { Separators = new[] { ',', ';' } },
                "Device=AUD1, ProductId=300, Serial=\"AB 12\"; Features=7, License=0, Options=1, OEM=2, Flags=qps");
            Assert.Equal("AUD1", options["Device"]);
            Assert.Equal("AB 12", options["Serial"]);
            Assert.Equal("qps", options["Flags"]);
            // The keys come back in the order they were written.
            Assert.Equal(new[] { "Device", "ProductId", "Serial", "Features", "License", "Options", "OEM", "Flags" }, options.Keys);

            // Without a connected device nothing is written; flag s keeps the error silent.
            Assert.Equal(-1, EpromWriter.WriteEPROM("Device=AUD1, Flags=s", Mock.Of<IConfiguration>()));
        }

        [Fact]
        public void ModuleAndTestOptionsPickTheStartModule()
        {
            var start = new StartModule();
            // `-client` and `-exit` are parsed too, but `Pick` claims only the three options
            // listed below.
            var helper = new CommandLineHelper("-module:rem -test:VideoOtoscopy -calibrate:nomodule -client:\"ActiveAudTest 1\" -exit", false);
            var handled = new List<string>();
            helper.Parse((cmd, param) => { if (start.Pick(cmd, param, helper)) handled.Add(cmd); return null; });

            Assert.Equal(new[] { "module", "test", "calibrate" }, handled);
            // The last option wins: an unknown module to calibrate falls back to the audiometer.
            Assert.Equal(ModuleId.Aud, start.ModuleId);
            // The test id and the calibrate request, as "calibrate nomodule", are both collected
            // as start parameters.
            Assert.Equal(new object[] { TestId.VideoOtoscopy, "calibrate nomodule" }, start.Parameters);

            start = new StartModule();
            // Module names are matched regardless of case: both "rem" and "Rem" select REM.
            start.Pick("module", "Rem", helper);
            Assert.Equal(ModuleId.Rem, start.ModuleId);
            start.Pick("module", "unknown", helper);
            // Picked directly, an unknown module name gives `ModuleId.None`; the calibrate option
            // is the case that falls back to AUD.
            Assert.Equal(ModuleId.None, start.ModuleId);
            // `activeaud` needs no value and selects AUD.
            start.Pick("activeaud", null, helper);
            Assert.Equal(ModuleId.Aud, start.ModuleId);

            // A second start forwards its arguments (the program's path first): they pick alike.
            start = StartModule.FromArguments(new[] { "Studio.exe", "-test:VideoOtoscopy", "-client:ActiveAudTest 1", "-activeaud" });
            Assert.Equal(ModuleId.Aud, start.ModuleId);
            // Here the client option adds no parameter; only the test id is collected.
            Assert.Equal(new object[] { TestId.VideoOtoscopy }, start.Parameters);
        }
    }

    public class ResourceKeyTests
    {
        // The dictionaries App.LoadResources merges into the application's resources.
        private static readonly string[] s_dictionaries =
        {
            "039_CommonSybeVelControls/src/ColorsDefault.xaml", "039_CommonSybeVelControls/src/Brushes.xaml",
            "068_CommonSelviTixUiElements/src/Style/SybeVel.xaml", "066_CommonIcons/src/Icons.xaml"
        };

        [Fact]
        public void EveryKeyTheCodeFindsInTheApplicationResourcesIsDefined()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test's output directory until it reaches the folder holding the
            // solution file; if no ancestor holds it, `root` becomes null and the test throws.
            while (!File.Exists(Path.Combine(root.FullName, "SelviTix.sln")))
                root = root.Parent;
            // Collects every `x:Key` value defined in the four dictionaries.
            var defined = new HashSet<string>(s_dictionaries.SelectMany(d =>
                System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(Path.Combine(root.FullName, d)), "x:Key=\"([^\"]+)\"").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value)));

            // The help part's own keys come with its help window's dictionaries.
            var lookUps = Directory.GetFiles(root.FullName, "*.cs", SearchOption.AllDirectories)
                .Where(f => !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar) && !f.Contains("049_Help") && !f.Contains(Path.DirectorySeparatorChar + "tests" + Path.DirectorySeparatorChar))
                .SelectMany(f => System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(f), "(?:FindResource|ResourceBrush|ResourceColor)\\(\"([^\"]+)\"\\)").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value))
                .Distinct().ToList();
            // Proves the scan found keys at all, so an empty list cannot pass the final check.
            Assert.Contains("HelpIcon", lookUps);
            Assert.Empty(lookUps.Where(k => !defined.Contains(k)));
        }
    }

    public class SessionFileTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "StudioSessions_" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The directory is created only by `AutoSave`, so it may not exist when the test ends.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(m_dir))
                Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// A left-ear HIT session with one frequency-response data set holding one curve; the
        /// curve's single probe point carries `output` as its `Output`.
        /// </summary>
        private static SimpleSession HitSession(double output)
        {
            var session = new SimpleSession(ModuleId.Hit, Earside.Left);
            var dataSet = new HitDataSet(TestId.FrequencyResponse);
            dataSet.Add(new FrequencyResponseCurveData { Points = new[] { new ProbePoint(1000, 60, output) } });
            session.Add(dataSet);
            return session;
        }

        [Fact]
        public void AutoSaveWritesTheChosenModulesAndAutoLoadOpensThem()
        {
            var file = new SessionFile();
            var hit = HitSession(92);
            // The first path sits in a subdirectory that does not exist yet, so `AutoSave` has to
            // create it.
            var paths = new[] { Path.Combine(m_dir, "a", "auto.json"), Path.Combine(m_dir, "b.json") };

            // Only the chosen modules are written, and only with new data unless forced.
            Assert.False(file.AutoSave(new[] { hit }, paths, new[] { ModuleId.Rem }, false));
            // A null module list means every module is written, and the session has new data, so
            // something is saved.
            Assert.True(file.AutoSave(new[] { hit }, paths, null, false));
            hit.HasNewData = false;
            Assert.False(file.AutoSave(new[] { hit }, paths, null, false));
            // Forcing writes even without new data.
            Assert.True(file.AutoSave(new[] { hit }, paths, new[] { ModuleId.Hit }, true));
            // Each of the given paths gets the file.
            Assert.All(paths, p => Assert.True(File.Exists(p)));

            // Auto load makes the session that is not open and reads the data into it.
            var opened = new List<ISession>();
            // `Load` calls the factory with the module and ear side of a session it needs, then
            // reads the data into the session returned.
            Assert.True(SessionFile.Load(paths[1], opened, (m, e) => { var s = new SimpleSession(m, e); opened.Add(s); return s; }));
            // The loaded session holds one HIT data set with one frequency-response curve, as
            // saved.
            var curve = (FrequencyResponseCurveData)((HitDataSet)opened.Single().Single()).Single();
            Assert.Equal(92, curve.Points.Single().Output);
            Assert.Equal(Earside.Left, opened.Single().Earside);
        }
    }

    public class ClientSelectorTests
    {
        // Noah's and OtoAccess's stores throw on Remove: like New and Edit, Delete is offered only for the program's own.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DeleteIsOfferedOnlyForTheProgramsOwnStore(bool local)
        {
            // For the local case, the mock implements both `ILocalDatabase` and `IDatabase`;
            // otherwise it is only an `IDatabase`.
            var database = local ? new Mock<ILocalDatabase>().As<IDatabase>() : new Mock<IDatabase>();
            // The mocked store also implements `INotifyCollectionChanged`.
            database.As<System.Collections.Specialized.INotifyCollectionChanged>();
            // The lambda gives a fresh empty enumerator on every call.
            database.Setup(d => d.GetEnumerator()).Returns(() => Enumerable.Empty<IClient>().GetEnumerator());
            // A client is selected, so the commands depend only on the kind of store.
            var selector = new SelviTix.Studio.ViewModels.ClientSelectorViewModel(database.Object, null) { SelectedClient = Mock.Of<IClient>() };

            Assert.Equal(local, selector.DeleteClientCommand.CanExecute(null));
            Assert.Equal(local, selector.EditClientCommand.CanExecute(null));
        }
    }

    public class AccessManagerTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "StudioUsers_" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// `m_dir` is never created by the test; `AccessManager` writes its files there.
        /// </summary>
        public void Dispose() => Directory.Delete(m_dir, true);

        /// <summary>
        /// Each call builds a new manager over the same directory and the same password-derived
        /// transforms, so a reopened manager reads what the last one saved. The transforms come
        /// from lambdas, giving a fresh transform on each read.
        /// </summary>
        private AccessManager Open()
        {
            var configuration = new Mock<IConfiguration>();
            configuration.SetupGet(c => c.CommonSettingsPath).Returns(m_dir);
            configuration.SetupGet(c => c.EncryptorTransform).Returns(() => Common.SuiteTools.SuiteProps.CreateCryptoTransform("pw", true));
            configuration.SetupGet(c => c.DecryptorTransform).Returns(() => Common.SuiteTools.SuiteProps.CreateCryptoTransform("pw", false));
            return new AccessManager(configuration.Object);
        }

        [Fact]
        public void UsersLogInWithTheirPasswordAndAreKept()
        {
            var manager = Open();
            // The first start makes an administrator without a password, whom auto login takes.
            Assert.True(manager.LoginLastUser());
            Assert.Equal(AccessLevel.Administrator, manager.CurrentAccessLevel);
            manager.CreateUser("Nurse", null, "s3cret", AccessLevel.User, AccessLevel.User);

            manager = Open();
            // The reopened manager lists both users from disk.
            Assert.Equal(new[] { "Administrator", "Nurse" }, manager.Users.Select(u => u.Name));
            Assert.False(manager.ChangeUser("Nurse", "wrong"));
            Assert.True(manager.ChangeUser("Nurse", "s3cret"));
            Assert.Equal(AccessLevel.User, manager.HighestAccessLevel);
            // A user-level login cannot raise itself to administrator.
            Assert.False(manager.TryToSetAccessLevel(AccessLevel.Administrator));

            // Elevating takes the other user's rights; the nurse stays logged in.
            Assert.True(manager.Elevate("Administrator", ""));
            Assert.Equal("Nurse", manager.CurrentUser.Name);
            Assert.Equal(AccessLevel.Administrator, manager.CurrentAccessLevel);

            // Too many wrong passwords lock the name, even for the right one, at login and elevation alike.
            for (int i = 0; i < manager.AccessSettings.LockoutAttempts; i++)
                manager.ChangeUser("Nurse", "wrong");
            Assert.False(manager.ChangeUser("Nurse", "s3cret"));
            // Creating a technician works here because the session is still elevated to
            // administrator.
            manager.CreateUser("Tech", null, "t3ch", AccessLevel.Technician, AccessLevel.User);
            for (int i = 0; i < manager.AccessSettings.LockoutAttempts; i++)
                Assert.False(manager.Elevate("Tech", "wrong"));
            Assert.False(manager.Elevate("Tech", "t3ch"));
            // The failed elevations leave the earlier administrator elevation in place.
            Assert.Equal(AccessLevel.Administrator, manager.HighestAccessLevel);
        }

        [Fact]
        public void TheAdministratorGetsAPasswordThatIsAskedAtTheNextStart()
        {
            var manager = Open();
            Assert.True(manager.LoginLastUser());
            var administrator = (User)manager.CurrentUser;
            Assert.True(manager.HighestAccessLevel.CanModifyUser());
            // `CanModifyUser` is true for an administrator's level and false for `User`.
            Assert.False(AccessLevel.User.CanModifyUser());
            administrator.SetPassword("adm1n");
            // `ModifyUser` saves the changed password, so the next manager sees it.
            Assert.True(manager.ModifyUser(administrator));

            // A password-protected last user is asked for the password, unless auto login is on.
            manager = Open();
            Assert.False(manager.LoginLastUser());
            // The stored password is accepted by an explicit login.
            Assert.True(manager.ChangeUser("Administrator", "adm1n"));
            manager.AccessSettings.AutoLogin = true;
            // `AutoLogin` must be saved for a newly opened manager to see it.
            manager.Save();
            Assert.True(Open().LoginLastUser());
        }
    }

    public class UpdateManagerTests
    {
        /// <summary>
        /// Builds the entry from JSON, lowering `True`/`False` to JSON's `true`/`false`.
        /// </summary>
        private static UpdateInformation Update(string version, bool beta = false, bool closedBeta = false) =>
            JsonConvert.DeserializeObject<UpdateInformation>($"{{ \"Version\": \"{version}\", \"IsBeta\": {beta.ToString().ToLower()}, \"IsClosedBeta\": {closedBeta.ToString().ToLower()} }}");

        /// <summary>
        /// A manager whose configuration reports the given running version and whether the build is
        /// a pre-release.
        /// </summary>
        private static UpdateManager Manager(string version, bool preRelease)
        {
            var settings = Mock.Of<ISettingsManager>(s => s.GetSetting<SuiteSettings>() == new SuiteSettings());
            var configuration = Mock.Of<IConfiguration>(c => c.SettingsManager == settings && c.Version == new Version(version) && c.IsPreRelease == preRelease);
            return new UpdateManager(configuration);
        }

        /// <summary>
        /// Two final releases, a beta, a closed beta and an older release, not in version order.
        /// </summary>
        private static readonly List<UpdateInformation> s_feed = new List<UpdateInformation>
        {
            Update("2.0.0"), Update("2.1.0"), Update("2.2.0", beta: true), Update("2.3.0", beta: true, closedBeta: true), Update("1.9.0")
        };

        [Fact]
        public void OffersTheNewestAllowedUpdate()
        {
            var manager = Manager("2.0.0", false);
            manager.SetUpdateInformation(s_feed);
            // From 2.0.0 with no beta updates, 2.1.0 is the newest final release; 2.2.0 and 2.3.0
            // are skipped as betas and 1.9.0 as older.
            Assert.Equal(new Version("2.1.0"), manager.UpdateInformation.Version);
            Assert.True(manager.IsUpdateAvailable);

            manager.UpdateToBeta = true;
            manager.SetUpdateInformation(s_feed);
            // Allowing betas offers 2.2.0 but not the closed beta 2.3.0, and the version text
            // gains a " BETA" suffix.
            Assert.Equal(new Version("2.2.0"), manager.UpdateInformation.Version);
            Assert.Equal("2.2.0 BETA", manager.VersionText);

            manager.UpdateToClosedBeta = true;
            manager.SetUpdateInformation(s_feed);
            // Allowing closed betas as well reaches 2.3.0.
            Assert.Equal(new Version("2.3.0"), manager.UpdateInformation.Version);

            // A pre-release build is offered the final build of its own version.
            manager = Manager("2.1.0", true);
            manager.SetUpdateInformation(new List<UpdateInformation> { Update("2.1.0"), Update("2.0.0") });
            // Although 2.1.0 is not newer than the running version, it is offered because the
            // running build is a pre-release.
            Assert.Equal(new Version("2.1.0"), manager.UpdateInformation.Version);

            manager = Manager("2.3.0", false);
            manager.SetUpdateInformation(s_feed);
            // Running the newest version in the feed leaves no update.
            Assert.Null(manager.UpdateInformation);
            Assert.False(manager.IsUpdateAvailable);
        }
    }

    public class KeyboardOverriderTests
    {
        [Fact]
        public void RestoreStateBringsBackTheSavedHandlers()
        {
            Func<KeyEvent, bool, bool?> saved = (k, r) => true;
            var overrider = new KeyboardOverrider { OverrideKeyDown = saved, PreviewMode = false };
            // The saved state captures the handler, the preview mode and the disable flag as they
            // are now.
            var state = overrider.SaveState();

            overrider.OverrideKeyDown = null;
            overrider.PreviewMode = true;
            overrider.Disable = true;
            overrider.RestoreState(state);
            // The restored handler is the saved one, so calling it returns true.
            Assert.True(overrider.OverrideKeyDown(default, false));
            Assert.False(overrider.PreviewMode);
            // `Disable` was false when the state was saved, so restoring clears it.
            Assert.False(overrider.Disable);

            // Another object is no saved state.
            overrider.RestoreState("state");
            // The string is ignored, so the handler restored before stays in place.
            Assert.NotNull(overrider.OverrideKeyDown);
        }
    }

    public class PluginLoaderTests
    {
        [Fact]
        public void FindsTheModuleCreatorOfABuiltModule()
        {
            // Scans the test's output directory, where a built module's assembly is present.
            var creators = PluginLoader.FindModuleCreators(AppDomain.CurrentDomain.BaseDirectory);
            Assert.Contains(creators, c => c.GetType().FullName == "Modules.VoModule.ModuleCreator");
            Assert.All(creators, c => Assert.IsAssignableFrom<IModuleCreator>(c));
            // A directory that does not exist yields an empty list instead of an exception.
            Assert.Empty(PluginLoader.FindModuleCreators(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "none")));
        }

        [Fact]
        public void ATypeThatFailsToLoadLeavesTheOtherCreatorsOfItsAssembly()
        {
            var dir = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var compiler = new Microsoft.CSharp.CSharpCodeProvider();
            var gone = Path.Combine(dir, "Gone.dll");
            // Gone.dll holds only a class that module A will depend on.
            compiler.CompileAssemblyFromSource(new CompilerParameters(new string[0], gone), "public class Gone { }");
            // An expression-bodied creator, so its only `{` is the class body's; `Replace` puts
            // A's field of type `Gone` right there.
            const string creator = " : Common.Interfaces.ModuleInterface.IModuleCreator { public Common.Interfaces.ModuleInterface.IModule CreateModule(Common.Interfaces.ModuleInterface.IModuleController c) => null; }";
            var module = compiler.CompileAssemblyFromSource(new CompilerParameters(new[] { gone, typeof(IModuleCreator).Assembly.Location }, Path.Combine(dir, "TestModule.dll")),
                "public class A" + creator.Replace("{", "{ public Gone G = new Gone();") + " public class B" + creator + " public class C" + creator);
            // The module compiled, so any load failure later comes from the missing Gone.dll
            // alone.
            Assert.Empty(module.Errors);
            // Deleting Gone.dll leaves A's field type unresolvable when the plugins are loaded.
            File.Delete(gone);

            // A's creation needs the missing assembly.
            Assert.Equal(new[] { "B", "C" }, PluginLoader.FindModuleCreators(dir).Select(c => c.GetType().Name).OrderBy(n => n));
        }
    }

    public class NoahImcTests
    {
        [Fact]
        public void NoahsImcLinkStartsTheImcServer_WhichAnswersTheFittingSoftware()
        {
            var dataPath = Path.Combine(Path.GetTempPath(), "StudioImc_" + Guid.NewGuid().ToString("N"));
            // The vendor id 7 and module id 3 match the `RegisterModule` call below.
            var configuration = Mock.Of<IConfiguration>(c => c.IsLaunchedByNoah == true && c.NoahVendorId == 7 && c.NoahModuleId == 3
                && c.DataPath == dataPath && c.ErrorLogPath == dataPath && c.ProgramKey == "Test");
            SeldavexServiceProvider.Register<IConfiguration>(configuration);
            // The settings manager supplies the REM and fitting settings the IMC server reads.
            var settings = Mock.Of<ISettingsManager>(m => m.GetSetting<RemSettings>() == new RemSettings() && m.GetSetting<FittingSettings>() == new FittingSettings());
            // The controller runs on this thread's dispatcher, and `CheckAccess` answers true.
            var controller = Mock.Of<IModuleController>(m => m.SettingsManager == settings && m.Configuration == configuration
                && m.Dispatcher == Dispatcher.CurrentDispatcher && m.CheckAccess() == true);

            // Noah starts the program as its registered module with an IMC link open.
            var client = new ImcClient();
            ModuleAPI.Installation = new NoahProperties { Version = new Version(4, 0), ImcClient = client };
            ModuleAPI.RegisterModule(7, 3, "Studio");
            NoahControl.Configuration = configuration;
            Assert.True(NoahControl.IsUsingImc);
            // `StartImc` succeeds only after Noah's installation, the registered module and the
            // configuration are all set up above.
            Assert.True(NoahControl.StartImc(controller));

            // A JSON-RPC 2.0 Discovery request, passed by `ref` so the server can replace it with
            // its response.
            object request = "{\"jsonrpc\":\"2.0\",\"id\":\"5\",\"method\":\"Discovery\"}";
            Assert.Equal(IMC2RetParam.SUCCESS, client.Server.CustomCommand(ref request));
            // The response lists `SetPrescription` among the methods the server offers.
            Assert.Contains("SetPrescription", (string)request);
        }
    }
}
