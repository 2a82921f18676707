/*
 * Supplies the shared behaviour of the client's view models: navigation state hooks and disposal
 * that each subclass implements, and connection and player error dialogs through a settable
 * DialogService. It also provides a cellular-data confirmation step and a helper that runs work on
 * the thread pool and hands the result back to the UI thread. The cellular check reads and writes
 * the CellularStreamingWarning setting that NotificationsSettingsViewModel also uses. A nested
 * exception type collects invalid configuration setting names into a readable message.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Controls;
using System.Threading;
using Nokia.Media.Video.Utils;
using Nokia.Media.VideoClient.Resources.Localization;
using System.Linq;
using System.Windows.Controls;
using Nokia.Media.VideoClient.Common;

namespace Nokia.Media.VideoClient.ViewModels
{
  public abstract class ViewModelBase : ModelBase, IDisposable
  {

    public DialogService DialogService { get; set; }

    public const string SearchImageUriString = "/Images/Icons/appbar.feature.search.rest.png";


    /// <summary>
    /// Counts the dialogs shown by DisplayGeneralConnectionErrorDialog. Once it is above zero, that
    /// method stays silent until someone resets the count.
    /// </summary>
    public int GeneralConnectionErrorDialogCount { get; set; }

    public abstract void RestoreStateWhenNavigatedTo(IDictionary<string, object> state);
    public abstract void SaveStateWhenNavigatingFrom(IDictionary<string, object> state);

    /// <summary>
    /// Shows the dialog and logs the error only while the counter is zero and a DialogService is
    /// set, so a burst of failed requests yields one dialog. A null error or message is logged as
    /// an empty description.
    /// </summary>
    protected void DisplayGeneralConnectionErrorDialog(Exception error)
    {
      if (GeneralConnectionErrorDialogCount == 0 && DialogService != null)
      {
        DialogService.ShowError(
          ClientResources.GeneralNoConnectionErrorTitle,
          ClientResources.GeneralNoConnectionErrorLabel,
          null,
          ClientResources.GeneralOKButtonLabel,
          null);

        GeneralConnectionErrorDialogCount++;

        var viewModelName = this.ToString();
        var errorDescription = error != null && error.Message != null ? error.Message : string.Empty;

        Logger.WriteToLogger(viewModelName + "-> Exception occured: " + errorDescription);
        Logger.WriteToLogger(viewModelName + "-> Displaying general connection error dialog");
      }
    }

    /// <summary>
    /// Same dialog and logging as the general version, but it ignores and leaves the counter
    /// unchanged, so it appears on every call that has a DialogService.
    /// </summary>
    public void DisplayErrorDialogOnUserAction(Exception error)
    {
      if (DialogService != null)
      {
        DialogService.ShowError(
          ClientResources.GeneralNoConnectionErrorTitle,
          ClientResources.GeneralNoConnectionErrorLabel,
          null,
          ClientResources.GeneralOKButtonLabel,
          null);

        var viewModelName = this.ToString();
        var errorDescription = error != null && error.Message != null ? error.Message : string.Empty;

        Logger.WriteToLogger(viewModelName + "-> Exception occured: " + errorDescription);
        Logger.WriteToLogger(viewModelName + "-> Displaying connection error dialog on user action");
      }
    }

    /// <summary>
    /// Runs accept immediately unless the device is on a cellular connection and the warning
    /// setting is missing or true. In that case a continue or go back dialog is shown, and the
    /// chosen button runs accept or cancel. Example: on Wi-Fi accept runs at once; on GSM with the
    /// setting stored as false, accept also runs at once.
    /// </summary>
    public void ConfirmCellularAccess(Action accept, Action cancel)
    {
      // Both wrappers save the checkbox state before calling back, so the choice is stored
      // whichever button is pressed.
      Action okDelegate = () =>
        {
          UpdateCheckBoxStatusToIsolatedStorage();
          if (accept != null)
          {
            accept();
          }
        };

      Action cancelDelegate = () =>
        {
          UpdateCheckBoxStatusToIsolatedStorage();
          if (cancel != null)
          {
            cancel();
          }
        };

      if (IsCellularNetworkAvailable())
      {
        var isolatedStorageManager = new IsolatedStorageManager();
        // Starts false, but a missing key still shows the warning through the !keyExists test.
        var displayWarning = false;

        var keyExists = isolatedStorageManager.TryReadSettings<bool>(NotificationsSettingsViewModel.CellularStreamingWarningKeyName, ref displayWarning);
        if (!keyExists || displayWarning)
        {
          DialogService.ShowDialog(
            ClientResources.CellularNetworkWarningTitle,
            ClientResources.CellularNetworkWarningLabel,
            null,
            ClientResources.GeneralContinueButtonLabel,
            ClientResources.GeneralGoBackButtonLabel,
            okDelegate,
            cancelDelegate,
            ClientResources.CellularNetworkWarningCheckBoxLabel);

          // Returning here means accept runs only from the dialog callback, not a second time
          // below.
          return;
        }

      }

      if (accept != null)
      {
        accept();
      }
    }

    private bool IsCellularNetworkAvailable()
    {
      return DeviceNetworkInformation.IsNetworkAvailable &&
        (NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.MobileBroadbandGsm ||
        NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.MobileBroadbandCdma);
    }

    /// <summary>
    /// Only a ticked checkbox writes anything, storing false so the warning is skipped next time.
    /// An unticked box leaves any stored value as it was.
    /// </summary>
    private void UpdateCheckBoxStatusToIsolatedStorage()
    {
      if (DialogService.MessageDialog.DialogModel.CheckboxSelected)
      {
        var isolatedStorageManager = new IsolatedStorageManager();
        isolatedStorageManager.SaveSettings<bool>(NotificationsSettingsViewModel.CellularStreamingWarningKeyName, false);
      }
    }

    /// <summary>
    /// Runs backgroundOperation on a thread-pool thread. If uiOperation is given, it is then posted
    /// with the result to the UI dispatcher, so uiOperation may touch UI-bound objects.
    /// </summary>
    public void QueueOperation<T, TResult>(Func<T, TResult> backgroundOperation,
      T backgroundOperationParam,
      Action<TResult> uiOperation)
    {
      ThreadPool.QueueUserWorkItem(obj =>
        {
          var result = default(TResult);
          
          result = backgroundOperation(backgroundOperationParam);
          
          if(uiOperation != null)
          {
            Deployment.Current.Dispatcher.BeginInvoke(uiOperation, result);
          }
        });
    }

    public abstract void Dispose();

    public virtual void ShowPlayerErrorFromPreviousView()
    {
      // The empty callback means closing the dialog triggers nothing further.
      DialogService.ShowError(
        ClientResources.PlayerPageUnableToPlayTitle,
        ClientResources.PlayerPageProblemPlayingLabel,
        null,
        ClientResources.GeneralOKButtonLabel,
        () => { }
      );

      Logger.WriteToLogger(this.ToString() + " displaying player error");
    }

    /// <summary>
    /// Exception that gathers the names of invalid settings in one configuration section.
    /// </summary>
    public class ConfigurationException : Exception
    {
      private List<string> settings;

      public string Section { get; private set; }

      public ConfigurationException(string section = null)
      {
        Section = section;
        settings = new List<string>();
      }

      /// <summary>
      /// Duplicates are ignored, so each name appears once in the message.
      /// </summary>
      public void AddSetting(string setting)
      {
        if (!Settings.Contains(setting))
        {
          settings.Add(setting);
        }
      }

      public List<string> Settings
      {
        get
        {
          return settings;
        }
      }

      /// <summary>
      /// Empty when no section is set. With no settings it names the section, and with one setting
      /// it names that setting. Several settings are sorted and joined with commas and a final
      /// "and": for c, a, b this gives "a", "b" and "c".
      /// </summary>
      public override string Message
      {
        get
        {
          if (string.IsNullOrEmpty(Section)) { return string.Empty; }
          var result = string.Empty;
          if (Settings.Count == 0)
          {
            result = string.Format("Invalid or missing section \"{0}\"", Section);
          }
          else if (Settings.Count == 1)
          {
            result = string.Format("Setting \"{0}\" of section \"{1}\" is invalid", Settings[0], Section);
          }
          else
          {
            // Sorts the stored list in place, so reading Message also reorders Settings.
            Settings.Sort();
            var settingList = string.Empty;
            // Stops two short so the last two names can be joined with "and" below.
            for (int i = 0; i < Settings.Count - 2; i++)
            {
              settingList += string.Format("\"{0}\", ", Settings[i]);
            }
            settingList += string.Format("\"{0}\" and \"{1}\"", Settings[Settings.Count - 2], Settings[Settings.Count - 1]);
            result = string.Format("Settings {0} of section \"{1}\" are invalid", settingList, Section);
          }
          return result;
        }
      }
    }
  }
}
