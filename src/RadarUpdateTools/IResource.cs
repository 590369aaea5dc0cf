/*
 * A contract with a write-only culture setter and a lookup of strings by name.
 */
using System.Globalization;

namespace RadarUpdateTools
{
    public interface IResource
    {
        CultureInfo CurrentCulture { set; }

        string GetString(string name);
    }
}
