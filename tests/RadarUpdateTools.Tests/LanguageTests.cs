/*
 * Tests the language switch on one message. It then uses reflection to check that every public
 * StringResource property has a Chinese text and a different English one.
 */
using System.Reflection;
using PriviNix.RadarUpdateTools.Multilanguage;
using Xunit;

namespace RadarUpdateTools.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void ChangeLanguageSwitchesMessagesBetweenEnglishAndChinese()
        {
            GlobalClass.ChangeLanguage("en-us");
            Assert.Equal("Upgrade failed", StringResource.ErrorFailed);
            GlobalClass.ChangeLanguage("zh-cn");
            Assert.Equal("升级失败", StringResource.ErrorFailed);
        }

        [Fact]
        public void EveryMessageHasItsOwnTextInBothLanguages()
        {
            PropertyInfo[] names = typeof(StringResource).GetProperties(BindingFlags.Public | BindingFlags.Static);
            // This is the number of message properties; adding a message means updating it.
            Assert.Equal(32, names.Length);
            foreach (PropertyInfo name in names)
            {
                // The culture is switched before each read because the properties look up their
                // text on every access.
                GlobalClass.ChangeLanguage("en-us");
                string english = (string)name.GetValue(null);
                GlobalClass.ChangeLanguage("zh-cn");
                string chinese = (string)name.GetValue(null);
                // An entry missing from the English resources falls back to the Chinese text.
                Assert.False(string.IsNullOrEmpty(chinese) || english == chinese, name.Name);
            }
        }
    }
}
