/*
 * Wraps the shared in-app analytics engine so the video client can record screen visits and stream
 * open and close usage events. The constructor initialises the engine with the application key and
 * this assembly's version. If any step throws, the wrapper marks itself uninitialised and every
 * later call becomes a no-op instead of failing. Start and Stop are called around a screen. The
 * two media events send a details dictionary built from the production's identifiers, the local
 * date and time, and the current network type.
 */
using System;
using System.Collections.Generic;
using Nokia.InAppAnalytics;
using System.Reflection;
using Nokia.Media.Video.MediaApi.Objects;
using System.Device.Location;
using Microsoft.Phone.Net.NetworkInformation;

namespace Nokia.Media.VideoClient
{
  public class TvvAnalytics
  {
    private const string MediaOpenedEvent = "mediaStreamOpen";
    private const string MediaEndedEvent = "mediaStreamClose";
    public const string SectionName = "Analytics";
    public const string SettingName = "ApplicationKey";

    #region Various consts used in LogEvent

		private const string ProductionIdKey = "productID"; 
		private const string ProviderIdKey = "providerID"; 
		private const string ChannelIdKey = "channelID"; 
		private const string SeriesIdKey = "seriesID"; 
		private const string VideoSeasonIdKey = "videoSeasonID"; 
		private const string EventDateKey = "eventDate"; 
		private const string EventTimeKey = "eventTime"; 
		private const string NetworkTypeKey = "networkType"; 
		
		#endregion

    #region Screen names
    public const string TerritoryFeaturedScreen = "territoryFeaturedScreen";
    public const string ProviderFeaturedScreen = "providerFeaturedScreen";
    public const string ProviderLatestScreen = "providerLatestScreen";
    public const string ProviderCategoryScreen = "providerCategoryLatestScreen";
    public const string ProviderChannelLatestScreen = "providerChannelLatestScreen";
		public const string WatchedScreen = "watchedScreen";
		public const string SeriesScreen = "seriesScreen";
		public const string ProductionScreen = "productionScreen";
		public const string SearchScreen = "searchScreen";
		public const string ZuneScreen = "zuneScreen";
		public const string PlayerScreen = "playerScreen";
    #endregion

    /// <summary>
    /// Singleton engine obtained in the constructor; it is only dereferenced when
    /// analyticsInitialized is true.
    /// </summary>
    private Analytics analyticsInstance;
		/// <summary>
		/// Screen name reported as the source of the media-opened event; it stays null until a
		/// caller sets it.
		/// </summary>
		public string MediaOpenSourceScreen { get; set; }
    /// <summary>
    /// Starts true and is cleared only by the constructor's catch block, so a failed initialisation
    /// disables the wrapper for its whole lifetime.
    /// </summary>
    private bool analyticsInitialized = true;

    public TvvAnalytics(string appKey)
    {
      try
      {
        analyticsInstance = Analytics.Instance();
        Assembly clientAssembly = Assembly.GetExecutingAssembly();
        AssemblyName clientAssemblyName = new AssemblyName(clientAssembly.FullName);
        analyticsInstance.Initialize(
          appKey,
          clientAssemblyName.Version.ToString());
        // These are static settings on the engine, so the bundle size and cache limit of 1 apply
        // to every user of it, not just this wrapper.
        Analytics.MinimumBundleSize = 1;
        Analytics.MaximumBundlesInCache = 1;
      }
      catch (Exception)
      {
        analyticsInitialized = false;
      }
    }

    public void Start(string screen)
    {
      if (analyticsInitialized)
      {
        analyticsInstance.Start(screen);
      }
    }

    public void Stop(string screen)
    { 
      if (analyticsInitialized)
      {
        analyticsInstance.Stop(screen);
      }
    }

    public bool AnonymousMode { get; set; }
    /// <summary>
    /// Handed on to the analytics engine, which records nothing while it is off.
    /// </summary>
    public bool LoggingEnabled
    {
      // Reports false when initialisation failed, without touching the engine.
      get { return analyticsInitialized && analyticsInstance.LoggingEnabled; }
      set
      {
        // A value set while uninitialised is silently dropped.
        if (analyticsInitialized)
        {
          analyticsInstance.LoggingEnabled = value;
        }
      }
    }

    public virtual void LogMediaOpenedEvent(ProductionEntity pe)
    {
      if (analyticsInitialized)
      {
        // Attributed to whatever screen MediaOpenSourceScreen names at the moment of the call.
        analyticsInstance.LogEvent(Analytics.EventTypes.UsageEvent,
          MediaOpenSourceScreen,
          MediaOpenedEvent,
          CreateAnalyticsEventDetailsDictionary(pe));
      }
    }

    public virtual void LogMediaEndedEvent(ProductionEntity pe)
    {
      if (analyticsInitialized)
      {
        // Unlike the open event, the close event is always attributed to the player screen.
        analyticsInstance.LogEvent(Analytics.EventTypes.UsageEvent,
          PlayerScreen,
          MediaEndedEvent,
          CreateAnalyticsEventDetailsDictionary(pe));
      }
    }

    /// <summary>
    /// Builds one entry per key constant. The keys are distinct, so Dictionary.Add never meets a
    /// duplicate here.
    /// </summary>
    private Dictionary<string, string> CreateAnalyticsEventDetailsDictionary(ProductionEntity pe)
    {
			Dictionary<string, string> details = new Dictionary<string, string>();
			details.Add(ProductionIdKey, pe.EntityId);
      details.Add(ProviderIdKey, pe.ProductionProvider.EntityId);
      details.Add(ChannelIdKey, pe.ProductionChannel.EntityId);
      details.Add(SeriesIdKey, pe.ProductionSeries.EntityId);
			details.Add(VideoSeasonIdKey, pe.ProductionSeason.EntityId); 
      // Day.month.year from DateTime.Now in local time, with no zero padding.
      details.Add(EventDateKey, string.Format("{0}.{1}.{2}", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year));
      // Components are unpadded, so 09:05:07 becomes "9:5:7".
      details.Add(EventTimeKey, string.Format("{0}:{1}:{2}", DateTime.Now.TimeOfDay.Hours, DateTime.Now.TimeOfDay.Minutes, DateTime.Now.TimeOfDay.Seconds));
      details.Add(NetworkTypeKey, GetNetworkType());
      return details;
    }

    /// <summary>
    /// Maps the phone's current connection to one of four labels sent with each media event.
    /// </summary>
    private string GetNetworkType()
    {
      var networkType = string.Empty;
      if (DeviceNetworkInformation.IsNetworkAvailable)
      {
        switch (NetworkInterface.NetworkInterfaceType)
        {
          case NetworkInterfaceType.Wireless80211:
            networkType = "WirelessNetwork";
            break;
          case NetworkInterfaceType.MobileBroadbandGsm:
          case NetworkInterfaceType.MobileBroadbandCdma:
            networkType = "CellularNetwork";
            break;
          // While a network is available, any other interface type, not only Ethernet, is reported
          // as EthernetNetwork.
          default:
            networkType = "EthernetNetwork";
            break;
        }
      }
      else
      {
        networkType = "NetworkNotAvailable";
      }
      return networkType;
    }
  }
}
