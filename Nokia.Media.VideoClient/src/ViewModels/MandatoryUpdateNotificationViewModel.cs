/*
 * Backs the screen telling the user that a mandatory update is required. It formats two localized
 * messages with the upper-cased application name. It exposes a command whose action calls
 * OpenMarketplace, with the launcher passed in kept on the MarketplaceLauncher property. No
 * navigation state is kept, so the save, restore and dispose overrides are empty.
 */
using System.Collections.Generic;
using Microsoft.Phone.Tasks;
using Nokia.Media.Video.Versioning;
using Nokia.Media.Video.Versioning.Mixins;
using Nokia.Media.VideoClient.Resources.Localization;
using Nokia.Media.VideoClient.ViewModels.Commands;

namespace Nokia.Media.VideoClient.ViewModels
{
  public class MandatoryUpdateNotificationViewModel : ViewModelBase, IMarketplaceMixin
  {
    public string ClientName { get; private set; }

    public string UpdateInfo1 { get; private set; }
    public string UpdateInfo2 { get; private set; }

    public IMarketplaceLauncher MarketplaceLauncher { get; set; }

    public DelegateCommand ContinueToUpdateCommand { get; private set; }

    public MandatoryUpdateNotificationViewModel(IMarketplaceLauncher marketplaceLauncher)
    {
      ClientName = ClientResources.GeneralApplicationName.ToUpper();

      // Each localized template receives the upper-cased name as its {0} argument.
      UpdateInfo1 = string.Format(ClientResources.MandatoryUpdateInfo1, ClientName);
      UpdateInfo2 = string.Format(ClientResources.MandatoryUpdateInfo2, ClientName);

      this.MarketplaceLauncher = marketplaceLauncher;
      // The command parameter is ignored and no can-execute predicate is given, so the command is
      // always enabled.
      ContinueToUpdateCommand = new DelegateCommand(
        o => this.OpenMarketplace());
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
      // nothing to do.
    }
  }
}
