using System;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Nokia.NPS {
    /// <summary>
    /// Opens the survey page with the given configuration.
    /// </summary>
    public class NPSSurveyCommand : ICommand {
        private readonly NavigationService navigationService;
        private readonly NPSConfig config;

        public NPSSurveyCommand(NavigationService navigationService, NPSConfig config) {
            this.navigationService = navigationService;
            this.config = config;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) {
            return true;
        }

        public void Execute(object parameter) {
            NPSConfig.Current = config;
            navigationService.Navigate(new Uri(NPSConfig.GetNavigationUri(), UriKind.Relative));
        }
    }
}
