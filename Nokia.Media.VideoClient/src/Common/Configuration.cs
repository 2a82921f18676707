/*
 * Parses INI-style text line by line into a map of section name to setting name to raw string
 * value, then answers typed lookups from it. Lines are matched first as a section header, then as
 * a name=value setting; anything else, including blank and comment lines, is skipped. Settings
 * seen before any header are dropped, a repeated header reopens the same section, and a repeated
 * setting keeps its last value. The TryGet overloads parse with the invariant culture and report
 * false when the section, the setting or the parse is missing. App.Configuration builds one from
 * the nokia_tv_config.ini resource.
 */
namespace Nokia.Media.VideoClient.Common
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text.RegularExpressions;

    public class Configuration
    {
        /// <summary>
        /// A "[word]" header after optional spaces; the pattern has no end anchor, so text after
        /// the closing bracket does not stop the match, e.g. "[EAPI] ; api" gives section "EAPI".
        /// </summary>
        private const string SectionLinePattern = @"^\s*\[(?<section>\w+)\]\s*(;(\S\s)*)?";
        /// <summary>
        /// The value is either everything between double quotes, which keeps spaces and semicolons,
        /// or an unquoted run ending at whitespace or ';'; e.g. "Key = abc ; note" gives "abc",
        /// "Key = \"a b\"" gives "a b", and "Key =" gives an empty string.
        /// </summary>
        private const string SettingLinePattern = "^\\s*(?<name>\\w+)\\s*=\\s*(\"(?<value>[\\S\\s]*)\"|(?<value>[^\\s;]*))\\s*(;(\\S\\s)*)?";

        /// <summary>
        /// Outer key is the section name, inner key the setting name; both use the default
        /// case-sensitive string comparison.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> config;

        public Configuration(StreamReader stream) 
        {
            this.config = new Dictionary<string, Dictionary<string, string>>();
            var sectionPattern = new Regex(Configuration.SectionLinePattern);
            var settingPattern = new Regex(Configuration.SettingLinePattern); 
            string line;
            // Stays empty until the first header, and the check below skips settings while it is
            // empty.
            var currentSection = string.Empty;
            while ((line = stream.ReadLine()) != null)
            {
                var currentLine = sectionPattern.Match(line);
                if (currentLine.Success)
                {
                    currentSection = currentLine.Groups["section"].Value;
                    if (!this.config.ContainsKey(currentSection))
                    {
                        this.config.Add(currentSection, new Dictionary<string, string>());
                    }

                    continue;
                }

                currentLine = settingPattern.Match(line);
                if (currentLine.Success && currentSection != string.Empty)
                {
                    var settingName = currentLine.Groups["name"].Value;
                    var settingValue = currentLine.Groups["value"].Value;

                    // A later line with the same name in the same section overwrites the earlier
                    // value.
                    if (this.config[currentSection].ContainsKey(settingName))
                    {
                        this.config[currentSection][settingName] = settingValue;
                    }
                    else
                    {
                        this.config[currentSection].Add(settingName, settingValue);
                    }
                }
            }
        }

        public bool SectionExists(string section)
        {
            return this.config.ContainsKey(section);
        }
        
        /// <summary>
        /// For an existing section the stored dictionary itself is returned, so changes to it alter
        /// the configuration; a missing section yields a fresh empty dictionary rather than null.
        /// </summary>
        public Dictionary<string, string> Section(string section)
        {
            if (this.SectionExists(section))
            {
                return this.config[section];
            }
            
            return new Dictionary<string, string>();
        }

        public bool SettingExists(string section, string setting)
        {
            return this.SectionExists(section)
                && this.config[section].ContainsKey(setting);
        }

        /// <summary>
        /// Leaves value at 0 when the setting is missing or unparsable; surrounding whitespace and
        /// a sign are accepted, but "1.5" or "1,000" fail.
        /// </summary>
        public bool TryGet(string section, string setting, out int value)
        {
            value = 0;
            return this.SettingExists(section, setting)
                && int.TryParse(
                    this.config[section][setting],
                    NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign,
                    CultureInfo.InvariantCulture,
                    out value);
        }

        /// <summary>
        /// Accepts a decimal point and exponent with '.' as separator under the invariant culture,
        /// so "1.5e3" parses but "1,5" fails and leaves 0.
        /// </summary>
        public bool TryGet(string section, string setting, out float value)
        {
            value = 0;
            return this.SettingExists(section, setting)
                && float.TryParse(
                    this.config[section][setting],
                    NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowExponent,
                    CultureInfo.InvariantCulture,
                    out value);
        }

        public bool TryGet(string section, string setting, out double value)
        {
            value = 0;
            return this.SettingExists(section, setting)
                && double.TryParse(
                    this.config[section][setting],
                    NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowExponent,
                    CultureInfo.InvariantCulture,
                    out value);
        }

        /// <summary>
        /// Returns the raw stored text without parsing; value is an empty string when the setting
        /// is missing.
        /// </summary>
        public bool TryGet(string section, string setting, out string value)
        {
            value = string.Empty;

            if (this.SettingExists(section, setting))
            {
                value = this.config[section][setting];
                return true;
            }

            return false;
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any letter case; "1" or "yes" return false
        /// with value false.
        /// </summary>
        public bool TryGet(string section, string setting, out bool value)
        {
            value = false;
            return this.SettingExists(section, setting)
                && bool.TryParse(this.config[section][setting], out value);
        }
    }
}
