using System.Globalization;

namespace Solritra
{
    /// <summary>
    /// Platform service that reads and applies the running culture.
    /// </summary>
    public interface ILocalize
    {
        /**
         * Get the System Culture Info.
         */
        CultureInfo GetCurrentCultureInfo();
        /**
         * Set the current running culture.
         */
        void SetLocale(CultureInfo ci);
    }
}
