/*
 * Shows a first-run screen whose view model is built from the "FirstTimeAndSettings" configuration
 * section, an isolated storage manager and the service version. Callers build the entry address
 * with FirstTimePageUri, which carries the follow-on page in a SubsequentPage query parameter.
 * OnNavigatedTo copies that parameter into the view model, and the accept tap calls Accept and
 * then navigates the root frame to it. Leaving the page in any direction removes the most recent
 * back-stack entry.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Nokia.Media.Video.PhoneAppUtils;
using Nokia.Media.Video.Utils;
using Nokia.Media.VideoClient.Controls;
using Nokia.Media.VideoClient.ViewModels;

namespace Nokia.Media.VideoClient.Pages
{
  public partial class FirstTimePage : PhonePageBase
  {

    private const string PageUri = "/Pages/FirstTimePage.xaml";

    /// <summary>
    /// Produces e.g. "/Pages/FirstTimePage.xaml?SubsequentPage=/Pages/MainPage.xaml"; the target is
    /// put in as given, so a target with its own query string comes URL-encoded.
    /// </summary>
    private const string FirstTimePageNavigationUriFormat = "{0}?{1}={2}";

    /// <summary>
    /// The builder and OnNavigatedTo both use this key, so the two stay in step.
    /// </summary>
    private const string SubsequentPageParameter = "SubsequentPage";

    private FirstTimeViewModel viewModel;

    /// <summary>
    /// One instance goes to the base class, the field and the bindings, so all three see the same
    /// state.
    /// </summary>
    private FirstTimeViewModel ViewModel
    {
      get
      {
        return this.viewModel;
      }

      set
      {
        this.BaseViewModel = value;
        this.viewModel = value;
        this.DataContext = value;
      }
    }

    public FirstTimePage()
    {
      this.InitializeComponent();

      this.ViewModel = new FirstTimeViewModel(
       App.Configuration.Section("FirstTimeAndSettings"), 
       new IsolatedStorageManager(), 
       AppVersion.ServiceVersion());
    }

    public static Uri FirstTimePageUri(string subsequentPage = "/Pages/MainPage.xaml")
    {
      return new Uri(
        String.Format(FirstTimePageNavigationUriFormat,PageUri,SubsequentPageParameter,subsequentPage), UriKind.Relative);
    }

    private void OnAcceptButtonTap(object sender, System.Windows.Input.GestureEventArgs e)
    {
      var frame = Application.Current.RootVisual as PhoneApplicationFrame;
      // Throws when the application root is not a PhoneApplicationFrame, so there is nothing to
      // navigate with.
      if (frame == null)
      {
        throw new NullReferenceException("The root is not set in FirstTimePage");
      }
      // Accept runs before the navigation starts, so its effects are in place when the next page
      // loads.
      this.ViewModel.Accept();
      // Navigate to the subsequent page
      frame.Navigate(this.ViewModel.SubsequentPageUri);
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
      base.OnNavigatedTo(e);
      
      if (this.NavigationContext != null)
      {
        var queryString = this.NavigationContext.QueryString;

        // Without the parameter, the view model keeps whatever SubsequentPageUri it already holds.
        if (queryString.ContainsKey(SubsequentPageParameter))
        {
          var subsequentPageUri = queryString[SubsequentPageParameter];
          this.ViewModel.SubsequentPageUri = new Uri(subsequentPageUri, UriKind.Relative);
        }
      }
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
      this.NavigationService.RemoveBackEntry();
      base.OnNavigatedFrom(e);
    }

  }
}
