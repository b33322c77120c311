namespace Interfaces
{
    /// <summary>
    /// UI theme, the bare body of GET /ui-theme.
    /// </summary>
    public class ThemeData
    {
        public int version;
        public string name;
        public ThemeColors colors;
        public ThemeBackgrounds backgrounds;
    }

    /// <summary>
    /// Hex colours ("#RRGGBB"); a field name is a GetColor key.
    /// </summary>
    public class ThemeColors
    {
        public string primary;
        public string accent;
        public string background;
        public string text;
    }

    /// <summary>
    /// Absolute background image URLs; a field name is its cache and GetBackground key.
    /// </summary>
    public class ThemeBackgrounds
    {
        public string auth;
        public string hub;
        public string loading;
        public string profile;
        public string results;
        public string character_silhouette;
    }
}
