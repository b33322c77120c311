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
    /// Hex colours ("#RRGGBB"), one string field per GetColor key; no caller asks for one yet.
    /// </summary>
    public class ThemeColors
    {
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
