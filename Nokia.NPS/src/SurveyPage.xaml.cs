using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Controls;
using Nokia.InAppAnalytics;
using Nokia.NPS.L10n.Resx;
using Nokia.NPS.Utils;

namespace Nokia.NPS {
    /// <summary>
    /// The survey: a score from 0 (not likely) to 10 (very likely), an optional comment and an
    /// optional e-mail address. Sending logs the answer as the NPS_Data event through the
    /// analytics engine and thanks the user.
    /// </summary>
    public partial class SurveyPage : PhoneApplicationPage {
        private const int MAX_SCORE = 10;

        private string launchedVia = null;

        public SurveyPage() {
            InitializeComponent();

            // Set culture and language
            Language = CultureInformation.Language;
            FlowDirection = CultureInformation.FlowDirection;

            TextBlockTitle.Text = AppResources.NwwpNPSFeedbackToNokiaTitleText;
            TextBlockRating.Text = AppResources.NwwpNPSRatingSliderLabelText;
            TextBlockNotLikely.Text = AppResources.NwwpNPSRatingSliderNotLikelyText;
            TextBlockVeryLikely.Text = AppResources.NwwpNPSRatingSliderVeryLikelyText;
            TextBlockComment.Text = AppResources.NwwpNPSCommentBoxLabelText;
            TextBlockEmail.Text = AppResources.NwwpNPSContactTickBoxLabelText + "\n" + AppResources.NwwpNPSEmailBoxPrefilltxtText;
            TextBlockPrivacy.Text = AppResources.NwwpNPSInfoTreatedAccordingToNokiaPrivacyText;
            ButtonSend.Content = AppResources.NwwpNPSCarSendButtonText;
            ButtonCancel.Content = AppResources.NwwpNPSCarCancelButtonText;
            ButtonOk.Content = AppResources.NwwpNPSOkButtonText;

            ListBoxScore.ItemsSource = Enumerable.Range(0, MAX_SCORE + 1).ToList();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e) {
            base.OnNavigatedTo(e);

            if (NavigationContext != null) {
                // "source=notification" when the notification page opened the survey; absent
                // otherwise.
                NavigationContext.QueryString.TryGetValue(NACConstants.CP_LAUNCHED_VIA, out launchedVia);
            }
        }

        /// <summary>
        /// Button Send tap event handler.
        /// </summary>
        void ButtonSendTap(object sender, RoutedEventArgs e) {
            int score = ListBoxScore.SelectedIndex;
            if (score < 0) {
                TextBlockNotes.Text = AppResources.NwwpNPSPleaseTapToScoreText;
                return;
            }

            skpSurvey.Visibility = Visibility.Collapsed;
            ShowMessage(AppResources.NwwpNPSSendingPageTitleText, string.Empty);

            // Sent from the queue, so the sending title is up while the answer is written.
            Dispatcher.BeginInvoke(() => {
                SendAnswer(score);
                ShowMessage(AppResources.NwwpNPSThanksPageTitleText, AppResources.NwwpNPSThankYouFeedbackDialogText);
                ButtonOk.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Button Don't send and OK tap event handler: back to the page that opened the survey,
        /// or out of the app when there is none (the notification page leaves no back stack).
        /// </summary>
        void ButtonCloseTap(object sender, RoutedEventArgs e) {
            if (NavigationService.CanGoBack) {
                NavigationService.GoBack();
            }
            else {
                Application.Current.Terminate();
            }
        }

        /// <summary>
        /// Log the answer as the NPS_Data event. With a configuration (opened by NPSSurveyCommand)
        /// it is a survey of that service; without one it is a survey of the device.
        /// </summary>
        private void SendAnswer(int score) {
            string feedback = TextBoxFeedback.Text;
            if (feedback.Length > NACConstants.MAX_FEEDBACK_TEXT_LENGTH) {
                feedback = feedback.Substring(0, NACConstants.MAX_FEEDBACK_TEXT_LENGTH);
            }

            Dictionary<string, string> details = new Dictionary<string, string>();
            details.Add(NACConstants.CP_SCORE, score.ToString());
            details.Add(NACConstants.CP_FEEDBACK, feedback);
            details.Add(NACConstants.CP_EMAIL, TextBoxEmail.Text);
            details.Add(NACConstants.CP_NPS_APP_VERSION, NACConstants.APPLICATION_VERSION);
            details.Add(NACConstants.CP_SURVEY_LANGUAGE, AppResources.ResourceLanguage);
            if (launchedVia != null) {
                details.Add(NACConstants.CP_LAUNCHED_VIA, launchedVia);
            }

            string screen = NACConstants.SCREEN_NAME_DEVICE;
            NPSConfig config = NPSConfig.Current;
            if (config != null) {
                screen = NACConstants.SCREEN_NAME_SERVICE;
                details.Add(NACConstants.CP_PROJECT_ID, config.ProjectId);
                details.Add(NACConstants.CP_SOURCE_ID, config.SourceId);
                details.Add(NACConstants.CP_SERVICE_APP_VERSION, config.Release);
                details.Add(NACConstants.CP_GENERIC_PARAM_NAME, "applicationName");
                details.Add(NACConstants.CP_GENERIC_PARAM_VALUE, config.ApplicationName);
                details.Add(NACConstants.CP_GENERIC_PARAM2_NAME, "environment");
                details.Add(NACConstants.CP_GENERIC_PARAM2_VALUE, config.Environment.ToString());
            }

            Analytics.Instance().LogEvent(Analytics.EventTypes.UsageEvent, screen, NACConstants.EVENT_NAME, details);
        }

        private void ShowMessage(string title, string content) {
            TextBlockTitle.Text = title;
            TextBlockNotes.Text = content;
        }
    }
}
