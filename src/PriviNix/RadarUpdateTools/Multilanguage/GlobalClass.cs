/*
 * Sets the culture for every StringResource lookup; an unknown culture name throws.
 */
using System.Globalization;

namespace PriviNix.RadarUpdateTools.Multilanguage
{
    public static class GlobalClass
    {
        // 切换界面语言，例如 "en-us" 或 "zh-cn"
        public static void ChangeLanguage(string name)
        {
            StringResource.Resource.CurrentCulture = new CultureInfo(name);
        }
    }
}
