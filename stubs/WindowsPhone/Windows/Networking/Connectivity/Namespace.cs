// Stand-in for the Windows.Networking.Connectivity namespace (WinRT): NotificationPage.xaml.cs
// imports it but uses nothing from it, so the namespace only has to exist.
namespace Windows.Networking.Connectivity
{
    internal static class NamespaceMarker
    {
    }
}
