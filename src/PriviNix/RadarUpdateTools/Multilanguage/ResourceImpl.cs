using System.Globalization;
using System.Resources;
using RadarUpdateTools;

namespace PriviNix.RadarUpdateTools.Multilanguage
{
    /// <summary>
    /// IResource over the StringResource .resx files. The invariant culture gives the neutral
    /// (Chinese) texts.
    /// </summary>
    public class ResourceImpl : IResource
    {
        private static readonly ResourceManager resourceManager = new ResourceManager(
            "RadarUpdateTools.PriviNix.RadarUpdateTools.Multilanguage.StringResource", typeof(StringResource).Assembly);
        private CultureInfo culture = CultureInfo.InvariantCulture;

        public CultureInfo CurrentCulture
        {
            set { culture = value; }
        }

        public string GetString(string name)
        {
            return resourceManager.GetString(name, culture);
        }
    }
}
