namespace Solritra.Common
{
    /// <summary>
    /// A platform language name such as "ms-MY", "zh-Hans-CN" or "en" ("_" taken as "-");
    /// its language code is the first part.
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            LanguageCode = platformCultureString.Replace("_", "-").Split('-')[0];
        }

        public string LanguageCode { get; private set; }
    }
}
