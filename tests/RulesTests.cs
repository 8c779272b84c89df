using System.IO;
using System.Linq;
using FM.Digy;
using GarvaBex;
using Xunit;

namespace Tests
{
    /// <summary>Rules of the main program: text masks, version parsing, byte readers, settings file.</summary>
    public class RulesTests
    {
        public RulesTests()
        {
            Directory.CreateDirectory(mainForm.LogsDirectory);   // the program's log folder, as its constructor makes it
        }

        [Theory]
        [InlineData("hex", "1a2B-Fg", "12BF")]          // lower-case hex is dropped on paste
        [InlineData("vin", "1HGIOQ9z", "1HG9")]         // I, O, Q are not VIN letters
        [InlineData("0-9|.|:", "1.2:3,4", "1.2:34")]
        [InlineData("", "любой text", "любой text")]
        public void TextMaskFiltersPastedText(string mask, string text, string expected)
        {
            Assert.Equal(expected, new TextMask(mask).FilterText(text));
        }

        [Theory]
        [InlineData("1.68b01", 1.68, 1u)]
        [InlineData("1.62 ERA REL", 1.62, 0u)]
        [InlineData("1.7b35", 0.0, 35u)]                // two digits after the dot are required
        public void SWVersionParsesMainAndBeta(string text, double main, uint beta)
        {
            var version = new SWVersion(text);
            Assert.Equal(main, version.Main, 6);
            Assert.Equal(beta, version.Beta);
        }

        [Fact]
        public void ApplicationVersionComparesFieldByField()
        {
            Assert.True(new ApplicationVersion("1.10.0.0") > new ApplicationVersion("1.9.0.0"));
            Assert.True(new ApplicationVersion("1.2.3.3") < new ApplicationVersion("1.2.3.4"));
            Assert.True(new ApplicationVersion("1.2.3.4\n") == new ApplicationVersion("1.2.3.4"));
            Assert.True(new ApplicationVersion("1.2.3") == new ApplicationVersion());   // not 4 parts -> 0.0.0.0
        }

        [Fact]
        public void ByteConverterReadsLittleAndBigEndian()
        {
            byte[] data = { 0x34, 0x12, 0x78, 0x56 };
            Assert.Equal(0x1234, ByteConverter.getUshortFromLI(data, 0));
            Assert.Equal(0x3412, ByteConverter.getUshortFromBI(data, 0));
            Assert.Equal(0x56781234u, ByteConverter.getUintFromLI(data, 0));
            Assert.Equal(0x34127856u, ByteConverter.GetUintFromBI(data, 0));
            Assert.Equal(-1, ByteConverter.getShortFromLI(new byte[] { 0xFF, 0xFF }, 0));
            Assert.Equal(new byte[] { 1, 0, 1, 0 }, new[] { 0, 1, 2, 3 }.Select(i => ByteConverter.getBit(5, i)));
        }

        [Fact]
        public void ConfigSurvivesSaveAndLoadAndFallsBackToDefaults()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config.cfg");
            try
            {
                var missing = new Config();
                missing.Load(path);                            // no file: defaults the form needs
                Assert.Equal(65060, missing.TcpPort);

                var saved = new Config { TcpPort = 1234, Language = CurrentLanguage.En, Units = AccUnits.G, NewsFileVer = 7, SkipVersion = new ApplicationVersion("1.2.3.4") };
                saved.DrivingStyleProfiles.Add(new DrivingStyleProfile { Id = 2, Name = "Город", AccelerationValue = 2.5, BrakingTime = 300 });
                saved.Save(path);

                var loaded = new Config();
                loaded.Load(path);
                Assert.Equal(1234, loaded.TcpPort);
                Assert.Equal(CurrentLanguage.En, loaded.Language);
                Assert.Equal(AccUnits.G, loaded.Units);
                Assert.Equal(7, loaded.NewsFileVer);
                Assert.True(loaded.SkipVersion == new ApplicationVersion("1.2.3.4"));
                var profile = Assert.Single(loaded.DrivingStyleProfiles);
                Assert.Equal("Город", profile.Name);
                Assert.Equal(300, profile.BrakingTime);

                File.WriteAllText(path, "not xml");           // a spoilt file leaves the defaults
                var spoilt = new Config();
                spoilt.Load(path);
                Assert.Equal(65060, spoilt.TcpPort);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(path), true);
            }
        }
    }
}
