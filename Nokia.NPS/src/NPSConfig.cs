using System;

namespace Nokia.NPS {
    /// <summary>
    /// What the survey sends with each answer: the project and source it belongs to, the
    /// application and its release, and the environment that receives it.
    /// </summary>
    public class NPSConfig {
        public enum NPSEnvironment {
            Prod,
            CI,
            IT
        }

        public NPSConfig(string projectId) {
            ProjectId = projectId;
        }

        /// <summary>
        /// The configuration the survey page was last opened with.
        /// </summary>
        public static NPSConfig Current { get; set; }

        public string ProjectId { get; private set; }

        public string ApplicationName { get; set; }

        public NPSEnvironment Environment { get; set; }

        public string Release { get; set; }

        public string SourceId { get; set; }

        /// <summary>
        /// The survey page.
        /// </summary>
        public static string GetNavigationUri() {
            return "/Nokia.NPS;component/SurveyPage.xaml";
        }

        /// <summary>
        /// The query by which the notification page opens the survey.
        /// </summary>
        public static string GetNotificationUri() {
            return NACConstants.CP_LAUNCHED_VIA + "=notification";
        }
    }
}
