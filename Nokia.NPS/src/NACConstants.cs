/*
 * Holds the shared values for the survey code: size limits, an application key, two screen names,
 * an event name, and the property-name strings that each survey value is stored under.
 * APPLICATION_VERSION alone is a static field, read from the app manifest when the type is
 * initialized rather than fixed at compile time.
 */
using System;
using Nokia.Media.Video.PhoneAppUtils;

namespace Nokia.NPS {
    /// <summary>
    /// Const values are copied into each compiled caller, so changing one requires rebuilding every
    /// assembly that uses it.
    /// </summary>
    public static class NACConstants {
        public const int MINIMUM_BUNDLE_SIZE = 1;
        /// <summary>
        /// The class only states the 1000 cap and does not enforce it.
        /// </summary>
        public const int MAX_FEEDBACK_TEXT_LENGTH = 1000;

        // NAC
        public const string APPLICATION_KEY = "YOUR_APPLICATION_KEY";

        public const string SCREEN_NAME_DEVICE = "Device";
        public const string SCREEN_NAME_SERVICE = "Service";
        public const string EVENT_NAME = "NPS_Data";

        // Customer properties
        public static string APPLICATION_VERSION = AppManifestReader.Version();
        /// <summary>
        /// These strings are the property names each value is stored under. Renaming a value
        /// changes that key, not just the constant.
        /// </summary>
        public const string

        CP_PROJECT_ID = "projectId",
        CP_SOURCE_ID = "sourceId",

        CP_SCORE = "score",
        CP_FEEDBACK = "feedback",
        CP_FIRST_BOOT = "firstBoot",
        CP_SW_UPDATE_DATE = "mcuSwUpdateDate",
        CP_EMAIL = "email",
        CP_IMEI = "imei",
        CP_SERVICE_APP_VERSION = "releaseVersion",
        CP_NPS_APP_VERSION = "version",
        CP_ANON_USER_ID = "anonymousUserID",
        CP_LAUNCHED_VIA = "source",

        CP_GENERIC_PARAM_NAME = "genericParameterName",
        CP_GENERIC_PARAM_VALUE = "genericParameterValue",

        CP_GENERIC_PARAM2_NAME = "genericParameter2Name",
        CP_GENERIC_PARAM2_VALUE = "genericParameter2Value",

        CP_DEVICE_SW = "sw",
        CP_DEVICE_HW = "hw",
        CP_DEVICE_NAME = "device",

        CP_DEVICE_RM_CODE = "rmCode",
        CP_DEVICE_UNIQUE_ID = "deviceUniqueID",

        CP_COUNTRY = "country",
        CP_OPERATOR = "operator",
        CP_SURVEY_LANGUAGE = "surveyLanguage";
    }
}
