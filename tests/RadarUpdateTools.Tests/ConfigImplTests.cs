/*
 * Tests ConfigImpl against the shipped settings file and a temporary one. Each test points the
 * static Global.XmlPath elsewhere, so Dispose restores the path, reloads, and deletes the
 * temporary file, leaving later tests the shipped settings.
 */
using System;
using System.IO;
using PriviNix.RadarUpdateTools.Common.Config;
using Xunit;

namespace RadarUpdateTools.Tests
{
    public class ConfigImplTests : IDisposable
    {
        /// <summary>
        /// Captured when the instance is built, before the test body changes the path.
        /// </summary>
        private readonly string shippedPath = Global.XmlPath;
        /// <summary>
        /// GetTempFileName creates an empty file, which the second test overwrites.
        /// </summary>
        private readonly string tempPath = Path.GetTempFileName();

        public void Dispose()
        {
            Global.XmlPath = shippedPath;
            ConfigImpl.loadConfig();
            File.Delete(tempPath);
        }

        [Fact]
        public void ShippedSettingsNameEveryRadarTypeWithItsLinksAndMinimumVersion()
        {
            // The exe's base directory ends in a separator, which Global.XmlPath relies on; the test
            // domain's under Mono does not, so the test names the same shipped file in full.
            Global.XmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ConfigSeting.xml");
            ConfigImpl.loadConfig();

            // RadarType lists the types separated by '|'. Each type also has its own non-empty
            // entry and a V_ entry expected to be 100.
            string[] types = ConfigImpl.getConfigProperties("RadarType").Split('|');
            Assert.Equal(new[] { "CAR70", "CAR150", "CAR25T", "NRA24" }, types);
            foreach (string type in types)
            {
                Assert.NotEqual("", ConfigImpl.getConfigProperties(type));
                Assert.Equal("100", ConfigImpl.getConfigProperties("V_" + type));
            }
            Assert.Equal("false", ConfigImpl.getConfigProperties("Multilanguage"));
        }

        [Fact]
        public void LoadReadsTheFileAtXmlPathAndAbsentKeysGiveEmpty()
        {
            File.WriteAllText(tempPath, "<Config><TG>true</TG><CAR70>CAN2|COMB</CAR70></Config>");
            Global.XmlPath = tempPath;
            ConfigImpl.loadConfig();

            Assert.Equal("true", ConfigImpl.getConfigProperties("TG"));
            Assert.Equal("CAN2|COMB", ConfigImpl.getConfigProperties("CAR70"));
            Assert.Equal("", ConfigImpl.getConfigProperties("RadarType"));

            // A missing file makes the load fail, and TG, read fine just before, now reads empty.
            Global.XmlPath = tempPath + ".missing";
            ConfigImpl.loadConfig();
            Assert.Equal("", ConfigImpl.getConfigProperties("TG"));
        }
    }
}
