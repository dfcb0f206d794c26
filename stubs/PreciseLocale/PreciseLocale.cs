// Stand-in for the locale plug-in (PreciseLocale): the language and region of the machine's
// culture; the invariant culture answers empty strings (the callers then use their defaults).
using System.Globalization;

public static class PreciseLocale
{
    public static string GetLanguage()
    {
        CultureInfo c = CultureInfo.CurrentCulture;
        return c.Name == string.Empty ? string.Empty : c.TwoLetterISOLanguageName;
    }

    public static string GetRegion()
    {
        CultureInfo c = CultureInfo.CurrentCulture;
        if (c.Name == string.Empty || c.IsNeutralCulture) return string.Empty;
        return new RegionInfo(c.Name).TwoLetterISORegionName;
    }
}
