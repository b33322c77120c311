namespace Models
{
    /// <summary>
    /// GET /content/catalog (bare body): every downloadable map and bundle.
    /// </summary>
    public class ContentCatalog
    {
        public string version;
        public string catalog_hash;
        public ContentMapInfo[] maps;
        public ContentBundleEntry[] bundles;
    }

    public class ContentMapInfo
    {
        public string slug;
        public string location_slug;
        public string bundle_name;
        public string entry_asset;
        public ContentPlatforms platforms;
    }

    public class ContentBundleEntry
    {
        public string name;
        public string[] depends_on;
        public ContentPlatforms platforms;
    }

    /// <summary>
    /// Per-platform bundle files; the client reads only "windows".
    /// </summary>
    public class ContentPlatforms
    {
        public ContentBundleInfo windows;
    }

    /// <summary>
    /// A bundle file: url (absolute, or relative to the metaserver host), Hash128 text, bytes.
    /// </summary>
    public class ContentBundleInfo
    {
        public string url;
        public string hash;
        public long size;
    }
}
