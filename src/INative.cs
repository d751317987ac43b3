using System;

namespace Solritra
{
    /// <summary>
    /// Platform service that exposes app identity values and web view cookie handling.
    /// </summary>
    public interface INative
    {
        /// <summary>
        /// Gets the native Version name of the Platform
        /// </summary>
        string AppVersionName { get; }

        /// <summary>
        /// Gets the package name of the app
        /// </summary>
        string PackageName { get; }

        /// <summary>
        /// Gets the app name of the app
        /// </summary>
        string AppName { get; }
        /// <summary>
        /// Clears cookies held by the platform web view, which sit outside app storage.
        /// </summary>
        void ClearWebViewCookie();
    }
}
