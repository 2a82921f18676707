using Microsoft.Phone.Info;
using System.IO.IsolatedStorage;

namespace Nokia.Media.VideoClient.Resources.Localization
{
    /// <summary>
    /// a resource wrapper for ClientResources
    /// </summary>
    public class LocalizationResources
    {
        /// <summary>
        /// One static instance is shared by all wrapper objects, so every binding through Resources
        /// reads the same localized strings.
        /// </summary>
        private static ClientResources localizedResources =
            new ClientResources();

        /// <summary>
        /// Gets the localized resources
        /// </summary>
        public ClientResources Resources
        {
            get
            {
                return localizedResources;
            }
        }
    }
}
