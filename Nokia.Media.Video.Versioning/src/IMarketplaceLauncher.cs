/*
 * Contract for opening a store detail page, optionally for one content identifier.
 */
namespace Nokia.Media.Video.Versioning
{
    public interface IMarketplaceLauncher
    {
        void LaunchMarketPlace(string contentIdentifier = null);
    }
}
