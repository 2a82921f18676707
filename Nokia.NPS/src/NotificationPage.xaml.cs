using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using Nokia.NPS.L10n.Resx;
using Nokia.NPS.Utils;

namespace Nokia.NPS {
    public partial class NotificationPage : PhoneApplicationPage {

        private string cachedMsg = null;

        public NotificationPage() {
            InitializeComponent();

            // Set culture and language
            Language = CultureInformation.Language;
            FlowDirection = CultureInformation.FlowDirection;

            Loaded += NotificationPage_Loaded;
        }

        private void NotificationPage_Loaded(object sender,
                 RoutedEventArgs e) {

            // Loaded fires after OnNavigatedTo, so cachedMsg already holds the query value here. A
            // missing or empty "msg" leaves nothing to show, and the app exits.
            if (!string.IsNullOrEmpty(cachedMsg)) {
                ShowFeedbackPopup(cachedMsg);
            }
            else {
                Application.Current.Terminate();
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e) {
            base.OnNavigatedTo(e);

            if (NavigationContext != null) {
                // If "msg" is absent, TryGetValue sets cachedMsg to null, which Loaded treats as
                // exit.
                NavigationContext.QueryString.TryGetValue("msg", out cachedMsg);
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e) {
            base.OnNavigatedFrom(e);
            // Cleanup to reduce memory footprint
            cachedMsg = null;

            // Remove Notification page from back stack
            PurgeBackEntries();
        }

        /// <summary>
        /// Back exits the app instead of returning to an earlier page.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e) {
            Application.Current.Terminate();
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e) {
            // Provides a margin on the left so the message box is never shifted
            // when only Survey is launched in the landscape mode
            if (e.Orientation == PageOrientation.LandscapeLeft ||
                e.Orientation == PageOrientation.LandscapeRight) {
                // The 70-pixel left inset applies only in landscape. Other orientations reset it
                // to zero, so returning to portrait drops the inset.
                skpContent.Margin = new Thickness(70, 0, 0, 0);
            }
            else {
                skpContent.Margin = new Thickness(0, 0, 0, 0);
            }
            base.OnOrientationChanged(e);
        }

        #region Survey UI

        /// <summary>
        /// Parse the msg value and show appropriate notification
        /// </summary>
        private void ShowFeedbackPopup(string msg) {
            try {
                // Only "0" and "1" choose a notice. Any other number, or non-digit text, leaves
                // LayoutRoot collapsed and the page blank.
                switch (Convert.ToInt32(msg)) {
                    case 0:
                        OnShowNotification();
                        break;

                    case 1:
                        OnShowNotifAfterSWUpdate();
                        break;
                }
            }
            catch (FormatException e) {
                Console.WriteLine("Input string is not a sequence of digits." + e);
            }

        }

        /// <summary>
        /// Show notification about data collection.
        /// </summary>
        private void OnShowNotification() {
            // Both notices share the title and second paragraph. Only the first paragraph differs,
            // separated by a blank line.
            ShowMessage(AppResources.NwwpNPSFeedbackToNokiaDialogTitleText, AppResources.NwwpNokiaWillNotStoreInformation1Text + "\n\n" + AppResources.NwwpNokiaWillNotStoreInformation2Text);
        }

        /// <summary>
        /// Show notification about not sending survey response after SW update.
        /// </summary>
        private void OnShowNotifAfterSWUpdate()
        {
            ShowMessage(AppResources.NwwpNPSFeedbackToNokiaDialogTitleText, AppResources.NwwpNokiaWillNotStoreInformationUpdatedPhoneText + "\n\n" + AppResources.NwwpNokiaWillNotStoreInformation2Text);
        }

        /// <summary>
        /// Button OK tap event handler.
        /// </summary>
        void ButtonOkTap(object sender, RoutedEventArgs e) {
            // Navigating away triggers OnNavigatedFrom, which clears the back stack, so Back from
            // the survey cannot land here again.
            NavigationService.Navigate(new Uri(NPSConfig.GetNavigationUri() + "?" + NPSConfig.GetNotificationUri(), UriKind.Relative));
        }

        /// <summary>
        /// Button Cancel tap event handler.
        /// </summary>
        void ButtonCancelTap(object sender, RoutedEventArgs e) {
            Application.Current.Terminate();
        }

        #endregion

        #region Common functions

        /// <summary>
        /// Remove Notification page from backstack
        /// </summary>
        private void PurgeBackEntries() {
            // Count is read once up front, because each RemoveBackEntry call shrinks BackStack.
            // Re-reading the count on every pass would stop the loop halfway.
            int count = this.NavigationService.BackStack.Count();
            for (int i = 0; i < count; i++) {
                this.NavigationService.RemoveBackEntry();
            }
        }

        /// <summary>
        /// Show notification in a popup
        /// </summary>
        /// <param name="title"></param>
        /// <param name="content"></param>
        private void ShowMessage(string title, string content) {
            TextBlockTitle.Text = title;
            TextBlockNotes.Text = content;
            // LayoutRoot starts Collapsed in the XAML and is shown only once a notice has filled
            // both texts.
            LayoutRoot.Visibility = Visibility.Visible;
        }

        #endregion
    }

}
