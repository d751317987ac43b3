using System.Net;

namespace Solritra.Common
{
    public static class Helper
    {
        public static string GetUserGuideURL(string lang)
        {
            return $"{Config.DOMAIN}/{lang}/user-guide/";
        }

        public static string GetContactUsUrl(string lang)
        {
            return $"{Config.DOMAIN}/{lang}/contact-us/";
        }

        /// <summary>
        /// A page that signs the saved customer in to the store web and then opens path there:
        /// its form posts the login at once and the store redirects to returnUrl.
        /// </summary>
        public static string RedirectToShoppingCartWeb(string path)
        {
            return $"<html><body onload=\"document.forms[0].submit()\">"
                + $"<form method=\"post\" action=\"{Config.DOMAIN}/login?returnUrl={WebUtility.UrlEncode(path)}\">"
                + $"<input type=\"hidden\" name=\"Username\" value=\"{WebUtility.HtmlEncode(Config.Username)}\" />"
                + $"<input type=\"hidden\" name=\"Password\" value=\"{WebUtility.HtmlEncode(Config.Password)}\" />"
                + "</form></body></html>";
        }
    }
}
