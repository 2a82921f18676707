/*
 * Lets any IMarketplaceMixin open the store through its configured launcher.
 */
using System;

namespace Nokia.Media.Video.Versioning.Mixins
{
    public static class IMarketplaceMixinExtensions
    {
        public static void OpenMarketplace(this IMarketplaceMixin mixin)
        {
            if (mixin.MarketplaceLauncher == null)
            {
                throw new NullReferenceException("MarketplaceLauncher is null");
            }

            // No content identifier is passed, so the launcher's default applies.
            mixin.MarketplaceLauncher.LaunchMarketPlace();
        }
    }
}
