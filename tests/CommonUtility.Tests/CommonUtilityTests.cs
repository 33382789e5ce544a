/*
 * xUnit tests for AppLogger and ProcessSetting that run against a random temporary folder, which
 * ApplicationData resolves to through XDG_CONFIG_HOME. The static constructor sets that variable
 * and routes AppLogger's log4net repository into an in-memory appender. The instance constructor
 * runs before each test, deletes the folder and clears the captured events, so every test starts
 * with no settings files and an empty log. The tests fix the file layout, the defaults for a
 * missing or partial file and the exceptions raised for malformed content.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Xunit;

namespace CommonUtility.Tests
{
    public class CommonUtilityTests
    {
        /// <summary>
        /// Chosen once per process and shared by all tests; only its contents are reset between
        /// tests.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private static readonly MemoryAppender Log = new MemoryAppender();

        static CommonUtilityTests()
        {
            // Under Mono, ApplicationData follows XDG_CONFIG_HOME: keeps the tests' files out of the user's own.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
            // Configures the repository that owns AppLogger's assembly, so its events land in Log
            // whichever repository is the default.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(AppLogger).Assembly), Log);
        }

        public CommonUtilityTests()
        {
            // Deleting rather than emptying the folder lets NoFileGivesEmptySettings check that a
            // read does not create a file.
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Log.Clear();
        }

        /// <summary>
        /// Expected location of the EvraZo settings: &lt;Root&gt;/EvraZoSetting/EvraZo.xml.
        /// </summary>
        private static string EvraZoFile => Path.Combine(Root, "EvraZoSetting", "EvraZo.xml");

        /// <summary>
        /// Plants raw file content to simulate older or broken files; the folder is created first
        /// because the constructor removed it.
        /// </summary>
        private static void WriteEvraZoFile(string xml)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(EvraZoFile));
            File.WriteAllText(EvraZoFile, xml);
        }

        [Fact]
        public void AppLoggerWritesEachLevelThroughOneLogger()
        {
            var ex = new InvalidOperationException("boom");
            AppLogger.Info("info");
            AppLogger.Warning("warning");
            AppLogger.Error("error", ex);

            var events = Log.GetEvents();
            Assert.All(events, e => Assert.Equal("CommonUtility.AppLogger", e.LoggerName));
            // Warning is expected to be logged at log4net's Warn level, in call order.
            Assert.Equal(new[] { Level.Info, Level.Warn, Level.Error }, events.Select(e => e.Level));
            Assert.Equal(new[] { "info", "warning", "error" }, events.Select(e => e.RenderedMessage));
            Assert.Same(ex, events[2].ExceptionObject);
        }

        [Fact]
        public void SaveTokenCreatesTheVendorFileWithTokenAndUrl()
        {
            Assert.True(ProcessSetting.SaveToken("token", "https://login", PluginVender.EvraZo));

            var doc = new XmlDocument();
            doc.Load(EvraZoFile);
            Assert.Equal("token", doc.SelectSingleNode("/UserProfile/APIKey").InnerText);
            Assert.Equal("https://login", doc.SelectSingleNode("/UserProfile/LoginURL").InnerText);
            // SaveToken alone writes a lowercase "false" tracking value.
            Assert.Equal("false", doc.SelectSingleNode("/UserProfile/IsTracked").InnerText);
        }

        [Fact]
        public void SavedTokenAndTrackingAreReadBack()
        {
            ProcessSetting.SaveToken("token", "https://login", PluginVender.ZenvaNo);
            Assert.True(ProcessSetting.SaveTracking(true, PluginVender.ZenvaNo));

            AccountData data = ProcessSetting.GetSavedToken(PluginVender.ZenvaNo);
            Assert.Equal("token", data.APIKey);
            Assert.Equal("https://login", data.LoginURL);
            Assert.True(data.IsTracked);
        }

        [Fact]
        public void VendorsKeepSeparateFilesAndOtherValuesMapToZenvaNo()
        {
            ProcessSetting.SaveToken("evrazo", "", PluginVender.EvraZo);
            // 7 is not a declared member; the read at the end of this test expects such values to
            // share ZenvaNo's file.
            ProcessSetting.SaveToken("other", "", (PluginVender)7);

            Assert.Equal("evrazo", ProcessSetting.GetSavedToken(PluginVender.EvraZo).APIKey);
            Assert.Equal("other", ProcessSetting.GetSavedToken(PluginVender.ZenvaNo).APIKey);
        }

        [Fact]
        public void NoFileGivesEmptySettings()
        {
            AccountData data = ProcessSetting.GetSavedToken(PluginVender.EvraZo);

            Assert.Null(data.APIKey);
            Assert.Null(data.LoginURL);
            Assert.False(data.IsTracked);
            Assert.False(File.Exists(EvraZoFile));
        }

        [Fact]
        public void FileWithoutLoginUrlKeepsItsValuesAndTakesAUrl()
        {
            // Lacks LoginURL and writes the flag as "True", which must still read as tracked.
            const string earlierVersion = "<UserProfile><APIKey>old</APIKey><IsTracked>True</IsTracked></UserProfile>";
            WriteEvraZoFile(earlierVersion);

            AccountData first = ProcessSetting.GetSavedToken(PluginVender.EvraZo);
            Assert.Equal("old", first.APIKey);
            // A missing URL node reads as an empty string, whereas a missing file gives null.
            Assert.Equal("", first.LoginURL);
            Assert.True(first.IsTracked);

            // A second read must return the same values, so the first read's handling of the
            // missing node keeps them intact.
            AccountData second = ProcessSetting.GetSavedToken(PluginVender.EvraZo);
            Assert.Equal("old", second.APIKey);
            Assert.Equal("", second.LoginURL);
            Assert.True(second.IsTracked);

            // Re-planted so that SaveToken is tested against the file without a LoginURL node.
            WriteEvraZoFile(earlierVersion);
            Assert.True(ProcessSetting.SaveToken("new", "https://login", PluginVender.EvraZo));
            Assert.Equal("https://login", ProcessSetting.GetSavedToken(PluginVender.EvraZo).LoginURL);
        }

        [Fact]
        public void MalformedSettingsFileThrows()
        {
            // Truncated XML: both a read and a tracking save are expected to throw XmlException.
            WriteEvraZoFile("<UserProfile><APIKey>");
            Assert.Throws<XmlException>(() => ProcessSetting.GetSavedToken(PluginVender.EvraZo));
            Assert.Throws<XmlException>(() => ProcessSetting.SaveTracking(true, PluginVender.EvraZo));

            // Well-formed XML, but "maybe" is not a boolean, so reading is expected to throw
            // FormatException.
            WriteEvraZoFile("<UserProfile><APIKey/><LoginURL/><IsTracked>maybe</IsTracked></UserProfile>");
            Assert.Throws<FormatException>(() => ProcessSetting.GetSavedToken(PluginVender.EvraZo));
        }

        [Fact]
        public void GetSystemInfoDataLogsOneOperatingSystemLine()
        {
            ProcessSetting.GetSystemInfoData();

            LoggingEvent entry = Assert.Single(Log.GetEvents());
            Assert.Equal(Level.Info, entry.Level);
            // Exact shape expected, for example "Operating System <name> version: <version>
            // Bitness:64 bit", with no space after "Bitness:".
            Assert.Matches(@"^Operating System .+ version: .+ Bitness:(64|32) bit$", entry.RenderedMessage);
        }

        [Fact]
        public void ApplicationBitnessFollowsThePointerSize()
        {
            // An 8-byte pointer means a 64-bit process.
            Assert.Equal(IntPtr.Size == 8 ? "64 bit" : "32 bit", ProcessSetting.GetApplicationBitness());
        }
    }
}
