/*
 * Exposes the cellular streaming warning preference to the settings page, reading and writing a
 * boolean under CellularStreamingWarning through the injected isolated-storage manager.
 * ViewModelBase.ConfirmCellularAccess reads the same key and sets it to false when the user ticks
 * its dialog's checkbox, so both screens share one setting. NotificationsStatus is derived from
 * NotificationsEnabled and is refreshed by the setter's change notifications.
 */
using System.Collections.Generic;
using Nokia.Media.Video.Utils;
using Nokia.Media.VideoClient.Resources.Localization;

namespace Nokia.Media.VideoClient.ViewModels
{
  public class NotificationsSettingsViewModel : ViewModelBase
  {
    /// <summary>
    /// Property names passed to NotifyPropertyChanged; they must match the real property names for
    /// bindings to refresh.
    /// </summary>
    public const string NotificationsStatusName = "NotificationsStatus";
    public const string NotificationsEnabledName = "NotificationsEnabled";
    public const string CellularStreamingWarningKeyName = "CellularStreamingWarning";

    #region statics

    public string SettingsPageTitle
    {
      get { return ClientResources.SettingsPageTitle.ToUpper(); }
    }

    public string NotificationsStatus
    {
      get
      {
        if (NotificationsEnabled)
        {
          return ClientResources.SettingsPageNotificationsOnLabel;
        }

        return ClientResources.SettingsPageNotificationsOffLabel;
      }
    }
    #endregion

    public bool NotificationsEnabled
    {
      get
      {
        var warningEnabled = true;
        // A missing key counts as enabled. No stored value gives true, a stored true gives true,
        // and only a stored false gives false.
        var keyExists = this.isolatedStorageManager.TryReadSettings<bool>(CellularStreamingWarningKeyName, ref warningEnabled);
        if (!keyExists || warningEnabled)
        {
          return true;
        }

        return warningEnabled;
      }
      set
      {
        // Writes straight to storage with no equality check, so every set raises both
        // notifications.
        this.isolatedStorageManager.SaveSettings<bool>(CellularStreamingWarningKeyName, value);
        
        // notify dependent properties
        NotifyPropertyChanged(NotificationsStatusName);
        NotifyPropertyChanged(NotificationsEnabledName);
      }
    }
    #region private fields
    private IIsolatedStorageManager isolatedStorageManager;
    #endregion

    public NotificationsSettingsViewModel(IIsolatedStorageManager ism)
    {
      this.isolatedStorageManager = ism;
    }

    public override void RestoreStateWhenNavigatedTo(IDictionary<string, object> state)
    {
      // Nothing to do
    }

    public override void SaveStateWhenNavigatingFrom(IDictionary<string, object> state)
    {
      // Nothing to do
    }

    public override void Dispose()
    {
      // Nothing to do
    }
  }
}
