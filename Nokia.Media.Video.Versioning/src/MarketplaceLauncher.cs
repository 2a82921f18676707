/*
 * Opens the phone's Marketplace detail page for applications through MarketplaceDetailTask,
 * pointing it at the given content identifier when one is supplied.
 */
using Microsoft.Phone.Tasks;

namespace Nokia.Media.Video.Versioning
{
    public class MarketplaceLauncher : IMarketplaceLauncher
    {
        public void LaunchMarketPlace(string contentIdentifier = null)
        {
            MarketplaceDetailTask task = new MarketplaceDetailTask();
             
            // A null or empty identifier leaves ContentIdentifier unset.
            if (!string.IsNullOrEmpty(contentIdentifier))
            {
                task.ContentIdentifier = contentIdentifier;
            }
            task.ContentType = MarketplaceContentType.Applications;
            task.Show();
        }
    }
}
