/*
 * Drives one shared system-tray progress indicator from a count of outstanding loads, as a lazily
 * created singleton. App calls Initialize with the root frame, after which every navigated page
 * gets the same indicator attached. Setting IsLoading true or false raises or lowers the count,
 * and the indicator spins while the count is above zero. Reset clears the count when loads have
 * not been balanced.
 */
namespace Nokia.Media.VideoClient.Common
{
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using Nokia.Media.Video.MediaApi;
    using System.Windows;
    using System.Windows.Navigation;

    public class GlobalLoading
    {
        /// <summary>
        /// One indicator reused by every page; it stays null until Initialize runs.
        /// </summary>
        ProgressIndicator mangoIndicator;
        private static GlobalLoading instance;
        /// <summary>
        /// Number of true settings of IsLoading minus false settings; e.g. two trues and one false
        /// leave 1, still loading.
        /// </summary>
        private int loadingCount;

        private GlobalLoading()
        {
        }

        public void Initialize(PhoneApplicationFrame frame)
        {
            this.mangoIndicator = new ProgressIndicator();
            frame.Navigated += this.OnRootFrameNavigated;
        }


        /// <summary>
        /// Runs after every navigation so each new page shows the shared indicator; content that is
        /// not a PhoneApplicationPage is skipped.
        /// </summary>
        void OnRootFrameNavigated(object sender, NavigationEventArgs e)
        {
            var phonePage = e.Content as PhoneApplicationPage;
            if (phonePage != null)
            {
                phonePage.SetValue(SystemTray.ProgressIndicatorProperty, this.mangoIndicator);
            }
        }

        public static GlobalLoading Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GlobalLoading();
                }

                return instance;
            }
        }

        public bool IsLoading
        {
            get
            {
                return this.loadingCount > 0;
            }

            // Unmatched false settings can push the count below zero, after which more true
            // settings are needed before loading shows again.
            set
            {
                if (value)
                {
                    this.loadingCount++;
                }
                else
                {
                    this.loadingCount--;
                }

                NotifyValueChanged();
            }
        }

        /// <summary>
        /// Before Initialize only the count changes; afterwards visibility is turned on once and
        /// left on, and only IsIndeterminate follows IsLoading.
        /// </summary>
        private void NotifyValueChanged()
        {
            if (this.mangoIndicator != null)
            {
                this.mangoIndicator.IsIndeterminate = this.IsLoading;
                if (this.mangoIndicator.IsVisible == false)
                {
                    this.mangoIndicator.IsVisible = true;
                }
            }
        }

      
        /// <summary>
        /// Zeroes the count whatever its sign and stops the spinning.
        /// </summary>
        public void Reset()
        {
            this.loadingCount = 0;
            NotifyValueChanged();
        }
    }
}
