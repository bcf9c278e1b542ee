namespace AssemblyCSharp.Api
{
    /// <summary>
    /// The newest app version the backend knows, and where to get it.
    /// </summary>
    public class UpgradeInfo
    {
        public uint versionCode;
        public string url;
    }
}
