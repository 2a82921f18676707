// Stand-in for the System.Device.Location namespace (geolocation): TvvAnalytics.cs imports it
// but uses nothing from it, so the namespace only has to exist.
namespace System.Device.Location
{
    internal static class NamespaceMarker
    {
    }
}
