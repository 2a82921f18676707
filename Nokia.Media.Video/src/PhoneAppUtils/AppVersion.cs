using System;
using System.Linq;

namespace Nokia.Media.Video.PhoneAppUtils
{
    public class AppVersion
    {
        public static Version ClientVersion()
        {
            Version parseVersion = null;
            string appVersion = AppManifestReader.Version();

            try
            {
                parseVersion = new Version(appVersion);
            }
            catch (Exception)
            {
                // Rethrows unchanged, so an empty or malformed manifest version surfaces here as a
                // Version parse exception.
                throw;
            }

            return parseVersion;
        }

        public static Version ServiceVersion()
        {
            // Major.Minor.Build.Revision + we take only Major.Minor
            Version appVersion = ClientVersion();
            return new Version(appVersion.Major, appVersion.Minor);
        }

        public static bool IsValidVersion(string fileVersion)
        {
            // convert all to standard version unit as x.x.x.x
            fileVersion = fileVersion.Trim().Replace(",", ".");
            // Spaces are removed after the comma swap, so "1, 2" becomes "1.2".
            fileVersion = fileVersion.Replace(" ", string.Empty);

            // parse with version unit
            string[] versionParts = fileVersion.Split('.');
            bool isValidVersion = true;

            // Fewer than two or more than four parts cannot form a Version, e.g. "1" and
            // "1.2.3.4.5" fail.
            if (versionParts.Count() < 2 || versionParts.Count() > 4)
            {
                isValidVersion = false;
            }
            else
            {
                // An empty part, as in "1..2" or an empty input, fails ToInt32 and makes the
                // string invalid.
                foreach (string versionPart in versionParts)
                {
                    try
                    {
                        // tryparse for valid version numbers; a negative one is no version
                        // number either
                        if (Convert.ToInt32(versionPart) < 0)
                        {
                            isValidVersion = false;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        // invalid version
                        isValidVersion = false;
                        break;
                    }
                }
            }            

            return isValidVersion;
        }
    }
}
