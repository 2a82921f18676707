/*
 * Reads one attribute of the App element in WMAppManifest.xml, loaded through XmlXapResolver; in
 * GetAppAttribute any exception becomes an empty string.
 */
using System;
using System.IO;
using System.Xml;

namespace Nokia.Media.Video.PhoneAppUtils
{
    public class AppManifestReader
    {
        private const string AppManifestName = "WMAppManifest.xml";
        private const string AppNodeName = "App";

        public static string Version()
        {
            return GetAppAttribute("Version");
        }

        public static string ProductId()
        {
            // Braces are removed and spaces trimmed, so "{AB-12}" becomes "AB-12".
            return GetAppAttribute("ProductID").Replace("{", string.Empty).Replace("}", string.Empty).Trim();
        }

        private static string GetAppAttribute(string attributeName)
        {
            try
            {
                var settings = new XmlReaderSettings();

                settings.XmlResolver = new XmlXapResolver();

                using (XmlReader xmlAppManifest = XmlReader.Create(AppManifestName, settings))
                {
                    xmlAppManifest.ReadToDescendant(AppNodeName);

                    // ReadToDescendant does not throw when App is absent, so this check turns that
                    // case into an error.
                    if (!xmlAppManifest.IsStartElement())
                        throw new FormatException(AppManifestName + " is missing " + AppNodeName);

                    return xmlAppManifest.GetAttribute(attributeName);
                }
            }
            catch (Exception)
            {
                // The FormatException above lands here too, so callers get an empty string, never
                // an exception.
                return string.Empty;
            }
        }
    }
}
